/*
 * Converts between a WinCC flexible XML text format and an IDocument in both directions. ParseData
 * walks the XML through _CreateContent, which inserts text at a running position, turns b/i/u/f
 * elements into format segments via _StartFormatInfo and _EndFormatInfo, and turns field elements
 * into inline images via _CreateImage. _SetFormats then hands the collected segments to the
 * document. GetData goes the other way: it walks the text character by character, writes images at
 * their offsets, opens and closes formatting elements as format spans begin and end, and appends
 * stored placeholders. The parse state fields are shared by these calls and are reset by _Clear
 * after each parse.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Drawing;
using System.Xml;
using System.IO;
using Telvinia.Drawing.Text;
using Telvinia.TE.Components;

namespace Telvinia.Data.RalroRix
{
	public class TextParserWinCCFlex : TextParserBase
	{
		/// <summary>
		/// Background colour that marks flashing text. The writer recognises flashing by comparing
		/// a format's background against it.
		/// </summary>
		public static Color FLASHCOLOR = Color.Yellow;
		
		/// <summary>
		/// Format segments collected while parsing, keyed by the selection each one covers.
		/// </summary>
		private Dictionary<GeneralSelection, FormatInformation> _formats = 
		  new Dictionary<GeneralSelection, FormatInformation>();
		
		/// <summary>
		/// Placeholder indexes read from placeholder fields. They are kept after parsing so GetData
		/// can write them back, and cleared at the start of each ParseData.
		/// </summary>
		private List<string> _placeholders = new List<string>();

		private const string BOLD = "b";
		private const string FLASHING = "f";
		private const string UNDERLINE = "u";
		private const string ITALIC = "i";
		private const string FIELD = "field";
		private const string TAG = "tag";
		private const string TEXTLIST = "textlist";
		private const string PLACEHOLDER = "placeholder";
		private const string ATTRTYPE = "type";
		private const string HANDLE = "handle";
		private const string LISTHANDLE = "textlisthandle";
		private const string LISTTAGHANDLE = "taghandle";
		private const string DECPLACES = "decimalplaces";
		private const string DATATYPE = "datatype";
		private const string LENGTH = "length";
		private const string INDEX = "index";
		private const string FORMATPATTERN = "formatpattern";
		private const string CONTROLTAG = "controltag";
		private const string HANDLETYPE = "handletype";

		public List<string> Placeholders{
			get{
				return _placeholders;
			}
		}
		
		/// <summary>
		/// Insertion point in the document being built. Each text node and each image advances it.
		/// </summary>
		private IPosition _pos;
		private GeneralSelection _cur_seg;
		private FormatInformation _cur_fmt;
		/// <summary>
		/// Formatting elements opened by the writer, one entry per open element, in opening order.
		/// </summary>
		private Queue<FontStyle> _formatqueue = new Queue<FontStyle>();
		/// <summary>
		/// Nesting depth of open formatting elements while parsing. When it drops to 0, the running
		/// format ends.
		/// </summary>
		private int _fmtdepth;
		
		/// <summary>
		/// Resets the parse state but leaves _placeholders intact.
		/// </summary>
		public void _Clear()
		{
			_pos = null;
			_formats.Clear();
			_cur_fmt = null;
			_cur_seg = null;
			_fmtdepth = 0;
		}
		
		/// <summary>
		/// Matching ignores case, and any other type name becomes FieldType.Unknown.
		/// </summary>
		private FieldType _GetFieldType(string type)
		{ 
			switch(type.ToLowerInvariant())
			{
				case TAG:
					return FieldType.Tag;
				case PLACEHOLDER:
					return FieldType.Placeholder;
				case TEXTLIST:
					return FieldType.Textlist;
			}
			return FieldType.Unknown;
		}

		private string _GetXmlTagType(FieldType type)
		{
			switch(type)
			{
				case FieldType.Tag:
					return TAG;
				case FieldType.Placeholder:
					return PLACEHOLDER;
				case FieldType.Textlist:
					return TEXTLIST;
				default:
					return "";
			}
		}		
		
		private bool _IsFormatting(string name)
		{
			switch(name.ToLowerInvariant()){
				case BOLD:
				case ITALIC:
				case UNDERLINE:
				case FLASHING:
					return true;
				default:
					return false;
			}
		}
		
		/// <summary>
		/// Drops zero-length segments before copying. The two arrays line up because Dictionary
		/// enumerates Keys and Values in the same order.
		/// </summary>
		private void _SetFormats(IDocument doc)
		{
			
			List<GeneralSelection> removeselections = new List<GeneralSelection>();
			foreach(GeneralSelection seg in _formats.Keys){
				if(seg.Length == 0){
					removeselections.Add(seg);
				}
			}
			
			GeneralSelection[] segments = new GeneralSelection[_formats.Count - removeselections.Count];
			FormatInformation[] fmts = new FormatInformation[_formats.Count - removeselections.Count];
			foreach(GeneralSelection seg in removeselections){
				_formats.Remove(seg);
			}
			_formats.Keys.CopyTo(segments, 0);
			_formats.Values.CopyTo(fmts, 0);
			
			doc.SetFormats(segments, fmts);
		}

		/// <summary>
		/// Opening a nested element stores the running segment under the old format if it covered
		/// any text. It then starts an empty segment at that segment's end with a cloned format, so
		/// each segment keeps the styles active over it. The new style is added to the inherited
		/// font, and flashing sets the background to FLASHCOLOR. Example: in &lt;b&gt;ab&lt;i&gt;,
		/// "ab" is stored as bold and a bold-italic segment starts after it. The outermost element
		/// starts a segment at the newline-free offset of _pos.
		/// </summary>
		private void _StartFormatInfo(string name, IDocument doc)
		{
			Font font = _def_font;
			Color fgcolor = _def_fg_color;
			Color bgcolor = _def_bg_color;
			
			if(_cur_fmt != null){
				// finish segment of last format info
				if(_cur_seg != null && _cur_seg.Length != 0){
					_formats.Add(_cur_seg, _cur_fmt);
					_cur_seg = SelectionFactory.CreateFromOffsetAndLength(_cur_seg.Stop, 0, -1); 
					_cur_fmt = (FormatInformation)_cur_fmt.Clone();
				}
				
				// extend current format info
				font = _cur_fmt.Font;
				bgcolor = _cur_fmt.BgColor;
				fgcolor = _cur_fmt.FgColor;
			}
			_fmtdepth++;
			switch(name){
				case BOLD:
					font = new Font(font, FontStyle.Bold | font.Style);
					break;
				case ITALIC:
					font = new Font(font, FontStyle.Italic | font.Style);
					break;
				case UNDERLINE:
					font = new Font(font, FontStyle.Underline | font.Style);
					break;
				case FLASHING:
					bgcolor = FLASHCOLOR;
					break;
			}
			
			if(_cur_fmt == null){
				_cur_fmt = new FormatInformation(font, fgcolor, bgcolor);
				_cur_seg = SelectionFactory.CreateFromOffsetAndLength(
				                                                doc.GetTextOffsetWONLCR(_pos),
				                                                0,
				                                                -1);
			}else{
				_cur_fmt.Font = font;
				_cur_fmt.BgColor = bgcolor;
			}
		}
		
		/// <summary>
		/// Stores the running segment even when empty, since empty ones are dropped later in
		/// _SetFormats. At depth 0 formatting ends. Otherwise a new segment starts at the old one's
		/// end with the closed style removed, and closing flashing restores the default background.
		/// </summary>
		private void _EndFormatInfo(string name)
		{
			if(_cur_fmt != null){
				_formats.Add(_cur_seg, _cur_fmt);
				
				_fmtdepth--;
				if(_fmtdepth == 0){
					_cur_fmt = null;
					_cur_seg = null;
					return;
				}
				
				_cur_seg = SelectionFactory.CreateFromOffsetAndLength(
				                                                _cur_seg.Stop,
				                                                0,
				                                                -1);
				_cur_fmt = (FormatInformation)_cur_fmt.Clone();
				Font font = _cur_fmt.Font;
				switch(name){
					case BOLD:
						font = new Font(font, font.Style & ~FontStyle.Bold);
						break;
					case ITALIC:
						font = new Font(font, font.Style & ~FontStyle.Italic);
						break;
					case UNDERLINE:
						font = new Font(font, font.Style & ~FontStyle.Underline);
						break;
					case FLASHING:
						_cur_fmt.BgColor = _def_bg_color;
						break;
				}
				_cur_fmt.Font = font;
			}
		}
		
		/// <summary>
		/// ReadOuterXml returns the whole field element and moves the reader past it. The markup is
		/// reparsed from a memory stream so its children can be read, and is kept unchanged in the
		/// image for the writer to emit. Children are read according to the type attribute, and
		/// Unknown fields are skipped to their end tag. A FormatException from XmlConvert.ToInt32
		/// makes ParseData fall back to plain text.
		/// </summary>
		private void _CreateImage(XmlTextReader reader, IDocument doc)
		{
			string xmltext = reader.ReadOuterXml();
			byte[] buffer = Encoding.UTF8.GetBytes(xmltext);
			MemoryStream stream = new MemoryStream();
			stream.Write(buffer, 0, buffer.Length);
			stream.Seek(0, SeekOrigin.Begin);
			XmlReader r = XmlReader.Create(stream);
			r.Read();
			string handle = "";
			string handletype = null;
			string format = null;
			string controltag = null;
			string datatype = "";
			string listtaghandle = "";
			int length = 0;
			int decplaces = 0;
			FieldType field_type = FieldType.Unknown;
			if(r.MoveToAttribute(ATTRTYPE)){
				if(r.Value != null){
					field_type = _GetFieldType(r.Value);
					switch(field_type){
						case FieldType.Tag:
							while(r.Read()){
								if(r.NodeType == XmlNodeType.EndElement){
									if(r.Name == FIELD)
										break;
								}else{
									switch(r.Name){
										case HANDLE:
											handle = r.ReadString();
											break;
										case DATATYPE:
											datatype = r.ReadString();
											break;
										case DECPLACES:
											decplaces = XmlConvert.ToInt32(r.ReadString());
											break;
										case LENGTH:
											length = XmlConvert.ToInt32(r.ReadString());
											break;
										case CONTROLTAG:
											controltag = r.ReadString();
											break;									
										case HANDLETYPE:
											handletype = r.ReadString();
											break;
										case FORMATPATTERN:
											format = r.ReadString();
											break;
									}
								}
							}
							break;
						case FieldType.Textlist:
							while(r.Read()){
								if(r.NodeType == XmlNodeType.EndElement){
									if(r.Name == FIELD)
										break;
								}else{
									switch(r.Name){
										case LISTHANDLE:
											handle = r.ReadString();
											break;
										case LENGTH:
											length = XmlConvert.ToInt32(r.ReadString());
											break;
										case LISTTAGHANDLE:
											listtaghandle = r.ReadString();
											break;
										case HANDLETYPE:
											handletype = r.ReadString();
											break;
									}
								}
							}
							break;
						case FieldType.Placeholder:
							while(r.Read()){
								if(r.NodeType == XmlNodeType.EndElement){
									if(r.Name == FIELD)
										break;
								}else{
									if(r.Name == INDEX){
										_placeholders.Add(r.ReadString());
									}
								}
							}
							break;
						case FieldType.Unknown:
							while(r.Read()){
								if(r.NodeType == XmlNodeType.EndElement && r.Name == FIELD){
									break;
								}
							}
							break;
					}
				}
			}
			FieldImageWinCCflex img = new FieldImageWinCCflex(handle, length, decplaces, field_type, datatype,
			                                                  listtaghandle, handletype, xmltext);
			// Images use Courier New at the default font's size.
			img.Font = new Font("Courier New", _def_font.Size);
			if(field_type == FieldType.Textlist)
				img.ListTagHandle = listtaghandle;
			
			if(field_type == FieldType.Tag){
				img.ControlTag = controltag;
				img.FormatPattern = format;				
			}
			
			// The image occupies one column, so the insertion point moves by one.
			doc.Insert(_pos, img);
			_pos.Column++;
		}
		
		private void _WriteImage(XmlWriter writer, FieldImageWinCCflex image)
		{
			writer.WriteRaw(image.XMLText);
		}
		
		/// <summary>
		/// Opens an element for each style in newstyle that is not already in laststyle, in the
		/// order b, i, u, f. Strikeout stands for flashing here. Example: with last Bold and new
		/// Bold|Italic, only &lt;i&gt; is opened.
		/// </summary>
		private void _StartXmlFormat(XmlTextWriter writer, FontStyle newstyle, FontStyle laststyle)
		{
			FontStyle diffstyle = (newstyle & laststyle) ^ newstyle;
			if((diffstyle & FontStyle.Bold) == FontStyle.Bold){
				writer.WriteStartElement(BOLD);
				_formatqueue.Enqueue(FontStyle.Bold);
			}
			if((diffstyle & FontStyle.Italic) == FontStyle.Italic){
				writer.WriteStartElement(ITALIC);
				_formatqueue.Enqueue(FontStyle.Italic);
			}
			if((diffstyle & FontStyle.Underline) == FontStyle.Underline){
				writer.WriteStartElement(UNDERLINE);
				_formatqueue.Enqueue(FontStyle.Underline);
			}
			if((diffstyle & FontStyle.Strikeout) == FontStyle.Strikeout){
				writer.WriteStartElement(FLASHING);
				_formatqueue.Enqueue(FontStyle.Strikeout);
			}
		}
		
		/// <summary>
		/// Closes elements for styles in laststyle missing from newstyle and returns the styles
		/// left open, while equal styles close everything. XML elements close innermost first, so
		/// if any open element other than the most recent is no longer wanted, all are closed and
		/// the caller reopens what is still needed. Example: last Bold|Italic, new Bold. If bold
		/// was opened before italic, only italic closes and Bold is returned. If italic was opened
		/// first, both close and Regular is returned.
		/// </summary>
		private FontStyle _EndXmlFormat(XmlTextWriter writer, FontStyle newstyle, FontStyle laststyle)
		{
			FontStyle diffstyle = (laststyle & newstyle) ^ laststyle;
			if(((laststyle ^ newstyle)) == 0)
				diffstyle = laststyle;
			
			if(_formatqueue.Count > 0){
				// Rotates the queue through res, inspecting every entry but the last while keeping
				// the order.
				Queue<FontStyle> res = new Queue<FontStyle>();
				while(_formatqueue.Count > 1){
					//look if we have to close the end tag
					FontStyle eqstyle = _formatqueue.Dequeue();
					if((newstyle & eqstyle) != eqstyle){
						diffstyle = laststyle;
					}
					res.Enqueue(eqstyle);
				}
				res.Enqueue(_formatqueue.Dequeue());
				_formatqueue = res;
			}
			
			if((diffstyle & FontStyle.Strikeout) == FontStyle.Strikeout){
				writer.WriteFullEndElement();
				_formatqueue.Dequeue();
			}
			if((diffstyle & FontStyle.Underline) == FontStyle.Underline){
				writer.WriteFullEndElement();
				_formatqueue.Dequeue();
			}
			if((diffstyle & FontStyle.Italic) == FontStyle.Italic){
				writer.WriteFullEndElement();
				_formatqueue.Dequeue();
			}
			if((diffstyle & FontStyle.Bold) == FontStyle.Bold){
				writer.WriteFullEndElement();
				_formatqueue.Dequeue();
			}
			return laststyle ^ diffstyle;
		}
		
		/// <summary>
		/// Maps a format to the style bits used in the XML, adding Strikeout for the flashing
		/// background.
		/// </summary>
		private FontStyle _GetFontStyle(FormatInformation fmt)
		{
			FontStyle style = fmt.Font.Style;
			if(fmt.BgColor == FLASHCOLOR){
				style |= FontStyle.Strikeout;
			}
			return style;
		}
		
		/// <summary>
		/// Called once per character offset while the format spans are walked in order. At the end
		/// of the current span it moves to the next span. If that span starts at the same offset,
		/// elements are closed and reopened; if there is a gap, they are only closed. After the
		/// last span it closes everything and returns Regular. At a span's start it opens the
		/// needed elements. pos and current carry the walk between calls.
		/// </summary>
		private FontStyle _SetXmlFormats(XmlTextWriter writer, int offset, FormatInformation[] formats, 
		                                 ref int pos, ref FormatInformation current, FontStyle last)
		{
			FontStyle newstyle = FontStyle.Regular;
			// if current is null -> empty Document
			if(current != null){
				newstyle = _GetFontStyle(current);
				// write end fmt
				if(current.Start+current.Length == offset){
					//get next fmt
					if(pos < formats.Length-1){
						current = formats[++pos];
						if(current.Start == offset)
							newstyle = _GetFontStyle(current);
					}else{
						current = null;
						_EndXmlFormat(writer, FontStyle.Regular, last);
						return FontStyle.Regular;
					}
					if(current != null && current.Start == offset){
						last = _EndXmlFormat(writer, newstyle, last);
						_StartXmlFormat(writer, newstyle, last);							
						last = newstyle;
					}else{
						_EndXmlFormat(writer, newstyle, last);							
						last &= ~newstyle;
					}
					// write start fmt
				}else if(current.Start == offset){
					_StartXmlFormat(writer, newstyle, last);							
					last |= newstyle;
				}
			}
			return last;
		}

		private void _CreateContent(XmlTextReader reader, IDocument doc)
		{
			// After a field, readnext is false so the loop does not skip the node the reader
			// already moved onto.
			bool readnext = true;
			while(!readnext || reader.Read()){
				readnext = true;
				switch(reader.NodeType){
					case XmlNodeType.Element:
						if(_IsFormatting(reader.Name)){
							_StartFormatInfo(reader.Name, doc);					
						}else if(reader.Name == FIELD){
							_CreateImage(reader, doc);
							// the reader already stands on the node after the field
							readnext = false;
						}							
						break;
					case XmlNodeType.Text:
					case XmlNodeType.Whitespace:
						int lcnt = doc.LineCount;
						doc.Insert(_pos, reader.Value);
						// Segment lengths exclude newlines, so each added line subtracts one
						// newline length. For example, inserting "ab\r\ncd" with \r\n adds one
						// line and 6 - 2 = 4 to the segment. After a multi-line insert, the
						// position moves to the end of the last line.
						if(doc.LineCount != lcnt){
							_pos.Line = doc.LineCount-1;
							_pos.Column = doc.GetLineLength(_pos.Line);
							if(_cur_seg != null)
								_cur_seg.Length += reader.Value.Length - (Environment.NewLine.Length*(doc.LineCount-lcnt));
						}else{
							_pos.Column += reader.Value.Length;
							if(_cur_seg != null)
								_cur_seg.Length += reader.Value.Length;
						}
						break;
					case XmlNodeType.EndElement:
						// Does nothing when no format is open, as for the closing root element.
						_EndFormatInfo(reader.Name);
						break;
				}
			}
		}
		
		/// <summary>
		/// Only WinCCFlex documents are written as XML. Others return their plain text.
		/// </summary>
		public override string GetData(IDocument content)
		{
			if(content.ContentType != TEContentTypes.WinCCFlex){
				return content.GetText();
			}else{
				return GetData(content, _placeholders);
			}
		}
		
		private string GetData(IDocument content, List<string> placeholders)
		{
			XmlTextWriter writer = null;
			StringBuilder sb = null;
			string text = null;
			IPosition[] imgpos = null;
			FormatInformation[] formats = null;
			FormatInformation cur_fmt = null;
			FontStyle laststyle = FontStyle.Regular;
			IPosition pos = null;
			int nextpos = 0,
				fmtpos = 0,
				offset = 0,
				imgpos_pos = 0;

			sb = new StringBuilder();
			writer = new XmlTextWriter(new StringWriter(sb));
			
			text = content.GetText();
			formats = content.Formats;
			if(formats.Length != 0)
				cur_fmt = formats[0];
			
			//Create Image-Positions/Items
			imgpos = content.GetImagePositions();
			if(imgpos.Length != 0){
				pos = imgpos[0];
				nextpos = content.GetTextOffsetWONLCR(pos) + pos.Line*Environment.NewLine.Length;
			}

			writer.WriteStartElement("text");
			for(int i = 0; i < text.Length; i++){
				//Write Image
				if(pos != null && nextpos == offset){
					int j = 0;
					// Several images can share one offset, so images are written until the next
					// one lies further on.
					while(nextpos == offset){
						_WriteImage(writer, (FieldImageWinCCflex)content.GetImages(pos, 1)[0].Image);
						if(imgpos_pos < imgpos.Length-1){
							pos = imgpos[++imgpos_pos];
							nextpos = content.GetTextOffsetWONLCR(pos) + pos.Line*Environment.NewLine.Length; 
						}else{
							pos = null;
							imgpos_pos++;
							break;
						}
						j++;
					}
				}
				// Write Text
				if(text[i] == Environment.NewLine[0]){
					int j;
					for(j = 0; j < Environment.NewLine.Length; j++){
						if(text[i+j] != Environment.NewLine[j])
							break;
						writer.WriteString(text[i+j].ToString());
						offset++;
					}
					//jump character, because we write more than one character
					i += j-1;
					laststyle = _SetXmlFormats(writer, offset, formats, ref fmtpos, ref cur_fmt, laststyle);
				}else{
					laststyle = _SetXmlFormats(writer, offset, formats, ref fmtpos, ref cur_fmt, laststyle);
					writer.WriteString(text[i].ToString());
					offset++;
				}
			}
			//The last char was a format char
			if(cur_fmt != null)
				_EndXmlFormat(writer, FontStyle.Regular, laststyle);
			//Write left over images
			while(imgpos_pos < imgpos.Length){
				pos = imgpos[imgpos_pos++];
				_WriteImage(writer, (FieldImageWinCCflex)content.GetImages(pos, 1)[0].Image);
			}
			//Write Placeholders
			foreach(string txt in placeholders){
				writer.WriteStartElement(FIELD);
				writer.WriteAttributeString(ATTRTYPE, PLACEHOLDER);
				writer.WriteElementString(INDEX, txt.ToString());
				writer.WriteFullEndElement();
			}
			writer.WriteFullEndElement();
			return sb.ToString();
		}
		
		/// <summary>
		/// Builds a WinCCFlex document with the parser's default format, with undo recording off
		/// while loading. If the XML is malformed or a number fails to parse, the collected formats
		/// are discarded and the raw input is inserted as plain text. _Clear runs after either
		/// path.
		/// </summary>
		public override IDocument ParseData(string text)
		{
			IDocument doc = new Document(TEContentTypes.WinCCFlex);
			doc.DefaultFormat.Font = _def_font;
			doc.DefaultFormat.FgColor = _def_fg_color;
			doc.DefaultFormat.BgColor = _def_bg_color;
			doc.UndoStack.AcceptChanges = false;
			XmlTextReader reader = new XmlTextReader(new StringReader(text));
			reader.WhitespaceHandling = WhitespaceHandling.All;
			// No external resources are resolved while reading.
			reader.XmlResolver = null;

			//Creation of Images needs this
			_pos = PositionFactory.Create(0, 0);
			_placeholders.Clear();
			try{
				_CreateContent(reader, doc);
				_SetFormats(doc);
			}catch(Exception e) when (e is XmlException || e is FormatException){
				_formats.Clear();
				doc.Clear();
				doc.Insert(0, 0, text);
			}
			
			doc.UndoStack.AcceptChanges = true;
			_Clear();
			return doc;
		}
	}
}
