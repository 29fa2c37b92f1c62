/*
 * Makes the grid's clipboard messages act on the current cell, and lets keys reach a TE text
 * editor hosted in a cell. When a current cell exists and is not being edited, WM_CUT, WM_PASTE
 * and WM_CLEAR open the cell's editor with all its text selected and then forward the message to
 * that editor. WM_COPY instead puts the cell's string value on the clipboard directly. Each of the
 * four actions can be switched off through its Support property. While a TETextBoxEditingControl
 * is open, key-down messages are first offered to its text area, and character messages are also
 * sent to that text area.
 */
namespace Telvinia.TE.Forms
{
    using System;
    using System.Windows.Forms;
    using System.Runtime.InteropServices;
    using Telvinia.TE.Components;

    public class CnPDataGridView : DataGridView
    {
        // Delivers the message to the target control's WndProc through WinForms (user32's
        // SendMessage does not reach WinForms controls under Mono).
        private static int SendMessage(IntPtr hwnd, int msg, int wParam, int lParam)
        {
            return Telvinia.Diagnostics.Win32Helpers.SendMessage(hwnd, (Telvinia.Diagnostics.WindowsMessages)msg, wParam, (IntPtr)lParam);
        }
        
        private const int WM_CUT = 0x0300;
        private const int WM_COPY = 0x0301;
        private const int WM_PASTE = 0x0302;
        private const int WM_CLEAR = 0x0303;

        /// <summary>
        /// Each flag gates one clipboard message in WndProc. A false flag only skips the cell
        /// handling; the message still reaches the base grid afterwards.
        /// </summary>
        private bool m_cut;
        private bool m_copy;
        private bool m_paste;
        private bool m_delete;

        public CnPDataGridView()
        :this(true, true, true, true)
        {
        }
        
        public CnPDataGridView(bool supportall)
        :this(supportall, supportall, supportall, supportall)
        {
        }
        /// <summary>
        /// The parameter order is cut, copy, paste, delete. The parameterless constructor turns all
        /// four on.
        /// </summary>
        public CnPDataGridView(bool cut, bool copy, bool paste, bool delete)
        {
            this.m_cut = cut;
            this.m_copy = copy;
            this.m_delete = delete;
            this.m_paste = paste;
        }

        public bool SupportCut
        {
            get { return this.m_cut; }
            set { this.m_cut = value; }
        }

        public bool SupportCopy
        {
            get { return this.m_copy; }
            set { this.m_copy = value; }
        }

        public bool SupportPaste
        {
            get { return this.m_paste; }
            set { this.m_paste = value; }
        }

        public bool SupportDelete
        {
            get { return this.m_delete; }
            set { this.m_delete = value; }
        }

        // Under Mono the grid keeps the focus while its editor is open: the editor's text area takes
        // the keys first (its key map, the autocompletion), and typed characters are input, not mnemonics.
        public override bool PreProcessMessage(ref Message msg)
        {
            // Only 0x0100 and 0x0104 (WM_KEYDOWN and WM_SYSKEYDOWN) are rerouted, and only while
            // the open editor is a TETextBoxEditingControl. The message is rebuilt with the text
            // area's handle so that the area's own preprocessing receives it. If the area consumes
            // it, returning true keeps the grid from also using the key.
            if (IsCurrentCellInEditMode && EditingControl is TETextBoxEditingControl && (msg.Msg == 0x0100 || msg.Msg == 0x0104))
            {
                Message m = Message.Create(((TETextBoxEditingControl)EditingControl).TextArea.Handle, msg.Msg, msg.WParam, msg.LParam);
                if (((TETextBoxEditingControl)EditingControl).TextArea.PreProcessMessage(ref m))
                    return true;
            }
            return base.PreProcessMessage(ref msg);
        }

        /// <summary>
        /// Returning true for every character makes the grid treat all typed characters as input
        /// rather than as dialog characters.
        /// </summary>
        protected override bool IsInputChar(char charCode)
        {
            return true;
        }

        protected override void WndProc(ref Message m)
        {
            // With no current cell, or while a cell is being edited, the clipboard cases are
            // skipped and the message goes straight to the base grid.
            if (this.CurrentCell == null || this.IsCurrentCellInEditMode)
            {
                // Character messages (0x0102, WM_CHAR) are copied to the editor's text area in
                // addition to, not instead of, base processing.
                if (IsCurrentCellInEditMode && EditingControl is TETextBoxEditingControl && m.Msg == 0x0102)
                {
                    SendMessage(((TETextBoxEditingControl)this.EditingControl).TextArea.Handle, 
                        m.Msg, (int)m.WParam, (int)m.LParam);
                }
                base.WndProc(ref m);
                return;
            }
            switch (m.Msg)
            {
                case WM_CUT:
                    {
                        // BeginEdit(true) opens the editor with all its text selected, so the
                        // forwarded cut takes the whole cell content. If editing cannot start,
                        // nothing is sent.
                        if (m_cut && this.BeginEdit(true))
                            SendMessage(this.EditingControl.Handle, WM_CUT, 0, 0);
                        break;
                    }
                case WM_COPY:
                    {
                        // The `as string` test means only non-empty string values are copied. A
                        // number or any other object in the cell leaves the clipboard untouched.
                        if (m_copy && !string.IsNullOrEmpty(this.CurrentCell.Value as string))
                        {
                            string str = this.CurrentCell.Value.ToString();
                            // If the grid has a column named contenttype, that row's value picks
                            // the content type used to rewrite the text before it is copied.
                            // Otherwise the raw string is copied.
                            if (this.Columns.Contains("contenttype"))
                            {
                                var ctype = TEContentType.ParseContentType(this["contenttype", CurrentCell.RowIndex].Value.ToString());
                                
                                str = StringOps.SubstituteXMLText(str, true, true, ctype);
                            }
                            Clipboard.SetText(str);
                        }
                        break;
                    }
                case WM_PASTE:
                    {
                        if (m_paste && this.BeginEdit(true))
                            SendMessage(this.EditingControl.Handle, WM_PASTE, 0, 0);
                        break;
                    }
                case WM_CLEAR:
                    {
                        if (m_delete && this.BeginEdit(true))
                            SendMessage(this.EditingControl.Handle, WM_CLEAR, 0, 0);
                        break;
                    }
            }
            // Every message, including the four clipboard messages after they are handled above,
            // still goes on to the base grid.
            base.WndProc(ref m);
        }
    }
}
