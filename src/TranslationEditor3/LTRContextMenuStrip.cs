using System.Windows.Forms;

namespace TranslationEditor3
{
	/// <summary>
	/// Context menu that always lays out left to right, also over right-to-left cells.
	/// </summary>
	public class LTRContextMenuStrip : ContextMenuStrip
	{
		public LTRContextMenuStrip()
		{
			RightToLeft = RightToLeft.No;
		}
	}
}
