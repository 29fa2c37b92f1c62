/*
 * Cloneable entry that pairs an IImage with a settable Selected flag.
 */
using System;
using System.Drawing;

namespace Telvinia.Data.RalroRix
{
	public interface IImageEntry : ICloneable
	{
		IImage Image { get; }

		bool Selected { get; set; }
	}
}
