/*
 * Bit flags describing content; each member has its own bit so values combine, and Unknown is
 * zero.
 */
using System;

namespace Telvinia.Data.RalroRix
{
	[Flags]
	public enum ContentFlags
	{
		Unknown = 0x0,
		Selected = 0x1,
		Formatted = 0x2,
		MultiFormat = 0x4,
		Text = 0x8,
		Image = 0x10
	}
}
