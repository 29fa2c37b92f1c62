using System.Drawing;
using System.Windows.Forms;

namespace Telvinia.TE.Forms
{
    /// <summary>
    /// Borderless window that shows the information of an image under the mouse; it does not
    /// take the focus from its owner.
    /// </summary>
    [System.ComponentModel.DesignerCategory("")]
    public class ToolTipWindow : Form
    {
        private readonly Control _owner;

        public ToolTipWindow(Control owner)
        {
            _owner = owner;
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            BackColor = SystemColors.Info;
            ForeColor = SystemColors.InfoText;
            TopMost = true;
        }

        protected override bool ShowWithoutActivation
        {
            get { return true; }
        }

        /// <summary>
        /// Shows the window with its top left corner at the screen point.
        /// </summary>
        public void Display(Point screenPos)
        {
            Size size = MinimumSize.IsEmpty ? PreferredSize : MinimumSize;
            Bounds = new Rectangle(screenPos, size);
            Form owner = _owner != null ? _owner.FindForm() : null;
            bool focused = _owner != null && _owner.Focused;
            if (owner != null) Show(owner);
            else Show();
            // Mono activates a shown window: the owner keeps the keyboard
            if (focused && !_owner.Focused) _owner.Focus();
        }
    }
}
