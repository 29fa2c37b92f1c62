/*
 * Hosts TETextBox as a DataGridView cell editor by implementing IDataGridViewEditingControl.
 * Setting EditingControlDataGridView pulls SessionDocFormats from a SpellCheckDataGridView or
 * clears it. That value decides whether the highlight colour replaces the stored back colour each
 * time BackColor, UseHighLight or HighlightBackColor changes. The grid calls
 * ApplyCellStyleToEditingControl to style the editor, and the locked flag keeps
 * EditingControlValueChanged from touching the grid during that call. PrepareEditingControlForEdit
 * then sets the selection and places the caret.
 */
using Telvinia.Data;
using Telvinia.TE.Components;
using Telvinia.TE.Components.Search;
using System.Windows.Forms;

namespace Telvinia.TE.Forms
{
    public class TETextBoxEditingControl : TETextBox, IDataGridViewEditingControl, ITETextBoxEditingControl
    {
        public const int PADDING = 2;

        /// <summary>
        /// Empty means no colour has been set through BackColor. The getter then falls back to
        /// base.BackColor, and highlighting stays off.
        /// </summary>
        private System.Drawing.Color _defBackColor = System.Drawing.Color.Empty;

        /// <summary>
        /// Replacement of base.BackColor. It also saves the
        /// backColor state.
        /// </summary>
        private System.Drawing.Color DefaultBackColor
        {
            get
            {
                if (_defBackColor != System.Drawing.Color.Empty)
                    return _defBackColor;
                else
                    return base.BackColor;
            }
            set
            {
                _defBackColor = value;
            }
        }

        System.Drawing.Color _errorBackColor = System.Drawing.Color.Empty;
        bool _useHighLight;


        public TETextBoxEditingControl()
        {
            // Tab and Return lose their text-box actions, and Shift+Enter is bound to EnterNewLine
            // for line breaks inside the cell.
            RemoveKeyAction(Keys.Tab);
            RemoveKeyAction(Keys.Return);
            SetKeyAction(Keys.Shift | Keys.Enter, new EnterNewLine());
            KeepImages = true;
        }
        public override Data.RalroRix.IDocumentCallbacks SessionDocFormats
        {
            get
            {
                return base.SessionDocFormats;
            }
            set
            {
                base.SessionDocFormats = value;
            }
        }

        public int EditedLine
        {
            get
            {
                return TextArea.Caret.Line;
            }
        }

        public bool UseHighLight
        {
            set
            {
                _useHighLight = value;
                _setBaseBackColor();
            }
            get
            {
                return _useHighLight;
            }
        }

        public override System.Drawing.Color BackColor
        {
            get { return base.BackColor; }
            set
            {
                DefaultBackColor = value;
                _setBaseBackColor();
            }
        }

        private void _setBaseBackColor()
        {
            // Highlighting needs all four conditions: the flag, a SessionDocFormats, its
            // showLineExceeded() returning true, and an explicitly set default colour. Otherwise
            // the stored default is applied.
            if (_useHighLight && SessionDocFormats != null && SessionDocFormats.showLineExceeded() && _defBackColor != System.Drawing.Color.Empty)
                base.BackColor = HighlightBackColor;
            else
                base.BackColor = DefaultBackColor;
        }

        public System.Drawing.Color HighlightBackColor
        {
            set
            {
                _errorBackColor = value;
                _setBaseBackColor();
            }

            get
            {
                // A SpellCheckDataGridView's errorColor takes precedence over the value stored by
                // the setter.
                if (EditingControlDataGridView is SpellCheckDataGridView)
                {
                    return (EditingControlDataGridView as SpellCheckDataGridView).errorColor;
                }
                else
                    return _errorBackColor;

            }
        }

        DataGridView datagridview;
        public DataGridView EditingControlDataGridView
        {
            get
            {
                return datagridview;
            }
            set
            {
                datagridview = value;
                // Any other grid, or null, clears SessionDocFormats, which turns highlighting off.
                if (value != null && value is SpellCheckDataGridView)
                    SessionDocFormats = (datagridview as SpellCheckDataGridView).SessionDocFormats;
                else
                    SessionDocFormats = null;
            }
        }

        public object EditingControlFormattedValue
        {
            get
            {
                // A null GetData result is reported to the grid as an empty string, as in
                // GetEditingControlFormattedValue.
                return GetData() ?? "";
            }
            set
            {
                Parse(value.ToString());
            }
        }

        int rowindex;
        public int EditingControlRowIndex
        {
            get
            {
                return rowindex;
            }
            set
            {
                rowindex = value;
            }
        }

        bool changed = false;
        bool locked = false;
        public bool EditingControlValueChanged
        {
            get
            {
                return changed;
            }
            set
            {
                // While locked, the change is dropped entirely, not just its notification.
                // Otherwise the grid is told the cell is dirty, so datagridview must already be
                // set.
                if (!locked)
                {
                    changed = value;
                    datagridview.NotifyCurrentCellDirty(value);
                }
            }
        }

        public bool RepositionEditingControlOnValueChange
        {
            get { return false; }
        }

        public Cursor EditingPanelCursor
        {
            get { return Cursors.Default; }
        }

        public void ApplyCellStyleToEditingControl(DataGridViewCellStyle dataGridViewCellStyle)
        {
            this.locked = true;
            bool rd = this.ReadOnly;
            // ReadOnly is cleared while the style is applied and restored at the end.
            ReadOnly = false;

            Font = dataGridViewCellStyle.Font;

            // Read-only cells get the system Control colour. Otherwise a SpellCheckDataGridView
            // supplies its row's default colour, and any other grid uses the cell style's colour.
            // Assigning through BackColor also reruns the highlight check.
            BackColor = (rd) ? System.Drawing.SystemColors.Control : (datagridview is SpellCheckDataGridView) ? (datagridview as SpellCheckDataGridView).getDefaultCellBgColor(rowindex) : dataGridViewCellStyle.BackColor;
            ForeColor = dataGridViewCellStyle.ForeColor;
            Padding = PADDING;
            ReadOnly = rd;

            locked = false;
        }

        public bool EditingControlWantsInputKey(Keys keyData, bool dataGridViewWantsInputKey)
        {
            // Every key falls to the default branch, so the control wants exactly the keys the
            // grid does not.
            switch (keyData & Keys.KeyCode)
            {
                default:
                    return !dataGridViewWantsInputKey;
            }
        }

        public object GetEditingControlFormattedValue(DataGridViewDataErrorContexts context)
        {
            var data = GetData();

            if (data == null)
                return "";
            else
                return data;
        }

        public void PrepareEditingControlForEdit(bool selectAll)
        {
            if (selectAll)
                SelectAll();
            else
            {
                // Reapplies the document's current selection range.
                Select(Document.SelectionStart, Document.SelectionEnd);
            }

            //Always last
            int lastLine = Document.LineCount - 1;
            int lastCol = Document.GetLineLength(lastLine);


            CaretPosition = PositionFactory.Create(lastLine, lastCol);
        }

        /// <summary>
        /// Explicit implementation, so ITETextBoxEditingControl callers reach the inherited Focus.
        /// </summary>
        bool ITETextBoxEditingControl.Focus()
        {
            return Focus();
        }
    }
}
