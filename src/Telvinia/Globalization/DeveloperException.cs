using System;

namespace Telvinia.Globalization
{
	/// <summary>
	/// Thrown when the code is used in a way it does not support (a programming error).
	/// </summary>
	public class DeveloperException : Exception
	{
		public DeveloperException (string message) : base (message) {
		}
	}
}
