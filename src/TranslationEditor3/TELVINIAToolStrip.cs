using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace TranslationEditor3
{
	/// <summary>
	/// A tool strip with the location stored in the user settings (Helpers.SetToolstripPositions).
	/// </summary>
	public class TELVINIAToolStrip
	{
		public Point location;
		public ToolStrip toolstrip;
	}

	/// <summary>
	/// Orders tool strips of a horizontal panel by row, then from left to right.
	/// </summary>
	public class HorizontalToolstripComparer : IComparer<TELVINIAToolStrip>
	{
		public int Compare(TELVINIAToolStrip x, TELVINIAToolStrip y)
		{
			if (x.location.Y != y.location.Y)
				return x.location.Y.CompareTo(y.location.Y);
			return x.location.X.CompareTo(y.location.X);
		}
	}

	/// <summary>
	/// Orders tool strips of a vertical panel by column, then from top to bottom.
	/// </summary>
	public class VerticalToolstripComparer : IComparer<TELVINIAToolStrip>
	{
		public int Compare(TELVINIAToolStrip x, TELVINIAToolStrip y)
		{
			if (x.location.X != y.location.X)
				return x.location.X.CompareTo(y.location.X);
			return x.location.Y.CompareTo(y.location.Y);
		}
	}
}
