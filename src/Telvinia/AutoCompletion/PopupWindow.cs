using System;
using System.Drawing;
using System.Windows.Forms;

namespace Telvinia.AutoCompletion
{
    /// <summary>
    /// Borderless window below the caret that holds the candidate list and its scroll bar.
    /// It shows and hides with the wrapper's status and never takes the focus.
    /// </summary>
    [System.ComponentModel.DesignerCategory("")]
    public class PopupWindow : Form
    {
        protected WrapperBase _wrapper;
        public VScrollBar vScroll;
        private PopupInnerControl _inner;

        public PopupWindow(WrapperBase wrapper)
        {
            _wrapper = wrapper;
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            TopMost = true;
            BackColor = wrapper.Conf.BackgroundColor;
            vScroll = new VScrollBar();
            vScroll.Dock = DockStyle.Right;
            vScroll.Width = wrapper.Conf.ScrollBarWidth;
            Controls.Add(vScroll);
            wrapper.State.Showing += (o, e) => showPopup();
            wrapper.State.Hiding += (o, e) => { if (Visible) Hide(); };
            wrapper.State.ItemListChanged += (o, e) => { if (Visible) recalcBounds(this, null); };
        }

        /// <summary>
        /// The list control, made when first needed (it takes its font from the wrapped control).
        /// </summary>
        public PopupInnerControl innerControl
        {
            get
            {
                if (_inner == null)
                {
                    _inner = new PopupInnerControl(_wrapper);
                    _inner.Location = Point.Empty;
                    Controls.Add(_inner);
                    _inner.initScrollbar();
                    _inner.MouseDoubleClick += (o, e) =>
                    {
                        if (_inner.updateIndexToMouseClick() >= 0) _wrapper.State.accept();
                    };
                    _inner.MouseClick += (o, e) => _inner.updateIndexToMouseClick();
                }
                return _inner;
            }
        }

        protected override bool ShowWithoutActivation { get { return true; } }

        protected void showPopup()
        {
            innerControl.setFont();
            recalcBounds(this, null);
            if (!Visible)
            {
                // the window must not keep the focus (Mono activates it on Show): give it back
                _wrapper.State.showingPopup = true;
                Form owner = _wrapper.State.OwningForm;
                if (owner != null && owner != this && !owner.IsDisposed) Show(owner);
                else Show();
                Control source = _wrapper.State.KeyEventSource;
                if (source != null && !source.Focused) source.Focus();
                _wrapper.State.showingPopup = false;
            }
        }

        /// <summary>
        /// Places the window below the caret, sized to the list (scroll bar only when needed).
        /// </summary>
        public void recalcBounds(object sender, ScrollEventArgs e)
        {
            if (_wrapper.ErrorFlag || _wrapper.State.isHidden) return;
            Rectangle caret = _wrapper.getCaretPosScreen();
            PopupInnerControl inner = innerControl;
            int height = Math.Max(1, Math.Min(inner.virtualSize.Height, inner.MaxSize.Height));
            bool scroll = inner.virtualSize.Height > inner.MaxSize.Height;
            vScroll.Visible = scroll;
            Size size = new Size(inner.ItemSize.Width + (scroll ? vScroll.Width : 0), height);
            Point location = new Point(caret.Left, caret.Bottom);
            Rectangle screen = Screen.FromPoint(location).WorkingArea;
            if (location.Y + size.Height > screen.Bottom) location.Y = caret.Top - size.Height;
            if (location.X + size.Width > screen.Right) location.X = screen.Right - size.Width;
            Bounds = new Rectangle(location, size);
        }

        /// <summary>
        /// The grid scrolled: hide while the caret is out of the owning control, else follow it.
        /// </summary>
        public void testScreenClientBounds(object sender, ScrollEventArgs e)
        {
            if (_wrapper.ErrorFlag) return;
            Control owner = _wrapper.State.OwningControl;
            Rectangle caret = _wrapper.getCaretPosScreen();
            Control grid = sender as Control;
            Rectangle visible = grid != null ? grid.RectangleToScreen(grid.ClientRectangle) : owner.RectangleToScreen(owner.ClientRectangle);
            if (!visible.Contains(caret.Location))
                _wrapper.State.setSuppressionFlag(SF.CaretClippedByDesktop);
            else
            {
                _wrapper.State.clearSuppressionFlag(SF.CaretClippedByDesktop);
                recalcBounds(sender, e);
            }
        }
    }
}
