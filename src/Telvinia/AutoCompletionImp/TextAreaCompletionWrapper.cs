/*
 * Adapts a TextArea hosted in a DataGridView editing control to the completion base class: it
 * converts flat character offsets to line/column positions and back, reads and edits the document,
 * and reports caret geometry. Setting Control removes every event subscription from the previous
 * text area and its grid, then attaches caret, paste, text-change, scroll and grid cell handlers
 * to the new one. Those handlers call onCaretChanged, onTextChanged and onPasteEv in the base
 * class and toggle State flags. Whether completion is enabled follows which grid column holds the
 * current cell. Most members check the error flag first, and on an exception call HandleError and
 * then throw CompletionException.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Telvinia.AutoCompletion;
using Telvinia.Data;
using Telvinia.TE.Forms;

namespace Telvinia.AutoCompletionImp {
    public class TextAreaCompletionWrapper : WrapperBase {
        #region fields

        /// <summary>
        /// Returns the live list rather than a copy, so a caller that adds to it changes which
        /// columns allow completion.
        /// </summary>
        public List<DataGridViewColumn> SuppliedColumnsw {
            get { return _suppliedColumns; }
        }

        /// <summary>
        /// Columns in which completion is allowed; the cell-change handler matches them by name,
        /// while the Control setter matches them by reference.
        /// </summary>
        protected List<DataGridViewColumn> _suppliedColumns = new List<DataGridViewColumn>(1);
        protected Form mainForm;

        /// <summary>
        /// Handlers are kept in fields so that the same delegate instances can be unsubscribed when
        /// Control changes; a new lambda at removal time would not match.
        /// </summary>
        protected EventHandler CaretChangeHandler;
        protected EventHandler CNPHandler;
        protected EventHandler TextChangedHandler;
        protected EventHandler ClipAreaChangedHandler;
        protected WndProcHandler dgvProcMouseWheelHandler;
        protected EventHandler CellChangedhandler;
        DataGridViewCellCancelEventHandler CellEditBeginHandler;
        DataGridViewCellEventHandler CellEditEndHandler;
        protected TextArea _textarea;

        #endregion

        #region constructors

        /// <summary>
        /// cols must not be null, because AddRange throws on null. The handlers are built before
        /// any are attached, and the textAreaGeneric suppression flag is raised at the end.
        /// </summary>
        public TextAreaCompletionWrapper(Form _mainForm, IIconProvider ip, ITextProvider tp, DataGridViewColumn[] cols)
            : base(ip, tp) {
            mainForm = _mainForm;

            _suppliedColumns.AddRange(cols);

            setHandlers();

            Conf.ignoreActivation = true;
            Conf.owUnfitText = true;
            Conf.showOnlyMatchingResults = true;

            State.setSuppressionFlag(SF.textAreaGeneric);
        }

        void setHandlers() {

            // The wheel message goes to the inner list only while the completion window is shown;
            // suppressProc takes the list's result so the grid does not process the same message.
            dgvProcMouseWheelHandler += (o1, e1) => {
                if (!State.isHidden) {
                    if (e1.m.Msg == Constants.WM_MOUSEWHEEL) {
                        (o1 as IProcTap).suppressProc = (_complWin.innerControl.HandleMouseWheel(e1.m));
                    }
                }
            }; //we need to handle mouse wheel ourselves here, because if it remains handled at dgv it will mess our listbox up
            CaretChangeHandler += (o1, e1) => onCaretChanged(null, null);
            // Starting a cell edit lifts the dataSource and Focus suppression flags; ending an
            // edit sets only dataSource again.
            CellEditBeginHandler += (o2, e2) => {
                State.clearSuppressionFlag(SF.dataSource | SF.Focus);
            };
            CellEditEndHandler += (o2, e2) => {
                State.setSuppressionFlag(SF.dataSource);
            }; //to handle F2 for example, no cell end event is invoked.
            CNPHandler += (o1, e1) => onPasteEv(null, null);
            // Text processing runs first, then caret processing, on every text change.
            TextChangedHandler += (o1, e1) => {
                onTextChanged(null, null);
                onCaretChanged(null, null);
            };

            // Skipped entirely once the error flag is set.
            CellChangedhandler += (o1, e1) => {
                if (ErrorFlag) {
                    return;
                }
                bool res = true;
                try {
                    State.setSuppressionFlag(SF.textAreaGeneric);
                    // res is false, so completion stays enabled, when the sender is not a
                    // DataGridView or has no current cell; otherwise completion is disabled when
                    // the current column's name is not among the supplied names.
                    res = o1 is DataGridView && (o1 as DataGridView).CurrentCell != null &&
                          !_suppliedColumns.Select(p => p.Name).Contains((o1 as DataGridView).CurrentCell.OwningColumn.Name);

                    State.UserDisabled = res;
                }
                catch (Exception e) {
                    HandleError();
                }
            };
        }
        #endregion

        #region public methods

        public override Control Control {

            get {
                if (_ErrorFlag) {
                    return null;
                }
                try {
                    return _textarea;
                }
                catch (Exception e) {
                    HandleError();
                    return null;
                }
            }
            set {
                if (_ErrorFlag) {
                    return;
                }

                try {
                    // Rebinding the same instance, or null to null, returns early without raising
                    // onContextChanged.
                    if (_textarea == null && value == null || _textarea == value) {
                        return;
                    }

                    base.State.KeyEventSource = null;

                    // Control still returns the old text area here, so this block detaches from
                    // it. The removals mirror the attach block below; ScrollEventHandler delegates
                    // built on the same target and method compare equal, so the removals match.
                    if (Control != null) {
                        _textarea.Caret.PositionChanged -= CaretChangeHandler;
                        _textarea.CNPEvent -= CNPHandler;
                        _textarea.TextChanged -= TextChangedHandler;
                        (base.State.AlignControl as AreaControl).Scroll -= new ScrollEventHandler(this._complWin.recalcBounds);

                        base.State.OwningForm = null;
                        base.State.OwningControl = null;
                        base.State.KeyEventSource = null;
                        base.State.AlignControl = null;
                        TETextBoxEditingControl parent1 = this._textarea.parentTETBEC;
                        if (parent1 != null && parent1.EditingControlDataGridView != null) {
                            parent1.EditingControlDataGridView.CurrentCellChanged -= CellChangedhandler;
                            parent1.EditingControlDataGridView.CellEndEdit -= CellEditEndHandler;
                            parent1.EditingControlDataGridView.CellBeginEdit -= CellEditBeginHandler;
                            parent1.EditingControlDataGridView.Scroll -= new ScrollEventHandler(_complWin.testScreenClientBounds);
                            if (parent1.EditingControlDataGridView is SpellCheckDataGridView) {
                                (parent1.EditingControlDataGridView as SpellCheckDataGridView).WndProcEv -= dgvProcMouseWheelHandler;
                            }
                        }
                    }

                    // A value that is not a TextArea first clears _textarea and then throws. The
                    // general catch then calls HandleError, which leaves the wrapper detached.
                    _textarea = value as TextArea;

                    if (_textarea == null && value != null) {
                        throw new ArgumentException("Value not recognized as Telvinia.TE.Forms.TextArea");
                    }
                    if (Control != null) {
                        TETextBoxEditingControl parent = _textarea.parentTETBEC;
                        if (parent != null) {
                            if (parent.EditingControlDataGridView != null) {
                                parent.EditingControlDataGridView.CurrentCellChanged += CellChangedhandler;
                                parent.EditingControlDataGridView.CellEndEdit += CellEditEndHandler;
                                parent.EditingControlDataGridView.CellBeginEdit += CellEditBeginHandler;
                                parent.EditingControlDataGridView.Scroll += new ScrollEventHandler(_complWin.testScreenClientBounds);
                                if (parent.EditingControlDataGridView is SpellCheckDataGridView) {
                                    (parent.EditingControlDataGridView as SpellCheckDataGridView).WndProcEv += dgvProcMouseWheelHandler;
                                }
                            }
                            else {
                                throw new ArgumentException("Textarea datagridview not recognized");
                            }

                            // Completion is user-disabled when the cell is null or its column is
                            // not one of the supplied column objects. This check never re-enables
                            // it; only the cell-change handler sets UserDisabled back to false.
                            if (parent.EditingControlDataGridView.CurrentCell == null || !_suppliedColumns.Contains(parent.EditingControlDataGridView.CurrentCell.OwningColumn)) {
                                base.State.UserDisabled = true;
                            }
                        }
                        else {
                            throw new Exception("invalid control");
                        }

                        // AlignControl is the text area's parent cast to AreaControl, and its
                        // Scroll event makes the completion window recalculate its bounds.
                        base.State.KeyEventSource = _textarea;
                        base.State.OwningForm = mainForm;
                        base.State.OwningControl = Control;
                        base.State.AlignControl = _textarea.Parent as AreaControl;
                        _textarea.Caret.PositionChanged += CaretChangeHandler;
                        _textarea.CNPEvent += CNPHandler;
                        _textarea.TextChanged += TextChangedHandler;
                        (base.State.AlignControl as AreaControl).Scroll += new ScrollEventHandler(this._complWin.recalcBounds);
                    }

                    // Runs for a null value as well, so a plain detach still notifies the base
                    // class.
                    base.onContextChanged(null, null);
                }
                catch (CompletionException) {
                }
                catch (Exception e) {
                    // A CompletionException is caught by the clause above and is not passed to
                    // HandleError; every other exception is.
                    HandleError();
                }
            }
        }

        /// <summary>
        /// Offset equals the column plus, for each earlier line, its length plus the newline
        /// length. For example, with lines "ab" and "cde", caret (1,1) and "\r\n", the result is 1
        /// + (2 + 2) = 5.
        /// </summary>
        public override int getCaretPositionInt() {
            if (_ErrorFlag) {
                return -1;
            }
            try {
                Point p = getCaretPositionPt();
                int n = p.X;
                // The LineCount bound stops the loop if the caret row lies past the last line.
                for (int i = 0; i < _textarea.Document.LineCount && i < p.Y; i++) {
                    n += _textarea.Document.GetLine(i).Length + getNewLine().Length;
                }
                return n;
            }
            catch (Exception e) {
                HandleError();
                throw new CompletionException();
            }
        }

        public override Point getCaretPositionPt() {
            if (ErrorFlag) {
                return Point.Empty;
            }
            try {
                return _textarea.Caret.Position;
            }
            catch (Exception e) {
                HandleError();
                throw new CompletionException();
            }
        }

        public override Rectangle getCaretPosScreen() {
            if (_ErrorFlag) {
                return Rectangle.Empty;
            }
            try {
                // ScreenPosition is treated as client-relative and converted with PointToScreen;
                // the rectangle takes the caret's own size.
                Point p = _textarea.Caret.ScreenPosition;
                Point p1 = _textarea.PointToScreen(p);
                return new Rectangle(p1, _textarea.Caret.Size);
            }
            catch (Exception e) {
                HandleError();
                throw new CompletionException();
            }
        }

        public override void setCaretPositionInt(int newPosition) {
            if (_ErrorFlag) {
                return;
            }
            try {
                _textarea.Caret.Position = intToPoint(newPosition);
            }
            catch (Exception e) {
                HandleError();
                throw new CompletionException();
            }
        }

        public override void removeText(int start, int length) {
            if (_ErrorFlag) {
                return;
            }
            try {
                // Remove takes start and end positions, both derived from flat offsets with
                // intToPosition.
                _textarea.Document.Remove(intToPosition(start), intToPosition(start + length));
            }
            catch (Exception e) {
                HandleError();
                throw new CompletionException();
            }
        }

        public override void insertText(int start, string text) {
            if (_ErrorFlag) {
                return;
            }
            try {
                _textarea.Document.Insert(intToPosition(start), text);
            }
            catch (Exception e) {
                HandleError();
                throw new CompletionException();
            }
        }

        public override string getLine(int i) {
            if (_ErrorFlag) {
                return null;
            }
            try {
                // The platform newline is appended to every line, including the last, so line
                // lengths match the offset arithmetic.
                return (_textarea.Document.GetLine(i) + System.Environment.NewLine);
            }
            catch (Exception e) {
                HandleError();
                throw new CompletionException();
            }
        }

        public override string getText() {
            if (_ErrorFlag) {
                return null;
            }
            try {
                return _textarea.Document.GetText();
            }
            catch (Exception e) {
                HandleError();
                throw new CompletionException();
            }
        }

        #endregion

        #region utility 

        /// <summary>
        /// Flat offset to Point, through the IPosition from intToPosition.
        /// </summary>
        protected Point intToPoint(int n) {
            return intToPosition(n).toPoint();
        }

        protected IPosition intToPosition(int n) {
            // Under the error flag this returns EmptyPosition.Instance instead of throwing.
            if (ErrorFlag) {
                return EmptyPosition.Instance;
            }
            try {
                int line = 0;
                int caret = 0;
                int linesCaret = 0;
                int caret1 = n;
                // If n is at or past the end, the loop runs out with line equal to LineCount and
                // the leftover offset as the column.
                for (line = 0; line < _textarea.Document.LineCount; line++) {
                    linesCaret = _textarea.Document.GetLine(line).Length + getNewLine().Length;
                    if (linesCaret + caret > n) {
                        break;
                    }
                    caret += linesCaret;
                    caret1 -= linesCaret;
                }
                return PositionFactory.Create(line, caret1);
            }
            catch (Exception e) {
                HandleError();
                throw new CompletionException();
            }
        }

        /// <summary>
        /// Every offset calculation uses this width, so getCaretPositionInt, intToPosition and
        /// getLine agree on line lengths.
        /// </summary>
        protected string getNewLine() {
            return System.Environment.NewLine;
        }

        #endregion
    }

}
