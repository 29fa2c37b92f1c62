/*
 * Implements a custom-painted Windows Forms text editor over an IDocument, with Uniscribe doing
 * shaping, measuring and drawing. Three lists indexed by line hold a Uniscribe analysis handle, a
 * run map and a measured size per document line. Document events rebuild these caches through
 * _UpdateLines, _CacheLine and _StoreLineSize. Painting, hit testing and caret placement then read
 * the caches, so they must be rebuilt before anything is measured. Keys reach either a
 * Keys-to-IKeyAction map through ProcessDialogKey or character insertion through OnKeyPress, and
 * the clipboard goes through Copy, Cut and Paste. When hosted in an editing control of a
 * SpellCheckDataGridView, the area also pushes caret, selection, length and terminology state to
 * that grid, and keeps spelling results per line for underlining.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DC = Telvinia.Diagnostics;
using Telvinia.AutoCompletion;
using Telvinia.TE.Components;
using Telvinia.Data;
using Telvinia.Drawing.GDI;

using System.Drawing;
using System.ComponentModel;
using Telvinia.Data.RalroRix;
using Telvinia.Data.RalroRix.Properties;

using Telvinia.Data.SpellCheck;

using Telvinia.Drawing.Text;

namespace Telvinia.TE.Forms {
    /// <summary>
    /// The control keeps itself out of the designer toolbox; a TETextBox constructs it and hands
    /// itself in.
    /// </summary>
    [ToolboxItem(false)]
    public class TextArea : ITextControl, IProcTap
    {

        #region declrations

        /// <summary>
        /// Standard Windows clipboard and key-down message identifiers: WndProc turns the four
        /// clipboard messages into Cut, Copy, Paste and RemoveSelection, and PreProcessMessage
        /// filters key-down messages while in a data grid.
        /// </summary>
        private const int WM_CUT = 0x0300;
        private const int WM_COPY = 0x0301;
        private const int WM_PASTE = 0x0302;
        private const int WM_CLEAR = 0x0303;
        private const int WM_KEYDOWN = 0x100;
        private const int SPELLCHECKPAD = 2;

        /// <summary>
        /// Starts with a fresh document so the caches seeded in the constructor have a line to
        /// describe; the Document setter replaces it and rebinds all event handlers.
        /// </summary>
        IDocument _document = DocumentFactory.Create(TEContentTypes.RALSALIOTerm);

        /// <summary>
        /// Per-line sizes as measured by _StoreLineSize: text extent plus image widths, LineSpacing
        /// and two extra pixels, but no Padding.
        /// </summary>
        private List<BlockSize> _sizes = new List<BlockSize>();
        /// <summary>
        /// One Uniscribe analysis handle per document line, IntPtr.Zero for a line without text;
        /// every handle is freed before it is replaced or removed, and in Dispose.
        /// </summary>
        private List<IntPtr> _cache = new List<IntPtr>();
        /// <summary>
        /// Maps each image to the x coordinate it was last painted at, or -1 when it has been
        /// measured but not drawn yet; GetImageAt and GetPositionFromPoint read it, so hit testing
        /// on images depends on a prior paint.
        /// </summary>
        private Dictionary<ImageEntry, int> _imagecache = new Dictionary<ImageEntry, int>();
        /// <summary>
        /// Per-line map from run position to run index, filled in _CacheLine; _PaintLine takes the
        /// indices from it to draw a line run by run around its images.
        /// </summary>
        private List<Dictionary<int, int>> _runcache = new List<Dictionary<int, int>>();

        /// <summary>
        /// Offset of the document's origin within the control; every hit test adds Padding to it
        /// and every paint starts from it.
        /// </summary>
        private Point _drawposition = new Point(0, 0);

        private bool _multiline = true;
        private TextCaret _caret;

        private TETextBox _textbox;

        private Dictionary<Keys, IKeyAction> _actions = new Dictionary<Keys, IKeyAction>();

        private bool _keepimages = false;
        private bool _lockselection = false;

        /// <summary>
        /// Caret screen position saved after typing and pasting, exposed as _TmpCaretPosition.
        /// </summary>
        private Point _caretposition = Point.Empty;

        /// <summary>
        /// Bounds of the previously shown selection, kept so _SelectionChanged can re-cache and
        /// repaint those lines once the selection moves or disappears.
        /// </summary>
        private IPosition _last_selection_start;
        private IPosition _last_selection_end;
        /// <summary>
        /// Anchor of a selection grown by ExtendSelection; null means no selection is being
        /// extended.
        /// </summary>
        private IPosition _selection_offset;

        private int _padding = 2;
        /// <summary>
        /// Uniscribe context shared by every analysis of this control; freed in Dispose and
        /// replaced in _ResetInternals.
        /// </summary>
        private IntPtr _uspcontext = Uniscribe.CreateContext();

        private TextAreaMouseHandler _mousehandler;

        private int _linespacing = 0;
        private bool _isrtl = false;

        /// <summary>
        /// Upper bound on Document.Size enforced for typing, pasting and document assignment.
        /// </summary>
        private int _maxlength = 100000;

        /// <summary>
        /// True when the host text box is a grid editing control; parentGridView returns null
        /// unless this is set.
        /// </summary>
        private bool _hasSDGVParent = false;

        private DocSpellCheck _spellcheck;
        /// <summary>
        /// Misspelled words per line from the spell checker, indexed like the line caches; null
        /// until a check has run or when no checker is set.
        /// </summary>
        private List<List<WordEntry>> _spellings;

        public event WndProcHandler WndProcEv;

        /// <summary>
        /// Raised from PreProcessMessage for every message before suppressProc is tested, so a
        /// subscriber can set suppressProc to swallow the message it is seeing.
        /// </summary>
        protected void onWndProcEv(object sender = null, WndProcEventArgs args = null) {            
            if (WndProcEv != null) {                
                WndProcEv(sender ?? this, args);
            }
        }

        #region IProcTap
        /// <summary>
        /// One-shot switch: PreProcessMessage clears it and reports the message as handled, so it
        /// swallows exactly one message.
        /// </summary>
        public bool suppressProc { get; set; }        
        #endregion

        public event EventHandler CNPEvent;

        /// <summary>
        /// Raised after a successful copy, cut or paste.
        /// </summary>
        protected void onCNPEvent(object sender = null, EventArgs args = null)
        {
            if (CNPEvent != null) CNPEvent(sender ?? this, args);
        }

        /// <summary>
        /// Resolves the grid through the editing control; the result is null when the text box is
        /// not an editing control or the grid is not a SpellCheckDataGridView.
        /// </summary>
        private SpellCheckDataGridView parentGridView {
            get {
                if (!_hasSDGVParent) return null;
                return (_textbox as TETextBoxEditingControl).EditingControlDataGridView as SpellCheckDataGridView;
            }
        }

        public TETextBoxEditingControl parentTETBEC {
            get {
                return _textbox as TETextBoxEditingControl;
            }
        }

        public event EventHandler AreaSizeChanged;
        
        public event KeyEventHandler KeyEventHandler;
        #endregion

        /// <summary>
        /// Set-up order matters: font and colors are copied before _InitDocumentBindings, which
        /// uses them to fill an empty default format, and the caret exists before the document
        /// bindings can move it.
        /// </summary>
        public TextArea(TETextBox textbox) {
            SetStyle(ControlStyles.ResizeRedraw, true);
            SetStyle(ControlStyles.Selectable, true);
            SetStyle(ControlStyles.DoubleBuffer, true);
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            Cursor = Cursors.IBeam;

            _textbox = textbox;
            _textbox.FontChanged += new EventHandler(_FontChanged);
            _textbox.ForeColorChanged += new EventHandler(_ForeColorChanged);
            _textbox.BackColorChanged += new EventHandler(_BackColorChanged);
            // Only an editing control can lead to a spell-check grid, so grid updates are enabled
            // here once and never change later.
            if (textbox is TETextBoxEditingControl) {
                _hasSDGVParent = true;
            }

            BackColor = _textbox.BackColor;
            ForeColor = _textbox.ForeColor;
            Font = _textbox.Font;

            _caret = new TextCaret(this);
            _caret.PositionChanged += new EventHandler(_updateCaretToStatusbar);
            // Any caret move repaints the whole control.
            _caret.PositionChanged += (o, a) => Invalidate(); // the caret is painted in OnPaint
            // Repaints on focus loss so the hand-drawn caret disappears; OnPaint draws it only
            // while Focused.
            LostFocus += (o, a) => Invalidate();
            _InitDocumentBindings();

            // Seeds the caches with one entry for the single empty line of the initial document:
            // no analysis, no run map, and the height of the font.
            _cache.Add(IntPtr.Zero);
            _runcache.Add(null);
            _sizes.Add(new BlockSize(0, new Size(0, Font.Height)));
            _mousehandler = new TextAreaMouseHandler(this, textbox);
            _CreateKeyActions();
            AllowDrop = true;
        }

        /// <summary>
        /// Maps a content point to a control point by subtracting the parent's scroll offsets; the
        /// parent must be an AreaControl, since the result of the as cast is dereferenced directly.
        /// </summary>
        private Point addAreaControlScroll(Point origin) {
            return origin - new Size((Parent as AreaControl).ScrollOffsetHor, (Parent as AreaControl).ScrollOffsetVert);
        }

        /// <summary>
        /// Inverse of addAreaControlScroll: adds the parent AreaControl's scroll offsets to a
        /// control point to get content coordinates.
        /// </summary>
        private Point subAreaControlScroll(Point origin) {
            return origin + new Size((Parent as AreaControl).ScrollOffsetHor, (Parent as AreaControl).ScrollOffsetVert);
        }

        /// <summary>
        /// Places a menu at the bottom-right corner of the word under p, in screen coordinates.
        /// Inside a grid editing control the x is limited to that control's right edge on screen.
        /// </summary>
        public Point getDesiredContextMenuLocation(Point p, Size menuSize) {
            var rect = getWordBounds(p);
            if (parentTETBEC != null) {
                var rect2 = parentTETBEC.RectangleToScreen(parentTETBEC.Bounds);
                return new Point(Math.Min(rect.Right, rect2.Right), rect.Bottom);
            }
            return new Point(
                rect.Right,
                rect.Bottom
            );
        }

        private int ScreenPointToLine(Point origin, bool ScreenCoordinates) {
            // origin is in Screen Coordinates; else in Control Coordinates
            Int32 line = 0;
            Point pCtrl = ScreenCoordinates ? PointToClient(Point.Empty) : origin;
            Int32[] lines = calculateAllLineHeights(true, true);
            foreach (Int32 iter in lines) {
                if(pCtrl.Y < iter) return line;
                line++;
            }            
            return -1;
        }

        /// <summary>
        /// Measures every line afresh with a temporary Uniscribe analysis rather than reading the
        /// caches. With cumulate and lineBottom the entries are line bottoms; with cumulate but not
        /// lineBottom they are line tops; without cumulate they are plain heights. Example:
        /// measured heights 16 and 20 become 18 and 22, giving bottoms 18 and 40, tops 0 and 18.
        /// </summary>
        protected Int32[] calculateAllLineHeights(bool cumulate = false, bool lineBottom = true) {
            var result = new Int32[Document.LineCount];

            var lineIndices = Document.getAllLineIndices();

            int sumOfYHeights = 0;

            using(var g = CreateGraphics()) {
                for (int line = 0; line < lineIndices.Length; line++) {
                    var formats = Document.GetFormats(line);
                    string text = Document.GetText(lineIndices[line]);
                    // An empty line is measured as a single space so it still gets a line height.
                    if (text.Equals(string.Empty)) text = " ";
                    var attrs = _BuildAttrs(g, line, formats, Document.GetImagePositions(line));
                    IntPtr analysis = Uniscribe.Analyse(_uspcontext, g, text, attrs, _IsRtl);
                    Size size = Uniscribe.GetSize(g, analysis);
                    Uniscribe.FreeAnalysis(analysis);

                    // The same two extra pixels _StoreLineSize adds to cached heights, which keeps
                    // these heights in step with the painted layout.
                    size = new Size(size.Width, size.Height + 2);

                    if (lineBottom) sumOfYHeights += size.Height;
                    if (cumulate) result[line] = sumOfYHeights;
                    else result[line] = size.Height;
                    if (!lineBottom) sumOfYHeights += size.Height;
                }
            }

            return result;
        }

        /// <summary>
        /// Converts a screen point to content coordinates and picks its line, falling back to the
        /// last line below the text. It then measures ever longer prefixes of that line, one column
        /// at a time, and adds the widths of images before that column. The first column whose
        /// prefix is wider than the point's x is returned. For right-to-left text, the distance
        /// from the right edge is compared instead.
        /// </summary>
        public IPosition ScreenPointToPosition(Point Pos) {
            Point ClientPos = PointToClient(Pos);
            ClientPos = subAreaControlScroll(ClientPos);

            int line = ScreenPointToLine(ClientPos, false);
            if (line == -1)
                line = Document.LineCount - 1;

            var images = Document.getImageDictionary(line);
            GeneralSelection lineSel = Document.getLineIndices(line);

            using (Graphics g = CreateGraphics()) {
                FormatInformation[] formats = Document.GetFormats(line);
                UniscribeAttr[] attrs = _BuildAttrs(g, line, formats, Document.GetImagePositions(line));
                int base_zero_point = Document.GetLineStart(line);

                for (int column = 1; column < lineSel.Length + 1; column++) {
                    IntPtr analysis = IntPtr.Zero;

                    // Images whose column lies before the prefix being measured; their pixel
                    // widths are added because Uniscribe measures only text.
                    var tempList = from iter in images where iter.Key.Column < column select iter.Value;
                    int imageWidthUntilNowInPx = tempList.Select(delegate(ImageEntry iter) {
                        return iter.Image.GetSize(g).Width;
                    }).Sum();

                    var sing = Document.GetText(base_zero_point, column);

                    analysis = Uniscribe.Analyse(_uspcontext, g, sing, attrs, _IsRtl);
                    Size size = Uniscribe.GetSize(g, analysis);
                    Uniscribe.FreeAnalysis(analysis);

                    size.Width += imageWidthUntilNowInPx;

                    if ((!_IsRtl && size.Width > ClientPos.X) || (_IsRtl && size.Width > Width - ClientPos.X)) {
                        return PositionFactory.Create(line, column);
                    }
                }
            }


            // Reached when the point lies past the end of the line's content.
            return PositionFactory.Create(EmptyPosition.Instance);
        }

        public enum HitTestTypes {
            unselectedText = 0, selectedText = 1, lineExceeded = 2, documentExceeded = 3
        }

        /// <summary>
        /// A position counts as selected when it lies after the selection start and up to and
        /// including the selection end; any point past a line's content reports lineExceeded.
        /// </summary>
        public HitTestTypes HitTest(Point origin) {
            IPosition p = ScreenPointToPosition(origin);
            if(p != EmptyPosition.Instance) {
                if(Document.SelectionStart < p && p <= Document.SelectionEnd)
                    return HitTestTypes.selectedText;
                else
                    return HitTestTypes.unselectedText;
            }
            return HitTestTypes.lineExceeded;
        }

        /// <summary>
        /// Returns the screen rectangle of the word under a screen point. The top and height come
        /// from the freshly measured line heights. The width comes from measuring the line's masked
        /// text from the line start to each word end, plus the images in that span. Words are
        /// scanned in order until one ends to the right of the point, and its span runs from the
        /// previous word's end to its own.
        /// </summary>
        protected internal Rectangle getWordBounds(Point origin) {
            Point Pos = this.PointToClient(origin);
            Pos = subAreaControlScroll(Pos);
            Rectangle rect = new Rectangle();

            int line = ScreenPointToLine(Pos, false);
            // A point below all lines is treated as lying on the last line.
            if (line == -1)
                line = Document.LineCount - 1;

            // needed, if there was just removed a line
            if (line == -1) return new Rectangle(origin, new Size(1, 1));

            rect.Y = this.calculateAllLineHeights(true, false)[line];
            rect.Height = calculateAllLineHeights(false, true)[line];

            GeneralSelection lineSel = Document.getLineIndices(line);
            GeneralSelection[] wordSels = DocumentOperations.getAllWordIndices(Document, line, true);
            GeneralSelection[] wordSelsRtl = DocumentOperations.getAllWordIndices(Document, line, false);

            using (Graphics g = this.CreateGraphics()) {
               
                int orgWordWidth = 0;                
                // The loop ends as soon as a word has set a width. Example: word ends at 40 and 90
                // pixels and x = 60: the first word fails, orgWordWidth becomes 40, and the second
                // gives X = Padding + 40 with width 50.
                for (int col = 0; rect.Width < 1 & col < wordSelsRtl.Length; col++) {
                    FormatInformation[] formats = Document.GetFormats(line);
                    UniscribeAttr[] attrs = _BuildAttrs(g, line, formats, Document.GetImagePositions(line));
                    string word = Document.GetText(wordSels[col].Start, wordSels[col].Length);
                    var wordRTL = Document.GetTextMasked(lineSel.Start, wordSels[col].Stop - lineSel.Start);
                    IntPtr analysis = Uniscribe.Analyse(_uspcontext, g, wordRTL, attrs, _IsRtl);
                    Size wordSize = Uniscribe.GetSize(g, analysis);
                    Uniscribe.FreeAnalysis(analysis);
                                   
                    int tmpIPos = Document.getTotalImageWidth(lineSel.Start, wordSels[col].Stop - lineSel.Start, g);
                    int temp = wordSize.Width + tmpIPos;

                    if (!_IsRtl && Pos.X < temp) {
                        rect.X = Padding + orgWordWidth;
                        word = Document.GetText(wordSelsRtl[col].Start, wordSelsRtl[col].Length);
                        rect.Width = temp - orgWordWidth;
                    }
                    else if(_IsRtl) {
                        if(Pos.X > Size.Width - temp) {
                            rect.X = Size.Width - temp - Padding;
                            word = Document.GetText(wordSelsRtl[col].Start, wordSelsRtl[col].Length);
                            rect.Width = temp - orgWordWidth;
                        }
                    }

                    // Remembers this word's right edge as the left edge of the next word.
                    orgWordWidth = temp;
                }
                // correction for a line with a zero length    
                if (rect.Width < 1) rect.X = Pos.X + 20;
            }
            // Turns the content rectangle back into control coordinates by undoing the scroll,
            // then into screen coordinates.
            rect.Location = addAreaControlScroll(rect.Location);
            rect.Location = PointToScreen(rect.Location);
            return rect;
        }

        /// <summary>
        /// Returns the spelling entries at the specified position.
        /// </summary>
        /// <param name="pos"></param>
        /// <returns>Null if there are no entries at this position.</returns>
        internal List<string> _GetSpellEntriesAt(IPosition pos, out string word) {
            // Expects a spell check to have run; the first entry whose span contains the column
            // wins. The span includes its end, so a caret right after a word still finds it.
            word = null;
            if (pos.Line > _spellings.Count || pos.Line < 0) return null;

            foreach (var iter in _spellings[pos.Line]) {
                if(iter.offset <= pos.Column && iter.offset + iter.word.Length >= pos.Column) {
                    word = iter.word;
                    return _spellcheck.Suggest(iter.word);
                }
            }

            return null;
        }

        /// <summary>
        /// Corrects the word at the specified position with the newly given word.
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="text">The corrected word</param>
        internal void _CorrectWordAt(IPosition pos, string text) {
            // Removes and re-inserts each matching word in place; the caret then goes back to the
            // requested column on the same line.
            if (pos.Line > _spellings.Count || pos.Line < 0) return;

            // Clears the selection first so it does not affect the edits below.
            ResetSelection();
            foreach (var iter in _spellings[pos.Line]) {
                if(iter.offset <= pos.Column && iter.offset + iter.word.Length >= pos.Column) {
                    IPosition begin = PositionFactory.Create(pos.Line, iter.offset);
                    IPosition end = PositionFactory.Create(pos.Line, iter.offset + iter.word.Length);
                    Document.Remove(begin, end);
                    Document.Insert(begin, text);
                }
            }

            Caret.Position = new Point(pos.Column, pos.Line);
        }

        /// <summary>
        /// Runs a spell check on the document.
        /// </summary>
        internal void _CheckSpelling() {
            // Clears old results first, so with no checker the area ends up without any spelling
            // marks.
            _spellings = null;
            if (_spellcheck == null) return;
            List<string> lines = new List<string>();
            for(int i = 0; i < Document.LineCount; ++i) {
                lines.Add(Document.GetLine(i));
            }
            _spellings = _spellcheck.CheckDoc(lines);
        }

        /// <summary>
        /// Runs a spell check on the specified line of the document.
        /// </summary>
        private void _CheckSpelling(int line) {
            // Re-checks only one line; without earlier results there is nothing to patch, so a
            // full check is run instead.
            if (_spellcheck == null) return;
            if (_spellings == null) {
                _CheckSpelling();
                return;
            }
            List<WordEntry> entries = _spellcheck.CheckLine(line, Document.GetLine(line));
            // Replaces the line's entry, or appends it when the line is just past the end of the
            // list.
            if (line < _spellings.Count)
                _spellings[line] = entries;
            else
                _spellings.Add(entries);
        }

        internal void _PaintDocument(Graphics g, Rectangle clip) {
            _PaintDocument(g, clip, DrawPosition.X, DrawPosition.Y);
        }

        /// <summary>
        /// DefaultValue only informs designers and serializers; the auto-property itself starts as
        /// false.
        /// </summary>
        [DefaultValue(true)]
        public bool hasDocChanged { get; set; }

        /// <summary>
        /// Has the EventHandler signature so it can be attached to an event; it only raises
        /// hasDocChanged.
        /// </summary>
        public void docChangedHandler(object o, EventArgs e) {
            hasDocChanged = true;
        }
        /// <summary>
        /// Paints lines top to bottom, advancing y by each cached line height. Lines with text go
        /// to _PaintLine. Lines with only images draw those images left to right, invert the
        /// selected ones and record their x in _imagecache. Afterwards a green vertical guide is
        /// drawn at LengthInfo.MaxWidth when the text box sets one.
        /// </summary>
        internal void _PaintDocument(Graphics g, Rectangle clip, int posx, int posy) {
            IPosition[] imgpositions = null;
            var d = Document;

            // The unpadded x; the length guide is measured from it.
            int offx = posx;
            posx += Padding;
            posy += Padding;

            int init = posx;
            IntPtr analysis;
            Size lineSize;
            for (int i = 0; i < d.LineCount; i++) {
                posx = init;
                lineSize = GetAbsLineSize(i);

                analysis = _cache[i];
                imgpositions = _document.GetImagePositions(i);

                // y only grows, so once a line starts below the clip every later line does too and
                // is skipped.
                if (posy > clip.Bottom) continue;

                // current line has content
                if (analysis != IntPtr.Zero) {
                    _PaintLine(g, clip, posx, posy, lineSize, analysis, i, imgpositions);
                }
                // current line hasn't an content but maybe images
                else if (imgpositions.Length > 0) {
                    if (_IsRtl) {
                        posx += Math.Max(GetAbsoluteSize().Width, Width);
                        posx -= 3 * Padding;
                        posx -= GetAbsLineSize(i).Width;
                    }

                    ImageEntry entry;
                    Size imgSize;
                    
                    
                    foreach (var img_index in imgpositions) {
                        entry = _document.GetImages(img_index, 1)[0];
                        imgSize = entry.Image.DrawGDI(g, posx, posy, clip);
                        if (entry.Selected == true)
                            DeviceContext.InvertRect(g, new Rectangle(posx, posy, imgSize.Width, imgSize.Height));
                        _imagecache[entry] = posx;
                        posx += imgSize.Width;
                    }
                }
                
                posy += lineSize.Height;
            }

            // DrawLengthModificator
            if (_textbox.LengthInfo != null && _textbox.LengthInfo.MaxWidth > 0) {
                g.DrawLine(Pens.Green, offx + _textbox.LengthInfo.MaxWidth, clip.Top, offx + _textbox.LengthInfo.MaxWidth, clip.Bottom);
            }
        
        }

        /* Returns the first character column after the next complete character.
         */
        internal int _NextColumn() {
            // Document columns count each image as one column while the Uniscribe analysis holds
            // only text, so the images before the caret are subtracted before asking for the next
            // cluster stop and added back afterwards. Example: caret at 5 with one image before it
            // asks for the stop after text column 4; a stop of 6 becomes column 7.
            int col = Caret.Column;
            int origcol = col;
            int llen = Document.GetLineLength(Caret.Line);
            int imgs = Document.GetImages(Caret.Line, 0, col).Length;

            // At or past the end the caret stays at the line length.
            if (col >= llen) return llen;

            if (_LineCache[Caret.Line] != IntPtr.Zero) {
                col = USPWrappers.UniscribeGetNextStop(_LineCache[Caret.Line], col - imgs);
                // No stop found: a plain step of one column.
                if (col == -1) {
                    col = origcol + 1;
                }
                else {
                    col += imgs;
                } 
            }
            else col++;

            return col;
        }

        /* Returns the first character column before the next previous character.
         */
        internal int _PrevColumn() {
            // Mirrors _NextColumn: text columns for Uniscribe, with the image count added back to
            // the result.
            int col = Caret.Column;
            int origcol = col;
            int imgs = Document.GetImages(Caret.Line, 0, col).Length;

            if (col == 0) return 0;

            if (_LineCache[Caret.Line] != IntPtr.Zero) {

                // An exception from the native lookup is logged and handled like a missing stop,
                // which steps back by one column.
                try {
                    col = USPWrappers.UniscribeGetPrevStop(_LineCache[Caret.Line], col - imgs);
                }
                catch (Exception e) {
                    DC.ErrorManager.Write(e);
                    col = -1;
                }

                if (col == -1) {
                    return origcol - 1;
                } else
                    col += imgs;
            }
            else col--;            

            return col;
        }

        /// <summary>
        /// Offers a typed character to KeyEventHandler subscribers; true means it was consumed and
        /// will not be inserted. With several subscribers only the last one's result counts.
        /// </summary>
        protected virtual Boolean HandleKey(char ch) {
            return KeyEventHandler != null && KeyEventHandler(ch);
        }

        protected virtual void OnAreaSizeChanged(EventArgs e) {
            if (AreaSizeChanged != null) AreaSizeChanged(this, e);
        }


        /// <summary>
        /// Builds the key map used by ProcessDialogKey. In right-to-left mode the arrow keys are
        /// swapped, so Left runs the step-right actions and Right the step-left ones, which moves
        /// the caret in the visual direction of the arrow. Assigning by key replaces only the
        /// listed combinations, so a rebuild keeps entries a host added under other keys.
        /// </summary>
        private void _CreateKeyActions() {
            if (_IsRtl == false) {
                _actions[Keys.Left] = new CaretStepLeft();

                _actions[Keys.Control | Keys.Left] = new CaretWordLeft();

                _actions[Keys.Right] = new CaretStepRight();

                _actions[Keys.Control | Keys.Right] = new CaretWordRight();

                _actions[Keys.Shift | Keys.Left] = new CaretMarkLeft();

                _actions[Keys.Shift | Keys.Control | Keys.Left] = new CaretMarkWordLeft();

                _actions[Keys.Shift | Keys.Right] = new CaretMarkRight();

                _actions[Keys.Shift | Keys.Control | Keys.Right] = new CaretMarkWordRight();
            }
            else {
                _actions[Keys.Left] = new CaretStepRight();

                _actions[Keys.Control | Keys.Left] = new CaretWordRight();

                _actions[Keys.Right] = new CaretStepLeft();

                _actions[Keys.Control | Keys.Right] = new CaretWordLeft();

                _actions[Keys.Shift | Keys.Left] = new CaretMarkRight();

                _actions[Keys.Shift | Keys.Control | Keys.Left] = 
                        new CaretMarkWordRight();

                _actions[Keys.Shift | Keys.Right] = new CaretMarkLeft();

                _actions[Keys.Shift | Keys.Control | Keys.Right] = new CaretMarkWordLeft();
            }
            #region MouseActiveKeyActions
            _actions[Keys.Up] = new CaretStepUp();

            _actions[Keys.Down] = new CaretStepDown();

            _actions[Keys.Control | Keys.A] = new SelectWholeDoc();

            _actions[Keys.Shift | Keys.Up] = new CaretMarkUp();
            _actions[Keys.Shift | Keys.Down] = new CaretMarkDown();

            _actions[Keys.Shift | Keys.Next] = new CaretMarkPageDown();
            _actions[Keys.Shift | Keys.Prior] = new CaretMarkPageUp();

            _actions[Keys.Shift | Keys.End] = new CaretMarkLineEnd();
            _actions[Keys.Shift | Keys.Control | Keys.End] = 
                    new CaretMarkDocEnd();

            _actions[Keys.Shift | Keys.Home] = new CaretMarkLineStart();
            _actions[Keys.Shift | Keys.Control | Keys.Home] = new CaretMarkDocStart();

            _actions[Keys.Next] = new CaretPageDown();

            _actions[Keys.Prior] = new CaretPageUp();

            _actions[Keys.Home] = new CaretLineStart();

            _actions[Keys.End] = new CaretLineEnd();

            _actions[Keys.Control | Keys.Home] = new CaretDocStart();

            _actions[Keys.Control | Keys.End] = new CaretDocEnd();

            _actions[Keys.Insert] = new SwitchEditMode();

            _actions[Keys.Return] = new EnterNewLine();

            // Backspace deletes backwards with or without Shift.
            _actions[Keys.Back] = new DeleteCharBack();
            _actions[Keys.Shift | Keys.Back] = new DeleteCharBack();

            _actions[Keys.Delete] = new DeleteChar();

            _actions[Keys.Tab] = new InsertTabCharacter();

            _actions[Keys.Control | Keys.C] = new CopyToClipboard();

            _actions[Keys.Control | Keys.X] = new CutToClipboard();

            _actions[Keys.Control | Keys.V] = new PasteFromClipboard();

            _actions[Keys.Control | Keys.Z] = new Undo();

            _actions[Keys.Control | Keys.Y] = new Redo();
            #endregion
        }

        /// <summary>
        /// Convenience overload that drops the image position output.
        /// </summary>
        public IPosition GetPositionFromPoint(Point p) {
            CaretImagePos imgpos = CaretImagePos.None;
            return GetPositionFromPoint(p, ref imgpos);
        }

        /* Returns the position nearest to the specified point, returns
         * if the point is not present.
         */
        internal IPosition GetPositionFromPoint(Point p, ref CaretImagePos imgpos) {
            int posx = DrawPosition.X + Padding;
            int posy = DrawPosition.Y + Padding;
            int line = 0;
            int colpoint = 0;
            int lines = Document.LineCount;
            int imgs = 0;
            int imgspx = 0;
            bool rtl = false;
            string ssline = null;
            ImageEntry[] imgentries = null;
            List<IPosition> imgpositions = new List<IPosition>();
            imgpos = CaretImagePos.None;

            // find line
            if (Multiline) {
                // Walks down while the next line still starts at or above the point; line ends as
                // the count of lines starting above it.
                while (posy <= p.Y && line < lines) {
                    posy += _sizes[line].Size.Height;
                    line++;
                }

                // Is point out of area?
                if ((line > lines && posy < p.Y) || line == 0) {
                    // Above the first line of an unscrolled document there is no position. A point
                    // below the text ends with line equal to lines, which the decrement turns into
                    // the last line.
                    if (DrawPosition.Y == 0 && line == 0 && (p.Y >= posy || p.Y <= 0))
                        return EmptyPosition.Instance;
                }
                else
                    line--;
            }

            // Right-aligned lines start at the same shifted x as in painting, so clicks are
            // measured from there.
            if (_IsRtl) {
                posx += Math.Max(GetAbsoluteSize().Width, Width);
                posx -= 3 * Padding;
                posx -= GetAbsLineSize(line).Width;
            }

            ssline = Document.GetLine(line);
            imgentries = Document.GetImages(line);

            /* check upper bounds*/
            if (!_IsRtl) {
                // Clicks past the line's right edge snap to the edge, which yields the end of the
                // line.
                if (p.X > posx + _sizes[line].Size.Width) {
                    p.X = posx + _sizes[line].Size.Width;
                }                                    
            }
            else if (p.X < posx) {
                p.X = posx + 1;
            }
            // A click at or before the line start is column 0.
            if(p.X <= posx) return PositionFactory.Create(line, 0);


            {
                using (Graphics tempGr = CreateGraphics()) {
                    foreach (ImageEntry entry in _imagecache.Keys) {
                        IPosition imgpos_t = Document.GetImagePosition(entry);
                        if (imgpos_t == null || imgpos_t.Line != line) continue;

                        /* Analyse images in line to determine offset in pixels*/
                        if (ssline.Length > 0) {
                            rtl = USPWrappers.UniscribeIsRTLScriptAt(_LineCache[line], imgpos_t.Column);
                        }
                        imgpositions.Add(imgpos_t);

                        // An image counts as passed once the point reaches its middle. Example:
                        // image at x 50 and width 20: x = 55 adds 5 pixels but no column, x = 62
                        // adds 12 pixels and one column, x = 80 adds 20 pixels and one column. In
                        // a right-to-left run an image to the right of the point also counts as
                        // passed.
                        if (Array.IndexOf(imgentries, entry) != -1) {
                            int imgpx = _imagecache[entry];
                            if (!rtl) {
                                if (p.X > imgpx) {
                                    Size imgsize = entry.Image.GetSize(tempGr);
                                    if (p.X > imgpx + imgsize.Width) {
                                        imgspx++;
                                        imgs += imgsize.Width;
                                    }
                                    else if (p.X >= imgpx + imgsize.Width / 2) {
                                        imgspx++;
                                        imgs += p.X - imgpx;
                                    }
                                    else {
                                        imgs += p.X - imgpx;
                                    }
                                }
                            }
                            else if (p.X > imgpx) {
                                Size imgsize = entry.Image.GetSize(tempGr);
                                if (p.X  > imgpx + imgsize.Width) {
                                    imgspx++;
                                    imgs += imgsize.Width;
                                }
                                else if(p.X >= imgpx + imgsize.Width / 2) {
                                    imgspx++;
                                    imgs += p.X - imgpx;
                                }
                                else {
                                    imgs += p.X - imgpx;
                                }
                            }
                            else if (p.X < imgpx) {
                                imgspx++;
                            }
                        }
                    }
                }
                // Removes image pixels so the remaining x addresses text only.
                p.X -= imgs;
            }

            if (ssline.Length > 0) {
                int column = USPWrappers.UniscribeGetColumn(_LineCache[line], p.X - posx);
                // weant ueber das Zeilenende
                if (ssline.Length < column) {
                    column = ssline.Length;
                }
                if (column != -1) {
                    colpoint += column;
                    try {
                        // Snaps to the cluster stop after column - 1, so the result never lands
                        // inside a multi-character cluster.
                        if (colpoint > 0 && line < _LineCache.Count)
                            colpoint = USPWrappers.UniscribeGetNextStop(_LineCache[line], colpoint - 1);
                    }
                    catch (AccessViolationException ave) {
                        // A native access violation is reported with the position and document
                        // text, logged twice and turned into an empty result.
                        string errmsg = "AccessViolationException occured!\n" +
                                        "Line: " + line + " Column: " + colpoint + "\n" +
                                        "Content: \n\"" + Document.GetText() + "\"\n";
                        MessageBox.Show(errmsg);
                        DC.ErrorManager.Write(ave);
                        DC.ErrorManager.Write(errmsg, Diagnostics.ErrorType.AccessViolation);
                        colpoint = -1;
                    }
                }
            }

            // Converts the text column back to a document column: each image on the line at or
            // before it adds one column, up to the number of images passed.
            if (imgspx > 0) {
                imgpositions.Sort();
                foreach (IPosition pos in imgpositions) {
                    if (imgspx == 0) break;
                    if (pos.Line == line && pos.Column <= colpoint) {
                        imgspx--;
                        colpoint++;
                    }
                }
            }
            if (line == -1 || colpoint == -1)
                return EmptyPosition.Instance;

            return PositionFactory.Create(line, colpoint);
        }
    
        public Size GetAbsoluteSize() {
            int maxwidth = 0;
            int sumheight = 0;
            Size tmp = Size.Empty;

            for (int i = 0; i < _sizes.Count; i++) {
                tmp = _sizes[i].Size;
                if (maxwidth < tmp.Width) {
                    maxwidth = tmp.Width;
                }
                sumheight += tmp.Height;
            }

            return new Size(maxwidth + 2 * Padding, sumheight + 2 * Padding);
        }

        /// <summary>
        /// Undoes the last operation performed in the text area.
        /// </summary>
        /// <returns>The position where the Caret should be placed after the Undo operation.</returns>
        public IPosition Undo() {
            // Clears the selection first, unless it is locked, so stale highlighting is not kept
            // over the undone text.
            ResetSelection();
            return _document.UndoStack.Undo();
        }

        /// <summary>
        /// Redoes the last operation in the text area.
        /// </summary>
        /// <returns>The position where the Caret should be placed after the Redo operation.</returns>
        public IPosition Redo() {
            ResetSelection();
            return (_document.UndoStack.Redo());
        }

        IPosition selection { get; set; }
        public void Select(IPosition start, IPosition end) {
            Document.Select(start, end);
        }
        
        /// <summary>
        /// The first call with a non-empty range fixes start as the anchor. Later calls select from
        /// that anchor to the new end until ResetSelection or RemoveSelection clears it. An empty
        /// first range does nothing.
        /// </summary>
        public void ExtendSelection(IPosition start, IPosition end) {
            if(_SelectionOffset == null) {
                if(!start.Equals(end)) {
                    _SelectionOffset = start;
                    Select(start, end);
                }
            }
            else {
                Select(_SelectionOffset, end);
            }
        }

        public void ResetSelection() {
            // A locked selection survives this call, and the anchor is only cleared when something
            // was actually selected.
            if(!_SelectionLocked) {
                if(Document.HasSelected) {
                    Document.ResetSelection();
                    _SelectionOffset = null;
                }
            }
        }

        public void RemoveSelection() {
            // Nothing happens when nothing is selected, the document is read-only, or images must
            // be kept and the selection contains one.
            if(!Document.HasSelected || 
                Document.ReadOnly || 
                (KeepImages && Document.SelectionHasImage)) return;

            IPosition start = Document.SelectionStart;
            // Moves the caret to the selection start first, since removal collapses the text to
            // that point.
            Caret.Position = new Point(start.Column, start.Line);
            Document.RemoveSelection();
            _SelectionOffset = null;
        }

        /// <summary>
        /// Finds the image under a control point. It first resolves the line, then checks that the
        /// point is inside the line's width and height, then compares x with the paint positions in
        /// _imagecache; images that were never drawn (-1) are skipped.
        /// </summary>
        public IImage GetImageAt(Point pos) {
            int imgx = 0;
            int xpos = 0;
            CaretImagePos imgpos = CaretImagePos.None;
            IPosition line_pos = GetPositionFromPoint(pos, ref imgpos);

            if (line_pos.Equals(EmptyPosition.Instance)) return null;

            // wenn x-Position außerhalb der Zeile liegt
            if (!_IsRtl) {
                if (pos.X >= GetAbsLineSize(line_pos.Line).Width) return null;
            }
            else
                if (pos.X <= Width - GetAbsLineSize(line_pos.Line).Width) return null;

            if (DrawPosition.Y + Padding > 0) {
                if (pos.Y < DrawPosition.Y + Padding) {
                    return null;
                }
                pos.Y -= DrawPosition.Y + Padding;
            }

            // Subtrahiere Zeilenhöhen von der Position wegen Iteration
            pos.Y += Math.Abs(DrawPosition.Y);
            for (int line = 0; line <= line_pos.Line; line++)
                pos.Y -= GetAbsLineSize(line).Height;
            if (pos.Y > 0) return null;

            ImageEntry[] images = Document.GetImages(line_pos.Line);
            if (images.Length == 0) return null;

            using (Graphics g = CreateGraphics()) {
                foreach (var image in images) {
                    imgx = _imagecache[image];
                    if (imgx < 0) continue;

                    int xoffset = image.Image.GetSize(g).Width;

                    xpos = xoffset + imgx;
                    // Both edges are exclusive, so a point exactly on an image border hits
                    // nothing.
                    if (pos.X > imgx && pos.X < xoffset + imgx) return image.Image;

                }
            }
            return null;
        }

        /// <summary>
        /// Copies first, then removes the selection unless the document is read-only or kept images
        /// block it; the kept-image case returns before raising CNPEvent here.
        /// </summary>
        public void Cut() {
            Copy();
            if (Document.ReadOnly == false) {
                if (Document.SelectionHasImage && KeepImages) {
                    return;
                }
                RemoveSelection();
            }
            onCNPEvent();
        }

        public void Copy() {
            if (!Document.HasSelected)
                return;

            IPosition selectionstart = Document.SelectionStart;
            IPosition selectionend = Document.SelectionEnd;

            // Puts the selection on the clipboard three ways: as a document in the private format
            // named by the DATAFORMAT resource for lossless pasting back, and as Unicode and plain
            // text for other programs.
            DataFormats.Format dform = DataFormats.GetFormat(Telvinia.Data.RalroRix.Properties.Resources.DATAFORMAT);

            string text = Document.GetText(selectionstart, selectionend);
            Document ddoc = Document.GetSelection(selectionstart, selectionend) as Document;

            DataObject dataobj = new DataObject();
            dataobj.SetData(dform.Name, false, ddoc);
            dataobj.SetData(DataFormats.UnicodeText, text);
            dataobj.SetData(DataFormats.Text, text);
                      
            try {
                // The data stays on the clipboard after the program exits; a failure, for example
                // a busy clipboard, is only logged and raises no CNPEvent.
                Clipboard.SetDataObject(dataobj, true);               
                onCNPEvent();
            }
            catch (Exception e) {
                Diagnostics.ErrorManager.Write(e);                
            }
        }

        /// <summary>
        /// Inserts the Document which was put into the Clipboard
        /// by Copy previously.
        /// </summary>
        protected void pasteRalsalioDoc(Boolean queued) {
            // When the clipboard holds no document of the private format, ddoc is null and the
            // dereferences below throw, which is what sends Paste to its plain-text path.
            IDataObject dat = Clipboard.GetDataObject();
            DataFormats.Format dform = DataFormats.GetFormat(Telvinia.Data.RalroRix.Properties.Resources.DATAFORMAT);
            Document ddoc = dat.GetData(dform.Name) as Document;

            // Modify image copy-behaviour. The flag keepimages simulates the ability
            // to not paste images during the merge. This is done here, because
            // the merge in TextEngine doesn't know anything about images.
            if (KeepImages == true && ddoc.GetImages().Length > 0) {
                ddoc = DocumentFactory.Create(ddoc) as Document;
                foreach (var imgpos in ddoc.GetImagePositions()) {
                    ddoc.Remove(imgpos,
                                 PositionFactory.Create(imgpos.Line, imgpos.Column + 1));
                }
            }

            // Pasting the clipboard-content has to fit the max length allowance
            if (ddoc.Size + Document.Size > MaximumLength)
                return;

            // Merge returns the end of the inserted content, which becomes the new caret position.
            IPosition pos =
                        Document.Merge(ddoc, PositionFactory.Create(Caret.Line, Caret.Column), queued);
            Caret.Position = new Point(pos.Column, pos.Line);
            _TmpCaretPosition = Caret.ScreenPosition; 
            onCNPEvent();
        }

        /// <summary>
        /// Inserts text other than a Document from the Clipboard to the
        /// position of the Caret.
        /// </summary>
        protected void pasteText(Boolean queud) {
            // Takes Unicode text first, then the string format, then plain text.
            string text = null;
            IDataObject dat = Clipboard.GetDataObject();

            if(dat == null) return; // Mono: an empty clipboard has no data object
            if(dat.GetDataPresent(DataFormats.UnicodeText)) {
                text = (string)(dat.GetData(DataFormats.UnicodeText));
            }
            else if(dat.GetDataPresent(DataFormats.StringFormat)) {
                text = (string)(dat.GetData(DataFormats.StringFormat));
            }
            else if(dat.GetDataPresent(DataFormats.Text)) {
                text = (string)(dat.GetData(DataFormats.Text));
            }

            if(text != null) {
                // Check whether the string to be pasted fits the max length allowance
                if(text.Length + Document.Size > this.MaximumLength)
                    return;

                IPositionRO pos = Document.Insert(Caret.Line, Caret.Column, text);
                Caret.Position = new Point(pos.Column, pos.Line);
                _TmpCaretPosition = Caret.ScreenPosition;
                onCNPEvent();
            }
        }

        /// <summary>
        /// If the selection could not be removed because images are kept, it is only reset and the
        /// paste goes in at the caret.
        /// </summary>
        public void Paste(Boolean queued) {
            if (Document.ReadOnly == true)
                return;

            RemoveSelection();
            if (Document.HasSelected)
                ResetSelection();

            try {
                pasteRalsalioDoc(queued);
            }
            catch (Exception) {
                pasteText(queued);
            }
        }

        /// <summary>
        /// Uses the same line search as GetPositionFromPoint but answers false above the first
        /// line; below the text the last line is tested. The x test checks the line's own extent:
        /// from the padded left edge in left-to-right mode, or the right-aligned span up to the
        /// control width in right-to-left mode.
        /// </summary>
        public Boolean HasContentAtPoint(Point p) {
            IDocument doc = Document;
            int line = 0, count = doc.LineCount;

            // find line
            int indentLeft = DrawPosition.X + Padding;
            int indentTop = DrawPosition.Y + Padding;
            while (indentTop <= p.Y && line < count) {
                indentTop += GetAbsLineSize(line).Height;
                line++;
            }

            // Check if point is out of area
            if ((line > count && indentTop < p.Y) || line == 0) return false;
            else line--;

            if (!_IsRtl) {
                if (p.X > indentLeft + GetAbsLineSize(line).Width || p.X < 0) return false;
            }
            else {
                int width = GetAbsLineSize(line).Width;
                if ((p.X < 0) || (p.X > Width) || (p.X < Width - width)) return false;
            }

            return true;
        }

        /// <summary>
        /// Cached size including LineSpacing and the two extra pixels; the line must exist in the
        /// cache.
        /// </summary>
        public Size GetAbsLineSize(int line) {
            return _sizes[line].Size;
        }
        #region line to point
        /// <summary>
        /// Computes the pixel point of a caret position. y is the padded draw origin plus the
        /// heights of all earlier lines. x comes from Uniscribe's offset for the text column.
        /// Before that, each image on the line is decided on: its width may go straight into x, and
        /// it may count as a column to subtract, depending on whether its run lies before or after
        /// the caret's run and on the run's direction.
        /// </summary>
        public override Point GetPointFromLineColumn(int line, int column) {
            int x = DrawPosition.X + Padding;
            int y = DrawPosition.Y + Padding;
            IntPtr cache = _cache[line];
            string ssline = Document.GetLine(line);
            int imgs = 0;
            int imgspx = 0;
            bool rtl = false;
            int run = 0;
            bool afterlast = false;

            Graphics g = CreateGraphics();

            /* first determine line */
            for (int i = 0; i < line; i++)
                y += _sizes[i].Size.Height;

            // line is empty
            if (cache == IntPtr.Zero) {
                // A line without text holds only images: x moves past each image before the
                // column.
                foreach(var img in Document.GetImages(line, 0, column)) {
                    x += img.Image.GetSize(g).Width;
                    column--;
                }

                if (_IsRtl) {
                    x += Math.Max(GetAbsoluteSize().Width, Width);
                    x -= 3 * Padding;
                    x -= GetAbsLineSize(line).Width;
                }

                g.Dispose();
                g = null;

                return new Point(x, y);
            }

            imgs = Document.GetImages(line, 0, column).Length;

            // A column at or past the text end is looked up on the last character.
            if (column - imgs >= ssline.Length) {
                run = USPWrappers.UniscribeGetRunForColumn(cache, ssline.Length - 1);
                rtl = USPWrappers.UniscribeIsRTLScriptAt(cache, ssline.Length - 1);
            }
            else {
                run = USPWrappers.UniscribeGetRunForColumn(cache, column - imgs);
                rtl = USPWrappers.UniscribeIsRTLScriptAt(cache, column - imgs);
            }

            if (run != -1) {
                int runpos = USPWrappers.UniscribeGetRunPosition(cache, run);
                int dif = USPWrappers.UniscribeGetRunLength(cache, run, run + 1);
                IPosition[] imgpos = Document.GetImagePositions(line);

                for (int i = 0; i < imgpos.Length; i++) {
                    // Subtracting i turns an image's document column into a text column, because
                    // each earlier image takes one column.
                    int runx = USPWrappers.UniscribeGetRunForColumn(cache,
                            Math.Min(imgpos[i].Column - i, ssline.Length - 1));
                    if (runx == -1) continue;
                    if (_IsRtl) {
                        if (runx < run) {
                            if (!rtl && imgpos[i].Column < column) imgspx++;
                            x += Document.GetImages(imgpos[i], 1)[0].Image.GetSize(g).Width;
                        }
                        else if (runx >= run) {
                            if (!rtl && runx == run) {
                                if (imgpos[i].Column < column) {
                                    imgspx++;
                                    x += Document.GetImages(imgpos[i], 1)[0]
                                    .Image.GetSize(g).Width;
                                }
                            }
                            else if (!rtl && runx > run && imgpos[i].Column < column) {
                                imgspx++;
                            }
                            else if (rtl && runx >= run) {
                                if ((imgpos[i].Column < column) || (runx > run)) imgspx++;
                                else if (imgpos[i].Column >= column)
                                    x += Document.GetImages(imgpos[i], 1)[0].Image.GetSize(g).Width;
                            }
                        }
                    }
                    else {
                        if (runx < run) {
                            if (rtl && imgpos[i].Column < column || !rtl && imgpos[i].Column != column) imgspx++;
                            if (!rtl && imgpos[i].Column != column || rtl)
                                x += Document.GetImages(imgpos[i], 1)[0].Image.GetSize(g).Width;
                        }
                        else if (runx >= run) {
                            if (rtl && imgpos[i].Column < column) {
                                imgspx++;
                            }
                            else if (!rtl) {
                                if (imgpos[i].Column < column) {
                                    x += Document.GetImages(imgpos[i], 1)[0]
                                    .Image.GetSize(g).Width;
                                    imgspx++;
                                }
                            }
                            else if (rtl) {
                                if ((runx == run && imgpos[i].Column >= column) ||
                                    (runx > run && imgpos[i].Column == column)) {
                                    x += Document.GetImages(imgpos[i], 1)[0]
                                    .Image.GetSize(g).Width;
                                }
                            }

                        }
                    }
                }
            }

            column -= imgspx;
            // At the end of the text the caret uses the trailing edge of the last character.
            afterlast = column >= ssline.Length;
            if (afterlast && column >= ssline.Length) {
                column = ssline.Length - 1;
            }
            else if (column != 0) {
                // Where the character before the caret runs in the other direction, the caret is
                // anchored to that character's trailing edge instead.
                if (rtl) {
                    afterlast = !USPWrappers.UniscribeIsRTLScriptAt(cache, column - 1);
                }
                else if (!_IsRtl) {
                    afterlast = USPWrappers.UniscribeIsRTLScriptAt(cache, column - 1);
                }

                if (afterlast)
                    column--;
            }

            if (column < 0) column = 0;

            int pxoffset = USPWrappers.UniscribeGetOffset(cache, column, afterlast);
            x += pxoffset;

            // Applies the same right alignment as painting.
            if (_IsRtl) {
                x += Math.Max(GetAbsoluteSize().Width, Width);
                x -= 3 * Padding;

                x -= GetAbsLineSize(line).Width;
            }

            // The Graphics is created without using, so it is disposed by hand on both returns.
            g.Dispose();
            g = null;

            return new Point(x, y);
        }

        #endregion

        /// <summary>
        /// Lines past the cache give Size.Empty; the height excludes LineSpacing.
        /// </summary>
        public override Size GetLineSize(int line) {
            if (line >= _sizes.Count) return Size.Empty;
            Size ret = _sizes[line].Size;
            ret.Height -= LineSpacing;
            return ret;
        }

        protected override void WndProc(ref Message m) {
            switch (m.Msg) {
                case WM_CUT: {
                    Cut();
                    break;
                }
                case WM_COPY: {
                    Copy();
                    break;
                }
                case WM_PASTE: {
                    Paste(false);
                    break;
                }
                case WM_CLEAR: {
                    RemoveSelection();
                    break;
                }
            }
            // Each clipboard message is also passed on to the base procedure after being handled
            // here.
            base.WndProc(ref m);
        }

        public override bool PreProcessMessage(ref Message msg) {
            // The key code sits in the low 16 bits of WParam.
            Keys key = (Keys)(msg.WParam.ToInt32() & 0xFFFF);

            onWndProcEv(this, new WndProcEventArgs(msg));
            if (suppressProc) {
                suppressProc = false; 
                return true;
            }
            // Inside a data grid, Tab is swallowed so it does not leave the cell, and F2 clears
            // the selection instead of reaching the grid.
            if (msg.Msg == WM_KEYDOWN && _IsInDataGrid) {
                switch(key) {
                    case Keys.Tab:
                        return true;
                    case Keys.F2:
                        this.ResetSelection();
                        return true;
                }

            }
            
            return base.PreProcessMessage(ref msg);            
        }

        private void _checkTerminology() {
            if (parentGridView != null && parentGridView.updateTerm != null) {
                // Sends the current row index and the whole document text to the grid's
                // terminology update.
                parentGridView.updateTerm(parentGridView.CurrentCell.RowIndex, Document.GetText(), true);
            }
        }

        internal void _updateSelectionToStatusbar(Object o, EventArgs ea) {
            if (this.parentGridView == null || parentGridView.editContext == null) return;
            parentGridView.editContext.MarkLen = _document.SelectionLength;
            parentGridView.RaiseEditContextChanged(this, null);
        }

        internal void _updateCaretToStatusbar(Object o, EventArgs ea) {
            if (parentGridView == null || parentGridView.editContext == null) return;
            parentGridView.editContext.Caret = Caret.Position.toCaret();

            int cumulatedNewlineLength = 0;
            for (int line = 0; line < Caret.Position.Y; line++) {
                cumulatedNewlineLength += _document.GetLine(line).Length ;
            }
            cumulatedNewlineLength += Caret.Position.X;
            parentGridView.editContext.CaretChars = cumulatedNewlineLength;
            parentGridView.editContext.CurCols = _document.GetLine(Caret.Line).Length;
            parentGridView.updateMaxLen(_document);
            parentGridView.RaiseEditContextChanged(this, null);
        }

        internal void _updateDocumentToStatusbar(Object o, EventArgs ea) {
            if (this.parentGridView == null || parentGridView.editContext == null) return;
            parentGridView.updateMaxLen(_document);
            parentGridView.RaiseEditContextChanged(this, null);
        }

        private void _updateErrorState() {

            // Turns the editing control's highlight on or off from the grid's length predicate.
            if (parentGridView != null && parentGridView.isLengthExceeded != null) {
                if(parentGridView.isLengthExceeded(_document)) {
                    parentTETBEC.UseHighLight = true;
                } else {
                    parentTETBEC.UseHighLight = false;
                }
            }
        }

        #region documentevents
        private void _InitDocumentBindings() {
            // Fills the default format from the control only when the document has none, so a
            // document's own default survives binding.
            if (_document.DefaultFormat == FormatInformation.Empty) {
                _document.DefaultFormat = new FormatInformation(Font, ForeColor, BackColor);
            }
            // _DocumentChanged is attached before _DocumentTextChanged, so caches are rebuilt
            // before TextChanged listeners run.
            _document.DocumentChanged += new DocumentEventHandler(_DocumentChanged);
            _document.SelectionChanged += new EventHandler(_SelectionChanged);
            _document.FormatChanged += new FormatEventHandler(_FormatChanged);
            _document.Cleared += new EventHandler(_DocumentCleared);
            _document.DocumentChanged += new DocumentEventHandler(_DocumentTextChanged);
        }

        private void _RemoveDocumentBindings() {
            _document.DocumentChanged -= new DocumentEventHandler(_DocumentChanged);
            _document.SelectionChanged -= new EventHandler(_SelectionChanged);
            _document.FormatChanged -= new FormatEventHandler(_FormatChanged);
            _document.Cleared -= new EventHandler(_DocumentCleared);
            _document.DocumentChanged -= new DocumentEventHandler(_DocumentTextChanged);
            // Also detaches the status bar handlers the Document setter attaches. Delegates match
            // by target and method, so fresh delegate objects remove them.
            _document.SelectionChanged -= new EventHandler(_updateSelectionToStatusbar);
            _document.DocumentChanged -= new DocumentEventHandler(_updateDocumentToStatusbar);
        }

        private void _DocumentTextChanged(object sender, DocumentEventArgs e) {
            OnTextChanged(EventArgs.Empty);
        }

        private void _DocumentChanged(object sender, DocumentEventArgs e) {
            if (parentGridView != null) {
                _checkTerminology();
                _updateErrorState();
            }

            // A change within one line re-checks that line; wider changes re-check the whole
            // document.
            if (_spellcheck != null) {
                if (e.Start.Line == e.End.Line) _CheckSpelling(e.Start.Line);
                else _CheckSpelling();
            }

            // Caches must be current before AreaSizeChanged, because listeners read the new size
            // through GetAbsoluteSize.
            _UpdateLines(e);
            OnAreaSizeChanged(EventArgs.Empty);
            Invalidate();

        }

        /// <summary>
        /// The selection is built into the Uniscribe attributes as a per-segment flag. The lines of
        /// the old and the new selection are therefore both re-analysed, so the old highlight
        /// disappears and the new one appears.
        /// </summary>
        private void _SelectionChanged(object sender, EventArgs e) {
            if (!Document.HasSelected && _last_selection_start != null && _last_selection_end != null) {
                _UpdateLines(new DocumentEventArgs(Document, DocumentEventType.Unknown,
                                                    _last_selection_start, _last_selection_end));
                _last_selection_start = null;
                _last_selection_end = null;
            } else {
                if (_last_selection_start != null && _last_selection_end != null) {
                    _UpdateLines(new DocumentEventArgs(Document, DocumentEventType.Unknown,
                                                       _last_selection_start, _last_selection_end));
                }

                _UpdateLines(new DocumentEventArgs(Document, DocumentEventType.Unknown,
                                                   Document.SelectionStart, Document.SelectionEnd));

                _last_selection_start = Document.SelectionStart;
                _last_selection_end = Document.SelectionEnd;
            }

            Invalidate();
            _textbox.OnSelectionChanged(e);
        }

        private void _DocumentCleared(object sender, EventArgs e) {
            _ResetInternals();
            DocumentEventArgs arg = new DocumentEventArgs(Document, DocumentEventType.Unknown,
                                                          PositionFactory.Create(0, 0), PositionFactory.Create(0, 0));
            _DocumentChanged(Document, arg);
        }

        private void _FormatChanged(object sender, FormatEventArgs e) {
            // Re-analyses from the changed offset to the end of the document, since a format
            // change can affect any following line.
            IPosition start = Document.GetRealPosition(e.Offset);

            IPosition end = PositionFactory.Create(Document.LineCount - 1,
                                                   Document.GetLineLength(Document.LineCount - 1));

            _UpdateLines(new DocumentEventArgs(_document, DocumentEventType.Unknown, start, end));
            OnAreaSizeChanged(EventArgs.Empty);
            Invalidate();
        }
        #endregion
        #region textbox events
        private void _FontChanged(object sender, EventArgs e) {
            // Pushes the new font into every document format; the caret is re-validated only when
            // the area has focus.
            Font = _textbox.Font;
            _document.ChangeFormats(DocumentFormat.Font, Font);
            if (Focused)
                Caret.ValidateFont();
        }

        private void _ForeColorChanged(object sender, EventArgs e) {
            ForeColor = _textbox.ForeColor;
            Document.ChangeFormats(DocumentFormat.FgColor, ForeColor);
        }

        private void _BackColorChanged(object sender, EventArgs e) {
            // Only the control's own color changes; document formats keep theirs.
            BackColor = _textbox.BackColor;
        }
        #endregion
        #region overrides
        protected override void OnRightToLeftChanged(EventArgs e) {
            base.OnRightToLeftChanged(e);

            if (_isrtl == true && RightToLeft == RightToLeft.No)
                _isrtl = false;
            else if (_isrtl == false && RightToLeft == RightToLeft.Yes)
                _isrtl = true;
            else
                return; // no change (Mono also reports it on reparenting): keep the key map a host adjusted

            // Rebuilds the key map for the new direction, then assigns the document to itself.
            // That reruns the setter, which rebinds events, rebuilds every analysis with the new
            // direction and moves the caret to the start.
            _CreateKeyActions();
            Document = Document;
            Invalidate();
        }

        protected override void OnKeyPress(KeyPressEventArgs e) {
            base.OnKeyPress(e);
            
            if (e.Handled == false)
                _KeyPressed(e.KeyChar);

            // Marks every key press handled so no parent processes the character again.
            e.Handled = true;
        }

        protected override bool IsInputChar(char charCode) {
            // Claims every character so all of them reach OnKeyPress.
            return true;
        }

        /// <summary>
        /// keyData includes modifiers, so Shift+Left and Left are separate entries in the map. Any
        /// key first closes a popup shown by the mouse handler.
        /// </summary>
        protected override bool ProcessDialogKey(Keys keyData) {
            _mousehandler.RemovePopup();
            if (KeyActions.ContainsKey(keyData)) {
                return KeyActions[keyData].Run(_textbox);
            }
            return base.ProcessDialogKey(keyData);
        }

        private void _KeyPressed(char ch) {
            if (Document.ReadOnly) return;
            // Control characters are ignored here; Backspace, Enter and Tab arrive through the key
            // map instead.
            if (ch < ' ') return;
            if (HandleKey(ch)) return;

            switch (Caret.CaretMode) {
                case TextCaretMode.Overwrite : _ReplaceCharacter(ch); break;
                case TextCaretMode.Insert : _InsertCharacter(ch); break;
            }
        }
        private void _InsertCharacter(char ch) {
            // Typing is refused once the document has reached MaximumLength.
            if (!_HasCapacity) return;
            bool hadSelection = false;
            if (Document.HasSelected) {
                if (KeepImages && Document.SelectionHasImage) {
                    return;
                }
                RemoveSelection();
                hadSelection = true;
            }
            // hadSelection tells Insert whether a selection was removed just before this
            // character.
            Document.Insert(PositionFactory.Create(Caret.Line, Caret.Column), ch.ToString(), hadSelection);
            Caret.Column = _NextColumn();            
            _TmpCaretPosition = Caret.ScreenPosition;
        }
        private void _ReplaceCharacter(char ch) {
            // In overwrite mode a kept selection with images blocks typing as well.
            if (KeepImages && Document.SelectionHasImage) {
                return;
            }
            
            RemoveSelection();
            // At the end of the line there is nothing to overwrite, so the character is inserted.
            if (Caret.Column == Document.GetLineLength(Caret.Line)) {
                _InsertCharacter(ch);
                return;
            }
            Document.Replace(Caret.Line, Caret.Column, ch.ToString());
            Caret.Column = _NextColumn();            
            _TmpCaretPosition = Caret.ScreenPosition;
        }
        internal bool _HasCapacity {
            get {
                // Strictly below the limit, so a document at exactly MaximumLength accepts no more
                // typing.
                return (Document.Size < MaximumLength);
            }
        }

        internal Point _TmpCaretPosition {
            get { return _caretposition; }
            set { _caretposition = value; }
        }

        internal bool _SelectionLocked {
            get { return _lockselection; }
            set { _lockselection = value; }
        }

        protected override void OnPaint(PaintEventArgs e) {            
            if (TopLevelControl == null) return; // a text area let go of by its window (the Expand Cell after a close) paints no more, however it was invalidated before
            _PaintDocument(e.Graphics, e.ClipRectangle);

            // While dragging, the drop position is shown as a two-pixel-wide bar the height of its
            // line.
            if (_mousehandler._DragOver && _mousehandler._DropPosition != EmptyPosition.Instance) {
                Point point = this.GetPointFromLineColumn(_mousehandler._DropPosition.Line,
                                                          _mousehandler._DropPosition.Column);
                Size lineSize = GetAbsLineSize(_mousehandler._DropPosition.Line);
                using (Pen pen = new Pen(ForeColor))
                    e.Graphics.DrawRectangle(pen, point.X, point.Y, 2, lineSize.Height);
            }

            if (Focused) Caret.ValidatePosition();
            Point caretpos = Point.Empty;
            // Draws the caret itself at the Win32 caret position, at least one pixel wide.
            if (Focused && Caret.Visible && User32Wrappers.GetCaretPos(ref caretpos))
                using (Brush caretbrush = new SolidBrush(ForeColor))
                    e.Graphics.FillRectangle(caretbrush, caretpos.X, caretpos.Y, Math.Max(1, Caret.Size.Width), Caret.Size.Height);
        }

        protected override void Dispose(bool disposing) {
            // Native analyses and the context are freed even on the finalizer path; only the caret
            // is disposed for a managed dispose.
            for (int p = 0; p < _cache.Count; p++)
                Uniscribe.FreeAnalysis(_cache[p]);

            Uniscribe.FreeContext(_uspcontext);
            _cache.Clear();
            _runcache.Clear();

            base.Dispose(disposing);

            if (disposing)
                Caret.Dispose();
        }

        #endregion

        #region drawing
        internal List<IntPtr> _LineCache {
            get { return _cache; }
        }

        /// <summary>
        /// Paints one line of text and its images. A line without images is drawn in one call.
        /// Otherwise runs are drawn in ascending run index, and the images that belong before each
        /// run are painted first. Each image is marked null once drawn so it is drawn only once,
        /// and leftover images go after the last run. Spelling and terminology marks are drawn
        /// last, from the line origin.
        /// </summary>
        private void _PaintLine(Graphics g, Rectangle clip, int x, int y,
                                 Size linesize, IntPtr data, int line, IPosition[] imagepos) {
            int ofs = 0;
            int j = 0;
            int imgheight = linesize.Height - LineSpacing;
            bool rtl = false;
            int imgcorrect = 0;

            Point offset = new Point(x, y);
            Rectangle cliprect = clip;
            int accoff = _padding;
            

            var images = new List<DocumentDraw.ImageInfo>();
            var ranges = _runcache[line];
            var oof = new List<int>(ranges.Count);
            String text = _document.GetTextMasked(line);

            imgcorrect = offset.X;
            // Right-aligns the line; imgcorrect keeps the aligned start for the spelling marks.
            if(_IsRtl == true) {
                offset.X += Math.Max(GetAbsoluteSize().Width, Width);
                offset.X -= 2 * Padding;
                offset.X -= linesize.Width;
                imgcorrect = offset.X;
            }

            if (imagepos.Length == 0) {
                Uniscribe.Draw(g, cliprect, ref offset, imgheight, data, BackColor);
                offset.X = x;
                offset.Y = y;
                _MarkTerminology(g, cliprect, data, null, offset, line);
                _MarkMisspelled(g, cliprect, data, null, line, offset, linesize.Width,
                                imgheight, imgcorrect);
                return;
            }

            foreach (var imgpos in imagepos) {
                var info = new DocumentDraw.ImageInfo();
                info.Column = imgpos.Column;
                info.Image = _document.GetImages(imgpos, 1)[0];
                info.Size = info.Image.Image.GetSize(g);
                images.Add(info);
            }
            oof.AddRange(ranges.Values);
            oof.Sort();

            foreach (int th in oof) {
                ofs = USPWrappers.UniscribeGetRunPosition(data, th);
                rtl = USPWrappers.UniscribeIsRTLScriptAt(data, ofs);
                for (j = 0; j < imagepos.Length; j++) {
                    if (imagepos[j] == null) continue;
                    int run = USPWrappers.UniscribeGetRunForColumn(data,
                            Math.Min(imagepos[j].Column - j, text.Length - 1));
                    // An image goes before this run when its run index is lower, or in a
                    // left-to-right run when it sits at the run's first text column.
                    if (run < th || (!rtl && run == th && (imagepos[j].Column - j) == ofs)) {
                        var info = images[j];
                        info.InRTL = rtl;
                        info.XOffset = offset.X - accoff;
                        info.Drawn = true;
                        accoff += info.Size.Width;
                        offset.X = _PaintImage(g, cliprect, offset, info, imgheight);
                        imagepos[j] = null;
                    }
                    else if (rtl && run <= th && (imagepos[j].Column - j) > ofs) {
                        var info = images[j];
                        info.InRTL = rtl;
                        info.XOffset = offset.X - accoff;
                        info.Drawn = true;
                        accoff += info.Size.Width;
                        offset.X = _PaintImage(g, cliprect, offset, info,
                                                                   imgheight);
                        imagepos[j] = null;
                    }
                }
                // Stops once the pen is past the clip; later runs would not be visible.
                if (offset.X >= cliprect.Right) break;
                Uniscribe.DrawRun(g, cliprect, ref offset, imgheight, data, th);
            }

            // Images after the last run, for example at the end of the line.
            for (j = 0; j < imagepos.Length; j++) {
                if (offset.X >= cliprect.Right) break;
                if (imagepos[j] != null) {
                    var info = images[j];
                    info.XOffset = offset.X - accoff;
                    accoff += info.Size.Width;
                    info.Drawn = true;
                    offset.X = _PaintImage(g, cliprect, offset, images[j], imgheight);
                }
            }

            offset.X = x;
            offset.Y = y;
            _MarkMisspelled(g, cliprect, data, images, line, offset, linesize.Width,
                            imgheight, imgcorrect);
            _MarkTerminology(g, cliprect, data, images, offset, line);
        }

        /// <summary>
        /// Reaches the grid four parents up and marks terminology only when the current cell
        /// belongs to a TETextBoxColumn. A row id that is not an Int32 cancels the marking. The
        /// clip is narrowed for drawing and then restored.
        /// </summary>
        private void _MarkTerminology(Graphics g, Rectangle rect, IntPtr analysis,
                                      List<DocumentDraw.ImageInfo> images, Point p, int line) {
            SpellCheckDataGridView spellCheckGrid = null;
            Int32 termID = int.MinValue;
            spellCheckGrid = Parent.Parent.Parent.Parent as SpellCheckDataGridView;
            if (spellCheckGrid != null && spellCheckGrid.CurrentCell.OwningColumn is TETextBoxColumn) {
                try {
                    termID =
                        (Int32) (spellCheckGrid.CurrentCell.OwningRow.Cells["id"].Value);
                }
                catch (InvalidCastException) { return; }
            }
            else
                return;
            RectangleF grapCl = g.ClipBounds; // remember the clip bounds to reset later
            g.SetClip(rect);
            DocumentDraw.paintTermMarkings(g, line, termID != int.MinValue
                                               ? spellCheckGrid.getTermList(spellCheckGrid.CurrentCell.RowIndex,
                                                                            spellCheckGrid.CurrentCell.ColumnIndex) as TerminologyDocumentMatches
                                               : null,
                                           images, analysis, _document, p.X + rect.X,
                                           p.Y + rect.Y, 0, 0);
            g.SetClip(grapCl);
        }

        /// <summary>
        /// Draws the specified image starting at the specified point using the
        /// specified graphics interface. Images larger than the rectangle specified
        /// by clip are only drawn where overlapping with clip.
        /// </summary>
        /// <returns>The x-coordinate after the drawn image.</returns>
        private int _PaintImage(Graphics g, Rectangle clip, Point p,
                                DocumentDraw.ImageInfo image, int lineheight) {
            // An image outside the clip is skipped but still advances x, keeping later images in
            // place; its cached paint position is not updated.
            if (p.X > clip.Right || p.X + image.Size.Width < clip.Left)
                return p.X + image.Size.Width;

            if (image.Image.Selected) {
               Rectangle rect = new Rectangle(p.X, p.Y, image.Size.Width,
                                              lineheight);
                rect.Intersect(clip);
                if (_textbox.SelectionBackgroundColor != null)
                    g.FillRectangle(_textbox.SelectionBackgroundColor, rect);
            }

            Size size = image.Image.Image.DrawGDI(g, p.X, p.Y, clip);
            // Records the paint position that GetImageAt and GetPositionFromPoint use for hit
            // tests.
            _imagecache[image.Image] = p.X;
            return p.X + size.Width;
        }

        /// <summary>
        /// Draws the misspelling image along the bottom of the line under each misspelled word. x
        /// starts from Uniscribe's offset for the word start and grows by the widths of already
        /// drawn images that lie before it. For a word in right-to-left script the word width is
        /// subtracted. The width is measured with the default font.
        /// </summary>
        private void _MarkMisspelled(Graphics g, Rectangle rect, IntPtr data, 
            List<DocumentDraw.ImageInfo> images, int line, Point p, 
            int width, int height, int right) {

            if (_spellings == null) return;

            Rectangle r = new Rectangle(0, 0, 0, Properties.Resources.ImageSpellCheck.Height);
            // Places the mark Padding plus two pixels above the bottom of the line's height
            // without spacing.
            r.Y = p.Y + height - Padding - 2;
            int worddim;
            var list = _spellings[line];
            var grapCl = g.ClipBounds;
            g.SetClip(rect);

            foreach (var iter in list) {
                int pxoffset = USPWrappers.UniscribeGetOffset(data, iter.offset, false);
                worddim = GDI.GetTextSize(g, _document.DefaultFormat.Font, iter.word).Width;
                bool rtl = USPWrappers.UniscribeIsRTLScriptAt(data, iter.offset);
                r.Width = worddim;

                if (_IsRtl == false) {                   
                    if (images != null) {
                        var list1 = images.FindAll(img => img.Drawn && !(img.XOffset > pxoffset + p.X));                        
                        foreach (var iter1 in list1) {
                            pxoffset += iter1.Size.Width;
                        }
                    }
                    r.X = p.X + pxoffset;
                    if(rtl)
                        r.X -= worddim;
                    g.DrawImageUnscaledAndClipped(Properties.Resources.ImageSpellCheck, r);
                }
                else {                    
                        r.X = right + pxoffset;
                        if (images != null) {
                            var list1 =
                                images.FindAll(
                                    img =>
                                    img.Drawn && !(img.XOffset > r.X + p.X));
                            foreach (var iter1 in list1) {
                                r.X += iter1.Size.Width;
                            }
                        }
                        if(rtl)
                            r.X -= worddim;
                        g.DrawImageUnscaledAndClipped(Properties.Resources.ImageSpellCheck, r);
                    }
            }

            g.SetClip(grapCl);
        }

        private UniscribeAttr _GetDefaultAttr(Graphics g) {
            FormatInformation format = Document.DefaultFormat;

            // Starts from the helper's default attribute and applies the document's default colors
            // and font. Inside a grid editing control, that control's back color wins.
            UniscribeAttr baseattr = TextHelpers.GetDefaultAttr();
            baseattr.bgcolor = GDIHelpers.GetRBGFromColor(format.BgColor);
            if(parentTETBEC != null)
                baseattr.bgcolor = GDIHelpers.GetRBGFromColor(parentTETBEC.BackColor);
            baseattr.fgcolor = GDIHelpers.GetRBGFromColor(format.FgColor);

            format.Font.ToLogFont(baseattr.font);

            return baseattr;
        }

        /// <summary>
        /// Creates the UniscribeAttr array for the specified line. The information will
        /// be extracted from the document format information.
        /// </summary>
        /// <param name="line">The line.</param>
        /// <returns></returns>
        private UniscribeAttr[] _BuildAttrs(Graphics g, int line, 
            FormatInformation[] formats, IPosition[] images) {

            int begin_selection = 0;
            int end_selection = 0;
            int i = 0;
            int cnt = 0;
            int offset = 0;
            int ofsprev = 0;
            int len = Document.GetLine(line).Length;
            int fcount = formats.Length;
            int imgcount = images.Length;

            bool changed = false;
            bool in_selection = false;
            bool fmthint = false;
            bool cur_fmthint = false;
            bool selhint = false;
            bool cur_selhint = false;
            bool img_splitter = false;
            bool cur_imghint = false;

            UniscribeAttr tempattr;
            FormatInformation currentformat = null;

            List<UniscribeAttr> attrlist = new List<UniscribeAttr>();

            if (Document.HasSelected) {
                IPosition selstart = Document.GetTextPosition(Document.SelectionStart);
                IPosition selend = Document.GetTextPosition(Document.SelectionEnd);

                // Only lines the selection touches get selection bounds; a middle line is selected
                // from column 0 to its end.
                if (selstart.Line <= line && selend.Line >= line) {
                    if (selstart.Line == line) {
                        begin_selection = selstart.Column;
                    }
                    if (line == selend.Line) {
                        end_selection = selend.Column;
                    }
                    else {
                        end_selection = len;
                    }
                    // A selection that starts and ends at the same column of this line is not
                    // drawn.
                    in_selection = begin_selection != end_selection;
                }
            }

            for (int current_column = 0; current_column < len; current_column++) {
                /* Set current format hint */
                if (i < fcount) {
                    currentformat = formats[i];
                }
                else {
                    currentformat = null;
                }

                /* Set selection hint, if there's a relevant selection */
                if (in_selection) {
                    if (current_column == 0 && begin_selection == 0) selhint = true;
                    cur_selhint = current_column >= begin_selection &&
                                  current_column < end_selection;
                }

                if (currentformat != null) {
                    if (current_column == 0 && currentformat.Start == 0) fmthint = true;
                    cur_fmthint = current_column >= currentformat.Start &&
                                  current_column < currentformat.Start + currentformat.Length;

                    if (i > 0) {
                        int fmt_end = formats[i - 1].Start + formats[i - 1].Length;
                        if (currentformat.Start == fmt_end) fmthint = true;
                    }
                    // Moves to the next format once the column reaches the end of the current one.
                    if (current_column == currentformat.Start + currentformat.Length) i++;
                }

                if (cnt < imgcount) {
                    IPosition imgpos = images[cnt];
                    bool _cur_imghint_tmp = false;
                    // Subtracting cnt turns the image's document column into a text column, since
                    // each earlier image takes one column.
                    cur_imghint = imgpos.Column - cnt == current_column;
                    while (cnt > 0 && cnt < imgcount &&
                           imgpos.Column - 1 == images[cnt - 1].Column) {
                        imgpos = images[cnt];
                        cnt++;
                        if (!cur_imghint) current_column--;
                        _cur_imghint_tmp = true;
                    }
                    // If there have been two sequent images we have to restore
                    // the previous setting for those images before setting up the 
                    // new one.
                    if (_cur_imghint_tmp) offset--;
                    if (cur_imghint) {
                        if (current_column == 0) {
                            img_splitter = true;
                            cur_imghint = false;
                        }
                        cnt++;
                    }
                }

                // A segment is emitted only when it is non-empty and the style changes; an image
                // column forces a split on its own.
                if (selhint != cur_selhint || fmthint != cur_fmthint)
                    changed = offset != 0;
                else changed = cur_imghint;

                if (changed) {
                    tempattr = _GetDefaultAttr(g);
                    tempattr.start = ofsprev;
                    tempattr.length = offset;
                    tempattr.selected = selhint;
                    tempattr.splitter = img_splitter;

                    if (fmthint || currentformat != null && currentformat.Start == 0 && ofsprev == 0) {
                        tempattr.bgcolor = GDIHelpers.GetRBGFromColor(currentformat.BgColor);
                        tempattr.fgcolor = GDIHelpers.GetRBGFromColor(currentformat.FgColor);
                        currentformat.Font.ToLogFont(tempattr.font);
                    }
                    if (parentTETBEC != null && tempattr.bgcolor != 0xFFFF)
                        tempattr.bgcolor = GDIHelpers.GetRBGFromColor(parentTETBEC.BackColor);
                    attrlist.Add(tempattr);
                    ofsprev += offset;
                    offset = 0;
                    selhint = cur_selhint;
                    fmthint = cur_fmthint;
                    img_splitter = cur_imghint;
                    cur_imghint = false;
                    changed = false;
                }
                offset++;
            }
            // Emits the tail that no style change closed.
            if (ofsprev != len) {
                tempattr = _GetDefaultAttr(g);
                tempattr.start = ofsprev;
                tempattr.length = len - ofsprev;
                tempattr.selected = cur_selhint;
                tempattr.splitter = img_splitter;
                if (i < fcount) {
                    currentformat = formats[i];
                    tempattr.bgcolor = GDIHelpers.GetRBGFromColor(currentformat.BgColor);
                    tempattr.fgcolor = GDIHelpers.GetRBGFromColor(currentformat.FgColor);
                    currentformat.Font.ToLogFont(tempattr.font);
                }
                if(parentTETBEC != null)
                    tempattr.bgcolor = GDIHelpers.GetRBGFromColor(parentTETBEC.BackColor);
                attrlist.Add(tempattr);
            }
            return attrlist.ToArray();
        }
        #endregion

        #region misc
        /// <summary>
        /// Adjusts the caches to a document change. If the document lost lines, the entries right
        /// after the start line are freed and removed. Then each line from start to end is analysed
        /// and measured again; new lines are inserted into the caches while the cache is still
        /// short of lines. Finally every line's analysis is rebuilt again, while sizes are
        /// refreshed only for the event range.
        /// </summary>
        private void _UpdateLines(DocumentEventArgs e) {
            // Keep in mind that a cluster never exceeds more than one line.
            int lines = 0;           
            bool insert = false;
            bool update = false;
            int tmp = 0;                // Used for e.g. index-arithmetic
            int secchange = 0;
            // Reduce cache if the document shrunk by deletation
            if (Document.LineCount < _cache.Count) {
                secchange = _cache.Count - Document.LineCount;
                for (int i = 1; i <= secchange; i++) {
                    tmp = e.Start.Line + i;
                    if (_cache[tmp] != IntPtr.Zero)
                        Uniscribe.FreeAnalysis(_cache[tmp]);
                }
                _cache.RemoveRange(e.Start.Line + 1, secchange);
                _runcache.RemoveRange(e.Start.Line + 1, secchange);
                _sizes.RemoveRange(e.Start.Line + 1, secchange);
            }

            if (e.Start.Line != e.End.Line) {
                update = true;
                lines = e.End.Line - e.Start.Line;
            }

            using (Graphics g = CreateGraphics()) {
                tmp = 0;
                secchange = Document.LineCount - _cache.Count;
                for (int currline = 0; currline <= lines; currline++) {
                    tmp = e.Start.Line + currline;
                    insert = update && secchange > 0 && e.Type == DocumentEventType.Insert;
                    if (insert) secchange--;

                    _CacheLine(g, tmp, insert);
                    _StoreLineSize(g, tmp, insert);
                }

                for (int line = 0; line < _document.LineCount; line++) {
                    _CacheLine(g, line, false);
                }
            }
        }

        /// <summary>
        /// Analyses the line's masked text and stores the handle and its run map. The entry is
        /// appended past the end, inserted for new lines, or otherwise replaces the old one after
        /// freeing it. A line without text stores IntPtr.Zero and an empty map.
        /// </summary>
        private void _CacheLine(Graphics g, int line, bool insert) {
            var analyze = IntPtr.Zero;

            FormatInformation[] fmts;
            UniscribeAttr[] attrs;
            int run = 0;
            int runpos = 0;
            Dictionary<int, int> runs = new Dictionary<int, int>();

            var text = Document.GetTextMasked(line);
            fmts = Document.GetFormats(line);
            attrs = _BuildAttrs(g, line, fmts, Document.GetImagePositions(line));

            if (text.Length > 0) {
                analyze = Uniscribe.Analyse(_uspcontext, g, text, attrs, _IsRtl);
            }

            // Collects run position to run index pairs until the analysis reports no further run.
            while (analyze != IntPtr.Zero) {
                // If there's no run, there're no characters in the text and therefore,
                // no ligature can be built. Break!
                run = USPWrappers.UniscribeGetRunPosition(analyze, runpos);
                if (run != -1) {
                    runs.Add(run, runpos);
                    runpos++;
                } else
                    break;
            }
            
            if (line > _cache.Count - 1) {
                _cache.Add(analyze);
                _runcache.Add(runs);
            }
            else {
                if (insert) {
                    _cache.Insert(line, analyze);
                    _runcache.Insert(line, runs);
                }
                else {
                    if (_cache[line] != IntPtr.Zero)
                        Uniscribe.FreeAnalysis(_cache[line]);
                    _cache[line] = analyze;
                    _runcache[line] = runs;
                }
            }
        }

        /// <summary>
        /// Stores the line's size: text width plus every image width, and the height of the text or
        /// of the tallest image plus LineSpacing, whichever is greater, then two more pixels.
        /// Example: text 120x16 with no spacing and an image 20x24 give 140x26. Images seen for the
        /// first time get the -1 paint position.
        /// </summary>
        private void _StoreLineSize(Graphics g, int line, bool insert) {
            BlockSize maxsize = _GetMaxBlockSize(line, g);
            Size maxsizeval = maxsize.Size;
            ImageEntry[] images = Document.GetImages(line);
            foreach(var img in images) {
                Size current = img.Image.GetSize(g);
                if (current.Height > maxsizeval.Height) {
                    maxsizeval.Height = current.Height + LineSpacing;
                }
                maxsizeval.Width += current.Width;

                if(!_imagecache.ContainsKey(img)) 
                    _imagecache[img] = -1;                
            }
            maxsizeval.Height += 2;
            maxsize.Size = maxsizeval;
            if (line > _sizes.Count - 1) {
                _sizes.Add(maxsize);
            }
            else {
                if (insert) _sizes.Insert(line, maxsize);
                else _sizes[line] = maxsize;
            }
        }

        /// <summary>
        /// Reads _cache[line], so the line must be analysed before it is measured. A line without
        /// text has zero width and the default font's height plus LineSpacing.
        /// </summary>
        private BlockSize _GetMaxBlockSize(int line, Graphics g) {
            BlockSize size = null;
            string text = Document.GetTextMasked(line);
            Font font = null;

            if (text.Length != 0 && _cache[line] != IntPtr.Zero) {
                Size temp = Uniscribe.GetSize(g, _cache[line]);
                temp.Height += LineSpacing;
                size = new BlockSize(line, temp);
            }
            else {
                font = Document.DefaultFormat.Font;
                size = new BlockSize(line, new Size(0, font.Height + LineSpacing));
            }

            return size;
        }

        /// <summary>
        /// Drops every cached analysis, size and image position, replaces the Uniscribe context and
        /// rebuilds all lines. It then puts the caret, mouse state, selection memory and draw
        /// position back to the start.
        /// </summary>
        private void _ResetInternals() {
            _sizes.Clear();

            for (int i = 0; i < _cache.Count; i++)
                Uniscribe.FreeAnalysis(_cache[i]);

            _cache.Clear();
            _runcache.Clear();
            _imagecache.Clear();
            Uniscribe.FreeContext(_uspcontext);

            _uspcontext = Uniscribe.CreateContext();
            OnAreaSizeChanged(EventArgs.Empty);

            using (Graphics g = CreateGraphics()) {
                for (int i = 0; i < _document.LineCount; i++) {
                    _CacheLine(g, i, false);
                    _StoreLineSize(g, i, false);
                }
            }

            Caret.Position = new Point(0, 0);
            _mousehandler._ResetStates();
            _TmpCaretPosition = new Point(0, 0);
            _last_selection_end = null;
            _last_selection_start = null;
            _selection_offset = null;
            DrawPosition = new Point(0, 0);
        }
        #endregion

        #region public interface
        public IDocument Document {
            get { return _document; }
            // Rejects null and oversized documents, rebinds events and rebuilds the caches. It
            // then runs the change handling over the whole document so spelling, grid state and
            // sizes are refreshed. The status bar handlers are attached only here and detached in
            // _RemoveDocumentBindings, so each document gets them once.
            set {
                if (value == null)
                    throw new ArgumentException("Document must not be null");

                if (value.Size > MaximumLength)
                    throw new ArgumentOutOfRangeException("value",
                          "Document size exceeds allowed size");

                if (_document != null)
                    _RemoveDocumentBindings();

                _document = value;
                _InitDocumentBindings();
                _ResetInternals();
                int lineLength = _document.GetLineLength(_document.LineCount - 1) - 1;
                DocumentEventArgs arg = new DocumentEventArgs(_document, DocumentEventType.Unknown,
                                                              PositionFactory.Create(0, 0),
                                                              PositionFactory.Create(_document.LineCount - 1, lineLength));
                _DocumentChanged(_document, arg);
                if (parentGridView != null) _updateErrorState();

                Document.SelectionChanged += new EventHandler(_updateSelectionToStatusbar);
                Document.DocumentChanged += new DocumentEventHandler(_updateDocumentToStatusbar);
                _updateDocumentToStatusbar(this, EventArgs.Empty);
            }
        }

        public bool Multiline {
            get { return _multiline; }
            set { _multiline = value; }
        }

        /// <summary>
        /// Whether images should be erased or kept when editing the Caret content.
        /// </summary>
        public bool KeepImages {
            get { return _keepimages; }
            set { _keepimages = value; }
        }

        public Point DrawPosition {
            get { return _drawposition; }
            set {
                _drawposition = value;
                Invalidate();
            }
        }

        public TextCaret Caret {
            get { return _caret; }
        }

        /// <summary>
        /// The map ProcessDialogKey consults; a right-to-left change rebuilds its default entries.
        /// </summary>
        public Dictionary<Keys, IKeyAction> KeyActions {
            get { return _actions; }
            set { _actions = value; }
        }

        public int LineSpacing {
            get { return _linespacing; }
            // Line heights include the spacing, so every line is analysed and measured again.
            set {
                _linespacing = value;
                _sizes.Clear();
                _runcache.Clear();
                for (int i = 0; i < _cache.Count; i++)
                    Uniscribe.FreeAnalysis(_cache[i]);
                _cache.Clear();
                _imagecache.Clear();
                using (Graphics g = CreateGraphics()) {
                    for (int i = 0; i < _document.LineCount; i++) {
                        _CacheLine(g, i, false);
                        _StoreLineSize(g, i, false);
                    }
                }

                Invalidate();
            }
        }

        public int Padding {
            get { return _padding; }
            // Sizes are stored without padding, so only listeners are told; nothing is
            // re-measured.
            set {
                _padding = value;
                OnAreaSizeChanged(EventArgs.Empty);
            }
        }

        public int MaximumLength {
            // Checked by typing, pasting and the Document setter; lowering it does not shorten a
            // current document.
            get { return _maxlength; }
            set { _maxlength = value; }
        }

        public DocSpellCheck SpellCheck {
            get { return _spellcheck; }
            // Assigning a checker, or null, re-checks the whole document at once.
            set {
                _spellcheck = value;
                _CheckSpelling();
            }
        }

        internal bool _IsInDataGrid {
            get {
                // True only when the host text box sits directly in an instance of
                // System.Windows.Forms.DataGrid.
                if (_textbox.Parent != null) {
                    Type type = typeof(DataGrid);
                    return type.IsInstanceOfType(_textbox.Parent);
                }

                return false;
            }
        }

        /// <summary>
        /// Follows RightToLeft through OnRightToLeftChanged; layout, painting and the key map all
        /// read it.
        /// </summary>
        internal bool _IsRtl { get { return _isrtl; } }

        internal IPosition _SelectionOffset {
            get { return _selection_offset; }
            set { _selection_offset = value; }
        }
        #endregion
    }

}
