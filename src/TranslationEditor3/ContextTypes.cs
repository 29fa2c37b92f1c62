using System;

namespace TranslationEditor3
{
	/// <summary>
	/// The editing commands a dock window supports (Window.ContextTypes, Window.SupportsContext).
	/// </summary>
	[Flags]
	public enum ContextTypes
	{
		None = 0,
		Undo = 1,
		Redo = 2,
		Cut = 4,
		Copy = 8,
		Paste = 16,
		Delete = 32,
		Filter = 64,
		Print = 128,
		Replace = 256,
		Search = 512,
	}
}
