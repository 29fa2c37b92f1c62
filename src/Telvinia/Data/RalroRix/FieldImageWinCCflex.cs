/*
 * Implements IImage for a field placeholder embedded in a document, sized by its Length rather
 * than by its content. Measuring and drawing both build a string of Length 'X' characters and
 * measure it in the field font, so a field takes as much room as that many characters. Tag and
 * Textlist fields are filled light blue and labelled "tag" or "textlist"; every other type gets
 * only a black outline. GetInformation returns either a one-line text description or a WinForms
 * Panel of label rows, which the static tooltip helpers build.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Telvinia.Data.RalroRix
{
	[Serializable]
	public class FieldImageWinCCflex : IImage
	{
		/// <summary>
		/// Shared instance with type Unknown, Length and DecimalPlaces -1, empty handle strings,
		/// and null handle type and XML text.
		/// </summary>
		public static FieldImageWinCCflex Empty = new FieldImageWinCCflex("", -1, -1, FieldType.Unknown, "", "", null, null);

		private int _length;

		private FieldType _type;

		public string XMLText { get; protected set; }

		private int _decplaces;

		private string _handle;

		private string _listtaghandle;

		/// <summary>
		/// Each instance creates its own 10-point Courier New font from the constants below; Clone
		/// hands this same Font object to the copy.
		/// </summary>
		private Font _font = new System.Drawing.Font(DEFAULT_FONT_NAME, DEFAULT_FONT_SIZE);

		/// <summary>
		/// ControlTag and FormatPattern are not constructor arguments and start out null.
		/// </summary>
		public FieldImageWinCCflex(string handle, int length, int decplaces, FieldType type, string datatype, string listtaghandle, string handletype, string XMLtext)
		{
			XMLText = XMLtext;
			_handle = handle;
			_length = length;
			_decplaces = decplaces;
			_type = type;
			_datatype = datatype;
			_listtaghandle = listtaghandle;
			_handletype = handletype;
		}
		#region IImage Members

		public const string DEFAULT_FONT_NAME = "Courier New";
		public const int DEFAULT_FONT_SIZE = 10;

		const string TAG_FORMATTER = "Handle: {0}, Datatype: {1}, Length {2}, Decimal places: {3}";
		public string Handle
		{
			get { return _handle; }
			set { _handle = value; }
		}

		public int Length
		{
			get { return _length; }
			set { _length = value; }
		}

		const string TEXTLIST_FORMATTER = "Handle {0}, ListTagHandle: {1}, Length {2}";
		public string ListTagHandle
		{
			get { return _listtaghandle; }
			set { _listtaghandle = value; }
		}

		public int DecimalPlaces
		{
			get { return _decplaces; }
			set { _decplaces = value; }
		}

		public FieldType Type
		{
			get { return _type; }
			set { _type = value; }
		}

		private string _handletype;
		public string HandleType
		{
			get{return _handletype;}
			set{_handletype = value;}
		}

		private string _controltag;
		public string ControlTag
		{
			get{return _controltag;}
			set{_controltag = value;}
		}

		private string _formatpattern;
		public string FormatPattern
		{
			get{return _formatpattern;}
			set{_formatpattern = value;}
		}

		private string _datatype;
		public string DataType
		{
			get{return _datatype;}
			set{_datatype = value;}
		}

		public System.Drawing.Font Font
		{
			get { return _font; }
			set { _font = value; }
		}

		/// <summary>
		/// This is true even for types for which GetInformation returns null.
		/// </summary>
		public bool HasInformation
		{
			get { return true; }
		}

		/// <summary>
		/// Text yields a string and Control yields a Panel, but only for Tag and Textlist fields.
		/// Path, Unknown and every other field type give null.
		/// </summary>
		public object GetInformation(ImageInformationType type)
		{
			switch (type)
			{
				case ImageInformationType.Text: 
					// For example, Handle "A\B", DataType "Int", Length 5 and DecimalPlaces 2
					// format as "Handle: A\B, Datatype: Int, Length 5, Decimal places: 2".
					if (Type == FieldType.Tag)
						return String.Format(TAG_FORMATTER, Handle, DataType, Length, DecimalPlaces);
					else if (Type == FieldType.Textlist)
						return String.Format(TEXTLIST_FORMATTER, Handle, ListTagHandle, Length);
					else
						return null;

				case ImageInformationType.Control: 
					if (Type == FieldType.Tag)
						return CreateTagTooltip(this);
					else if (Type == FieldType.Textlist)
						return CreateTextlistTooltip(this);
					else
						return null;

				default: return null;
			}
		}
		
		public System.Drawing.Size GetSize(Graphics g)
		{
			// Length must be zero or more, since PadLeft throws on a negative width. With Length 4
			// the text "XXXX" is measured and 3 is added to each dimension.
			string text = "".PadLeft(Length, 'X');
			Size size = Telvinia.Drawing.Text.GDI.GetTextSize(g,_font,text);
			size.Width += 3; size.Height += 3;
			
			return size;
		}

		/// <summary>
		/// Uses the same measurement and the same +3 as GetSize, so for the same Graphics and font
		/// the returned size equals GetSize's result.
		/// </summary>
		public Size DrawGDI(Graphics g, int x, int y, Rectangle clip)
		{
			Rectangle rect, crect;
			// The caller's clip is saved here and restored at the end, so the clip passed in only
			// affects this field's drawing.
			RectangleF oldclip = g.ClipBounds;
			g.SetClip(clip);

			string text = "".PadLeft(Length,'X');
			Size size = Telvinia.Drawing.Text.GDI.GetTextSize(g, _font, text);
			// The box is offset one pixel right and down and is one pixel shorter than the text.
			// The label is then drawn clipped to crect, the visible part of the box.
			rect = new Rectangle(x+1,y+1, size.Width, size.Height-1);
			crect = Rectangle.Intersect(rect, clip);

			switch(Type)
			{
				case FieldType.Tag: 
					g.FillRectangle(Brushes.AliceBlue, rect);
					Telvinia.Drawing.Text.GDI.DrawString("tag", g, _font, Color.Black, Color.AliceBlue, x + 2, y + 1, crect);
					break;
				case FieldType.Textlist:
					g.FillRectangle(Brushes.AliceBlue, rect);
					Telvinia.Drawing.Text.GDI.DrawString("textlist", g, _font, Color.Black, Color.AliceBlue, x + 2, y + 1, crect);
					break;
				default: break;
			}
			g.DrawRectangle(Pens.Black, rect);
			g.SetClip(oldclip);

			return new Size(size.Width + 3, size.Height + 3);
		}

		/// <summary>
		/// Measures with GDI+ MeasureString rather than the GDI helper, so its size can differ from
		/// GetSize. The float size is truncated: a width of 52.7 becomes 52, and 55 is returned.
		/// </summary>
		public Size Draw(Graphics g, int x, int y, Rectangle clip)
		{
			Rectangle rect;
			// Reading Graphics.Clip gives a new Region object, so it is disposed once it has been
			// assigned back.
			Region oldclip = g.Clip;
			g.SetClip(clip);

			string text = "".PadLeft(Length,'X');
			SizeF size = g.MeasureString(text,_font);
			rect = new Rectangle(x+1,y+1,(int)size.Width,(int)size.Height-1);

			switch(Type)
			{
				case FieldType.Tag: 
					g.FillRectangle(Brushes.AliceBlue, rect);
					g.DrawString("tag",_font,Brushes.Black, new RectangleF(x+2, y+1,rect.Width,rect.Height));
					break;
				case FieldType.Textlist:
					g.FillRectangle(Brushes.AliceBlue, rect);
					g.DrawString("textlist",_font,Brushes.Black, new RectangleF(x+2, y+1,rect.Width,rect.Height));
					break;
				default: break;
			}

			g.DrawRectangle(Pens.Black, rect);
			g.Clip = oldclip;
			oldclip.Dispose();

			return new Size((int)size.Width+3, (int)size.Height+3);
		}

		/// <summary>
		/// Copies the constructor values and shares the Font. ControlTag and FormatPattern are not
		/// copied, so they are null in the clone.
		/// </summary>
		public virtual object Clone()
		{
			return new FieldImageWinCCflex(Handle,Length,DecimalPlaces,Type,DataType,ListTagHandle,HandleType,XMLText) { Font = _font };
		}

		#endregion

		/// <summary>
		/// Builds one tooltip row at height y: a 70-pixel left-aligned caption, then a 100-pixel
		/// right-aligned value starting at the caption's right edge (x 70). Both labels are 13
		/// pixels high.
		/// </summary>
		static Label[] _CreateLabels(string text1, string text2, int y)
		{
			Label[] labs = new Label[]{ new Label(), new Label()};

			labs[0].Text = text1; labs[1].Text = text2;
			labs[0].TextAlign = ContentAlignment.MiddleLeft; labs[1].TextAlign = ContentAlignment.MiddleRight;
			labs[0].Size = new Size(70, 13); labs[1].Size = new Size(100, 13);
			labs[0].Location = new Point(0,y); labs[1].Location = new Point(labs[0].Right, y);
			labs[0].ForeColor = SystemColors.InfoText; labs[1].ForeColor = SystemColors.InfoText;

			return labs;
		}

		/// <summary>
		/// Shows only the text after the last backslash of Handle: "A\B\C" gives "C", and a handle
		/// with no backslash is shown whole.
		/// </summary>
		public static Panel CreateTagTooltip(FieldImageWinCCflex image)
		{
			Panel panel = new Panel();
			string[] parts = image.Handle.Split('\\');
			Label[] handle = _CreateLabels("Tag", parts[parts.Length - 1], 2),
				dtype = _CreateLabels("Data Type", image.DataType, 17),
				length = _CreateLabels("Length", image.Length.ToString(), 32),
				dplace = _CreateLabels("Dec. Places", image.DecimalPlaces.ToString(), 47);

			panel.Controls.AddRange(handle);
			panel.Controls.AddRange(dtype);
			panel.Controls.AddRange(length);
			panel.Controls.AddRange(dplace);

			// There are four rows at y 2, 17, 32 and 47; the last ends at 60, which fits the
			// 64-pixel height.
			panel.Size = new System.Drawing.Size(172, 64);

			return panel;
		}

		public static Panel CreateTextlistTooltip(FieldImageWinCCflex image)
		{
			Panel panel = new System.Windows.Forms.Panel();
			string[] parts = image.Handle.Split('\\');
			Label[] handle = _CreateLabels("Tag", parts[parts.Length - 1], 2),
				listtag, length;

			// ListTagHandle is shortened the same way, to the text after its last backslash.
			parts = image.ListTagHandle.Split('\\');
			listtag = _CreateLabels("List Tag", parts[parts.Length - 1], 17);

			length = _CreateLabels("Length", image.Length.ToString(), 32);

			panel.Controls.AddRange(handle);
			panel.Controls.AddRange(listtag);
			panel.Controls.AddRange(length);
			// There are three rows, ending at 32 + 13 = 45, which fits the 49-pixel height.
			panel.Size = new System.Drawing.Size(172, 49);

			return panel;
		}
	}
}
