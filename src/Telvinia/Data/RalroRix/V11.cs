/*
 * Reads and writes the TIAV11 text format. This is XML in which b, i, u and blink elements mark
 * formatting and field elements mark tag or text-list placeholders. TextParserTIAV11.ParseData
 * walks the XML with an XmlTextReader. It appends text and FieldImageTIAV11 images to a new
 * Document at a running position, _pos, and collects format ranges in _formats, which it hands to
 * the document at the end. GetData does the reverse: it walks the document text one character at a
 * time and writes XML under a text root, with fields where image positions fall and format
 * elements opened and closed where format ranges start and end. FieldImageTIAV11 draws a field as
 * a boxed label and builds its tooltip panels.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Xml;
using System;

namespace Telvinia.Data.RalroRix {
	/// <summary>
	/// Inline image for a placeholder field. Name, Length, Type and RefIndex match the name,
	/// length, type and ref attributes of a field element.
	/// </summary>
	[Serializable]
	public class FieldImageTIAV11 : IImage, ICloneable {
		#region CONSTANTS

		/// <summary>
		/// Width in characters that Length reports when the stored length is negative.
		/// </summary>
		public const int DEFAUTL_LENGTH = 8;

		#endregion

		#region Felder

		/// <summary>
		/// Shared instance with an empty name, length and ref of -1, and Unknown type; its Length
		/// reads as 8.
		/// </summary>
		public static FieldImageTIAV11 Empty = new FieldImageTIAV11("", -1, FieldType.Unknown, -1);

		public const string DEFAULT_FONT_NAME = "Courier New";
		public const int DEFAULT_FONT_SIZE = 10;

		/// <summary>
		/// Description strings returned for ImageInformationType.Text, filled with Name, Length and
		/// RefIndex.
		/// </summary>
		private const string VARIABLE_FORMATTER = "Variable: {0}, Length: {1}, Ref: {2}";
		private const string TEXTLIST_FORMATTER = "Textlist: {0}, Length: {1}, Ref: {2}";

		private string _name;
		private FieldType _type;
		private int _length;
		private int _ref;

		/// <summary>
		/// Each instance creates its own Courier New 10 font; _CreateImage replaces it with one
		/// sized like the parser's default font.
		/// </summary>
		private Font _font = new Font(DEFAULT_FONT_NAME, DEFAULT_FONT_SIZE);

		#endregion

		#region Konstruktoren

		public FieldImageTIAV11(string name, int length, FieldType type, int refindex) {
			this._name = name;
			this._length = length;
			this._type = type;
			this._ref = refindex;
		}

		#endregion

		#region Eigenschaften

		public string Name {
			get { return this._name; }
			set { this._name = value; }
		}

		public int Length {
			// A negative stored length reads as DEFAUTL_LENGTH. So the -1 that _CreateImage keeps
			// when the length attribute is missing gives a field 8 characters wide.
			get { return this._length >= 0 ? this._length : DEFAUTL_LENGTH; }
			set { this._length = value; }
		}

		public FieldType Type {
			get { return this._type; }
			set { this._type = value; }
		}

		public int RefIndex {
			get { return this._ref; }
			set { this._ref = value; }
		}

		public Font Font {
			get { return this._font; }
			set { this._font = value; }
		}

		#endregion

		#region IImage Members

		public bool HasInformation {
			get { return true; }
		}

		/// <summary>
		/// Text returns a description string and Control returns a tooltip panel, each chosen by
		/// Type. An Unknown type, or any other information type, returns null. For example, a Tag
		/// named Speed with length 5 and ref 2 gives "Variable: Speed, Length: 5, Ref: 2".
		/// </summary>
		public object GetInformation(ImageInformationType type) {
			switch (type) {
				case ImageInformationType.Text:
					if (this.Type == FieldType.Tag)
						return String.Format(VARIABLE_FORMATTER, this.Name, this.Length, this.RefIndex);
					else if (this.Type == FieldType.Textlist)
						return String.Format(TEXTLIST_FORMATTER, this.Name, this.Length, this.RefIndex);
					else
						return null;
				case ImageInformationType.Control:
					if (this.Type == FieldType.Tag)
						return CreateTagTooltip(this);
					else if (this.Type == FieldType.Textlist)
						return CreateTextlistTooltip(this);
					else
						return null;
			}

			return null;
		}

		/// <summary>
		/// Measures a run of Length 'X' characters in the field font with the same GDI helper
		/// DrawGDI uses, then adds 3 pixels each way for the border and padding. The result matches
		/// the size DrawGDI returns.
		/// </summary>
		public Size GetSize(Graphics g) {
			String text = "".PadLeft(this.Length, 'X');

			Size size = Telvinia.Drawing.Text.GDI.GetTextSize(g, this._font, text);
			size.Width += 3;
			size.Height += 3;

			return size;
		}

		/// <summary>
		/// Saves the current clip bounds and clips to clip. It then fills a box the size of Length
		/// 'X' characters, offset one pixel inward, writes "tag" or "textlist" in it, outlines it
		/// and restores the saved clip. Unknown fields get only the outline.
		/// </summary>
		public Size DrawGDI(Graphics g, int x, int y, Rectangle clip) {

			RectangleF clipreg = g.ClipBounds;
			g.SetClip(clip);

			// draw text
			String text = "".PadLeft(this.Length, 'X');
			Size s = Telvinia.Drawing.Text.GDI.GetTextSize(g, this._font, text);
			Rectangle rect = new Rectangle(x + 1, y + 1, s.Width, s.Height - 1);
			// The label text is limited to the part of the box inside clip.
			Rectangle textrect = Rectangle.Intersect(rect, clip);

			switch (this.Type) {
				case FieldType.Tag:
					g.FillRectangle(Brushes.AliceBlue, rect);
					Telvinia.Drawing.Text.GDI.DrawString("tag", g, this._font, Color.Black, Color.AliceBlue, x + 2, y + 1, textrect);
					break;
				case FieldType.Textlist:
					g.FillRectangle(Brushes.AliceBlue, rect);
					Telvinia.Drawing.Text.GDI.DrawString("textlist", g, this._font, Color.Black, Color.AliceBlue, x + 2, y + 1, textrect);
					break;
			}

			// draw border
			g.DrawRectangle(Pens.Black, rect);

			g.SetClip(clipreg);
			return new Size(s.Width + 3, s.Height + 3);
		}

		/// <summary>
		/// Same layout as DrawGDI, but measured and drawn with Graphics.MeasureString and
		/// DrawString instead of the GDI helper. The previous clip is kept as a Region and set back
		/// at the end.
		/// </summary>
		public Size Draw(Graphics g, int x, int y, Rectangle clip) {
			Rectangle rect;

			Region clipreg = g.Clip;
			g.SetClip(clip);

			// draw text
			String text = "".PadLeft(this.Length, 'X');
			SizeF size = g.MeasureString(text, this._font);
			rect = new Rectangle(x + 1, y + 1, (int) size.Width, (int) size.Height - 1);

			switch (this.Type) {
				case FieldType.Tag:
					g.FillRectangle(Brushes.AliceBlue, rect);
					g.DrawString("tag", this._font, Brushes.Black, new RectangleF(x + 2, y + 1, rect.Width, rect.Height));
					break;
				case FieldType.Textlist:
					g.FillRectangle(Brushes.AliceBlue, rect);
					g.DrawString("textlist", this._font, Brushes.Black, new RectangleF(x + 2, y + 1, rect.Width, rect.Height));
					break;
			}

			// draw border
			g.DrawRectangle(Pens.Black, rect);

			g.Clip = clipreg;
			clipreg.Dispose();
			return new Size((int) size.Width + 3, (int) size.Height + 3);
		}

		#endregion

		#region IImageBase Members

		/// <summary>
		/// The clone gets the same values and shares the same Font object. Length is copied through
		/// its property, so a stored -1 becomes 8 in the clone.
		/// </summary>
		public virtual object Clone() {
			return new FieldImageTIAV11(this.Name, this.Length, this.Type, this.RefIndex) { Font = this._font };
		}

		#endregion

		#region Statische Private Methoden

		/// <summary>
		/// One tooltip row at height y: a 70-pixel caption aligned left and, right beside it, a
		/// 100-pixel value aligned right, both in the tooltip text color.
		/// </summary>
		private static System.Windows.Forms.Label[] _CreateLabels(String text1, String text2, int y) {
			System.Windows.Forms.Label[] labels = new System.Windows.Forms.Label[] {
				                                                                       new
				                                                                       System.Windows.Forms.Label(),
				                                                                       new
				                                                                       System.Windows.Forms.Label()
				                                                                       	};
			labels[0].Text = text1;
			labels[1].Text = text2;

			labels[0].TextAlign = ContentAlignment.MiddleLeft;
			labels[1].TextAlign = ContentAlignment.MiddleRight;

			labels[0].Size = new Size(70, 13);
			labels[1].Size = new Size(100, 13);

			labels[0].Location = new Point(0, y);
			labels[1].Location = new Point(labels[0].Right, y);

			labels[0].ForeColor = SystemColors.InfoText;
			labels[1].ForeColor = SystemColors.InfoText;

			return labels;
		}

		#endregion

		#region Statische Methoden

		/// <summary>
		/// Three rows at y 2, 17 and 32, each 13 pixels high, holding the name, length and ref, in
		/// a panel 172 by 49.
		/// </summary>
		public static System.Windows.Forms.Panel CreateTagTooltip(FieldImageTIAV11 image) {
			System.Windows.Forms.Panel panel = new System.Windows.Forms.Panel();

			System.Windows.Forms.Label[] labelsvariable = _CreateLabels("Variable", image.Name, 2);
			System.Windows.Forms.Label[] labelslength = _CreateLabels("Length", image.Length.ToString(), 17);
			System.Windows.Forms.Label[] labelsref = _CreateLabels("Ref", image.RefIndex.ToString(), 32);

			panel.Controls.AddRange(labelsvariable);
			panel.Controls.AddRange(labelslength);
			panel.Controls.AddRange(labelsref);

			panel.Size = new Size(172, 49);

			return panel;
		}

		/// <summary>
		/// Same layout as CreateTagTooltip, with "Textlist" as the first caption.
		/// </summary>
		public static System.Windows.Forms.Panel CreateTextlistTooltip(FieldImageTIAV11 image) {
			System.Windows.Forms.Panel panel = new System.Windows.Forms.Panel();

			System.Windows.Forms.Label[] labelstextlist = _CreateLabels("Textlist", image.Name, 2);
			System.Windows.Forms.Label[] labelslength = _CreateLabels("Length", image.Length.ToString(), 17);
			System.Windows.Forms.Label[] labelsref = _CreateLabels("Ref", image.RefIndex.ToString(), 32);

			panel.Controls.AddRange(labelstextlist);
			panel.Controls.AddRange(labelslength);
			panel.Controls.AddRange(labelsref);

			panel.Size = new Size(172, 49);

			return panel;
		}

		#endregion
	}

	/// <summary>
	/// Carries the document, event type and start and end positions of a change; the positions are
	/// kept as passed, not copied.
	/// </summary>
	public class DocumentEventArgs : EventArgs {
		#region Felder

		private IDocument _document;
		private DocumentEventType _type;
		private IPosition _start;
		private IPosition _end;

		#endregion

		#region Konstruktoren

		public DocumentEventArgs(IDocument document, DocumentEventType type, IPosition start, IPosition end) {
			this._document = document;
			this._type = type;
			this._start = start;
			this._end = end;
		}

		#endregion

		#region Eigenschaften

		public IDocument Document {
			get { return this._document; }
		}

		public DocumentEventType Type {
			get { return this._type; }
		}

		public IPosition Start {
			get { return this._start; }
		}

		public IPosition End {
			get { return this._end; }
		}

		#endregion

		#region Methoden

		public override string ToString() {
			return String.Format(@"[DocumentEventArgs: Document = {0}, Start = {1}, End = {2}]", this.Document, this.Start,
			                     this.End);
		}

		#endregion
	}

	/// <summary>
	/// Parser for TIAV11 markup. The parse state lives in instance fields (_pos, _formats,
	/// _cur_seg, _cur_fmt, _fmtdepth) and is shared by the private methods during one ParseData
	/// call. ParseData resets it with _Clear once it finishes.
	/// </summary>
	public class TextParserTIAV11 : TextParserBase {
		#region CONSTANTS

		/// <summary>
		/// Names of the formatting elements. b, i and u add a font style, and blink changes the
		/// background instead.
		/// </summary>
		private const string BOLD = "b";
		private const string BLINK = "blink";
		private const string UNDERLINE = "u";
		private const string ITALIC = "i";

		#endregion

		#region CONSTANTS

		private const String FIELD = "field";

		#endregion

		#region Felder

		/// <summary>
		/// Background given to text inside blink. On output, _GetFontStyle recognises blink only by
		/// a background equal to this color.
		/// </summary>
		public static Color FLASHCOLOR = Color.Yellow;

		/// <summary>
		/// Finished format ranges, keyed by the selection they cover, in text offsets that leave
		/// out line-break characters.
		/// </summary>
		private Dictionary<GeneralSelection, FormatInformation> _formats = new Dictionary<GeneralSelection, FormatInformation>();
		/// <summary>
		/// Flags of the format elements currently open in the XML writer, in the order they were
		/// opened; GetData uses it.
		/// </summary>
		private Queue<FontStyle> _formatqueue = new Queue<FontStyle>();
		private IPosition _pos;

		/// <summary>
		/// Range of the format being built. It starts empty and is grown by _CreateContent as text
		/// arrives.
		/// </summary>
		private GeneralSelection _cur_seg;
		private FormatInformation _cur_fmt;
		/// <summary>
		/// Number of formatting elements open at the current point of the parse.
		/// </summary>
		private int _fmtdepth;

		#endregion

		#region Methoden

		public void _Clear() {
			this._pos = null;
			this._formats.Clear();
			this._cur_fmt = null;
			this._cur_seg = null;
			this._fmtdepth = 0;
		}

		/// <summary>
		/// True for b, i, u and blink, compared without regard to case.
		/// </summary>
		private bool _IsFormatting(string name) {
			switch (name.ToLowerInvariant()) {
				case BOLD:
				case ITALIC:
				case UNDERLINE:
				case BLINK:
					return true;
			}

			return false;
		}

		/// <summary>
		/// Drops ranges of length zero, such as the empty range left between two closing tags. It
		/// then copies the remaining keys and values into parallel arrays for doc.SetFormats; a
		/// Dictionary's Keys and Values enumerate in matching order.
		/// </summary>
		private void _SetFormats(IDocument doc) {
			List<GeneralSelection> unused = new List<GeneralSelection>();

			foreach (var key in this._formats.Keys) {
				if (key.Length == 0)
					unused.Add(key);
			}

			GeneralSelection[] keys = new GeneralSelection[this._formats.Count - unused.Count];
			FormatInformation[] vals = new FormatInformation[this._formats.Count - unused.Count];

			foreach (var key in unused)
				this._formats.Remove(key);

			this._formats.Keys.CopyTo(keys, 0);
			this._formats.Values.CopyTo(vals, 0);
			doc.SetFormats(keys, vals);
		}

		/// <summary>
		/// Handles an opening formatting element. If a format is in progress and its range is not
		/// empty, that range is stored, and an empty range is started at its end with a cloned
		/// format. The new style is the current one plus the element's bold, italic or underline
		/// flag, or FLASHCOLOR as background for blink. For example, in
		/// &lt;b&gt;ab&lt;i&gt;c&lt;/i&gt;&lt;/b&gt;, &lt;b&gt; starts a bold range at 0, and
		/// &lt;i&gt; stores bold 0..2 and continues at 2 as bold italic.
		/// </summary>
		private void _StartFormatInfo(string name, IDocument doc) {
			Font newfont = this._def_font;
			Color newfgcol = this._def_fg_color;
			Color newbgcol = this._def_bg_color;

			if (this._cur_fmt != null) {
				if (this._cur_seg != null && this._cur_seg.Length != 0) {
					this._formats.Add(this._cur_seg, this._cur_fmt);
					this._cur_seg =
						SelectionFactory.CreateFromStartAndStop(this._cur_seg.Stop, this._cur_seg.Stop, -1);
					this._cur_fmt = (FormatInformation)this._cur_fmt.Clone();
				}

				newfont = this._cur_fmt.Font;
				newbgcol = this._cur_fmt.BgColor;
				newfgcol = this._cur_fmt.FgColor;
			}

			this._fmtdepth++;

			switch (name) {
				case BOLD:
					newfont = new Font(newfont, FontStyle.Bold | newfont.Style);
					break;
				case ITALIC:
					newfont = new Font(newfont, FontStyle.Italic | newfont.Style);
					break;
				case UNDERLINE:
					newfont = new Font(newfont, FontStyle.Underline | newfont.Style);
					break;
				case BLINK:
					newbgcol = FLASHCOLOR;
					break;
			}

			if (this._cur_fmt == null) {
				this._cur_fmt = new FormatInformation(newfont, newfgcol, newbgcol);
				// The start offset leaves out line-break characters, matching how _CreateContent
				// grows the length.
				this._cur_seg = SelectionFactory.CreateFromOffsetAndLength(doc.GetTextOffsetWONLCR(this._pos), 0, -1);
			}
			else {
				this._cur_fmt.Font = newfont;
				this._cur_fmt.BgColor = newbgcol;
			}
		}

		/// <summary>
		/// Runs for every end tag and stores the current range, even an empty one. At depth zero it
		/// stops tracking. Otherwise it starts an empty range at the end with a cloned format,
		/// minus the flag of the closed element, or with the default background after blink. In the
		/// example, &lt;/i&gt; stores bold italic 2..3 and bold continues from 3.
		/// </summary>
		private void _EndFormatInfo(string name) {
			if (this._cur_fmt != null) {
				this._formats.Add(this._cur_seg, this._cur_fmt);

				this._fmtdepth--;

				// create clean formatinformation if needed
				if (this._fmtdepth == 0) {
					this._cur_seg = null;
					this._cur_fmt = null;
				}
				else { // or use pending information and modify it dependent on format
					this._cur_seg = SelectionFactory.CreateFromOffsetAndLength(this._cur_seg.Stop, 0, -1);
					this._cur_fmt = (FormatInformation)this._cur_fmt.Clone();

					Font newfont = this._cur_fmt.Font;

					switch (name) {
						case BOLD:
							newfont = new Font(newfont, newfont.Style & ~FontStyle.Bold);
							break;
						case ITALIC:
							newfont = new Font(newfont, newfont.Style & ~FontStyle.Italic);
							break;
						case UNDERLINE:
							newfont = new Font(newfont, newfont.Style & ~FontStyle.Underline);
							break;
						case BLINK:
							this._cur_fmt.BgColor = this._def_bg_color;
							break;
					}

					this._cur_fmt.Font = newfont;
				}
			}
		}

		/// <summary>
		/// Reads the ref, type, name and length attributes. Missing ones leave ref and length at
		/// -1, name empty and type Unknown, and type values other than Variable and Textliste also
		/// stay Unknown. XmlConvert throws FormatException on a non-numeric ref or length, which
		/// ParseData catches. The image takes one column, so _pos moves by one.
		/// </summary>
		private void _CreateImage(XmlTextReader reader, IDocument doc) {
			FieldType type = FieldType.Unknown;
			int refindex = -1;
			int length = -1;
			string name = "";

			if (reader.MoveToAttribute("ref"))
				refindex = XmlConvert.ToInt32(reader.Value);

			if (reader.MoveToAttribute("type")) {
				switch (reader.Value) {
					case "Variable":
						type = FieldType.Tag;
						break;
					case "Textliste":
						type = FieldType.Textlist;
						break;
				}
			}

			if (reader.MoveToAttribute("name"))
				name = reader.Value;

			if (reader.MoveToAttribute("length"))
				length = XmlConvert.ToInt32(reader.Value);

			var img = new FieldImageTIAV11(name, length, type, refindex);
			img.Font = new Font(FieldImageTIAV11.DEFAULT_FONT_NAME, this._def_font.Size);
			doc.Insert(this._pos, img);
			this._pos.Column++;
		}


		/// <summary>
		/// Writes the attributes in the order ref, type, name, length. Type is left out for Unknown
		/// fields, and length goes through the Length property, so a stored -1 is written as 8.
		/// </summary>
		private void _WriteImage(XmlWriter writer, FieldImageTIAV11 image) {
			writer.WriteStartElement(FIELD);
			writer.WriteAttributeString("ref", XmlConvert.ToString(image.RefIndex));

			switch (image.Type) {
				case FieldType.Tag:
					writer.WriteAttributeString("type", "Variable");
					break;
				case FieldType.Textlist:
					writer.WriteAttributeString("type", "Textliste");
					break;
			}

			writer.WriteAttributeString("name", image.Name);
			writer.WriteAttributeString("length", XmlConvert.ToString(image.Length));
			writer.WriteEndElement();
		}

		/// <summary>
		/// &amp; binds tighter than ^, so start is (new &amp; last) ^ new, the flags in newstyle
		/// that laststyle lacks. With new Bold|Italic and last Bold, only i is opened. Elements
		/// open in the order b, i, u, blink, and Strikeout stands for blink.
		/// </summary>
		private void _StartXmlFormat(XmlTextWriter writer, FontStyle newstyle, FontStyle laststyle) {
			FontStyle start = newstyle & laststyle ^ newstyle;

			if ((start & FontStyle.Bold) == FontStyle.Bold) {
				writer.WriteStartElement(BOLD);
				this._formatqueue.Enqueue(FontStyle.Bold);
			}

			if ((start & FontStyle.Italic) == FontStyle.Italic) {
				writer.WriteStartElement(ITALIC);
				this._formatqueue.Enqueue(FontStyle.Italic);
			}

			if ((start & FontStyle.Underline) == FontStyle.Underline) {
				writer.WriteStartElement(UNDERLINE);
				this._formatqueue.Enqueue(FontStyle.Underline);
			}

			if ((start & FontStyle.Strikeout) == FontStyle.Strikeout) {
				writer.WriteStartElement(BLINK);
				this._formatqueue.Enqueue(FontStyle.Strikeout);
			}
		}

		/// <summary>
		/// end is (last &amp; new) ^ last, the flags being dropped. Elements close innermost first:
		/// blink, u, i, b. If both styles are equal, or if an element other than the last one
		/// opened is not in newstyle, every flag in laststyle is closed instead, because XML must
		/// close elements in reverse order of opening. The method returns laststyle ^ end, the
		/// flags still open.
		/// </summary>
		private FontStyle _EndXmlFormat(XmlTextWriter writer, FontStyle newstyle, FontStyle laststyle) {
			FontStyle end = laststyle & newstyle ^ laststyle;

			if ((laststyle ^ newstyle) == 0)
				end = laststyle;

			// Rebuilds the queue in the same order while checking every entry except the most
			// recently opened one.
			if (this._formatqueue.Count > 0) {
				Queue<FontStyle> queue = new Queue<FontStyle>();

				while (this._formatqueue.Count > 1) {
					FontStyle last = this._formatqueue.Dequeue();

					if ((newstyle & last) != last)
						end = laststyle;

					queue.Enqueue(last);
				}

				queue.Enqueue(this._formatqueue.Dequeue());

				this._formatqueue = queue;
			}

			if ((end & FontStyle.Strikeout) == FontStyle.Strikeout) {
				writer.WriteFullEndElement();
				this._formatqueue.Dequeue();
			}

			if ((end & FontStyle.Underline) == FontStyle.Underline) {
				writer.WriteFullEndElement();
				this._formatqueue.Dequeue();
			}
			if ((end & FontStyle.Italic) == FontStyle.Italic) {
				writer.WriteFullEndElement();
				this._formatqueue.Dequeue();
			}

			if ((end & FontStyle.Bold) == FontStyle.Bold) {
				writer.WriteFullEndElement();
				this._formatqueue.Dequeue();
			}

			return laststyle ^ end;
		}

		/// <summary>
		/// The font style of a format, with Strikeout added as the marker for blink when the
		/// background is FLASHCOLOR.
		/// </summary>
		private FontStyle _GetFontStyle(FormatInformation fmt) {
			FontStyle style = fmt.Font.Style;

			if (fmt.BgColor == FLASHCOLOR)
				style |= FontStyle.Strikeout;

			return style;
		}

		/// <summary>
		/// Called with the output offset of the next character. When current ends at offset, it
		/// moves to the next format: if that one starts here, the old style is switched to the new;
		/// if none is left, everything is closed and current becomes null; otherwise the old
		/// range's flags are closed. When current starts at offset, its flags are opened. It
		/// returns the style now open, and GetData passes that back in as last.
		/// </summary>
		private FontStyle _SetXmlFormats(XmlTextWriter writer, int offset, FormatInformation[] formats, ref int pos, ref FormatInformation current, FontStyle last) {
			FontStyle newstyle = FontStyle.Regular;

			if (current != null) {
				newstyle = this._GetFontStyle(current);

				if (current.Start + current.Length == offset) {
					if (pos < formats.Length - 1) {
						current = formats[++pos];

						if (current.Start == offset) {
							newstyle = this._GetFontStyle(current);
						}
					}
					else {
						current = null;
						this._EndXmlFormat(writer, FontStyle.Regular, last);

						return FontStyle.Regular;
					}

					if (current != null && current.Start == offset) {
						last = this._EndXmlFormat(writer, newstyle, last);
						this._StartXmlFormat(writer, newstyle, last);
						last = newstyle;
					}
					else {
						this._EndXmlFormat(writer, newstyle, last);
						last = last & ~newstyle;
					}
				}
				else if (current.Start == offset) {
					this._StartXmlFormat(writer, newstyle, last);
					last = last | newstyle;
				}
			}
			return last;
		}

		/// <summary>
		/// Formatting elements open a format and field elements insert an image. Text and
		/// whitespace are appended at _pos, and every end element goes to _EndFormatInfo.
		/// </summary>
		private void _CreateContent(XmlTextReader reader, IDocument doc) {
			while (reader.Read()) {
				switch (reader.NodeType) {
					case XmlNodeType.Element:
						if (reader.Value.ToString() != "")
							Console.Write("gefunden");
						if (this._IsFormatting(reader.Name))
							this._StartFormatInfo(reader.Name, doc);
						else if (reader.Name == FIELD)
							this._CreateImage(reader, doc);
						break;
					case XmlNodeType.Text:
					case XmlNodeType.Whitespace: {
						int before = doc.LineCount;

						doc.Insert(this._pos, reader.Value);

						// Parsing only appends, so after a multi-line insert _pos moves to the end
						// of the last line. The range grows by the text length less one NewLine
						// per added line. With a two-character NewLine, "ab\r\ncd" adds one line,
						// so the range grows by 6 - 2 = 4.
						if (doc.LineCount != before) {
							this._pos.Line = doc.LineCount - 1;
							this._pos.Column = doc.GetLineLength(this._pos.Line);

							if (this._cur_seg != null)
								this._cur_seg.Length += reader.Value.Length - Environment.NewLine.Length * (doc.LineCount - before);
						}
						else {
							this._pos.Column += reader.Value.Length;
							if (this._cur_seg != null)
								this._cur_seg.Length += reader.Value.Length;
						}
						break;
					}
					case XmlNodeType.EndElement:
						this._EndFormatInfo(reader.Name);
						break;
				}
			}
		}

		/// <summary>
		/// Documents of another content type are returned as plain text. Otherwise charcounter
		/// tracks the output offset, which counts line-break characters. Before each character, the
		/// method writes any fields positioned at that offset, and _SetXmlFormats opens or closes
		/// format elements.
		/// </summary>
		public override string GetData(IDocument content) {
			StringBuilder builder;
			StringWriter writer;
			XmlTextWriter xmlwriter;

			if (content.ContentType != Telvinia.TE.Components.TEContentTypes.TIAV11)
				return content.GetText();
			// rebuild xml

			builder = new StringBuilder();
			writer = new StringWriter(builder);
			xmlwriter = new XmlTextWriter(writer);

			string text = content.GetText();
			FormatInformation[] formatlist = content.Formats;
			FormatInformation formatting = null;

			if (formatlist.Length != 0)
				formatting = formatlist[0];

			int currentformat = 0;

			IPosition[] imagelist = content.GetImagePositions();

			int imagepos = 0;

			IPosition position = null;

			int pos = 0;

			if (imagelist.Length != 0) {
				position = imagelist[imagepos];
				pos = content.GetTextOffsetWONLCR(position) + position.Line * Environment.NewLine.Length;
			}

			int charcounter = 0;
			FontStyle next;
			next = FontStyle.Regular;
			xmlwriter.WriteStartElement("text");

			for (int i = 0; i < text.Length; i++) {

				if (position != null && pos == charcounter) {
					// Writes every field that shares this offset. After the last image, position
					// becomes null and imagepos moves past the end, so the tail loop does not
					// write it again.
					while (pos == charcounter) {
						this._WriteImage(xmlwriter, (FieldImageTIAV11)content.GetImages(position, 1)[0].Image);
						if (imagepos < imagelist.Length - 1) {
							position = imagelist[++imagepos];
							pos = content.GetTextOffsetWONLCR(position) +
							      position.Line * Environment.NewLine.Length;
						}
						else {
							position = null;
							++imagepos;
							break;
						}
					}
				}

				// A line break is written one character at a time. Its format check runs after the
				// break, so a format starting on the new line opens after the break characters.
				if (text[i] == Environment.NewLine[0]) {
					int j;

					for (j = 0; j < Environment.NewLine.Length; j++) {
						if (text[i + j] != Environment.NewLine[j])
							break;
						xmlwriter.WriteString(text[i + j].ToString());
						charcounter++;
					}
					i += j - 1;

					next = this._SetXmlFormats(xmlwriter, charcounter, formatlist, ref currentformat, ref formatting, next);
				}
				else {
					next = this._SetXmlFormats(xmlwriter, charcounter, formatlist, ref currentformat, ref formatting, next);

					xmlwriter.WriteString(text[i].ToString());
					charcounter++;
				}

			}

			// Closes whatever format elements are still open after the last character.
			if (formatting != null)
				this._EndXmlFormat(xmlwriter, FontStyle.Regular, next);

			// Images whose offset the loop never reached, at or past the end of the text, are
			// written after the text.
			while (imagepos < imagelist.Length) {
				position = imagelist[imagepos++];
				this._WriteImage(xmlwriter, (FieldImageTIAV11)content.GetImages(position, 1)[0].Image);
			}

			xmlwriter.WriteFullEndElement();

			return builder.ToString();
		}

		/// <summary>
		/// Builds a new TIAV11 Document that uses the parser's default font and colors, with
		/// AcceptChanges false for the whole load. If the markup is not well-formed XML or a number
		/// attribute cannot be read, the document is cleared and the whole input is inserted as
		/// plain text.
		/// </summary>
		public override IDocument ParseData(string data) {
			if (data.Contains("field ref"))
				Console.WriteLine("gefunden field");
			IDocument doc = new Document(Telvinia.TE.Components.TEContentTypes.TIAV11);

			doc.DefaultFormat.Font = this._def_font;
			doc.DefaultFormat.BgColor = this._def_bg_color;
			doc.DefaultFormat.FgColor = this._def_fg_color;

			string content = data;

			// init undo stack
			doc.UndoStack.AcceptChanges = false;

			StringReader reader = new StringReader(content);
			XmlTextReader xmlreader = new XmlTextReader(reader);

			// Keeps whitespace nodes, so spaces and line breaks between elements become document
			// text.
			xmlreader.WhitespaceHandling = WhitespaceHandling.All;
			// With no resolver, external entities and DTDs are not fetched.
			xmlreader.XmlResolver = null;

			this._pos = PositionFactory.Create(0, 0);

			try {
				this._CreateContent(xmlreader, doc);
				this._SetFormats(doc);
			}
			catch (Exception e) when (e is XmlException || e is FormatException) {
				this._formats.Clear();
				doc.Clear();
				doc.Insert(0, 0, content);
			}
			doc.UndoStack.AcceptChanges = true;

			// Resets the parse state held in fields, so the next call starts fresh.
			this._Clear();

			return doc;
		}

		#endregion
	}

	/// <summary>
	/// Pairs an image with a selection flag; the one-argument constructor leaves Selected false.
	/// </summary>
	[Serializable]
	public class ImageEntry : IImageEntry, ICloneable {
		#region Fields

		private bool _selected;
		private IImage _image;

		#endregion Fields

		#region Constructors

		public ImageEntry(IImage image) {
			this._image = image;
		}

		public ImageEntry(bool selected, IImage image) {
			this._selected = selected;
			this._image = image;
		}

		#endregion

		#region Properties

		public IImage Image {
			get { return this._image; }
		}

		public bool Selected {
			get { return this._selected; }
			set { this._selected = value; }
		}

		#endregion

		#region Methods

		/// <summary>
		/// Clones the image through its own Clone and copies the flag into the new entry.
		/// </summary>
		public object Clone() {
			return new ImageEntry(null) {
				                            _image = (IImage)this._image.Clone(),
				                            _selected = this._selected
			                            };
		}
		#endregion
	}
}
