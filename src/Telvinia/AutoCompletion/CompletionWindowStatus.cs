/*
 * Drives an auto-completion popup by keeping its visibility, candidate list and selection in step
 * with a wrapped text control. initStatus subscribes to the wrapper's text, caret, paste, context
 * and text-provider events. Text and caret changes rebuild the candidate list through updateList,
 * which loads the provider's parallel text lists on first use and then matches them against the
 * text left of the caret. Visibility depends on the suppression flags, a user switch, a non-empty
 * list and an attached key source; updateVisibility recomputes it and announces the result through
 * Showing and Hiding. Key-down messages from the key source reach handleKey, which moves the
 * selection, accepts it into the text, or sets a flag that hides the window.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Telvinia.AutoCompletion
{
    /// <summary>
    /// State of the completion window: the suppression flags that keep it hidden, the candidate
    /// list matching the text left of the caret, the selected entry, and the keys that move the
    /// selection (Up/Down/PageUp/PageDown), accept it (Return/Tab), close the window (Escape) or
    /// force it open (Alt+R).
    /// </summary>
    public class CompletionWindowStatus
    {
        protected WrapperBase _wrapper;
        /// <summary>
        /// Bit set of reasons the window stays hidden; any non-zero value hides it in
        /// updateVisibility.
        /// </summary>
        protected SF _suppression;
        protected bool _userDisabled;
        /// <summary>
        /// Starts true, so the first time all conditions hold, updateVisibility raises Showing.
        /// </summary>
        protected bool _hidden = true;

        /// <summary>
        /// Four provider lists read in parallel by index: the text inserted, the form the input is
        /// matched against, the shown label, and the caller's object for each candidate.
        /// </summary>
        protected List<string> _sourceTexts = new List<string>();
        protected List<string> _comparable = new List<string>();
        protected List<string> _displayed = new List<string>();
        protected List<object> _objects = new List<object>();
        /// <summary>
        /// Cleared whenever the provider or its source changes, so loadSource fetches the lists
        /// again on the next updateList.
        /// </summary>
        protected bool _sourceLoaded;

        /// <summary>
        /// Positions in the parallel lists that are currently listed; _selected indexes this list,
        /// not the source lists.
        /// </summary>
        protected List<int> _indices = new List<int>();
        protected int _selected = -1;
        /// <summary>
        /// Caret offset where the matched input begins, and its length: the range that accept
        /// replaces.
        /// </summary>
        protected int _inputStart;
        protected int _inputLength;

        /// <summary>
        /// While true, losing focus leaves the Focus flag unset.
        /// </summary>
        internal bool showingPopup;
        /// <summary>
        /// Text seen at the last text or caret event; a caret move with this text unchanged counts
        /// as the user moving the caret.
        /// </summary>
        protected string _lastText;
        /// <summary>
        /// Set by a text change so that the next caret move landing elsewhere refreshes the list
        /// instead of suppressing the window.
        /// </summary>
        protected bool _expectMove;
        protected Point _caretAtChange;

        private Control _keySource;
        private Form _owningForm;

        public event EventHandler Showing;
        public event EventHandler Hiding;
        public event EventHandler ItemListChanged;
        public event LBIndexChangedEventHandler LBIndexChanged;

        public CompletionWindowStatus(WrapperBase wrapper)
        {
            _wrapper = wrapper;
        }

        /// <summary>
        /// Resets the flags and selection, then subscribes to the wrapper; every call adds the
        /// handlers again, so it is meant to run once after construction.
        /// </summary>
        public void initStatus()
        {
            _suppression = 0;
            _indices.Clear();
            _selected = -1;
            _wrapper.TextChanged += (o, e) => onTextChanged();
            _wrapper.CaretChanged += (o, e) => onCaretChanged();
            _wrapper.PasteEv += (o, e) => { if (_wrapper.Conf.suppressOnCNP) setSuppressionFlag(SF.CaretPosChanged); };
            // A new context forgets the remembered text, so the next caret event is not read as a
            // plain caret move.
            _wrapper.ContextChanged += (o, e) => { _lastText = null; setSuppressionFlag(SF.textAreaGeneric); };
            _wrapper.TextProviderChanged += (o, e) => hookTextProvider();
            // Hooks the provider present now; later replacements arrive through
            // TextProviderChanged.
            hookTextProvider();
        }

        #region properties
        public bool isHidden { get { return _hidden; } }

        public SF Suppression { get { return _suppression; } }

        public bool UserDisabled
        {
            get { return _userDisabled; }
            set { _userDisabled = value; updateVisibility(); }
        }

        /// <summary>
        /// The control whose keys drive the window (its window messages if it is an IProcTap).
        /// </summary>
        public Control KeyEventSource
        {
            get { return _keySource; }
            set
            {
                // Unhooks the old control before hooking the new one, so handlers never pile up;
                // while the source is null, text and caret events are ignored and the window
                // cannot show.
                if (_keySource == value) return;
                if (_keySource != null)
                {
                    _keySource.KeyPress -= keySource_KeyPress;
                    _keySource.LostFocus -= keySource_LostFocus;
                    _keySource.GotFocus -= keySource_GotFocus;
                    if (_keySource is IProcTap) (_keySource as IProcTap).WndProcEv -= keySource_WndProc;
                }
                _keySource = value;
                if (_keySource != null)
                {
                    _keySource.KeyPress += keySource_KeyPress;
                    _keySource.LostFocus += keySource_LostFocus;
                    _keySource.GotFocus += keySource_GotFocus;
                    if (_keySource is IProcTap) (_keySource as IProcTap).WndProcEv += keySource_WndProc;
                }
            }
        }

        public Form OwningForm
        {
            get { return _owningForm; }
            set
            {
                if (_owningForm == value) return;
                if (_owningForm != null)
                {
                    _owningForm.Deactivate -= owningForm_Deactivate;
                    _owningForm.Activated -= owningForm_Activated;
                }
                _owningForm = value;
                if (_owningForm != null)
                {
                    _owningForm.Deactivate += owningForm_Deactivate;
                    _owningForm.Activated += owningForm_Activated;
                }
            }
        }

        private Control _owningControl;
        private static Control _defaultOwner;

        /// <summary>
        /// The wrapped control (its font sizes the list); a plain control until one is set.
        /// </summary>
        public Control OwningControl
        {
            get
            {
                // With no control set, a single static Control is created lazily and shared by
                // every instance of this class.
                if (_owningControl != null) return _owningControl;
                if (_defaultOwner == null) _defaultOwner = new Control();
                return _defaultOwner;
            }
            set { _owningControl = value; }
        }

        public Control AlignControl { get; set; }

        /// <summary>
        /// Projects the listed indices onto the source lists, building a new list on each read.
        /// </summary>
        public IList LBObjects { get { return _indices.Select(i => _objects[i]).ToList(); } }
        public IList LBTexts { get { return _indices.Select(i => _displayed[i]).ToList(); } }
        public ICollection LBIndices { get { return _indices; } }

        public int SelectedLBIndex
        {
            get { return _selected; }
            set
            {
                // Clamps to the range -1 to Count-1, so 7 with 5 listed entries becomes 4;
                // LBIndexChanged fires only on an actual change and carries the old and new index.
                int v = Math.Max(-1, Math.Min(value, _indices.Count - 1));
                if (v == _selected) return;
                int prev = _selected;
                _selected = v;
                if (LBIndexChanged != null) LBIndexChanged(this, new LBIndexChangedEventArgs(prev, v));
            }
        }

        /// <summary>
        /// The text the selected entry inserts, or null.
        /// </summary>
        public string SelectedText
        {
            // Maps the list position through _indices to the source text, which may differ from
            // the displayed label.
            get { return _selected < 0 ? null : _sourceTexts[_indices[_selected]]; }
        }
        #endregion

        #region suppression
        public void setSuppressionFlag(SF flag)
        {
            // Only flags enabled in the configuration are kept, so a disabled reason never hides
            // the window.
            _suppression |= flag & _wrapper.Conf.SuppressionEnabled;
            updateVisibility();
        }

        public void clearSuppressionFlag(SF flag)
        {
            // Clearing is not masked, so any flag can be lifted.
            _suppression &= ~flag;
            updateVisibility();
        }

        /// <summary>
        /// An event happened: lift the flags the configuration maps it to.
        /// </summary>
        protected void unsuppress(SF evt)
        {
            SF lifted;
            // Looks up which flags this event lifts; unlike the set and clear methods it does not
            // call updateVisibility, so the new state shows only at the next update.
            if (_wrapper.Conf.Unsuppression.TryGetValue(evt, out lifted))
                _suppression &= ~lifted;
        }

        protected void updateVisibility()
        {
            // All four conditions must hold for the window to show; the events fire only when the
            // state flips, so repeated calls raise nothing.
            bool show = !_userDisabled && _suppression == 0 && _indices.Count > 0 && _keySource != null;
            if (show && _hidden)
            {
                _hidden = false;
                if (Showing != null) Showing(this, EventArgs.Empty);
            }
            else if (!show && !_hidden)
            {
                _hidden = true;
                if (Hiding != null) Hiding(this, EventArgs.Empty);
            }
        }
        #endregion

        #region candidate list
        protected void hookTextProvider()
        {
            ITextProvider tp = _wrapper.getTextProvider();
            if (tp == null) return;
            // Removing before adding keeps a single subscription when the same provider is hooked
            // again.
            tp.TextSourceChanged -= textSourceChanged;
            tp.TextSourceChanged += textSourceChanged;
            _sourceLoaded = false;
        }

        private void textSourceChanged(object sender, EventArgs e)
        {
            _sourceLoaded = false;
            // Refreshes at once only while the window is visible; otherwise the reload waits for
            // the next updateList.
            if (!_hidden) updateList();
        }

        protected void loadSource()
        {
            if (_sourceLoaded) return;
            ITextProvider tp = _wrapper.getTextProvider();
            // Assumes a provider is present; the four sequences must match in length and order,
            // since each index is used across all of them.
            _sourceTexts = tp.getSourceTexts().ToList();
            _comparable = tp.getComparableTexts().ToList();
            _displayed = tp.getDisplayedTexts().ToList();
            _objects = tp.getSourceObjects().ToList();
            _sourceLoaded = true;
        }

        /// <summary>
        /// Matches the text left of the caret on its line against the comparable texts: the
        /// longest tail of it (from a word start) that some candidate starts with is the input
        /// the selected candidate replaces.
        /// </summary>
        public void updateList()
        {
            loadSource();
            Point caret = _wrapper.getCaretPositionPt();
            string line = _wrapper.getLine(caret.Y) ?? "";
            // Strips a trailing line break so it never becomes part of the input.
            line = line.TrimEnd('\r', '\n');
            // The caret column is clamped to the line, so column 12 on a 10-character line keeps
            // all 10 characters.
            string left = line.Substring(0, Math.Max(0, Math.Min(caret.X, line.Length)));
            int caretInt = _wrapper.getCaretPositionInt();

            List<int> found = new List<int>();
            string input = "";
            // Blank or whitespace-only left text sets EmptyString, if enabled, and leaves no
            // candidates.
            if (left.Trim().Length == 0)
                _suppression |= SF.EmptyString & _wrapper.Conf.SuppressionEnabled;
            else
            {
                _suppression &= ~SF.EmptyString;
                // Tries start positions from the left and stops at the first one that yields
                // matches, so the longest tail wins. With left text "int fo" and a candidate
                // "foo", start 0 gives "int fo" with no match, starts 1 to 3 are skipped, and
                // start 4 gives "fo", which matches.
                for (int start = 0; start < left.Length && found.Count == 0; start++)
                {
                    // Only position 0, or a non-space character right after whitespace, counts as
                    // a word start.
                    if (start > 0 && !(char.IsWhiteSpace(left[start - 1]) && !char.IsWhiteSpace(left[start])))
                        continue;
                    string cand = left.Substring(start).ToLowerInvariant();
                    if (cand.Trim().Length == 0) break;
                    for (int i = 0; i < _comparable.Count; i++)
                    {
                        string c = _comparable[i] ?? "";
                        // Compares ordinally against the lower-cased tail; a candidate equal to
                        // the trimmed input is left out, so a fully typed word offers nothing.
                        if (c.StartsWith(cand.TrimStart(), StringComparison.Ordinal) && c != cand.Trim())
                            found.Add(i);
                    }
                    if (found.Count > 0)
                        input = left.Substring(start);
                }
            }
            // With showOnlyMatchingResults off, any match lists every candidate instead of just
            // the matches, while no match still gives an empty list.
            if (!_wrapper.Conf.showOnlyMatchingResults && found.Count > 0)
            {
                List<int> all = Enumerable.Range(0, _comparable.Count).ToList();
                found = all;
            }
            _indices = found;
            _inputLength = input.Length;
            // The input is taken to end at the caret, so caret offset 20 and input "fo" give a
            // start of 18.
            _inputStart = caretInt - input.Length;
            if (_indices.Count == 0)
                _suppression |= SF.EmptyListBox & _wrapper.Conf.SuppressionEnabled;
            else
                _suppression &= ~SF.EmptyListBox;
            // Reset first so the assignment below always raises LBIndexChanged (-1 to 0), except
            // when the list is empty and the index stays at -1.
            _selected = -1;
            if (ItemListChanged != null) ItemListChanged(this, EventArgs.Empty);
            SelectedLBIndex = _indices.Count > 0 ? 0 : -1;
            updateVisibility();
        }

        /// <summary>
        /// Replaces the input with the selected candidate and closes the window.
        /// </summary>
        public bool accept()
        {
            string text = SelectedText;
            // Returns false without touching the text when nothing is selected or the window is
            // hidden.
            if (text == null || _hidden) return false;
            int start = _inputStart;
            // Removes and then inserts at the same offset, places the caret after the inserted
            // text, and sets CaretPosChanged, which hides the window when that flag is enabled.
            _wrapper.removeText(start, _inputLength);
            _wrapper.insertText(start, text);
            _wrapper.setCaretPositionInt(start + text.Length);
            setSuppressionFlag(SF.CaretPosChanged);
            return true;
        }
        #endregion

        #region event handlers
        protected void onTextChanged()
        {
            if (_keySource == null) return;
            _lastText = _wrapper.getText();
            _caretAtChange = _wrapper.getCaretPositionPt();
            _expectMove = true;
            // Keeps the list current while hidden only when configured; otherwise a hidden
            // window's list stays as it was until it is visible.
            if (_wrapper.Conf.updateLBWhenSuppressed || !_hidden) updateList();
        }

        protected void onCaretChanged()
        {
            if (_keySource == null) return;
            Point caret = _wrapper.getCaretPositionPt();
            // Caret events split two ways: the first move after a text change refreshes the list,
            // while a move with the text unchanged since the last event sets CaretPosChanged.
            if (_expectMove)
            {
                // the caret move that belongs to the last text change: the input ends here now
                if (caret != _caretAtChange)
                {
                    _expectMove = false;
                    if (_wrapper.Conf.updateLBWhenSuppressed || !_hidden) updateList();
                }
            }
            else if (_lastText != null && _wrapper.getText() == _lastText)
                setSuppressionFlag(SF.CaretPosChanged);
            // Remembered in either case, so the next caret event compares against the current
            // text.
            _lastText = _wrapper.getText();
        }

        private void keySource_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Control characters such as Backspace, Enter and Escape lift nothing; whitespace and
            // other characters look up different flag sets.
            if (e.KeyChar < ' ') return;
            unsuppress(char.IsWhiteSpace(e.KeyChar) ? SF.WSEntered : SF.CharEnter);
        }

        private void keySource_LostFocus(object sender, EventArgs e)
        {
            // While showingPopup is set, losing focus leaves the flags alone.
            if (_wrapper.Conf.suppOnFocus && !showingPopup) setSuppressionFlag(SF.Focus);
        }

        private void keySource_GotFocus(object sender, EventArgs e)
        {
            unsuppress(SF.Focus);
            updateVisibility();
        }

        private void owningForm_Deactivate(object sender, EventArgs e)
        {
            if (_wrapper.Conf.suppOnActivate) setSuppressionFlag(SF.Activate);
        }

        private void owningForm_Activated(object sender, EventArgs e)
        {
            unsuppress(SF.Activate);
            updateVisibility();
        }

        private void keySource_WndProc(object sender, WndProcEventArgs e)
        {
            // Ignores keys while the wrapper reports an error.
            if (_wrapper.ErrorFlag) return;
            if (e.m.Msg != Constants.WM_KEYDOWN && e.m.Msg != Constants.WM_SYSKEYDOWN) return;
            // The low 16 bits of wParam carry the virtual-key code, which matches the Keys values;
            // the current modifier keys are added below.
            Keys key = (Keys)(e.m.WParam.ToInt32() & 0xFFFF);
            bool handled = false;
            // Any exception other than CompletionException goes to the wrapper's HandleError
            // rather than escaping the window procedure.
            try
            {
                handled = handleKey(key | Control.ModifierKeys);
            }
            catch (CompletionException) { }      // the wrapper has handled it already
            catch (Exception) { _wrapper.HandleError(); }
            // Reports a used key back to the tapped control through suppressProc.
            if (handled && sender is IProcTap) (sender as IProcTap).suppressProc = true;
        }

        /// <summary>
        /// Keys of the text control while the window is shown; true when the key was used.
        /// </summary>
        public bool handleKey(Keys keyData)
        {
            // Alt+R is checked before the hidden test, so it works while the window is closed: it
            // lifts the altRHit mapping and rebuilds the list, which shows the window only if no
            // other flag remains.
            if (keyData == (Keys.Alt | Keys.R))
            {
                unsuppress(SF.altRHit);
                updateList();
                return true;
            }
            if (_hidden) return false;
            switch (keyData)
            {
                // Up stops at 0, while Down relies on the clamp in SelectedLBIndex: Down from the
                // last of 5 entries asks for 5 and stays at 4.
                case Keys.Up: SelectedLBIndex = Math.Max(0, _selected - 1); return true;
                case Keys.Down: SelectedLBIndex = _selected + 1; return true;
                // PageUp and PageDown jump by MaxdisplayedIcons; from position 2 with a value of
                // 8, PageUp gives 0.
                case Keys.PageUp: SelectedLBIndex = Math.Max(0, _selected - _wrapper.Conf.MaxdisplayedIcons); return true;
                case Keys.PageDown: SelectedLBIndex = _selected + _wrapper.Conf.MaxdisplayedIcons; return true;
                case Keys.Return:
                case Keys.Tab:
                    // Return and Tab count as used only when accept inserted text.
                    return accept();
                case Keys.Escape:
                    // Escape hides the window by setting CaretPosChanged, the same flag a plain
                    // caret move sets, and only when that flag is enabled.
                    setSuppressionFlag(SF.CaretPosChanged);
                    return true;
            }
            return false;
        }
        #endregion
    }
}
