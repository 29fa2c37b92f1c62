/*
 * Drives the mouse, drag-and-drop, keyboard and context-menu behaviour of a TextArea. The
 * constructor subscribes private handlers to the area's events. From then on these handlers move
 * the caret, build selections, drag the selection out as both a document and plain text, merge
 * dropped data back in, select words on double click and show tooltip popups over images. The
 * handlers share flags (_clickselection, _doingselection, _dragdrop, _initiateddnd, _dragover,
 * _contextmenu) and the last mouse point, so the order in which MouseDown, MouseMove, MouseClick
 * and the drag events fire decides the outcome. _ResetStates clears the selection and drag flags,
 * the stored positions and the popup.
 */
namespace Telvinia.TE.Forms
{
    using System;
    using System.Drawing;
    using System.IO;
    using System.Text;
    using System.Windows.Forms;
    using Telvinia.Data;
    using Telvinia.Data.RalroRix;
    using Telvinia.Data.RalroRix.Properties;
    using Telvinia.Drawing.Text;

    class TextAreaMouseHandler
    {
        private TextArea _area;
        private TETextBox _textbox;

        public TextAreaMouseHandler(TextArea area, TETextBox textbox)
        {
            this._area = area;
            this._textbox = textbox;

            area.MouseDown += new MouseEventHandler(this._HandleMouseDown);
            area.MouseMove += new MouseEventHandler(this._HandleMouseMove);
            area.MouseLeave += new EventHandler(this._HandleMouseLeave);
            area.MouseUp += new MouseEventHandler(this._HandleMouseUp);
            area.MouseClick += new MouseEventHandler(this._HandleMouseClick);
            area.DragEnter += new DragEventHandler(this._HandleDragEnter);
            area.DragOver += new DragEventHandler(this._HandleDragOver);
            area.DragDrop += new DragEventHandler(this._HandleDragDrop);
            area.DragLeave += new EventHandler(this._HandleDragLeave);
            area.QueryContinueDrag += new QueryContinueDragEventHandler(this._HandleQueryContinueDrag);
            area.Leave += new EventHandler(this._Leave);
            area.KeyDown += new System.Windows.Forms.KeyEventHandler(this._HandleKeyDown);
            area.ContextMenuStripChanged += new EventHandler(this._ContextMenuChanged);
        }
        
        #region Data Members

        /// <summary>
        /// True while a drag selection or a shift-click extension is in progress. MouseClick checks
        /// it so that the click ending such a gesture does not collapse the selection just made.
        /// </summary>
        private bool _doingselection = false;
        /// <summary>
        /// Receives the caret position from just before a double click. EmptyPosition marks that no
        /// value is stored.
        /// </summary>
        private IPosition _lastpos = EmptyPosition.Instance;

        /// <summary>
        /// Client point of the previous mouse-down or mouse-move. MouseClick and _HandleDoubleClick
        /// map this point instead of their own coordinates, and the drag threshold is measured from
        /// it.
        /// </summary>
        private Point _lastmousepos = Point.Empty;
        /// <summary>
        /// Passed by ref to GetPositionFromPoint on mouse-down and on caret moves, so it carries
        /// that call's result between uses.
        /// </summary>
        private CaretImagePos _imagepos = CaretImagePos.None;
        private MouseButtons _lastbutton = MouseButtons.None;
        /// <summary>
        /// Set on mouse-down when the click lands on content inside the existing selection. A later
        /// move then starts dragging that selection instead of extending it.
        /// </summary>
        private bool _clickselection = false;

        internal IPosition _DropPosition
        {
            get { return this._droppos; }
        }
        /// <summary>
        /// Drop target computed in DragOver and shifted in DragDrop. It starts at 0,0, but
        /// _ResetStates sets it to EmptyPosition.
        /// </summary>
        private IPosition _droppos = PositionFactory.Create(0, 0);

        internal bool _DoingDragDrop
        {
            get { return this._dragdrop; }
        }
        private bool _dragdrop = false;
        /// <summary>
        /// True from the start of a drag that this handler began until the drop or cancel is
        /// processed. It tells DragDrop and QueryContinueDrag that the dragged text is this area's
        /// own selection.
        /// </summary>
        private bool _initiateddnd = false;

        internal bool _DragOver
        {
            get { return this._dragover; }
        }
        /// <summary>
        /// Set on DragEnter and cleared on leave or drop. QueryContinueDrag uses it to tell whether
        /// the drop happened over this area.
        /// </summary>
        private bool _dragover = false;

        /// <summary>
        /// The open image tooltip, if any. _curimage records the image it belongs to.
        /// </summary>
        private ToolTipWindow _popup;
        private IImage _curimage;
        /// <summary>
        /// True while the area's context menu is open, so the click that closes the menu does not
        /// move the caret.
        /// </summary>
        private bool _contextmenu = false;
        
        #endregion
        /// <summary>
        /// Set after a double click so the very next move is ignored and does not start a drag
        /// selection over the word just selected.
        /// </summary>
        protected bool _eatSingleMouseMove;

        /// <summary>
        /// Clears the popup reference so a new popup can open. The area is invalidated even when
        /// there is no popup. _curimage is kept, so hovering the same image again does not reopen
        /// its popup until the pointer has passed over a spot without an image.
        /// </summary>
        public void RemovePopup()
        {
            if (this._popup != null)
            {
                this._popup.Close();
                this._popup = null;
            }
            this._area.Invalidate();
        }
        
        /// <summary>
        /// Does not touch _contextmenu, _curimage, _imagepos or _eatSingleMouseMove.
        /// </summary>
        internal void _ResetStates()
        {
            this._clickselection = false;
            this._doingselection = false;
            this._dragover = false;
            this._droppos = EmptyPosition.Instance;
            this._dragdrop = false;
            this._initiateddnd = false;
            this._lastbutton = MouseButtons.None;
            this._lastmousepos = Point.Empty;
            this._lastpos = EmptyPosition.Instance;
            this.RemovePopup();
        }


        #region Mouse Event Handlers
        private void _HandleMouseDown(object sender, MouseEventArgs e)
        {
            // The caret position is captured before anything can move it. It is the anchor for a
            // shift-click extension and the value stored for a double click.
            IPosition caretpos = PositionFactory.Create(_area.Caret.Line, _area.Caret.Column);
            Point p = new Point(e.X, e.Y);
            this._lastbutton = e.Button;
            this.RemovePopup();

            // get new position from click
            IPosition mp = this._area.GetPositionFromPoint(p, ref this._imagepos);
            // A click that maps to no text position falls back to the document start, 0,0.
            if (mp.Equals(EmptyPosition.Instance))
            {
                mp = PositionFactory.Create(0, 0);
            }

            // Both bounds are inclusive. For example, with a selection from 2:3 to 2:8, a click at
            // 2:8 still counts as a click on the selection.
            if (this._area.HasContentAtPoint(p) && this._area.Document.HasSelected)
            {
                IPosition start = this._area.Document.SelectionStart;
                IPosition end = this._area.Document.SelectionEnd;

                this._clickselection = start <= mp && end >= mp;
            }

            // check if this was a doubleclick
            if (e.Clicks == 2)
            {
                // This return comes before _lastmousepos is updated at the end of the method, so
                // _HandleDoubleClick maps the point stored by the first click of the pair. The
                // double click also skips caret placement and focusing.
                this._lastpos = caretpos;
                this._HandleDoubleClick();
                this._eatSingleMouseMove = true;
                return;
            }
            
            if (e.Button == MouseButtons.Left)
            {
				// Shift plus left click moves the caret to the click and then extends the
				// selection from the old caret position to the new one.
				if((Control.ModifierKeys & Keys.Shift) == Keys.Shift)
				{
					this._SetCaretToNewPosition(p); 

					// set the selection
					this._area.ExtendSelection(caretpos,
						PositionFactory.Create(_area.Caret.Line, 
					    _area.Caret.Column));

					this._doingselection = true;
				}
				else if(!this._clickselection)
				{
                    // A plain left click outside the selection places the caret and clears the
                    // selection. A click inside the selection changes nothing, so the selection
                    // can still be dragged. Caret.Position takes the column as X and the line as
                    // Y.
                    _area.Caret.Position = new System.Drawing.Point(mp.Column, mp.Line);

					this._area._TmpCaretPosition = _area.Caret.ScreenPosition;
					
					// reset the selection
					this._area.ResetSelection();
				}
			}
			
			if (!this._area.Focused)
			{
				this._area.Focus();
			}
			
            this._lastmousepos = p;
        }

        private void _HandleMouseUp(object sender, MouseEventArgs e)
        {
            this._doingselection = false;
            this._clickselection = false;
        }
                
        private void _HandleMouseMove(object sender, MouseEventArgs e)
        {
            if (this._eatSingleMouseMove)
            {
                this._eatSingleMouseMove = false;
                return;
            }
            // if we are dragging and dropping do nothing..
            if (this._dragdrop)
            {
                // we must reset this because it's possible that we never received a
                // query continue drag event.
                this._dragdrop = false; // we must reset it
                return;
            }
            
            Point p = new Point(e.X, e.Y);

            // check to see if we're "hitting" something
            TextArea.HitTestTypes ht = 
                this._area.HitTest(this._area.PointToScreen(e.Location));

            // assign the correct hit test type
            switch (ht)
            {
                case TextArea.HitTestTypes.unselectedText:
                    this._area.Cursor = Cursors.IBeam;
                    break;
                default:
                    this._area.Cursor = Cursors.Arrow;
                    break;
            }

            // The left button has been held since a left mouse-down that was not on the selection.
            // Each move extends the selection from the caret's current position to the mouse
            // point.
            if (e.Button == MouseButtons.Left && this._lastbutton == MouseButtons.Left && !this._clickselection)
            {
                // start new selection
                IPosition start = PositionFactory.Create(_area.Caret.Line, _area.Caret.Column);

                // move caret to proper position
                this._SetCaretToNewPosition(p);

                // set the selection
                this._area.ExtendSelection(start,
                    PositionFactory.Create(_area.Caret.Line, 
                    _area.Caret.Column));

                this._doingselection = true;
            }
            else if (this._clickselection)
            {
                // if we're dragging a selection
                int xdiff = Math.Abs(e.X - this._lastmousepos.X);
                // The drag starts only once the pointer has moved at least half the system drag
                // size along either axis. Because the early return skips the update of
                // _lastmousepos, the distance is measured from the mouse-down point. For example,
                // with a 4x4 drag size, a 1-pixel move returns early and a 2-pixel move starts the
                // drag.
                int ydiff = Math.Abs(e.Y - this._lastmousepos.Y);
                Size dragsize = SystemInformation.DragSize;

                if (xdiff < dragsize.Width / 2 && ydiff < dragsize.Height / 2)
                {
        			return;
        		}
                
                // get the strings to display
                IPosition start = this._area.Document.SelectionStart;
                IPosition end = this._area.Document.SelectionEnd;

                // The selection is offered twice: as a document in the editor's own data format,
                // and as text for other drop targets.
                IDocument doc = _area.Document.GetSelection(start, end);

                if (doc != null)
                {
                    // get the dataformats we need
                    DataFormats.Format format = DataFormats.GetFormat(Resources.DATAFORMAT);
                    
                    string sdisplay = this._area.Document.GetText(start, end);
                    // The plain Text format gets the text as bytes converted from UTF-16 into
                    // Encoding.Default.
                    byte[] stext = Encoding.Convert(Encoding.Unicode, Encoding.Default, 
                        Encoding.Unicode.GetBytes(sdisplay));
                    
                    // create a new dataobject for dragging to a different window
                    DataObject data = new DataObject();
                    // Passing false for autoConvert keeps the document format from being offered
                    // in converted formats.
                    data.SetData(format.Name, false, doc);
                    data.SetData(DataFormats.UnicodeText, sdisplay);
                    data.SetData(DataFormats.Text, stext);

                    // initiate dragdrop
                    this._dragdrop = true; // no longer clicking, we're draggin'
                    this._clickselection = false;
                    this._initiateddnd = true;

                    // DoDragDrop does not return until the drag ends. The caret is shown again by
                    // QueryContinueDrag, DragDrop or MouseClick.
                    this._area.Caret.Visible = false;
                    this._area.DoDragDrop(data, DragDropEffects.Copy | 
                        DragDropEffects.Move);
                }
            }
            else if (_area.Focused)
            {
                // get the image at the point
                IImage im = this._area.GetImageAt(p);

                // With no button gesture in progress and the area focused, hovering an image opens
                // its popup once. Moving over a spot without an image closes the popup and forgets
                // the image.
                if (im != null)
                {
                    // display the popup to the user
                    if (this._popup == null && im != this._curimage)
                    {
                        this._DisplayImagePopup(im, p);
                    }
                }
                else
                {
                    // remove the popup if it exists
                    this.RemovePopup();
                    this._curimage = null;
                }
            }
            
            this._lastmousepos = p;
        }
        
        /// <summary>
        /// Runs after MouseUp has already cleared the selection flags, so the MouseDown-set flags
        /// are normally false here.
        /// </summary>
        private void _HandleMouseClick(object sender, MouseEventArgs e)
        {
            // While a drag is flagged, the click leaves the caret and the selection to the drop
            // handlers.
            if (this._dragdrop)
            {
                return;
            }

            // No caret move after a drag selection, or while the context menu is open.
            if (!this._doingselection && !this._contextmenu)
            {
                // get new position from click
                IPosition mp = this._area.GetPositionFromPoint(this._lastmousepos);
                if (mp.Equals(EmptyPosition.Instance))
                {
                    mp = PositionFactory.Create(0, 0);
                }

                //clear the selection
                if (!this._clickselection || e.Button != MouseButtons.Right)
                {
                    // A right click inside the selection keeps the selection. Any other click
                    // clears it and places the caret at the last stored mouse point.
                    this._area.ResetSelection();
                    // set the caret to the correct position
                    _area.Caret.Position = new System.Drawing.Point(mp.Column, mp.Line);
                }
            }
            
            this._doingselection = false;
            this._clickselection = false;
            this._area.Caret.Visible = true;
        }
        
        private void _HandleMouseLeave(object sender, EventArgs e)
        {
            this.RemovePopup();
        }
        #endregion

        #region DragDrop Event Handlers
        /// <summary>
        /// Read-only documents refuse every drop. If the source allows both move and copy, holding
        /// Ctrl (KeyState bit 8) copies and otherwise the drop moves. If the source allows only one
        /// of the two, that one is used.
        /// </summary>
        private DragDropEffects _GetDragDropEffect(DragEventArgs e)
        {
            if (this._area.Document.ReadOnly)
            {
                return DragDropEffects.None;
            }
            
            if ((e.AllowedEffect & DragDropEffects.Move) > 0 &&
                (e.AllowedEffect & DragDropEffects.Copy) > 0)
            {
                if ((((int)e.KeyState) & 8) <= 0)
                {
                    return DragDropEffects.Move;
                }
                else
                {
                    return DragDropEffects.Copy;
                }
            }
            else if ((e.AllowedEffect & DragDropEffects.Move) > 0)
            {
                return DragDropEffects.Move;
            }
            else if ((e.AllowedEffect & DragDropEffects.Copy) > 0)
            {
                return DragDropEffects.Copy;
            }
            else
            {
                return DragDropEffects.None;
            }
        }

        private void _HandleDragEnter(object sender, DragEventArgs e)
        {
            // Accepts Unicode text, ANSI text or the editor's own document format. Other data
            // leaves Effect unchanged but still marks the drag as being over this area. DragOver
            // itself tests only the two text formats.
            if (e.Data.GetDataPresent(DataFormats.UnicodeText)  ||
                e.Data.GetDataPresent(DataFormats.Text) ||
                e.Data.GetDataPresent(DataFormats.GetFormat(Resources.DATAFORMAT).Name))
            {
                e.Effect = this._GetDragDropEffect(e);
            }
            
            this._dragover = true;
        }
        
        private void _HandleDragOver(object sender, DragEventArgs e)
        {
            if (this._area.Document.ReadOnly ||
                (!e.Data.GetDataPresent(DataFormats.UnicodeText) &&
                !e.Data.GetDataPresent(DataFormats.Text)))
            {
                e.Effect = DragDropEffects.None;
            }
            else
            {
                // returns 8 if key state has the ctrl key pressed.
                if ((((int)e.KeyState & 8) == 8) && ((e.AllowedEffect & DragDropEffects.Copy) == DragDropEffects.Copy))
                {
                    e.Effect = DragDropEffects.Copy;
                }
                else
                {
                    e.Effect = DragDropEffects.Move;
                }
                
                // Drag coordinates arrive in screen space, so they are converted to client
                // coordinates before being mapped to a text position. A point with no text falls
                // back to 0,0.
                this._droppos = this._area.GetPositionFromPoint(
                    this._area.PointToClient(new Point(e.X, e.Y)));
                if (this._droppos.Equals(EmptyPosition.Instance))
                {
                    this._droppos = PositionFactory.Create(0, 0);
                }

                // Repaints so the area reflects the updated drop position, which is exposed
                // through _DropPosition.
                this._area.Invalidate();
            }
        }

        private void _HandleDragDrop(object sender, DragEventArgs e)
        {
            // don't push if we intiated the dragdrop and we are doing a move

            IPosition start = this._area.Document.SelectionStart;
            IPosition end = this._area.Document.SelectionEnd;
            
            bool queued = false;


            // Dropping this area's own selection back inside itself, after its start and up to and
            // including its end, changes no text. The caret just goes to the selection end.
            if (start < this._droppos && 
                end >= this._droppos && this._initiateddnd)
            {
                _area.Caret.Position = new System.Drawing.Point(end.Column, end.Line);
                _area.Caret.Visible = true;
            }
            else
            {
                if ((this._GetDragDropEffect(e) & DragDropEffects.Move) == DragDropEffects.Move &&
                    this._initiateddnd)
                {
                    // only do an adjustment to the drop position if the selection is behind the drop
                    // position.
                    if (end < this._droppos)
                    {
                        // if the selection was on the same line as the drop position, we need to 
                        // adjust the drop position
                        if(end.Line == this._droppos.Line)
                        {
                            if (end.Line != start.Line)
                            {
                                this._droppos.Column = this._droppos.Column - end.Column + start.Column;
                            }
                            else
                            {
                                this._droppos.Column = this._droppos.Column - (end.Column - start.Column);
                            }
                        }

                        // adjust position to account for removed text
                        this._droppos.Line = this._droppos.Line - (end.Line - start.Line);
                    }
                    
                    this._initiateddnd = false;

                    // KeepImages is switched off only for the removal and then restored, so
                    // RemoveSelection always runs with it false.
                    if (this._area.KeepImages)
                    {
                    this._area.KeepImages = false;
                    this._area.RemoveSelection();
                    this._area.KeepImages = true;
                    }
                    else
                    {
                        this._area.RemoveSelection();
                    }

                    // queued is true only when this area's own text is moved. It is passed through
                    // _PasteData to Document.Merge.
                    queued = true;
                }

                this._dragover = false;
            
                this._PasteData(this._droppos, e, queued);
                this._area.Caret.Visible = true;
            }
        }
        
        private void _PasteData(IPosition pos, DragEventArgs e, bool queued)
        {
            // clone the position 
            IPosition passe = PositionFactory.Create(pos.Line, pos.Column);
            
            IDocument doc = null;
            string txt = null;
            
            DataFormats.Format format = DataFormats.GetFormat(Resources.DATAFORMAT);

            // The editor's document format takes priority over text. When this format is present,
            // the method returns without falling back to text, even if the data is null.
            if (e.Data.GetDataPresent(format.Name))
            {
                doc = (IDocument)e.Data.GetData(format.Name);

                if (doc != null)
                {
                    // The merged size must not exceed MaximumLength. Otherwise the method throws
                    // before the document changes.
                    if (doc.Size + _area.Document.Size > _area.MaximumLength)
                    {
                        throw new ArgumentOutOfRangeException("Document", "Document size exceeds allowed size");
                    }
                    this._area.Document.Merge(doc, pos, queued);

                    // For a multi-line document, the end lies LineCount-1 lines further down, at
                    // the length of the document's last line. For a single line, only the column
                    // advances. For example, three lines merged at 2:5 whose last line has 4
                    // characters end at 4:4; one line of 6 characters at 2:5 ends at 2:11.
                    if (doc.LineCount > 1)
                    {
                        pos.Line += doc.LineCount - 1;
                        pos.Column = doc.GetLineLength(doc.LineCount - 1);
                    }
                    else
                    {
                        pos.Column += doc.GetLineLength(0);
                    }
                    this._area.Caret.Position = new System.Drawing.Point(pos.Column, pos.Line);
                    this._area.Select(passe, pos);
                    this._area._TmpCaretPosition = _area.Caret.ScreenPosition;
                }
                return;
            }

            // The text formats are tried in this order: Unicode, string, then ANSI text.
            if (e.Data.GetDataPresent(DataFormats.UnicodeText))
            {
                txt = (string)e.Data.GetData(DataFormats.UnicodeText);
            }
            else if (e.Data.GetDataPresent(DataFormats.StringFormat))
            {
                txt = (string)e.Data.GetData(DataFormats.StringFormat);
            }
            else if (e.Data.GetDataPresent(DataFormats.Text))
            {
                txt = (string)e.Data.GetData(DataFormats.Text);
            }

            if (txt != null)
            {
                if(txt.Length + _area.Document.Size > _area.MaximumLength)
                {
                    throw new ArgumentOutOfRangeException("Document", "Document size exceeds allowed size");
                }

                // Plain text is inserted without moving the caret or changing the selection,
                // unlike the document path above.
                this._area.Document.Insert(pos, txt);
            }
            
        }

        private void _HandleDragLeave(object sender, EventArgs e)
        {
            this._dragover = false;
            this._area.Invalidate();
        }
        
        /// <summary>
        /// Runs on the drag source. Only the final Cancel or Drop action is handled.
        /// </summary>
        private void _HandleQueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            IPosition oldselpos = null;

            if (e.Action != DragAction.Cancel && e.Action != DragAction.Drop)
            {
                return;
            }

            // since after the drag drop we must reset the caret position, and because the 
            // drag drop can cross control boundaries, we must only do it on the query continue drag event.
            oldselpos = this._area.Document.SelectionEnd;

            // If this area's own drag is dropped outside it (_dragover is false) with Shift held
            // (KeyState bit 4), the source selection is deleted, turning the drop into a move.
            if (e.Action == DragAction.Drop && 
                this._initiateddnd && 
                !this._dragover &&
                ((((int)e.KeyState) & 4) == 4))
            {
                this._area.RemoveSelection();
            }

            this._dragdrop = false;
            this._dragover = false;
            
            // The caret goes to the selection end read before any removal.
            _area.Caret.Position = new System.Drawing.Point(oldselpos.Column, oldselpos.Line);
            
            this._area.Caret.Visible = true;
            this._area.Invalidate();
            // Only a cancel ends this area's own drag state. After a drop it stays set, so this
            // area's DragDrop can still recognise its own text.
            if (e.Action == DragAction.Cancel)
            {
                this._initiateddnd = false;
            }
        }
        #endregion

        #region Keyboard Event Handlers
        /// <summary>
        /// Any key press closes the image popup.
        /// </summary>
        private void _HandleKeyDown(object sender, KeyEventArgs e)
        {
            RemovePopup();
        }

        private void _Leave(object sender, EventArgs e)
        {
            this.RemovePopup();
        }
        #endregion

        #region Context Menu
        /// <summary>
        /// Each time a non-null menu is assigned, its Opened, Closed and Disposed events are
        /// hooked, so _contextmenu follows whether that menu is open.
        /// </summary>
        private void _ContextMenuChanged(object sender, EventArgs e)
        {
            if (this._area.ContextMenuStrip == null)
            {
                return;
            }

            this._area.ContextMenuStrip.Opened += new EventHandler(this._ContextMenuPopup);
            this._area.ContextMenuStrip.Closed += new ToolStripDropDownClosedEventHandler(this._ContextMenuDisposed);
            this._area.ContextMenuStrip.Disposed += new EventHandler(this._ContextMenuDisposed);
        }

        private void _ContextMenuPopup(object sender, EventArgs e)
        {
            this._contextmenu = true;
        }

        private void _ContextMenuDisposed(object sender, EventArgs e)
        {
            this._contextmenu = false;
        }
        #endregion

        #region Popup

        private void _DisplayImagePopup(IImage image, Point pos)
        {
            // Images without information get no popup.
            if (!image.HasInformation)
            {
                return;
            }
            
            ToolTipWindow tooltip = new ToolTipWindow(this._area);

            // A control supplied by the image is shown as it is. Otherwise a label shows the
            // image's text, or its path when there is no text.
            Control c = (Control)image.GetInformation(ImageInformationType.Control);
                if (c == null)
                {
                    string s = (string)image.GetInformation(ImageInformationType.Text);
                if (s == null)
                {
                    s = image.GetInformation(ImageInformationType.Path).ToString();
                }

                Label l = new Label();
                l.AutoSize = true;
                l.Text = s;
                l.Location = new Point(0, 0);
                tooltip.Controls.Add(l);

                // Setting the minimum and maximum to the label's size fixes the tooltip to the
                // size of its content.
                tooltip.MaximumSize = new System.Drawing.Size(l.Width, l.Height);
                tooltip.MinimumSize = new System.Drawing.Size(l.Width, l.Height);
            }
            else
            {
                tooltip.Controls.Add(c);
                tooltip.MaximumSize = new System.Drawing.Size(c.Width, c.Height);
                tooltip.MinimumSize = new System.Drawing.Size(c.Width, c.Height);
            }

            // The tooltip appears 3 pixels right of and below the pointer.
            tooltip.Display(this._area.PointToScreen(new Point(pos.X + 3, pos.Y + 3)));

            this._popup = tooltip;
            this._curimage = image;
        }

        #endregion

        #region Misc

        // sets the caret to the now position.
        private void _SetCaretToNewPosition(Point p)
        {
            // prevent invalid points from being sent
            if (p.Y < this._area.ClientRectangle.Top)
            {
                // A point above or below the client area, as during a drag selection past an edge,
                // is pulled just inside it, to Top+1 or Bottom-1. X is kept.
                Rectangle cr = this._area.ClientRectangle;
                p.Y = cr.Top + 1;
            }
            else if( p.Y > this._area.ClientRectangle.Bottom)
            {
                p.Y = this._area.ClientRectangle.Bottom - 1;
            }

            // If the point still maps to no text position, the caret stays where it is.
            IPosition mp = this._area.GetPositionFromPoint(p, ref this._imagepos);

            // move caret to proper position
            if(!mp.Equals(EmptyPosition.Instance))
            {
                _area.Caret.Position = new System.Drawing.Point(mp.Column, mp.Line);

                this._area._TmpCaretPosition = _area.Caret.ScreenPosition;
            }
            
        }
        
        private void _HandleDoubleClick()
        {
            if (this._dragdrop)
            {
                return;
            }

            this._clickselection = false;
            
            // get double clicked word
            IPosition end = null;
            // This is the first click's stored point; MouseDown returns before recording the
            // second click.
            IPosition start = this._area.GetPositionFromPoint(this._lastmousepos);

            if (start.Equals(EmptyPosition.Instance))
            {
                return;
            }

            int linelen = this._area.Document.GetLineLength(start.Line);
            
            // An empty line has no word to select.
            if (linelen == 0 && start.Column == 0)
            {
                return;
            }

            // An image counts as one column. A double click just before an image selects that
            // image alone. The next check selects an image just before the click, passing the
            // later column as the start.
            if (this._area.Document.HasImageAt(start, 1))
            {
                this._area.Select(start, 
                    PositionFactory.Create(start.Line, start.Column + 1));
                this._area._SelectionOffset = _area.Document.SelectionStart;
                return;
            }

            if (this._area.Document.HasImageAt(start.Line, start.Column-1, 1))
            {
                this._area.Select(start, 
                    PositionFactory.Create(start.Line, start.Column - 1));
                this._area._SelectionOffset = _area.Document.SelectionStart;
                return;
            }
            
            // At the end of the line, the selection runs back to the previous word break. Before
            // the lookup, end drops one column for each image found left of it, and start and end
            // get the same count added back afterwards. For example, a click at column 10 with two
            // images before it searches from column 7 (8-1), and the found break is then shifted
            // right by 2.
            if(start.Column == linelen)
            {
                int count = 0;
                var imgpos = this._area.Document.GetImagePositions(start.Line);

                end = start;

                //move end pos for each image
                start = PositionFactory.Create(end.Line, 0);
                foreach (IPosition p in imgpos)
                {
                    if (p.Column < end.Column)
                    {
                        end.Column -= 1;
                        count++;
                    }
                }

                start.Column = USPWrappers.UniscribeGetPrevBreak(this._area._LineCache[end.Line], end.Column - 1);
                
                // out of range, break at position 0
                if (start.Column == -1)
                {
                    start.Column = 0;
                }

                // now adjust positions back to normal
                start.Column += count;
                end.Column += count;
            }
            else if (start.Column == 0)
            {
                // At column 0, the selection runs forward to the next word break, or to the whole
                // line when no break is found. No image adjustment is made here.
                end = PositionFactory.Create(start.Line, 0);

                end.Column = USPWrappers.UniscribeGetNextBreak(
                    this._area._LineCache[start.Line], 0);
                if (end.Column == -1)
                {
                    end.Column = linelen;
                }
            }
            else
            {   
                // find the word the double clicked.
                int count = 0;
                // In the middle of a line, start first drops one column per image before it, and
                // both breaks are searched from that value. Then each break gains one column per
                // image before it. For example, with one image at column 2 and a click at 6, the
                // search starts at 5. If the breaks found are 3 and 9, the selection becomes 4 to
                // 10.
                var imgpos = this._area.Document.GetImagePositions(start.Line);

                // move start pos for each image
                foreach (IPosition p in imgpos)
                {
                    if (p.Column < start.Column)
                    {
                        start.Column -= 1;
                        count++;
                    }
                }

                end = PositionFactory.Create(start.Line, 0);

                end.Column = USPWrappers.UniscribeGetNextBreak(this._area._LineCache[start.Line], start.Column);

                if (end.Column == -1)
                {
                    end.Column = linelen;
                }

                foreach (IPosition p in imgpos)
                {
                    if (p.Column < end.Column)
                    {
                        end.Column += 1;
                    }
                }

                start.Column = USPWrappers.UniscribeGetPrevBreak(this._area._LineCache[start.Line], start.Column);

                if (start.Column == -1)
                {
                    start.Column = 0;
                }

                foreach (IPosition p in imgpos)
                {
                    if (p.Column < start.Column)
                    {
                        start.Column += 1;
                    }
                }
            }

            // place caret at end
            this._area.Select(start, end);

            // The caret goes to the selection end as the document reports it, and _SelectionOffset
            // records the selection start.
            if (this._area.Document.HasSelected)
            {
                this._area._SelectionOffset = _area.Document.SelectionStart;
                end = this._area.Document.SelectionEnd;

                _area.Caret.Position = new System.Drawing.Point(end.Column, end.Line);
            }
        }
        #endregion
    }
}
