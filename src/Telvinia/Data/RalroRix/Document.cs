/*
 * Keeps the document as a text buffer with no line breaks, a line manager of per-line text
 * lengths, an image table keyed by line and column, and format segments over buffer offsets. Raw
 * positions give each image one column, while text positions skip images. GetTextPosition,
 * GetRealPosition and the private offset helpers convert between the two kinds of position and
 * buffer offsets, with or without line breaks. Each edit updates all four stores together, pushes
 * an undo entry unless AcceptChanges is off, and raises DocumentChanged with raw positions. The
 * selection is held twice: as raw bounds and as a segment whose Changed event becomes
 * SelectionChanged.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

using Telvinia.Data.RalroRix.Undo;
using Telvinia.Data.RalroRix.Formatting;
using Telvinia.Data.RalroRix.LineManagement;

using Telvinia.Globalization;
using Telvinia.TE.Components;
using Cul = Telvinia.Globalization.Cul;

namespace Telvinia.Data.RalroRix
{
	/// <summary>
	/// Represents a formatted document object
	/// </summary>
	[Serializable]
	public class Document : IDocument
	{
		/// <summary>
		/// String that represents a tab character,
		/// used for masking.
		/// </summary>
		public const string CHAR_TAB = "→";

		public const string CHAR_RLE = "⌫";

		private readonly String RTL_MARK_STRING = new String (new Char[]{'\x200F' });
		private readonly String LTR_MARK_STRING = new String (new Char[]{'\x200E' });
		private readonly String RTL_REPLACEMENT = new String (new Char[]{'\x200F','⇦','\x200F' });
		private readonly String LTR_REPLACEMENT = new String (new Char[]{'\x200E','⇨','\x200E' });

		private readonly String LTR_ISOLATE_STRING = new String (new Char[]{'\x200E'});
		private readonly String LTR_ISOLATE_TERMINATE = new String (new Char[]{'\x200E'});

		private bool _readonly = false;

		/// <summary>
		/// Represents the delegate to draw the document.
		/// </summary>
		[NonSerialized] private DocumentDrawDelegate _drawdelegate;

		/// <summary>
		/// Represents the maximum offical size the document can have
		/// </summary>
		public int MaxLength;

		/// <summary>
		/// Represents a defautl color of the Background of a String with error text
		/// </summary>
		private System.Drawing.Color _errorBGColor = System.Drawing.Color.Empty;

		/// <summary>
		/// Represents the selection start offset
		/// </summary>
		[NonSerialized]
		private IDocSegment _selection = SelectionFactory.Create();
		/// <summary>
		/// Raw selection bounds, with image columns included, written only by Select,
		/// ResetSelection and Clear; HasSelected compares them, so an empty selection is one where
		/// start equals end.
		/// </summary>
		private IPosition _selection_start = PositionFactory.Create(0, 0);
		private IPosition _selection_end = PositionFactory.Create(0, 0);

		/// <summary>
		/// Represents the line management of the document
		/// </summary>
		private LineManager _linemanager = new LineManager();

		/// <summary>
		/// Represents the undo stack
		/// </summary>
		[NonSerialized]
		private UndoStack _undostack;

		/// <summary>
		/// Represents the default format of the NEW text which shall be inserted
		/// </summary>
		private FormatInformation _defaultformat = (FormatInformation)(FormatInformation.Empty.Clone());

	    private TEContentTypes _contenttype;

		/// <summary>
		/// Event raised when the Text property value changes.
		/// </summary>
		public event EventHandler TextChanged;

		/// <summary>
		/// Event raised when the document changed
		/// </summary>
		public event DocumentEventHandler DocumentChanged;

		/// <summary>
		/// Event raised when the selection changed
		/// </summary>
		public event EventHandler SelectionChanged;

		/// <summary>
		/// Event raised when a format value changed
		/// </summary>
		public event FormatEventHandler FormatChanged;

		/// <summary>
		/// Event raised when the document was cleared
		/// </summary>
		public event EventHandler Cleared;

	    #region Create functions

		public IPosition CreatePos()
		{
		    return null;
		}

		public IDocSegment CreatePos(int start, int stop)
		{
		    return null;
		} 
		#endregion //Create functions
		#region members

		/// <summary>
		/// Holds all lines back to back with no line breaks; line boundaries come only from the
		/// line manager's per-line lengths.
		/// </summary>
		public TextBuffer _textbuffer { get; set; }
		/// <summary>
		/// Images keyed by raw line and column; each image takes one column in raw positions and no
		/// room in the text buffer.
		/// </summary>
		public ImageContent _imagecontent { get; set; }
		/// <summary>
		/// Format segments keyed by ranges of buffer offsets, in which line breaks are not counted.
		/// </summary>
		public FormattingManager _formatmanager { get; set; }
		
		#endregion	// members
		#region Constructors

		/// <summary>
		/// Constructor
		/// </summary>
		protected Document()
		{
			// The protected constructor builds only the buffer, image table and format manager;
			// the public constructors add the first line, the selection hookup and the undo stack.
			_textbuffer = new TextBuffer();
			_imagecontent = new ImageContent();
			_formatmanager = new FormattingManager();
			_textbuffer.TextChanged += (o1, e1) =>
			{
			};
		}

		/// <summary>
		/// Constructor
		/// </summary>
        public Document(TEContentTypes contenttype) : this()
		{
			// Registers one empty line, so a new document always has LineCount 1; GetText and the
			// offset helpers read line LineCount-1 and rely on at least one line existing.
			_linemanager.Add(0);

			// Offset changes of the selection segment reach subscribers through _SelectionChanged,
			// which raises SelectionChanged; Clear detaches this handler while it zeroes the
			// segment.
			_selection.Changed += _SelectionChanged;
			// The undo stack holds a reference to this document; the copy constructor runs this
			// constructor too, so a copy starts with a fresh, empty stack.
			_undostack = new UndoStack(this);
		    _contenttype = contenttype;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public Document(Document doc)
            : this(doc.ContentType)
		{
			// After the content-type constructor has run, the line manager, formats, images and
			// text buffer are replaced by clones of the source's; the selection segment and the
			// event subscribers are not copied.
			_linemanager = (LineManager)doc._linemanager.Clone();
			if(doc._defaultformat != null)
			{
				_defaultformat = (FormatInformation)(doc._defaultformat.Clone());
			}

			if(doc._drawdelegate != null)
			{
				// Cloning a delegate copies its invocation list, so the copy still calls the same
				// targets.
				_drawdelegate = (DocumentDrawDelegate)(doc._drawdelegate.Clone());
			}

			_formatmanager = (FormattingManager)doc._formatmanager.Clone();
			_imagecontent = (ImageContent)doc._imagecontent.Clone();
			_textbuffer = (TextBuffer)doc._textbuffer.Clone();
			// Only the raw bounds are copied; the selection segment stays as
			// SelectionFactory.Create made it until Select is called.
			_selection_start = PositionFactory.Create(doc._selection_start);
			_selection_end = PositionFactory.Create(doc._selection_end);
		}

		/// <summary>
		/// A document read back from the clipboard gets its selection segment and a new undo
		/// stack, which are not serialized.
		/// </summary>
		[System.Runtime.Serialization.OnDeserialized]
		private void _OnDeserialized(System.Runtime.Serialization.StreamingContext context)
		{
			_selection = SelectionFactory.Create();
			_selection.Changed += _SelectionChanged;
			_undostack = new UndoStack(this);
		}

		#endregion	// Constructors
		#region Properties

		#region settings

		/// <summary>
		/// Represents a callback method which will occur on masking the document. 
		/// </summary>
		public IDocumentCallbacks SessionDocumentFormat {get;set;}

		public bool MaskBlanks{get;set;}

		public bool ShowDirectional {get;set;}

		public bool ShowTabs {get;set;}

		public bool MaskLineFeeds {get;set;}
		#endregion

		/// <summary>
		/// The size summary of the text and images
		/// </summary>
		public int Size { get { return _textbuffer.Length + _imagecontent.Count; } }

		/// <summary>
		/// Converts the document to a string (non masked).
		/// </summary>
		public override string ToString()
		{
			// Shows each Environment.NewLine as a pilcrow, so lines "ab" and "c" give "ab¶c".
			return this.GetText().Replace(Environment.NewLine,"¶");
		}

		/// <summary>
		/// Comes from the line manager; an empty document still has one line.
		/// </summary>
		public int LineCount { get { return _linemanager.TotalLines; } }

	    public TEContentTypes ContentType
	    {
	        get { return _contenttype; }
	    }

	    /// <summary>
		/// Indicates if the document allows to change the text
		/// </summary>
		public bool ReadOnly
		{
			get {return _readonly;}
			set {_readonly = value;}
		}

		public FormatInformation DefaultFormat
		{
			get
			{
				return _defaultformat;
			}
			set
			{
				_defaultformat = value;
			}
		}

		public DocumentDrawDelegate DrawDelegate
		{
			get
			{
				return _drawdelegate;
			}
			set
			{
				_drawdelegate = value;
			}
		}

		/// <summary>
		/// Gets the length of the current selection
		/// </summary>
		public int SelectionLength { get
			{
				// The selection segment counts only text characters, so each image flagged
				// Selected adds one; selecting "ab", an image and "c" gives 3 plus 1, which is 4.
				int _imagecount = 0;
				foreach(ImageEntry entry in this.GetImages())
				{
					if(entry.Selected)
					{
						_imagecount++;
					}
				}
				return _selection.Length + _imagecount;
			}
		}

		/// <summary>
		/// Gets or set the start of the selection
		/// </summary>
		public IPosition SelectionStart
		{
			get
			{
				// Returns a new position, so callers can change it in place (Select and the offset
				// helpers do) without moving the stored bound.
				return PositionFactory.Create(_selection_start.Line, _selection_start.Column);
			}
		}

		/// <summary>
		/// Gets or set the end of the selection
		/// </summary>
		public IPosition SelectionEnd
		{
			get
			{
				return PositionFactory.Create(_selection_end.Line, _selection_end.Column);
			}
		}

		/// <summary>
		/// Gets the curent selection end offset (in the text bufer)
		/// </summary>
		public int SelectionEndOffset
		{
			get
			{
				return this.GetTextOffsetWONLCR(this.SelectionEnd);
			}
		}

		/// <summary>
		/// Indicates if there is a selection (if true a selection exists)
		/// </summary>
		public bool HasSelected
		{
			get
			{
				// Uses the position comparison on the raw bounds; Select swaps reversed bounds, so
				// end is never before start.
				return _selection_end > _selection_start;
			}
		}

		/// <summary>
		/// Indicates if the selection has an image (if true at least one image is within the selection)
		/// </summary>
		public bool SelectionHasImage
		{
			get
			{
				if(!this.HasSelected) return false;
				// _GetSelectedImages also returns an empty array when nothing is selected, so this
				// is true only when a selection exists and Select flagged at least one image
				// inside it.
				if(this._GetSelectedImages().Length == 0) return false;
				return true;
			}
		}

		/// <summary>
		/// Returns a reference to the document's undo stack.
		/// </summary>
		public UndoStack UndoStack
		{
			get{return _undostack;}
		}

		public FormatInformation[] Formats
		{
			get
			{
				// GetRawFormats writes each segment's range into its stored FormatInformation, so
				// reading this property updates Start and Length on the live format objects.
				return GetRawFormats();
			}
		}
		#endregion	// Properties

		#region Insert, Replace and InsertNewLine

		/// <summary>
		/// Inserts text into the document
		/// </summary>
		public IPosition Insert(int line, int column, String text)
		{
			return Insert(PositionFactory.Create(line, column), text);
		}

		/// <summary>
		/// Inserts text into this document
		/// </summary>
		public IPosition Insert(IPosition pos, string text)
		{
			return this.Insert(pos, text, false);
		}

		public IPosition InsertWONLCR(int offset, string text)
		{
			// The offset counts no line breaks; _OffsetToTextPositionWONLCR turns it into a line
			// and column before the insert.
			return Insert(_OffsetToTextPositionWONLCR(offset), text);
		}

		public IPosition InsertW_NLCR(int offset, string text)
		{
			// Here the offset counts each line break as GetLengthW_NLCR does, which matches
			// offsets in the string that GetText() returns.
			return Insert(_OffsetToTextPositionW_NLCR(offset), text);
		}

		/// <summary>
		/// Returns the end of the inserted text. Plain text goes straight into the buffer, text
		/// holding line breaks is split by _InsertRawText, and a lone Environment.NewLine becomes
		/// InsertNewLine. queued reaches only the undo entry of the single-line path.
		/// </summary>
		public IPosition Insert(IPosition pos, string text, bool queued)
		{
			int offset = 0;
			IPosition textinsertpos = null;
			IPosition retpos = null;
			GeneralSelection[] formatsegs = null;

			// Null text throws before the ReadOnly check; on a read-only document every other call
			// returns the shared EmptyPosition instance.
			if(text == null) throw new ArgumentNullException("text","must not be null");
			if(ReadOnly) return EmptyPosition.Instance; 

			// find existing images
			this.GetImages(pos.Line,0,pos.Column);

			// Get the real text position
			textinsertpos = GetTextPosition(pos);

			// Handle a string with crlf
			if(text.IndexOf(Environment.NewLine) != -1)
			{
				// A lone line break splits the line at pos and returns column 0 of the next line,
				// so it never reaches the buffer.
				if(text == Environment.NewLine)
				{
					InsertNewLine(pos.Line, pos.Column);
					return PositionFactory.Create(pos.Line+1, 0);
				}
				else
				{
					// Text with embedded breaks is inserted piece by piece; the event length -1
					// makes _RaiseDocumentChanged report everything up to the document's end as
					// changed.
					offset = _PositionToTextOffsetWONLCR(textinsertpos);

					retpos = _InsertRawText(PositionFactory.Create(pos), offset, text);
					_RaiseDocumentChanged(offset, -1, DocumentEventType.Insert);
					return retpos;
				}
			}
			else
			{
				offset = _PositionToTextOffsetWONLCR(textinsertpos);

				_textbuffer.Insert(offset, text);
				_linemanager.Insert(textinsertpos.Line, text.Length);
				// Segments that GetFormatSegments returns for the insertion offset are lengthened
				// by the text length, so the new text takes on the surrounding format; MoveFormats
				// then gets the same offset and length.
				formatsegs = _formatmanager.GetFormatSegments(offset, 0);
				foreach(GeneralSelection fs in formatsegs)
				{
					fs.Length += text.Length;
				}
				_formatmanager.MoveFormats(offset, text.Length);
				// MoveImages receives the raw line and column, unlike the buffer and format calls
				// above, which use text coordinates.
				_imagecontent.MoveImages(pos.Line, pos.Column, text.Length);
				// The returned end is in text coordinates: the same line, with the text column
				// plus the length, so (0,3) plus "xy" gives (0,5).
				retpos = PositionFactory.Create(textinsertpos.Line, textinsertpos.Column + text.Length);

				// The undo entry records text positions and the inserted string; queued is
				// forwarded only on this path.
				this.UndoStack.Push(new UndoInsertText(textinsertpos, retpos, text, queued));

				// TextChanged is raised only here; line-break inserts, removals and merges raise
				// DocumentChanged alone.
				onTextChanged();
			
				// The event end comes from the offset plus the length, shifted right by images, so
				// listeners get raw positions.
				_RaiseDocumentChanged(offset, text.Length, DocumentEventType.Insert);
				return retpos;
			}
		}

		/// <summary>
		/// Inserts an image into the document
		/// </summary>
		public void Insert(int line, int column, IImage image)
		{
			this.Insert(PositionFactory.Create(line, column), image);
		}

		/// <summary>
		/// Inserts an image into the document
		/// </summary>
		public void Insert(IPosition pos, IImage image)
		{
			if(ReadOnly) return;  // Check if this document is readonly

			// tmp becomes the end position for undo and the event; the image takes exactly one
			// column, so the end is one column past pos.
			IPosition tmp = PositionFactory.Create(pos.Line, pos.Column);

			// We have to fill empty lines with new lines because of a bug which can crash the engine
			if(pos.Line >= _linemanager.TotalLines)
			{
				// A position on a missing line is accepted only at column 0; the missing lines are
				// then created by splitting each last line at its end until pos.Line exists.
				if(pos.Column > 0) throw new ArgumentException("Position does not exist", "pos");
				for(int i=_linemanager.TotalLines-1; i < pos.Line; i++)
				{
					_linemanager.InsertNewLine(i, _linemanager.GetLengthWONLCR(i));
				}
			}

			// Image columns are raw, so pos is passed unchanged; the buffer, line lengths and
			// formats are untouched because images live only in the image table.
			_imagecontent.Insert(pos, image);
			tmp.Column += 1;
			this.UndoStack.Push(new UndoInsertImage(pos, tmp, image, false));
			this.OnDocumentChanged(new DocumentEventArgs(this, DocumentEventType.Insert, pos, tmp));
		}
		

		/// <summary>
		/// Replaces text in the buffer, starting at the given line and column
		/// </summary>
		public void Replace(int line, int column, String text)
		{
			// Empty text returns here; the position overload below accepts empty text and then
			// changes nothing in the buffer.
			if(this.ReadOnly || text == null || text.Length == 0) return;// Check if this document is readonly

			this.Replace(PositionFactory.Create(line, column), text);
		}
		
		/// <summary>
		/// Replaces text in the buffer, starting at the given line and column
		/// </summary>
		public void Replace(IPosition pos, String text)
		{
			if(this.ReadOnly || text == null) return;// Check if this document is readonly

			IPosition textpos = this.GetTextPosition(pos);
			int startoffset = this._PositionToTextOffsetWONLCR(textpos);
			int l = this.GetLineLength(textpos.Line) - this.GetImages(textpos.Line).Length;
			int length = text.Length;

			// On a line of 5 text characters, "ab" at text column 3 overwrites columns 3 and 4,
			// while "abc" at column 3 (3 + 3 > 5) is inserted whole with nothing overwritten, as
			// Insert does it (with its undo entry); the overwriting path pushes no undo entry.
			bool invalid = (textpos.Column + length) > l;
			if(invalid)
			{
				// out of bounds (end of line) - do the insert
				this.Insert(pos, text);
			}
			else
			{
				// do the text replacing
				for(int i=0; i<length ; i++)
				{
					// Swaps one buffer character for another, so the line lengths, formats and
					// images keep their positions.
					_textbuffer.Replace(startoffset+i, text[i]);
				}
			}
		
			l -= startoffset; // correction of startoffset (we want the text field positions)
			_RaiseDocumentChanged(startoffset, length>l?length:l, DocumentEventType.Replace);
		}

		/// <summary>
		/// Concats two lines
		/// </summary>
		public void ConcatLines(int first, int second)
		{
			int offset = 0;
			int length = 0;
			int countlength = 0;

			// Check if this document is readonly
			if(this.ReadOnly) return;

			if(first > second) throw new ArgumentException("First line must not be greater than the second");

			// The first line's buffer start serves as the event offset; the length -1 reports
			// everything from there to the document's end as changed.
			offset = this._PositionToTextOffsetWONLCR(PositionFactory.Create(first, 0));

			// Text length of the first line before joining; countlength adds its images, so
			// UndoConcatLine records the raw column where the second line begins (4 characters and
			// 1 image give column 5).
			length = _linemanager.GetLengthWONLCR(first);
			countlength = length + GetImages(first).Length;

			_linemanager.ConcatLines(first, second);
			// The image table needs that raw column to place the second line's images; the line
			// join leaves the image count unchanged, so this equals countlength.
			_imagecontent.ConcatLines(first, length+GetImages(first).Length, second);
			this.UndoStack.Push(new UndoConcatLine(first, countlength, false));
			_RaiseDocumentChanged(offset, -1, DocumentEventType.Remove);
		}
	
		/// <summary>
		/// Inserts a new line into the document with the rest of the old line
		/// </summary>
		public void InsertNewLine(int line, int column)
		{
			int offset = 0;
			int imgcount = 0;
			IPosition npos = PositionFactory.Create(line, 0);

			// Check if this document is readonly
			if(this.ReadOnly) return;
				
			offset = this._PositionToTextOffsetWONLCR(npos);

			// line equals LineCount only one past the last line; there an empty line is appended
			// with no text to move, and the event covers just its start.
			if(line == LineCount && column == 0)
			{
				_linemanager.InsertNewLine(line, 0);
				_imagecontent.InsertNewLine(line, 0);
				this.UndoStack.Push(new UndoInsertNewLine(line, column, false));
				OnDocumentChanged(new DocumentEventArgs(this, DocumentEventType.Insert, npos, npos));
				return;
			}

			offset = this._PositionToTextOffsetWONLCR(npos);

			// Calculate also the existing images if exists
			imgcount = GetImages(line, 0, column).Length;

			GetLineLength(line);

			_linemanager.InsertNewLine(line, column-imgcount);
			_imagecontent.InsertNewLine(line, column);
			this.UndoStack.Push(new UndoInsertNewLine(line, column, false));
			// Length -1 marks everything from the line's start to the document's end as changed,
			// since all later lines move down.
			_RaiseDocumentChanged(offset, -1, DocumentEventType.Insert);
		}

		#endregion	// Insert, Replace and InsertNewLine

		#region Remove

		public void RemoveWONLCR(int offsetStart, int offsetStop)
		{
			this.Remove(_OffsetToTextPositionWONLCR(offsetStart), _OffsetToTextPositionWONLCR(offsetStop));
		}

		public void RemoveW_NLCR(int offsetStart, int offsetStop)
		{
			this.Remove(_OffsetToTextPositionW_NLCR(offsetStart), _OffsetToTextPositionW_NLCR(offsetStop));
		}

		/// <summary>
		/// Removes the text between two specified positions (remember raw positions are mixed with images)
		/// </summary>
		public void Remove(IPosition pos_start, IPosition pos_end)
		{
			IPosition textpos_start = null;
			int length;
			int textlength = 0;
			int offset = 0;

			// Check if this document is readonly
			if(this.ReadOnly) return;

			// The removed range is copied into a separate document before anything changes, so
			// UndoRemove can put back its text, images and formats.
			IDocument removedText = this.GetSelection(pos_start, pos_end);

			// Single-line case, for example raw (2,1) to (2,6) with one image at column 3: length
			// is 5 and textlength is 4. The image table drops raw columns 1 to 5, and the buffer,
			// line manager and formats drop 4 characters from the text offset of (2,1).
			if(pos_start.Line == pos_end.Line)
			{
				length = pos_end.Column - pos_start.Column;
				textlength = length - GetImages(pos_start, length).Length;

				_imagecontent.Remove(pos_start.Line, pos_start.Column, length);

				// The text position is taken after the image removal, so only images before the
				// start column are subtracted.
				textpos_start = GetTextPosition(pos_start);
				offset = this._PositionToTextOffsetWONLCR(textpos_start);
				_textbuffer.Remove(offset, textlength);
				_linemanager.Remove(textpos_start.Line, textlength);
				_formatmanager.Remove(offset, textlength);

				UndoStack.Push(new UndoRemove(pos_start, pos_end, removedText, false));

				// If the line still has content, the event covers the removed raw range; if the
				// line emptied or is gone, the range collapses to the start position.
				if(pos_start.Line < LineCount && this.GetLineLength(pos_start.Line) > 0)
				{
					this.OnDocumentChanged(new DocumentEventArgs(this, DocumentEventType.Remove, pos_start, pos_end));
				}
				else
				{
					this.OnDocumentChanged(new DocumentEventArgs(this, DocumentEventType.Remove, pos_start, pos_start));
				}
			}
			else
			{
				// Multi-line case: the last line's raw length is taken before the joins change it.
				int ll = this.GetLineLength(pos_end.Line);

				length = this.GetLineLength(pos_start.Line)-pos_start.Column;

				// Joining with the undo stack muted keeps the individual ConcatLines calls out of
				// history; the whole removal is recorded once as UndoRemove. The earlier setting
				// is restored, so a caller that had already muted undo stays muted.
				bool acceptchanges = this.UndoStack.AcceptChanges;
				this.UndoStack.AcceptChanges = false;
				for(int i=pos_start.Line;i<pos_end.Line;i++)
				{
					// Each join pulls the next line up, so pos_start.Line+1 always names the next
					// line to join. With raw lengths 5, 4 and 6, removing (0,2) to (2,3): length
					// starts at 3, grows to 7, then to 13, and loses the 3 columns after column 3,
					// giving 10 columns removed from one joined line of 15.
					length += this.GetLineLength(pos_start.Line+1);
					if(i == pos_end.Line-1)
					{
						length -= ll - pos_end.Column; // truncate end of line
					}
					this.ConcatLines(pos_start.Line, pos_start.Line+1);
				}
				this.UndoStack.AcceptChanges = acceptchanges;

				// The range now lies on one line, so it is removed exactly as in the single-line
				// case.
				textlength = length - GetImages(pos_start, length).Length;
				_imagecontent.Remove(pos_start.Line, pos_start.Column, length);

				textpos_start = GetTextPosition(pos_start);
				offset = this._PositionToTextOffsetWONLCR(textpos_start);
				_textbuffer.Remove(offset, textlength);
				_linemanager.Remove(textpos_start.Line, textlength);
				_formatmanager.Remove(offset, textlength);

				UndoStack.Push(new UndoRemove(pos_start, pos_end, removedText, false));
				
				this._RaiseDocumentChanged(offset, -1, DocumentEventType.Remove);
			}
		}

		/// <summary>
		/// Just removes the current selection
		/// </summary>
		public void RemoveSelection()
		{
			if(!HasSelected || this.ReadOnly ) return; // Check if this document is readonly

			// The bounds are read before ResetSelection zeroes them; the reset also clears the
			// Selected flags of images about to be removed.
			IPosition start = SelectionStart;
			IPosition end = SelectionEnd;
			this.ResetSelection();
			this.Remove(start, end);
		}
		#endregion	// Remove

		#region Get- and SetText related

		/// <summary>
		/// Gets a text string from the given indices
		/// </summary>
		public string GetText(IPosition start, IPosition end)
		{
			IPosition pos_start = null;
			IPosition pos_end = null;

			// Both ends become text positions because GetLine returns text without images; the
			// loops still use the given line numbers, which are the same in both kinds of
			// position.
			pos_start = GetTextPosition(start);
			pos_end = GetTextPosition(end);

			StringBuilder buf = new StringBuilder();

			if(start.Line == end.Line)
			{
				buf.Append(this.GetLine(pos_start.Line).Substring(pos_start.Column, pos_end.Column-pos_start.Column));
			}
			else
			{
				buf.Append(this.GetLine(pos_start.Line).Substring(pos_start.Column));
				// Lines are rejoined with Environment.NewLine, since the buffer itself holds no
				// line breaks.
				buf.Append(Environment.NewLine);
				for(int i=start.Line+1;i<end.Line;i++)
				{
					buf.Append(this.GetLine(i));
					buf.Append(Environment.NewLine);
				}
				buf.Append(this.GetLine(end.Line).Substring(0, pos_end.Column));
			}

			return buf.ToString();
		}

		/// <summary>
		/// Returns the text defined by the given indices.
		/// </summary>
		public string GetText(GeneralSelection indices)
		{
			try
			{
				// Reads the buffer range at the selection's Start and Length, so the result has
				// neither line breaks nor image columns.
				return GetText(indices.Start, indices.Length);
			}
			catch(Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Converts a line for display using the callbacks in SessionDocumentFormat; without
		/// callbacks the text is returned untouched, tabs included.
		/// </summary>
		protected String maskText(String rawText, int line)
		{
            if (SessionDocumentFormat == null)
            {
                return rawText;
            }
        
            if (SessionDocumentFormat.maskBlanks())
			{
				// Ordinary and ideographic spaces show as '◦' and thin spaces as '·'; each is one
				// character, so columns stay the same.
				rawText = rawText.Replace(' ', '◦').Replace('\u2009', '·');
				// japanese characters are ideographic spaces
				rawText = rawText.Replace('\u3000', '◦');
			}

			// Every line but the last gets a space and a pilcrow appended, which makes the masked
			// line two characters longer than the buffer line.
			if(SessionDocumentFormat.maskLineFeeds() && line != LineCount-1)
			{
				rawText += (new string(new char[] {' ', '¶'}));
			}

			// Whenever callbacks exist, tabs are always replaced: by the arrow when tab masking is
			// on, otherwise by U+2001, so the result never holds a tab.
			if(SessionDocumentFormat.maksTabs())
			{
				rawText = rawText.Replace('\t', '→');
			}
			else
			{
				rawText = rawText.Replace('\t', '\u2001');
			}

			return rawText;
		}

		/// <summary>
		/// Return the masked text per line
		/// </summary>
		public string GetTextMasked(int line)
		{
			// Reads the line's text from its buffer offset, so images are absent from the masked
			// result.
			String rawText = GetText(_PositionToTextOffsetWONLCR(PositionFactory.Create(line, 0)),	_linemanager.GetLengthWONLCR(line));
			rawText = maskText(rawText, line);
			return rawText;
		}

		/// <summary>
		/// Returns the raw text per line
		/// </summary>
		public string GetLine(int line)
		{
			return GetText(_PositionToTextOffsetWONLCR(PositionFactory.Create(line, 0)), _linemanager.GetLengthWONLCR(line));
		}

		/// <summary>
		/// Returns the raw text of the document
		/// </summary>
		public String GetText()
		{
			StringBuilder buf = new StringBuilder();
			
			// Every line except the last gets Environment.NewLine; a document with one empty line
			// yields an empty string.
			for(int i=0; i < LineCount-1; i++)
			{
				buf.Append(GetLine(i)+ Environment.NewLine);
			}

			buf.Append(GetLine(LineCount-1));
			return buf.ToString();
		}

		/// <summary>
		/// Returns complete text from textBuffer
		/// </summary>
		public String GetTextBufferText()
		{
			return this._textbuffer.Text;
		}

		public String GetTextBufferText(int pos, int length)
		{
			return this._textbuffer.GetText(pos, length);
		}

		/// <summary>
		/// sets a certain character
		/// SHOULD ONLY BE CALLED FROM VIEW
		/// </summary>
		public void TextBufferReplace(int pos, char ch)
		{
			// Overwrites one buffer character without an undo entry, format update or event.
			this._textbuffer.Replace(pos, ch);
		}

		public String GetText(int offset, int length)
		{
			return this._textbuffer.GetText(offset, length);
		}

		public string GetTextMasked(int offset, int length)
		{
			String rawText = this.GetText(offset, length);
			// Passes the last line number, so no pilcrow is appended, whichever lines the range
			// spans.
			return maskText(rawText, LineCount-1);
		}
		#endregion	// Get- and SetText related

		#region Find and replace related

		/// <summary>
		/// Search for a string in the document starting at the end and parsing backwards to the beginning.
		/// </summary>
		public bool FindTextReverse(string search, bool caseinsensitive, Cul culture, bool startbeforeselection, out IPosition start, out IPosition end)
		{
			int offset = 0;
			int i = 0;
            int imgcount;

			string textbufferText;
			
			// Line breaks are stripped from the search string because the buffer stores lines back
			// to back without them; a match can therefore run across a line end.
			search = search.Replace("\r", "");
			search = search.Replace("\n", "");

			// The search covers the buffer from 0 up to offset, which is the selection start when
			// a selection exists, otherwise the whole buffer. When startbeforeselection is false,
			// offset stays 0 and the searched prefix is empty.
			if(startbeforeselection)
			{
				if(this.HasSelected)
				{
					offset = GetTextOffsetWONLCR(this.SelectionStart);
				}
				else
				{
					offset = _textbuffer.Text.Length;
				}
			}

			textbufferText = _textbuffer.Text;

			if(caseinsensitive)
			{
				// ToLower without arguments uses the current culture; only FindText uses the
				// culture argument.
				textbufferText = textbufferText.ToLower();	// culture is dontcare because was checked before
				search = search.ToLower(); // culture is dontcare because was checked before
			}

			textbufferText = textbufferText.Substring(0, offset);

			// LastIndexOf returns the match nearest the end of the prefix; a match ending exactly
			// at offset still counts.
			i = textbufferText.LastIndexOf(search);

			if(i != -1)
			{
				// The buffer offset becomes a text position, and then images at or before that
				// column are added to get a raw column; a match at text column 2 on a line with an
				// image at column 0 starts at raw column 3.
				start = _OffsetToTextPositionWONLCR(i);

				imgcount = 0;
				foreach(IPosition p in GetImagePositions(start.Line))
				{
					if(p.Column <= start.Column)
					{
						imgcount++;
					}
				}
				
				start.Column = start.Column + imgcount;

				end = _OffsetToTextPositionWONLCR(i+search.Length);

				// The end counts only images strictly before its column, so an image right after
				// the match stays outside it.
				imgcount = 0;
				foreach(IPosition p in GetImagePositions(end.Line))
				{
					if(p.Column < end.Column)
					{
						imgcount++;
					}
				}

				end.Column = end.Column+imgcount;

				return true;
			}
			else
			{
				start = PositionFactory.Create(0, 0);
				end = PositionFactory.Create(0, 0);
				return false;
			}
		}

		
		/// <summary>
		/// Search for a string in the document starting at the given index.
		/// </summary>
		public bool FindText(string search, bool caseinsensitive, Cul culture, int startindex, out IPosition start, out IPosition end)
		{
			// startindex is a buffer offset, counted without line breaks or images.
			int i = startindex;
			int e = 0;
			int imgcount;

			string textbufferText = null;
			
			search = search.Replace("\r", "");
			search = search.Replace("\n", "");

			textbufferText = _textbuffer.Text;

			if(caseinsensitive)
			{
				// Lowercasing uses the given culture here, unlike in FindTextReverse.
				textbufferText = textbufferText.ToLower(culture);	// culture is dontcare because was checked before
				search = search.ToLower(culture); // culture is dontcare because was checked before
			}

			// IndexOf throws when startindex is past the buffer's length.
			e = textbufferText.IndexOf(search, i);

			if(e != -1)
			{
				// The match offset is turned into raw start and end positions exactly as in
				// FindTextReverse.
				start = _OffsetToTextPositionWONLCR(e);

				imgcount = 0;
				foreach(IPosition p in GetImagePositions(start.Line))
				{
					if(p.Column <= start.Column)
					{
						imgcount++;
					}
				}
				
				start.Column = start.Column + imgcount;

				end = _OffsetToTextPositionWONLCR(e+search.Length);

				imgcount = 0;
				foreach(IPosition p in GetImagePositions(end.Line))
				{
					if(p.Column < end.Column)
					{
						imgcount++;
					}
				}

				end.Column = end.Column+imgcount;

				return true;
			}
			else
			{
				start = PositionFactory.Create(0, 0);
				end = PositionFactory.Create(0, 0);
				return false;
			}
		}

		/// <summary>
		/// Replace a text from the search string with the replace string starting at the offset position and return its index
		/// </summary>
		public bool ReplaceText(string search, string replace, int offset, bool caseinsensitive, Cul culture, ref int index)
		{
			IPosition start;
			IPosition end;
			int imgcount =0;
			int i = 0;

			if(caseinsensitive)
			{
				search = search.ToLower(culture);
			}

			// Searches GetText(), which includes line breaks, so the match index is a W_NLCR
			// offset and is converted with _OffsetToTextPositionW_NLCR; index receives that index,
			// or -1 when nothing matches.
			string text = this.GetText();

			if(caseinsensitive)
			{
				text = text.ToLower(culture);
			}

			i = text.IndexOf(search, offset);
			index = i;
			if(i != -1)
			{
				start = this._OffsetToTextPositionW_NLCR(i);

				// The image correction runs only on lines with images; the rule matches FindText,
				// counting images at or before the start column and strictly before the end
				// column.
				if(start != null && this.GetImagePositions(start.Line).Length > 0)
				{
					imgcount = 0;
					foreach(IPosition p in GetImagePositions(start.Line))
					{
						if(p.Column <= start.Column)
						{
							imgcount++;
						}
					}

					start.Column += imgcount;
				}

				end = this._OffsetToTextPositionW_NLCR(i+search.Length);

				if(end != null && this.GetImagePositions(end.Line).Length > 0)
				{
					imgcount = 0;
					foreach(IPosition p in GetImagePositions(end.Line))
					{
						if(p.Column < end.Column)
						{
							imgcount++;
						}
					}

					end.Column += imgcount;
				}

				// Remove and then Insert push two separate undo entries; Insert receives the raw
				// start of the removed match.
				this.Remove(start, end);
				this.Insert(start, replace);

				offset = i + replace.Length;

				return true;
			}
			else
			{
				return false;
			}
		}

		#endregion	/// Find and replace stuf

		#region Get functions for document informations (Get...)

		/// <summary>
		/// Returns all images and there (text) position
		/// </summary>
		public IEnumerable<KeyValuePair<int, ImageEntry>> getImageContent()
		{
			// A lazy iterator: each key becomes a buffer offset only when it is enumerated, so the
			// offsets reflect the document at that moment.
			foreach(KeyValuePair<IPosition, ImageEntry> kvp in _imagecontent.Images)
				yield return new KeyValuePair<int, ImageEntry>(GetTextOffsetWONLCR(kvp.Key), kvp.Value);
		}

		/// <summary>
		/// Returns a dictionary of images and there positions
		/// </summary>
		public IDictionary<IPosition, ImageEntry> getImageDictionary()
		{
			// A new dictionary holding the image table's keys and entries, so adding to it or
			// removing from it leaves the document alone.
			IDictionary<IPosition, ImageEntry> d = new Dictionary<IPosition, ImageEntry>();

			foreach(KeyValuePair<IPosition, ImageEntry> kvp in _imagecontent.Images)
				d.Add(kvp.Key, kvp.Value);

			return d;
		}

		/// <summary>
		/// Returns a dictionary of images and there positions from the specific line
		/// </summary>
		public IDictionary<IPosition, ImageEntry> getImageDictionary(int line)
		{
			IDictionary<IPosition, ImageEntry> d = new Dictionary<IPosition, ImageEntry>();

			foreach(KeyValuePair<IPosition, ImageEntry> kvp in _imagecontent.Images)
			{
				if( kvp.Key.Line == line)
					d.Add(kvp.Key, kvp.Value);
			}
			return d;
		}

		/// <summary>
		/// Returns the total image width of all inserted (existing) images
		/// </summary>
		public int getTotalImageWidth(int start, int stop, Graphics g)
		{	
			int w	= 0;
			int pos;

			foreach(KeyValuePair<IPosition, ImageEntry> kvp in _imagecontent.Images)
			{
				pos = GetTextOffsetWONLCR(kvp.Key);

				// Sums the measured widths of images whose buffer offset lies between start and
				// stop, both ends included; the early break relies on the image table enumerating
				// in ascending order, because later images are skipped.
				if(pos >=start && 	pos <= stop )
				{
					w += kvp.Value.Image.GetSize(g).Width;
				}
				else if(pos > stop)
				{
					break;
				}
			}

			return w;
		}

		/// <summary>
		/// Same sum, with the segment's Start and Stop as inclusive bounds.
		/// </summary>
		public int getTotalImageWidth(GeneralSelection segment, Graphics g)
		{	
			int w	= 0;
			int pos;

			foreach(KeyValuePair<IPosition, ImageEntry> kvp in _imagecontent.Images)
			{
				pos = GetTextOffsetWONLCR(kvp.Key);

				if(pos >=segment.Start && 	pos <= segment.Stop )
				{
					w += kvp.Value.Image.GetSize(g).Width;
				}
				else if(pos > segment.Stop)
				{
					break;
				}
			}

			return w;
		}

		/// <summary>
		/// Returns a copy of images
		/// </summary>
		public ImageEntry[] GetImages()
		{
			// The array is new but holds the document's own ImageEntry objects, so setting
			// Selected on them changes the document, as ResetSelection does.
			ImageEntry[] entries = new ImageEntry[_imagecontent.Images.Count];
			_imagecontent.Images.Values.CopyTo(entries, 0);
			return entries;
		}

		/// <summary>
		/// Returns all images for the specific line.
		/// </summary>
		public ImageEntry[] GetImages(int line)
		{
			return _imagecontent.GetImages(line);
		}

		/// <summary>
		/// Returns all images between the specific range
		/// </summary>
		public ImageEntry[] GetImages(IPosition pos, int length)
		{
			return GetImages(pos.Line, pos.Column, length);
		}

		/// <summary>
		/// Returns all images between the specific range
		/// </summary>
		public ImageEntry[] GetImages(int line, int column, int length)
		{
			return _imagecontent.GetImages(line, column, length);
		}
		
		/// <summary>
		/// A linear search comparing entries with ==; it returns a new position, or null when the
		/// entry is not in this document.
		/// </summary>
		public IPosition GetImagePosition(ImageEntry img)
		{
			foreach(IPosition p in _imagecontent.Images.Keys)
			{
				if(_imagecontent.Images[p] == img)
				{
					return PositionFactory.Create(p.Line, p.Column);
				}
			}

			return null;
		}
		/// <summary>
		/// Return the absolute positions of the images
		/// </summary>
		public IPosition[] GetImagePositions()
		{
			List<IPosition> positions = new List<IPosition>(_imagecontent.Images.Keys);
			// Sorted by IPosition's comparison, so Select and the copy helpers see images in
			// document order.
			positions.Sort();
			return positions.ToArray();
		}

		/// <summary>
		/// Return the absolute positions of the images
		/// </summary>
		public IPosition[] GetImagePositions(int line)
		{
			List<IPosition> positions = new List<IPosition>();

			foreach(IPosition p in _imagecontent.Images.Keys)
			{
				if(p.Line == line)
				{
					positions.Add(p);
				}
			}

			positions.Sort();
			return positions.ToArray();
		}

		/// <summary>
		/// Returns the format information of the specified position (handles invalid positions, for offset instituion positions)
		/// If attribute "start" is not zero the complete string includes a "Start" less than zero.
		/// </summary>
		public FormatInformation[] GetFormatAt(IPosition pos)
		{
			// The raw position becomes a buffer offset, and formats covering it are fetched with
			// length 0; each returned Start is rebased to that offset, so a format beginning 3
			// characters earlier gets Start -3.
			int offset = GetTextOffsetWONLCR(pos);
			FormatInformation[] res = _formatmanager.GetFormats(offset, 0);

			foreach(FormatInformation fmt in res)
			{
				fmt.Start -= offset;
			}

			return res;
		}

		public Font getFontAt(IPosition pos)
		{
			// GetFormatAt gives Starts relative to the position: keeps the formats that begin at
			// or before it and takes the one with the largest Start; DefaultFormat.Font is used
			// when none remain.
			FormatInformation[] fmts = GetFormatAt(pos);

			// Kleiner oder gleich (da position ja exakt sein kann)
			var format = fmts.Where 
				(
					delegate (FormatInformation p)
					{
						return p.Start <= 0;
					}
				).OrderBy
				(
					delegate (FormatInformation p)
					{
						return p.Start;
					}
				).Reverse().FirstOrDefault();

			if(format != null)
			{
				return format.Font;
			}

			// default
			return DefaultFormat.Font;
		}

		/// <summary>
		/// Returns a copy of the formats of a line
		/// </summary>
		public FormatInformation[] GetFormats(int line)
		{
			int offset = _PositionToTextOffsetWONLCR(PositionFactory.Create(line, 0));
			FormatInformation[] res = _formatmanager.GetFormats(offset, GetLine(line).Length);
			int lineoffset;

			foreach(FormatInformation fmt in res)
			{
				// Formats are clipped to the line. Start becomes relative to the line's buffer
				// start, and a format begun on an earlier line gets Start 0 with its Length cut by
				// the same amount: offset 8 with length 10, on a line starting at 12, becomes
				// Start 0 and Length 6.
				lineoffset = fmt.Start - offset;		// Is it the line offset as start -> maybe negative
				fmt.Start = Math.Max(lineoffset, 0);	// We use 0 because the real start is in a previous line
				if(lineoffset < 0) fmt.Length += lineoffset; // Correct the length
			}

			return res;
		}

		/// <summary>
		/// Returns a copy of the formats
		/// Returns the formats between start and end absolute position
		/// </summary>
		public FormatInformation[] GetFormats(IPosition start, IPosition end)
		{
			// Raw positions become buffer offsets without images, as the format ranges count; the
			// formats are clipped the same way as the per-line ones.
			int offset_start = GetTextOffsetWONLCR(start);
			int offset_end = GetTextOffsetWONLCR(end);
			FormatInformation[] res = _formatmanager.GetFormats(offset_start, (offset_end-offset_start));
			int lineoffset;

			foreach(FormatInformation fmt in res)
			{
				lineoffset = fmt.Start - offset_start;	// Is it the line offset as start -> maybe negative
				fmt.Start = Math.Max(lineoffset, 0);	// We use 0 because the real start is in a previous line
				if(lineoffset < 0) fmt.Length += lineoffset; // Correct the length
			}
			return res;
		}

		public FormatInformation[] GetRawFormats()
		{
			Dictionary<GeneralSelection, FormatInformation> fmt = _formatmanager.Segments;
			List<FormatInformation> ret = new List<FormatInformation>(fmt.Count);
			FormatInformation cur = null;

			foreach(GeneralSelection sel in fmt.Keys)
			{
				cur = fmt[sel];
				// Copies the dictionary key's range into the stored format object itself, then
				// sorts the list using FormatInformation's own ordering.
				cur.Start = sel.Start;
				cur.Length = sel.Length;
				ret.Add(cur);
			}

			ret.Sort();

			return ret.ToArray();
		}

		/// <summary>
		/// Returns the absolute position from a image position (a specific position where to get the raw text from the textbuffer)
		/// Remember the actual position is without the image insertion alignment.
		/// </summary>
		public IPosition GetTextPosition(IPosition pos)
		{
			return this.GetTextPosition(pos.Line, pos.Column);
		}

		/// <summary>
		/// Returns the absolute position from a image position (a specific position where to get the raw text from the textbuffer)
		/// </summary>
		public IPosition GetTextPosition(int line, int column)
		{
			IPosition pos = PositionFactory.Create(line, column);
			// Subtracts the images that GetImages reports for columns 0 up to column, so raw (1,4)
			// with images at columns 0 and 2 becomes text (1,2); the lower bound of 0 covers a
			// column that points at an image itself.
			pos.Column -= GetImages(pos.Line, 0, pos.Column).Length;
			pos.Column = Math.Max(pos.Column, 0);  // Cutout of selected image

			return pos;
		}

		/// <summary>
		/// Returns the offset from the specified position (line, column)
		/// </summary>
		public int GetTextOffset(int line, int column)
		{
			return GetTextOffsetWONLCR(PositionFactory.Create(line, column));
		}

		public int includeNLCRtoOffset(int offset)
		{
			int _offset = offset;
			int _cnt = 0;
			
			for(int i=0; i < this.LineCount; i++)
			{
				int l = this._linemanager.GetLengthWONLCR(i);
				if (_offset > l)
				{
					_offset -= l;
					_cnt += Environment.NewLine.Length;
				}
				else
				{
					break;
				}
			}
			return _cnt + offset;
		}

		public int removeNLCRfromOffset(int offset)
		{
			int _offset = offset;
			int _count = 0;
			for(; _count < this.LineCount; _count++)
			{
				if (_offset <= (_linemanager.GetLengthWONLCR(_count)))
				{
					break;
				}
				else
				{
					_offset -= (_linemanager.GetLengthWONLCR(_count)+Environment.NewLine.Length);
				}
			}
			
			int nOffset = (offset - (_count * Environment.NewLine.Length));
			
			return nOffset;
		}

		/// <summary>
		/// Returns the text offset without other text lines (without CR LFs).
		/// </summary>
		public int GetTextOffsetWONLCR(IPosition pos)
		{
			// Raw position to buffer offset: images are removed from the column first, and then
			// the earlier line lengths are summed.
			return _PositionToTextOffsetWONLCR(GetTextPosition(pos));
		}

		public int GetTextOffsetW_NLCR(IPosition pos)
		{
			return _PositionToTextOffsetW_NLCR(GetTextPosition(pos));
		}

		/// <summary>
		/// Returns the real position in the document by the specified position
		/// </summary>
		public IPosition GetRealPosition(IPosition pos)
		{
			return GetRealPosition(pos.Line, pos.Column);
		}

		/// <summary>
		/// Returns the real position in the document by the specified position
		/// </summary>
		public IPosition GetRealPosition(int line, int column)
		{
			IPosition pos = PositionFactory.Create(line, column);
			// Adds the images found in columns 0 up to column, so text (1,2) on a line with an
			// image at column 0 becomes raw (1,3).
			pos.Column += GetImages(pos.Line, 0, pos.Column).Length;
			return pos;
		}

		public IPosition GetRealPosition(int offset)
		{
			// Buffer offset to raw position: the offset is first mapped to a text position, which
			// is then shifted by images.
			IPosition pos = this._OffsetToTextPositionWONLCR(offset);
			return GetRealPosition(pos.Line, pos.Column);
		}

		#endregion	// Get functions for document informations (Get...)

		#region Format handling functions

		/// <summary>
		/// Inserts a new format segment into the document. length is the absolute length to insert
		/// </summary>
		public void InsertFormat(IPosition pos, int length, FormatInformation format)
		{
			if(this.ReadOnly) return;

			// The format range is in buffer offsets: the raw position is converted first, length
			// counts text characters only, and -1 is passed to the factory as the range ID.
			IPosition textpos = GetTextPosition(pos); 
			int startoffset = _PositionToTextOffsetWONLCR(textpos);
			GeneralSelection newRange = SelectionFactory.CreateFromOffsetAndLength(startoffset, length, -1);

			_formatmanager.Insert(newRange, format);

			// The undo entry gets the same range object that the format manager stored.
			this.UndoStack.Push(new UndoInsertFormat(newRange, format, false));

			OnFormatChanged(new FormatEventArgs(startoffset, false));
		}

		/// <summary>
		/// Inserts a new format segment into the document. length is the absolute length to insert
		/// </summary>
		public void InsertFormat(GeneralSelection segment, FormatInformation format)
		{
			if(this.ReadOnly) return;

			_formatmanager.Insert(segment, format);
			this.UndoStack.Push(new UndoInsertFormat(segment, format, false));
			this.OnFormatChanged(new FormatEventArgs(segment.Start, false));
		}
		
		/// <summary>
		/// Removes a specific format segment
		/// </summary>
		public void  RemoveFormat(GeneralSelection segment)
		{
			if(this.ReadOnly) return;

			// No undo entry is pushed here, unlike in InsertFormat.
			_formatmanager.Remove(segment);
			this.OnFormatChanged(new FormatEventArgs(segment.Start, false));
		}

		/// <summary>
		/// Clears the specified segment of the default format
		/// </summary>
		public void ClearFormat(IPosition pos, int length)
		{
			if(this.ReadOnly) return;

			IPosition textpos = GetTextPosition(pos); 
			int startoffset = _PositionToTextOffsetWONLCR(textpos);
			// The flag in FormatEventArgs is true for clearing and for whole-document changes, and
			// false for single segment inserts and removals.
			_formatmanager.ClearFormats(startoffset, length);
			this.OnFormatChanged(new FormatEventArgs(startoffset, true));
		}

		/// <summary>
		/// Clears the complete formatting of a document
		/// </summary>
		public void ClearFormats()
		{
			// Empties the segment dictionary directly, without the ReadOnly check or an undo
			// entry.
			_formatmanager.Segments.Clear();
			this.OnFormatChanged(new FormatEventArgs(0, true));
		}

		/// <summary>
		/// Starts drawing the document
		/// </summary>
		public void Draw(Graphics g, Rectangle clip)
		{
			// Drawing is left entirely to the delegate; with none set, Draw does nothing.
			if(DrawDelegate != null)
			{
				DrawDelegate(this, g, clip);
			}
		}

		/// <summary>
		/// Indicates if there is an image inserted into the text
		/// </summary>
		public bool HasImageAt(IPosition pos, int length)
		{
			return this.HasImageAt(pos.Line, pos.Column, length);
		}

		/// <summary>
		/// Indicates if there is an image inserted into the text
		/// </summary>
		public bool HasImageAt(int line, int column, int length)
		{
			return _imagecontent.HasImageAt(line, column, length);
		}

		#endregion	// Format handling functions

		#region Selecting

		public void ResetSelection()
		{
			// Image flags are cleared along with the bounds, so SelectionLength and
			// SelectionHasImage no longer count images.
			foreach( ImageEntry e in this.GetImages())
			{
				e.Selected = false;
			}

			_selection_start = PositionFactory.Create(0, 0);
			_selection_end = PositionFactory.Create(0, 0);
			_selection.Reset();

			// do not make the method OnSelectionChanged here because the end could be different
		}

		public void SelectWONLCR(int Start, int End)
		{
			Select(_OffsetToTextPositionWONLCR(Start), _OffsetToTextPositionWONLCR(End));
		}

		public void SelectW_NLCR(int Start, int End)
		{
			Select(_OffsetToTextPositionW_NLCR(Start), _OffsetToTextPositionW_NLCR(End));
		}
		/// <summary>
		/// Make a selection and mark it
		/// </summary>
		public void Select(IPosition start, IPosition end)
		{
			IPosition textpos_start = null;
			IPosition textpos_end = null;
			int length;

			// The bounds are swapped so that start is never after end; the clamping below writes
			// into the caller's position objects.
			if(start.CompareTo(end) > 0)
			{
				IPosition tmp = end;
				end = start;
				start = tmp;
			}

			// Lines are clamped to 0 through LineCount-1 and columns to 0 through the raw line
			// length, so (7,50) in a 3-line document whose last line has 4 raw columns becomes
			// (2,4).
			start.Line = Math.Min(Math.Max(0, start.Line), LineCount-1);
			start.Column = Math.Max(0, start.Column);
			start.Column = Math.Min(GetLineLength(start.Line), start.Column);

			end.Line = Math.Min(LineCount-1, Math.Max(end.Line, 0));
			end.Column = Math.Max(0, end.Column);
			end.Column = Math.Min(GetLineLength(end.Line), end.Column);

			_selection_start = PositionFactory.Create(start.Line, start.Column);
			_selection_end = PositionFactory.Create(end.Line, end.Column);

			textpos_start = GetTextPosition(start);
			textpos_end = GetTextPosition(end);
			// This length counts text only; images inside the range are tracked through their
			// Selected flags instead.
			length = _PositionToTextOffsetWONLCR(textpos_end) - _PositionToTextOffsetWONLCR(textpos_start);
			ImageEntry img;
			
			// Every image is flagged again. On the start line, images from the start column on are
			// selected (and only those before the end column when both ends share the line); on
			// the end line, those before the end column; on lines between, all; elsewhere, none.
			foreach(IPosition p in GetImagePositions())
			{
				img = _imagecontent.Images[p];
				if(p.Line == start.Line)
				{
					if(start.Line == end.Line)
					{
						img.Selected = p.Column >= start.Column && p.Column < end.Column;
					}
					else
					{
						img.Selected = p.Column >= start.Column;
					}
				}
				else if(p.Line == end.Line)
				{
					img.Selected = p.Column < end.Column;
				}
				else if(p.Line > start.Line && p.Line < end.Line)
				{
					img.Selected = true;
				}
				else
				{
					img.Selected = false;
				}
			}

			// The bounds and image flags are already final here, so a SelectionChanged raised
			// through the segment's Changed event sees them.
			_selection.Select(_PositionToTextOffsetWONLCR(textpos_start), length);
		}

		public IDocument GetCurrentSelection()
		{
			if(HasSelected)
			{
				return GetSelection(SelectionStart, SelectionEnd);
			}
			else
			{
				// Without a selection, an empty range at the document start is copied, giving an
				// empty document of the same content type.
				return GetSelection(PositionFactory.Create(0, 0), PositionFactory.Create(0, 0));
			}
		}

		/// <summary>
		/// Returns a new document instance which contains the selected text only
		/// If there are no values selected than the method returns an empty document
		/// </summary>
		public IDocument GetSelection(IPosition start, IPosition end)
		{
			IPosition start_pos = null;
			IPosition end_pos = null;
			int start_offset;
			int length;
			IDocument newDoc = null;

			// The range in buffer offsets is used for copying formats; images are copied line by
			// line using raw columns.
			start_pos = GetTextPosition(start);
			end_pos = GetTextPosition(end);
			start_offset = _PositionToTextOffsetWONLCR(start_pos);
			length = (_PositionToTextOffsetWONLCR(end_pos) - start_offset);
			
			// A new document built with the content-type constructor; the default format is cloned
			// only when it is not FormatInformation.Empty, while the draw delegate is shared.
			newDoc = new Document(this._contenttype);
			if(this.DefaultFormat != null && this.DefaultFormat != FormatInformation.Empty)
			{
				newDoc.DefaultFormat = (FormatInformation)this.DefaultFormat.Clone();
			}
			newDoc.DrawDelegate = this.DrawDelegate;

			// No need to change lines
			if(start.Line == end.Line)
			{
				string text = this.GetText(start, end);
				newDoc.Insert(0, 0, text);
				this._CopyToFormats(newDoc, start_offset, length);
				this._CopyToImages(newDoc, start.Line, start.Column, end.Column, 0);
			}
			else // we have to change the line, so do a readout of data chunks
			{
				// The tail of the first line, each middle line and the head of the last line go
				// into consecutive lines of the new document; a later empty piece is added with
				// InsertNewLine rather than an empty Insert (the new document's line 0 exists already).
				string tmp = null;
				int offsetline = 1;

				tmp = this.GetLine(start_pos.Line).Substring(start_pos.Column);
				if(tmp!="")
				{
					newDoc.Insert(0, 0, tmp);
				}
				// End -1 copies every image from start.Column to the line's end; middle lines copy
				// all their images from column 0.
				this._CopyToImages(newDoc, start.Line, start.Column, -1, 0);
				for(int i=start.Line+1;i<end.Line;i++)
				{
					tmp = this.GetLine(i);
					if(tmp=="")
					{
						newDoc.InsertNewLine(offsetline, 0);
					}
					else
					{
						newDoc.Insert(offsetline, 0, tmp);
					}
					this._CopyToImages(newDoc, i, 0, -1, offsetline++);
				}
				tmp = this.GetLine(end_pos.Line).Substring(0, end_pos.Column);
				if(tmp=="")
				{
					newDoc.InsertNewLine(end.Line-start.Line, 0);
				}
				else
				{
					newDoc.Insert(end.Line-start.Line, 0, tmp);
				}
				// The last line's images before end.Column land on line end.Line-start.Line, the
				// new document's last line.
				this._CopyToImages(newDoc, end.Line, 0, end.Column, end.Line-start.Line);
				this._CopyToFormats(newDoc, start_offset, length);
			}

			return newDoc;
		}
		#endregion	// Selecting

		#region Merge

		/// <summary>
		/// Inserts a document at a specified position
		/// </summary>
		/// <param name="doc">Document to merge</param>
		/// <param name="pos">Position where it can be merged</param>
		/// <param name="queued"></param>
		/// <returns>The absolute merge end position</returns>
		public IPosition Merge(IDocument doc, IPosition pos, bool queued)
		{
			IPosition textpos = null;
			IPosition final = null;
			int offset = 0;
			int offset_inserted = 0;
			int finaloffset = 0;
			string line = null;

			// Check if this document is readonly
			if(this.ReadOnly) return EmptyPosition.Instance;

			// The merged document's first line is inserted at pos within the existing line; any
			// further lines are added after it.
			line = doc.GetLine(0);
			final = PositionFactory.Create(pos.Line, pos.Column);
			// The buffer offset of the merge point; offset_inserted keeps it for format copying
			// and for the document event.
			textpos = this.GetTextPosition(pos);
			offset = this._PositionToTextOffsetWONLCR(textpos);
			offset_inserted = offset;
			
			_textbuffer.Insert(offset, line);
			_linemanager.Insert(pos.Line, line.Length);
			_imagecontent.MoveImages(pos.Line, pos.Column, line.Length);
			_formatmanager.MoveFormats(offset, line.Length);
			
			// we need to split the format segments because next formats us insert
			// within the other new segments...
			List<GeneralSelection[]> splittedsegments = _formatmanager.SplitFormats(offset, line.Length);

			// Images of the merged first line go to pos.Line, with their raw columns shifted by
			// pos.Column.
			this._CopyFromImages(doc, 0, pos);
			finaloffset += line.Length;
			// final tracks the raw end of the merged content; a single-line merge ends at
			// pos.Column plus the first line's raw length.
			final.Column += doc.GetLineLength(0);
		
			if(doc.LineCount > 1)
			{
				// The line is broken after the inserted first line, at its text column for the
				// line manager and at its raw column, merged images included, for the image table;
				// the rest of the original line becomes the next line.
				_linemanager.InsertNewLine(pos.Line, textpos.Column+line.Length);
				_imagecontent.InsertNewLine(pos.Line, pos.Column+line.Length+doc.GetImages(0).Length);

				// Each middle line becomes a new line inserted ahead of the line that holds the
				// original remainder.
				for(int i=1;i<doc.LineCount-1;i++)
				{
					int line_num = pos.Line + i;
					offset = this._PositionToTextOffsetWONLCR(PositionFactory.Create(line_num, 0));
					line = doc.GetLine(i);
					_linemanager.InsertNewLine(line_num, 0);
					_linemanager.Insert(line_num, line.Length);
					_imagecontent.InsertNewLine(line_num, 0);
					_textbuffer.Insert(offset, line);
					_formatmanager.MoveFormats(offset, line.Length);
					this._CopyFromImages(doc, i, PositionFactory.Create(line_num, 0));
					finaloffset += line.Length;
				}

				// The last merged line is put at the start of the line holding the remainder, so
				// the images already there move right by its length.
				textpos = PositionFactory.Create(pos.Line + doc.LineCount-1, 0);
				offset = this._PositionToTextOffsetWONLCR(textpos);
				line = doc.GetLine(0+doc.LineCount-1);
				_linemanager.Insert(textpos.Line, line.Length);
				_textbuffer.Insert(offset, line);
				_imagecontent.MoveImages(textpos.Line, 0, line.Length);
				_formatmanager.MoveFormats(offset, line.Length);
				this._CopyFromImages(doc, 0+doc.LineCount-1, textpos);
				finaloffset += line.Length;

				final.Line += doc.LineCount-1;
				final.Column = doc.GetLineLength(0+doc.LineCount-1);
			}

			// All merged formats are placed relative to offset_inserted, the start of the merged
			// text in this buffer.
			this._CopyFromFormats(doc, offset_inserted);

			// The undo entry keeps the merged document and the segment pairs that SplitFormats
			// returned at the merge point.
			this.UndoStack.Push(new UndoMerge(pos, final, doc, splittedsegments, queued));

			_RaiseDocumentChanged(offset_inserted, -1, DocumentEventType.Insert);

			return final;
		}
	
		#endregion	// Merge

		#region Global actions

		/// <summary>
		/// Changes a format for the complete document (e.g. font for all format segments)
		/// </summary>
		/// <param name="part">Specific attribute to change</param>
		/// <param name="data">Data which is a dependency of the attribute</param>
		public void ChangeFormats(DocumentFormat part, object data)
		{
			if(this.ReadOnly) return;

			switch(part)
			{
				case DocumentFormat.Font:
					// Each segment gets its own clone of the Font, so no two segments or the
					// default format share one Font instance.
					foreach(FormatInformation f in _formatmanager.Segments.Values)
					{
						f.Font = (Font)(((Font)data).Clone());
					}
					DefaultFormat.Font = (Font)(((Font)data).Clone());
					break;
				case DocumentFormat.BgColor:
					foreach(FormatInformation f in _formatmanager.Segments.Values)
					{
						f.BgColor = (Color)data;
					}
					DefaultFormat.BgColor = (Color)data;
					break;
				case DocumentFormat.FgColor:
					foreach(FormatInformation f in _formatmanager.Segments.Values)
					{
						f.FgColor = (Color)data;
					}
					DefaultFormat.FgColor = (Color)data;
					break;
				// Any other part throws before FormatChanged is raised.
				default:
					throw new System.ArgumentException("Invalid Format argument", "part");
			}

			OnFormatChanged(new FormatEventArgs(0, true));
		}

		/// <summary>
		/// Sets multiple Formats into the format segments dictionary
		/// </summary>
		/// <param name="keys">Keys (Ranges) of the format segments dictionary</param>
		/// <param name="values">Values (Format Information) of the format segments dictionary</param>
		public void SetFormats(GeneralSelection[] keys, FormatInformation[] values)
		{
			if(this.ReadOnly) return;

			if(keys.Length != values.Length) throw new ArgumentException("arrays are not of equal length", "keys, values");
			
			// Replaces all segments; when a key repeats, the later value wins because the indexer
			// overwrites. No undo entry is pushed.
			_formatmanager.Segments.Clear();

			for(int i=0; i < keys.Length; i++)
			{
				_formatmanager.Segments[keys[i]] = values[i];
			}

			OnFormatChanged(new FormatEventArgs(0, true));
		}

		/// <summary>
		/// Clears the whole document 
		/// </summary>
		public void Clear()
		{
			// Check if this document is readonly
			if(this.ReadOnly) return;

			// Undo is muted and emptied, so the clearing itself cannot be undone.
			this.UndoStack.AcceptChanges = false;
			this.UndoStack.Clear();
			_selection_start = PositionFactory.Create(0, 0);
			_selection_end = PositionFactory.Create(0, 0);
			// The handler is detached while Start and Length are zeroed, so Clear raises no
			// SelectionChanged; only Cleared is raised at the end, neither DocumentChanged nor
			// TextChanged.
			_selection.Changed -= _SelectionChanged;

			_selection.Start = 0;
			_selection.Length = 0;

			_selection.Changed += _SelectionChanged;
			_formatmanager.Segments.Clear();
			_textbuffer.Text = "";
			_imagecontent.Images.Clear();
			_linemanager.Clear();
			// One empty line is added again, as in the constructor, so LineCount is 1 afterwards.
			_linemanager.Add(0);
			this.UndoStack.AcceptChanges = true;
			OnCleared(EventArgs.Empty);
		}

		/// <summary>
		/// Clears all text except images (all positions where inserted images are)
		/// </summary>
		public void ClearText()
		{
			// Check if this document is readonly
			if(this.ReadOnly) return;

			ImageEntry[] entries = this.GetImages();
			int pos_col = 0;
			this.Clear();
			this.UndoStack.AcceptChanges = false;
			foreach(ImageEntry entry in entries)
			{
				this.Insert(0, pos_col, entry.Image);
				pos_col++;
			}
			this.UndoStack.AcceptChanges = true;
		}
		#endregion	// Global actions

		#region Specific actions

		/// <summary>
		/// Lower or upper the complete selection
		/// </summary>
		public void ChangeCasing(IPosition start, IPosition end, CharCasing casing, Cul culture)
		{
			int startoffset, stopoffset, length;
			string chars;

			// Start and end are raw positions converted to buffer offsets, so images inside the
			// range are skipped.
			startoffset = GetTextOffsetWONLCR(start);
			stopoffset = GetTextOffsetWONLCR(end);
			length = stopoffset - startoffset;

			chars = _textbuffer.GetText(startoffset, length);

			// Casing values other than Lower and Upper leave the characters as read, but the
			// buffer range is still rewritten.
			switch(casing)
			{
				case CharCasing.Lower:
					chars = chars.ToLower(culture);
					break;
				case CharCasing.Upper:
					chars = chars.ToUpper(culture);
					break;
			}

			// Only the buffer is rewritten, by removal and reinsertion at the same offset; line
			// lengths, formats and images keep their places, and no undo entry or event follows.
			_textbuffer.Remove(startoffset, length);
			_textbuffer.Insert(startoffset, chars);
		}

		/// <summary>
		/// Inverts the casing of the complete selection
		/// </summary>
		public void InvertCasing(IPosition start, IPosition end, Cul culture)
		{
			char ch;
			string tmp = "";
			int startoffset, stopoffset, length;
			string chars;

			startoffset = GetTextOffsetWONLCR(start);
			stopoffset = GetTextOffsetWONLCR(end);
			length = stopoffset - startoffset;

			chars = _textbuffer.GetText(startoffset, length);

			foreach(char c in chars)
			{
				ch = c;
				// Letters change case through ExtChar with the given culture; letters without case
				// and all non-letters are kept as they are.
				if(char.IsLetter(ch))
				{
					if(char.IsLower(ch))
						tmp += ExtChar.ToUpper(ch, culture);
					else if(char.IsUpper(ch))
						tmp += ExtChar.ToLower(ch, culture);
					else
						tmp += ch;
				}
				else
				{
					tmp += ch;
				}
			}
			// Written back as in ChangeCasing, in the buffer only.
			_textbuffer.Remove(startoffset, length);
			_textbuffer.Insert(startoffset, tmp);
		}

		#endregion	// Specific actions
		

		#region Get functions (GetLineLength and GetLineStart)

		/// <summary>
		/// Returns the raw length of the specified line
		/// </summary>
		public int GetLineLength(int line)
		{
			// Raw length: the text characters plus one column per image, without the line break.
			int ret = _linemanager.GetLengthWONLCR(line);
			return  ret + GetImages(line).Length;
		}

		/// <summary>
		/// Gets the line start raw
		/// </summary>
		public int GetLineStart(int line)
		{
			// The buffer offset of the line's first character, counting neither line breaks nor
			// images.
			int pos = GetTextOffsetWONLCR(PositionFactory.Create(line, 0));

			return pos;
		}

		/// <summary>
		/// Gets all line starts raw
		/// </summary>
		public int[] getAllLineStarts()
		{
			int[] lines = new int[this.LineCount];
			for(int i=0;i<LineCount;i++)
			{
				lines[i] = GetTextOffsetWONLCR(PositionFactory.Create(i, 0));
			}

			return lines;
		}

		/// <summary>
		/// Gets the line start and end indices
		/// </summary>
		public GeneralSelection getLineIndices(int line)
		{
			int end;
			// A negative line, or one at or past LineCount, throws.
			if(LineCount <= line | line < 0 )
			{
				throw new ArgumentOutOfRangeException("lineNumber non existent");
			}
			int start = this.GetLineStart(line);
			if(LineCount > line)
			{
				// For the last line, line+1 equals LineCount, so GetLineStart reaches the offset
				// helper's total-length case and the range ends at the end of the text.
				end = this.GetLineStart(line+1);
			}
			else
			{
				end = _textbuffer.Length;
			}
			
			return SelectionFactory.CreateFromStartAndStop(start, end, -1);
		}

		/// <summary>
		/// Gets all line number selections
		/// </summary>
		public GeneralSelection[] getAllLineIndices()
		{
			GeneralSelection[] selections = new GeneralSelection[LineCount];
			int[] lines = this.getAllLineStarts();
			// Each line's range runs from its start to the next line's start; line breaks take no
			// room.
			for(int i=0;i<lines.Length-1;i++)
			{
				selections[i] = SelectionFactory.CreateFromStartAndStop(lines[i], lines[i+1], -1);
			}
			selections[lines.Length-1] = SelectionFactory.CreateFromStartAndStop(lines[lines.Length-1], _textbuffer.Length, -1);
			return selections;
		}
		#endregion	// Get functions (GetLineLength and GetLineStart)

        /// <summary>
        /// iterates through all given segment pairs and merges the first part to the second part.
        /// </summary>
        /// <param name="segs">Segments to be merged.</param>
        public void MergeSegments(List<GeneralSelection[]> segs)
        {
            foreach (GeneralSelection[] tmp in segs)
            {	
                // Each pair is handed to MergeFormats as the first and second part, in list order.
                this._formatmanager.MergeFormats(tmp[0], tmp[1]);
            }
        }

		#region "Protected Event - Trigger (On...)"

		/// <summary>
		/// Rises the TextChanged event.
		/// When yor override this method in a derived class, be sure
		/// to call the base class's methods so that registered delegates
		/// receive the event.
		/// </summary>
		protected void onTextChanged(object sender = null, EventArgs args = null)
		{
			// The sender defaults to this document; the args stay null when none are given.
			if(this.TextChanged != null) this.TextChanged(sender ?? this, args);
		}

		/// <summary>
		/// Raises the DocumentChange event. When you override this method in a derived class, be sure to call the
		/// base class's methods so that registered delegates receive the event.
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnDocumentChanged (DocumentEventArgs e)
		{
			if(DocumentChanged != null) DocumentChanged(this, e);
		}

		/// <summary>
		/// Raises the FormatChange event.
		/// When you override this method in a derived class, be sure to call the
		/// base class's methods so that registered delegates receive the event.
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnFormatChanged (FormatEventArgs e)
		{
			if(FormatChanged != null) FormatChanged(this, e);
		}

		/// <summary>
		/// Triggers the selection changed event
		/// </summary>
		protected virtual void OnSelectionChanged(EventArgs e)
		{
			if(SelectionChanged != null) SelectionChanged(this, e);	
		}

		protected virtual void OnCleared(EventArgs e)
		{
			if(Cleared != null) Cleared(this, e);	
		}

		#endregion	// "Protected Event - Trigger (On...)"

		#region Private document text functions

		/// <summary>
		/// Internally inserts a raw text (raw is considered as text without images, the pos is a shifted position) 
		/// into the document's textbuffer
		/// </summary>
		/// <remarks>Lines are delimited with platform dependent delimiters of Environment.NewLine</remarks>
		/// <remarks>Formats handle format segments. There is NO distinction between shifted and unshifted offsets</remarks>
		/// <remarks>Images are absolute (everything is absolute here)</remarks>
		private IPosition _InsertRawText(IPosition pos, int offset, string text)
		{
			GeneralSelection[] formatsegs = null;
			string line;
			IPosition textinsertpos = this.GetTextPosition(pos);
			IPosition absolutepos = PositionFactory.Create(pos.Line, pos.Column);
			// Regex.Split acts as a plain split here because Environment.NewLine has no regex
			// special characters; text ending in a line break yields an empty last piece, which
			// still breaks the line.
			string[] lines = Regex.Split (text, Environment.NewLine);
	
			for(int i=0;i< lines.Length; i++)
			{
				line = lines[i];
				_textbuffer.Insert(offset, line);
				_linemanager.Insert(textinsertpos.Line, line.Length);

				// correct the length of the format segmant
				formatsegs = _formatmanager.GetFormatSegments(offset, 0);
				foreach(GeneralSelection fs in formatsegs)
				{
					fs.Length += line.Length;
				}

				_formatmanager.MoveFormats(offset, line.Length);
				_imagecontent.MoveImages(absolutepos.Line, absolutepos.Column, line.Length);

				// Both positions advance: textinsertpos in text columns for the line manager,
				// absolutepos in raw columns for the image table.
				textinsertpos.Column += line.Length;
				absolutepos.Column += line.Length;
				
				// Every piece except the last ends with a break, which splits the current line so
				// that its remainder goes to the next line.
				if(i != lines.Length-1)
				{
					this.GetImages(textinsertpos.Line, 0, textinsertpos.Column);
					this.GetLineLength(textinsertpos.Line);
					_linemanager.InsertNewLine(textinsertpos.Line, textinsertpos.Column);
					_imagecontent.InsertNewLine(absolutepos.Line, absolutepos.Column);
				}
				
				textinsertpos.Line += 1;
				textinsertpos.Column = 0;
				absolutepos.Line += 1;
				absolutepos.Column = 0;

				// Move offset
				offset += line.Length;
			}

			// The loop left Line one past the last piece, so it steps back; the column is the last
			// piece's length, a text column on the final line.
			textinsertpos.Column = lines[lines.Length-1].Length;
			textinsertpos.Line -= 1;
			// One undo entry covers the whole multi-line insert, from the raw start to this text
			// end position.
			this.UndoStack.Push(new UndoInsertText(pos, textinsertpos, text, false));
			return textinsertpos;
		}

		/// <summary>
		/// Returns the (internal) raw text position (without nlcr) from a visible document position (not shifted for images, raw position)
		/// </summary>
		private int _PositionToTextOffsetWONLCR(IPosition pos)
		{
			int retval = 0;

			// Negative input maps to 0, and a line past the end maps to the total text length.
			if(pos.Line < 0 || pos.Column < 0) return 0;
			if(pos.Line >= LineCount) return _linemanager.TotalLength;

			// Sums the text lengths of the earlier lines, so with lengths 5 and 3 the position
			// (1,2) gives 5 + 2 = 7.
			for(int i = 0; i < pos.Line; i++)
			{
				retval += _linemanager.GetLengthWONLCR(i);
			}

			// Columns past the line are clamped, and the clamped value is written into the
			// caller's position object.
			if(pos.Column > _linemanager.GetLengthWONLCR(pos.Line))
			{
				pos.Column = _linemanager.GetLengthWONLCR(pos.Line);
			}

			return  (retval + pos.Column);
		}
		/// <summary>
		/// Returns the (internal) raw text position (with nlcr) from a visible document position (not shifted for images, raw position)
		/// </summary>
		private int _PositionToTextOffsetW_NLCR(IPosition pos)
		{
			int retval = 0;
			
			if(pos.Line < 0 || pos.Column < 0) return 0;
			if(pos.Line >= LineCount) return _linemanager.TotalLength;

			// The same walk, except that earlier lines count with their line break as
			// GetLengthW_NLCR reports it; the column is still clamped to the line's text length.
			for(int i = 0; i < pos.Line; i++)
			{
				retval += _linemanager.GetLengthW_NLCR(i);
			}

			if(pos.Column > _linemanager.GetLengthWONLCR(pos.Line))
			{
				pos.Column = _linemanager.GetLengthWONLCR(pos.Line);
			}

			return  (retval + pos.Column);
		}
		/// <summary>
		/// Returns the absolute position of the raw offset (this function doesn't work with shifted positions)
		/// </summary>
		private IPosition _OffsetToTextPositionWONLCR(int offset)
		{
			int line = 0;
			int l = 0;

			for(int i = 0; i < LineCount; i++)
			{
				l = _linemanager.GetLengthWONLCR(i);

				// Be in sync with the empty new line...
				if(offset == 0 && l == 0) return PositionFactory.Create(line, 0);

				// start from 0 and a line with 0 is given - lets return the last position
				if(line == LineCount-1 && offset == l) return PositionFactory.Create(line, offset);

				if(offset <= l) return PositionFactory.Create(line, offset);
				
				offset -= l;
				line++;
			}
			// Offsets past the total length return null; _RaiseDocumentChanged checks for this.
			return null;
		}

		/// <summary>
		/// Returns the absolute position of the raw offset (this function doesn't work with shifted positions)
		/// </summary>
		private IPosition _OffsetToTextPositionW_NLCR(int offset)
		{
			int _offset = offset;
			int line = 0;
			int l = 0;

			for(int i = 0; i < LineCount; i++)
			{
				l = _linemanager.GetLengthW_NLCR(i);

				// Be in sync with the empty new line...
				if(_offset == 0 && l == 0) return PositionFactory.Create(line, 0);

				// start from 0 and a line with 0 is given - lets return the last position
				if(line == LineCount-1 && _offset == l) return PositionFactory.Create(line, _offset);

				// Unlike the WONLCR version, an offset equal to a line's W_NLCR length moves to
				// column 0 of the next line, except on the last line, which keeps its end
				// position.
				if(_offset < l) return PositionFactory.Create(line, _offset);
				if(_offset == l) return PositionFactory.Create(line+1, 0);
				
				_offset -= l;
				line++;
			}
			return null;
		}

		#endregion	// Private document text functions

		#region Private document format functions

		private ImageEntry[] _GetSelectedImages()
		{
			List<ImageEntry> imgs = new List<ImageEntry>();

			// Flags are read only while a selection exists, so leftover flags never count.
			if(HasSelected)
			{
				foreach(ImageEntry e in this.GetImages())
				{
					if(e.Selected)
					{
						imgs.Add(e);
					}
				}
			}

			return imgs.ToArray();
		}

		#endregion // Private document format functions

		/// <summary>
		/// Copy images relative from the absolute position (line end) with line number 0
		/// so the offset is always filled with nulls if line is not zero
		/// </summary>
		private void _CopyToImages(IDocument doc, int line, int start, int end, int toline)
		{
			bool check;
			List<IPosition> positions = new List<IPosition>(_imagecontent.Images.Keys);
			positions.Sort();
			ImageEntry img;

			foreach(IPosition p in positions)
			{
				check = false;
				// Images on line at or after start, and before end unless end is -1, are cloned
				// into doc on toline with their columns shifted left by start; the sorted order
				// keeps the inserts running left to right.
				if(p.Line == line && p.Column >= start)
				{
					if(end == -1)
					{
						check = true;
					}
					else
					{
						check = (end != -1 && p.Column < end);
					}

					if(check)
					{
						img = _imagecontent.Images[p];
						doc.Insert(toline, p.Column-start, (IImage)img.Image.Clone());
					}
				}
			}
		}

		/// <summary>
		/// Copy formats to document - from absolute offset
		/// </summary>
		private void _CopyToFormats(IDocument doc, int offset, int length)
		{
			GeneralSelection fmt = null;
			int endlength = offset + length;
			FormatInformation val;

			foreach(GeneralSelection key in _formatmanager.Segments.Keys)
			{
				// Three kinds of overlap with the range from offset to offset+length: a segment
				// starting before it is cut to begin at 0, one inside it is shifted left by
				// offset, and one running past its end is cut there. With offset 10 and length 5,
				// segments 8-12, 11-14 and 13-18 become start 0 length 2, start 1 length 3 and
				// start 3 length 2.
				if( (key.Start < offset) && (key.Stop > offset) )
				{
					fmt = SelectionFactory.CreateFromOffsetAndLength(0, Math.Min(key.Stop-offset, length), key.ID);
				}
				else if(key.Start >= offset && key.Stop <= endlength)
				{
					fmt = SelectionFactory.CreateFromOffsetAndLength(key.Start-offset, key.Length, key.ID);
				}
				else if(key.Start < endlength && key.Stop > endlength)
				{
					fmt = SelectionFactory.CreateFromOffsetAndLength(key.Start-offset, endlength-key.Start, key.ID);
				}
				else
				{
					fmt = null;
				}

				if(fmt != null)
				{
					val = _formatmanager.Segments[key];
					// Values are cloned, so the new document's formats can change without touching
					// these; keys keep their ID.
					doc._formatmanager.Insert(fmt, val.Clone() as FormatInformation);
				}
			}
		}

		/// <summary>
		/// Copy (merge) images from the source document to the current document start at the specified position.
		/// This method only considers the line of the document in the specified position.
		/// </summary>
		private void _CopyFromImages(IDocument doc, int docline, IPosition pos)
		{
			ImageEntry entry = null;
			List<IPosition> positions = new List<IPosition>(doc._imagecontent.Images.Keys);
			positions.Sort();

			foreach(IPosition p in positions)
			{
				// Only images on docline are copied; each is cloned and placed on pos.Line with
				// its column shifted right by pos.Column.
				if(p.Line == docline)
				{
					entry = doc._imagecontent.Images[p];
					_imagecontent.Insert(PositionFactory.Create(pos.Line, p.Column+pos.Column) , entry.Image.Clone() as IImage);
				}
			}
		}

		private bool _CompareFormats(FormatInformation fmt1, FormatInformation fmt2)
		{
			// Two formats count as equal only when background, foreground and font all compare
			// equal.
			if(fmt1.BgColor.Equals(fmt2.BgColor))
			{
				if( fmt1.FgColor.Equals(fmt2.FgColor) &&
					fmt1.Font.Equals(fmt2.Font) )
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Copy (merge) formats from the source document to the current document start at the specified offset.
		/// </summary>
		private void _CopyFromFormats(IDocument doc, int offset)
		{
			bool linemerged = false;
			
			List<GeneralSelection>	toRemove		= new List<GeneralSelection>();

			Dictionary<GeneralSelection, FormatInformation> 
				fmts = doc._formatmanager.Segments;

			Dictionary<GeneralSelection, FormatInformation> 
				our = _formatmanager.Segments;

			// The merged document's text length, line breaks included, is used to tell whether a
			// segment reaches the end of that text.
			int length = doc.GetText().Length;
			bool mergesegs = false;
			GeneralSelection k2 = null;

			foreach(GeneralSelection k in fmts.Keys)
			{
				linemerged = false;

				// k2 starts as the merged segment at its place in this buffer; a segment's Stop
				// stays when its Start is set.
				k2 = SelectionFactory.CreateFromOffsetAndLength(k.Start+offset, k.Length, k.ID);

				foreach(GeneralSelection our_line in our.Keys)
				{
					mergesegs = _CompareFormats(fmts[k], our[our_line]);
					// A merged segment joins one of ours only when the IDs and the looks match:
					// ours ending exactly at offset absorbs a merged segment starting at 0, and
					// ours starting right after the merged text absorbs a merged segment that
					// reaches its end.
					if(k.ID == our_line.ID)
					{
						// will they be empty in any case?
						if( mergesegs )
						{
							if(k.Start == 0 && our_line.Stop == offset)
							{
								k2.Start = our_line.Start;
								// Absorbed segments are removed only after all merged segments are
								// placed, so every comparison sees the original segments.
								toRemove.Add(our_line);
								linemerged = true;
							}
							else if(k.Stop == length && our_line.Start == offset+length)
							{
								k2.Start = Math.Min(k2.Start, k.Start+offset);
								k2.Length += our_line.Length;
								toRemove.Add(our_line);
								linemerged = true;
							}
						}
					}
				}

				if(linemerged)
				{
					_formatmanager.Insert(k2, fmts[k]);
				}
				else
				{
					// An unmatched segment is shifted by the merge offset and otherwise kept as it
					// is.
					_formatmanager.Insert(SelectionFactory.CreateFromOffsetAndLength(k.Start+offset, k.Length, k.ID), fmts[k]);
				}
			}

			foreach(GeneralSelection k in toRemove)
			{
				_formatmanager.Remove(k);
			}
		}

		/// <summary>
		/// Rises the document change event
		/// </summary>
		private void _RaiseDocumentChanged(int offset, int length, DocumentEventType type)
		{
			// Turns a buffer offset and length into raw start and end positions. Length -1 reports
			// up to the last raw column of the last line, a Remove ends at the last raw column of
			// the start line, and an Insert ends at offset plus length, shifted right by the
			// images before it.
			IPosition start = _OffsetToTextPositionWONLCR(offset);

			IPosition end = null;

			if(length != -1)
			{
				if(type == DocumentEventType.Remove)
				{
					// GetLineLength minus 1 is the last raw column, which is -1 on an empty line.
					end = PositionFactory.Create(start.Line, GetLineLength(start.Line)-1);
				}
				else // type = DocumentEventType.Insert
				{
					end = _OffsetToTextPositionWONLCR(offset+length);
					// When offset plus length lies past the text, the end falls back to the start
					// line's last column.
					if(end == null)
					{
						end = PositionFactory.Create(start.Line, GetLineLength(start.Line)-1);
					}
					else
					{
						// Images not alligned in the right position when inserted
						end.Column += GetImages(end.Line, 0, end.Column).Length;
					}
				}
			}
			else
			{
				end = PositionFactory.Create(LineCount-1, GetLineLength(LineCount-1)-1);
			}

			start.Column += GetImages(start.Line, 0, start.Column).Length;
			
			DocumentEventArgs arg = new DocumentEventArgs(this, type, start, end);
			this.OnDocumentChanged(arg);
		}

		#region "Eventhandler selction change"
		/// <summary>
		/// Event handler for the DocSegment changed event. It is just called when the
		/// segment changed (not the start or length). We have to call it manually in
		/// this function if needed. IMPORTANT: It is not possible that this function
		/// change something what is interrupt the copy funtion (leads to a loop)!
		/// </summary>
		private void _SelectionChanged(object sender, EventArgs e)
		{
			this.OnSelectionChanged(e);
		}
		#endregion	// "Eventhandler selction change"
	}
}
