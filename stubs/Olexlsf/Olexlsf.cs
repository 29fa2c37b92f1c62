// Stand-in for the olexlsf COM component (ProgID olexlsf.XLSFileObject, a Windows-only ActiveX
// reader/writer of Excel .xls files), with only the members Telvinia.Spreadsheet calls.
// It reads and writes .xls (BIFF8) through NPOI's HSSF.
// Conventions (taken from the callers): sheet and cell indexes are 1-based; colours are OLE
// colours (0x00BBGGRR, as ColorTranslator.ToOle gives); FontHeight is in points; a column
// Width is in characters; for a solid fill the BG colour is the one the cell shows (the
// FG colour is the pattern's other colour); EXLColorIndex n is palette index n+7.
using System;
using System.Collections.Generic;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using NCell = NPOI.SS.UserModel.ICell;
using NSheet = NPOI.SS.UserModel.ISheet;

namespace olexlsf
{
	public enum EXLPattern
	{
		None = 0,
		Solid = 1
	}

	/// <summary>The colours of the standard .xls palette (value + 7 = palette index).</summary>
	public enum EXLColorIndex
	{
		NoColor = 0,
		Black, White, Red, BrightGreen, Blue, Yellow, Pink, Turquoise, DarkRed, Green, DarkBlue,
		DarkYellow, Violet, Teal, Gray25, Gray50, Periwinkle, Plum, Ivory, LightTurquoise2,
		DarkPurple, Coral, OceanBlue, IceBlue, DarkBlue2, Pink2, Yellow2, Turquoise2, Violet2,
		DarkRed2, Teal2, Blue2, SkyBlue, LightTurquoise, LightGreen, LightYellow, PaleBlue, Rose,
		Lavender, Tan, LightBlue, Aqua, Lime, Gold, LightOrange, Orange, BlueGray, Gray40,
		DarkTeal, SeaGreen, DarkGreen, OliveGreen, Brown, Plum2, Indigo, Gray80
	}

	public interface XLSFileObject
	{
		IXLSFile XLSFile { get; }
	}

	public class XLSFileObjectClass : XLSFileObject
	{
		private readonly XLSFile _file = new XLSFile();

		public IXLSFile XLSFile
		{
			get { return _file; }
		}
	}

	public interface IXLSFile
	{
		IWorkbook Workbook { get; }
		void OpenFile(string filename);
		void SaveAs(string filename);
	}

	public interface IWorkbook
	{
		ISheets Sheets { get; }
	}

	public interface ISheets
	{
		int Count { get; }
		/// <summary>1-based.</summary>
		ISheet this[int index] { get; }
	}

	public interface ISheet
	{
		string Name { get; set; }
		ICells Cells { get; }
		IColumns Columns { get; }
	}

	public interface ICells
	{
		ICell Cell(int row, int column);
	}

	public interface IColumns
	{
		/// <summary>Number of columns in use (the last one holding a cell).</summary>
		int Count { get; }
		IColumn get_Column(int index);
	}

	public interface IColumn
	{
		double Width { get; set; }
	}

	public interface ICell
	{
		string ValueAsString { get; }
		object Value { get; set; }
		bool Wrap { get; set; }
		bool FontBold { get; set; }
		bool FontItalic { get; set; }
		string FontName { get; set; }
		bool FontUnderline { get; set; }
		bool FontStrikeOut { get; set; }
		int FontHeight { get; set; }
		int FontColorRGB { get; set; }
		EXLPattern FillPattern { get; set; }
		int FillPatternBGColorRGB { get; set; }
		int FillPatternFGColorRGB { get; set; }
		EXLColorIndex FillPatternBGColorIndex { get; set; }
		EXLColorIndex FillPatternFGColorIndex { get; set; }
	}

	internal class XLSFile : IXLSFile, IWorkbook, ISheets
	{
		internal HSSFWorkbook Book;
		private readonly Dictionary<string, ICellStyle> _styles = new Dictionary<string, ICellStyle>();
		private readonly Dictionary<string, IFont> _fonts = new Dictionary<string, IFont>();
		private short _nextcustom = 0x3F;
		// columns in use per sheet, counted once and then kept up to date as cells are made
		internal readonly Dictionary<NSheet, int> ColumnCounts = new Dictionary<NSheet, int>();

		public XLSFile()
		{
			// a new workbook has three empty sheets, as Excel makes them
			Book = new HSSFWorkbook();
			Book.CreateSheet("Sheet1");
			Book.CreateSheet("Sheet2");
			Book.CreateSheet("Sheet3");
		}

		public IWorkbook Workbook { get { return this; } }
		public ISheets Sheets { get { return this; } }
		public int Count { get { return Book.NumberOfSheets; } }

		public ISheet this[int index]
		{
			get
			{
				if(index < 1 || index > Book.NumberOfSheets)
					throw new ArgumentOutOfRangeException("index");
				return new XLSSheet(this, Book.GetSheetAt(index - 1));
			}
		}

		public void OpenFile(string filename)
		{
			using(FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				Book = new HSSFWorkbook(fs);
			}
			_styles.Clear();
			_fonts.Clear();
			ColumnCounts.Clear();
			_nextcustom = 0x3F;
		}

		public void SaveAs(string filename)
		{
			using(FileStream fs = new FileStream(filename, FileMode.Create, FileAccess.Write))
			{
				Book.Write(fs, false);
			}
		}

		#region colours

		internal int ToRgb(short index)
		{
			if(index == HSSFColor.Automatic.Index) return -1;
			HSSFColor c = Book.GetCustomPalette().GetColor(index);
			if(c == null) return -1;
			byte[] t = c.GetTriplet();
			return t[0] | (t[1] << 8) | (t[2] << 16);
		}

		/// <summary>
		/// Palette index of an OLE colour: an exact palette entry, else a palette slot (from the
		/// top) set to it, else the nearest entry once the slots run out.
		/// </summary>
		internal short ToIndex(int rgb)
		{
			if(rgb < 0) return HSSFColor.Automatic.Index;
			byte r = (byte)(rgb & 0xFF), g = (byte)((rgb >> 8) & 0xFF), b = (byte)((rgb >> 16) & 0xFF);
			HSSFPalette palette = Book.GetCustomPalette();
			HSSFColor c = palette.FindColor(r, g, b);
			if(c != null) return c.Indexed;
			if(_nextcustom >= 0x20)
			{
				palette.SetColorAtIndex(_nextcustom, r, g, b);
				return _nextcustom--;
			}
			return palette.FindSimilarColor(r, g, b).Indexed;
		}

		#endregion

		/// <summary>
		/// The style for the given look, shared by all cells that look the same (an .xls file
		/// holds at most 4000 styles).
		/// </summary>
		internal ICellStyle GetStyle(CellLook look)
		{
			string key = look.ToString();
			ICellStyle style;
			if(_styles.TryGetValue(key, out style)) return style;

			string fkey = look.FontKey();
			IFont font;
			if(!_fonts.TryGetValue(fkey, out font))
			{
				font = Book.CreateFont();
				font.IsBold = look.Bold;
				font.IsItalic = look.Italic;
				font.FontName = look.FontName;
				font.Underline = look.Underline ? FontUnderlineType.Single : FontUnderlineType.None;
				font.IsStrikeout = look.Strike;
				font.FontHeightInPoints = look.Height;
				font.Color = look.FontColor < 0 ? HSSFColor.Automatic.Index : ToIndex(look.FontColor);
				_fonts[fkey] = font;
			}

			style = Book.CreateCellStyle();
			style.SetFont(font);
			style.WrapText = look.Wrap;
			if(look.Pattern == EXLPattern.Solid)
			{
				style.FillPattern = FillPattern.SolidForeground;
				style.FillForegroundColor = ToIndex(look.BG);
				style.FillBackgroundColor = ToIndex(look.FG);
			}
			_styles[key] = style;
			return style;
		}

		internal CellLook GetLook(NCell cell)
		{
			ICellStyle style = cell != null ? cell.CellStyle : Book.GetCellStyleAt(0);
			IFont font = style.GetFont(Book);
			CellLook look = new CellLook();
			look.Wrap = style.WrapText;
			look.Bold = font.IsBold;
			look.Italic = font.IsItalic;
			look.FontName = font.FontName;
			look.Underline = font.Underline != FontUnderlineType.None;
			look.Strike = font.IsStrikeout;
			look.Height = (int)Math.Round(font.FontHeightInPoints);
			look.FontColor = ToRgb(font.Color);
			look.Pattern = style.FillPattern == FillPattern.SolidForeground ? EXLPattern.Solid : EXLPattern.None;
			look.BG = look.Pattern == EXLPattern.Solid ? ToRgb(style.FillForegroundColor) : -1;
			look.FG = look.Pattern == EXLPattern.Solid ? ToRgb(style.FillBackgroundColor) : -1;
			return look;
		}
	}

	/// <summary>Everything a cell's style says, as the COM cell shows it.</summary>
	internal class CellLook
	{
		public bool Wrap, Bold, Italic, Underline, Strike;
		public string FontName;
		public int Height, FontColor, BG = -1, FG = -1;
		public EXLPattern Pattern;

		public string FontKey()
		{
			return string.Join("|", Bold, Italic, Underline, Strike, FontName, Height, FontColor);
		}

		public override string ToString()
		{
			return string.Join("|", FontKey(), Wrap, Pattern, BG, FG);
		}
	}

	internal class XLSSheet : ISheet, ICells, IColumns
	{
		private readonly XLSFile _file;
		internal readonly NSheet Sheet;

		public XLSSheet(XLSFile file, NSheet sheet)
		{
			_file = file;
			Sheet = sheet;
		}

		public string Name
		{
			get { return Sheet.SheetName; }
			set { _file.Book.SetSheetName(_file.Book.GetSheetIndex(Sheet), value); }
		}

		public ICells Cells { get { return this; } }
		public IColumns Columns { get { return this; } }

		public ICell Cell(int row, int column)
		{
			if(row < 1 || column < 1) throw new ArgumentOutOfRangeException(row < 1 ? "row" : "column");
			return new XLSCell(_file, this, row - 1, column - 1);
		}

		public int Count
		{
			get
			{
				int count;
				if(_file.ColumnCounts.TryGetValue(Sheet, out count)) return count;
				for(int r = Sheet.FirstRowNum; r <= Sheet.LastRowNum; r++)
				{
					IRow row = Sheet.GetRow(r);
					if(row != null) count = Math.Max(count, (int)row.LastCellNum);
				}
				_file.ColumnCounts[Sheet] = count;
				return count;
			}
		}

		public IColumn get_Column(int index)
		{
			return new XLSColumn(Sheet, index - 1);
		}
	}

	internal class XLSColumn : IColumn
	{
		private readonly NSheet _sheet;
		private readonly int _index;

		public XLSColumn(NSheet sheet, int index)
		{
			_sheet = sheet;
			_index = index;
		}

		public double Width
		{
			get { return _sheet.GetColumnWidth(_index) / 256.0; }
			set { _sheet.SetColumnWidth(_index, (int)Math.Round(value * 256)); }
		}
	}

	internal class XLSCell : ICell
	{
		private readonly XLSFile _file;
		private readonly XLSSheet _sheet;
		private readonly int _row, _col;

		public XLSCell(XLSFile file, XLSSheet sheet, int row, int col)
		{
			_file = file;
			_sheet = sheet;
			_row = row;
			_col = col;
		}

		private NCell Find()
		{
			IRow row = _sheet.Sheet.GetRow(_row);
			return row == null ? null : row.GetCell(_col);
		}

		private NCell Make()
		{
			IRow row = _sheet.Sheet.GetRow(_row) ?? _sheet.Sheet.CreateRow(_row);
			int count;
			if(_file.ColumnCounts.TryGetValue(_sheet.Sheet, out count) && count <= _col)
				_file.ColumnCounts[_sheet.Sheet] = _col + 1;
			return row.GetCell(_col) ?? row.CreateCell(_col);
		}

		public string ValueAsString
		{
			get
			{
				NCell c = Find();
				if(c == null) return "";
				CellType type = c.CellType == CellType.Formula ? c.CachedFormulaResultType : c.CellType;
				switch(type)
				{
					case CellType.String: return c.StringCellValue;
					case CellType.Numeric: return c.NumericCellValue.ToString();
					case CellType.Boolean: return c.BooleanCellValue.ToString();
					default: return "";
				}
			}
		}

		public object Value
		{
			get
			{
				NCell c = Find();
				if(c == null) return null;
				CellType type = c.CellType == CellType.Formula ? c.CachedFormulaResultType : c.CellType;
				switch(type)
				{
					case CellType.String: return c.StringCellValue;
					case CellType.Numeric: return c.NumericCellValue;
					case CellType.Boolean: return c.BooleanCellValue;
					default: return null;
				}
			}
			set
			{
				NCell c = Make();
				if(value == null) c.SetCellValue((string)null);
				else if(value is string) c.SetCellValue((string)value);
				else if(value is bool) c.SetCellValue((bool)value);
				else if(value is IConvertible) c.SetCellValue(Convert.ToDouble(value));
				else c.SetCellValue(value.ToString());
			}
		}

		private CellLook Look
		{
			get { return _file.GetLook(Find()); }
		}

		private void Change(Action<CellLook> change)
		{
			NCell c = Make();
			CellLook look = _file.GetLook(c);
			change(look);
			c.CellStyle = _file.GetStyle(look);
		}

		public bool Wrap { get { return Look.Wrap; } set { Change(l => l.Wrap = value); } }
		public bool FontBold { get { return Look.Bold; } set { Change(l => l.Bold = value); } }
		public bool FontItalic { get { return Look.Italic; } set { Change(l => l.Italic = value); } }
		public string FontName { get { return Look.FontName; } set { Change(l => l.FontName = value); } }
		public bool FontUnderline { get { return Look.Underline; } set { Change(l => l.Underline = value); } }
		public bool FontStrikeOut { get { return Look.Strike; } set { Change(l => l.Strike = value); } }
		public int FontHeight { get { return Look.Height; } set { Change(l => l.Height = value); } }
		public int FontColorRGB { get { return Look.FontColor; } set { Change(l => l.FontColor = value); } }
		public EXLPattern FillPattern { get { return Look.Pattern; } set { Change(l => l.Pattern = value); } }
		public int FillPatternBGColorRGB { get { return Look.BG; } set { Change(l => l.BG = value); } }
		public int FillPatternFGColorRGB { get { return Look.FG; } set { Change(l => l.FG = value); } }

		public EXLColorIndex FillPatternBGColorIndex
		{
			get { return ToColorIndex(Look.BG); }
			set { Change(l => l.BG = FromColorIndex(value)); }
		}

		public EXLColorIndex FillPatternFGColorIndex
		{
			get { return ToColorIndex(Look.FG); }
			set { Change(l => l.FG = FromColorIndex(value)); }
		}

		private int FromColorIndex(EXLColorIndex index)
		{
			if(index == EXLColorIndex.NoColor) return -1;
			return _file.ToRgb((short)((int)index + 7));
		}

		private EXLColorIndex ToColorIndex(int rgb)
		{
			if(rgb < 0) return EXLColorIndex.NoColor;
			HSSFPalette palette = _file.Book.GetCustomPalette();
			byte r = (byte)(rgb & 0xFF), g = (byte)((rgb >> 8) & 0xFF), b = (byte)((rgb >> 16) & 0xFF);
			int index = (palette.FindColor(r, g, b) ?? palette.FindSimilarColor(r, g, b)).Indexed - 7;
			return Enum.IsDefined(typeof(EXLColorIndex), index) ? (EXLColorIndex)index : EXLColorIndex.NoColor;
		}
	}
}
