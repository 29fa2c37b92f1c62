/*
 * Drives the Win32 system caret for a text control, addressed by line and column. The caret exists
 * only while the control has focus: GotFocus creates it at the current line's height, LostFocus
 * destroys it, and _CreateSelf returns early when the control is unfocused. Changing the line,
 * mode or font destroys and recreates the caret, since its height comes from the line; changing
 * only the column moves it. Each placement maps line and column to a pixel point through the
 * control, moves the caret and any IME composition window there, and raises PositionChanged.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Telvinia.Drawing.GDI;
using Telvinia.Drawing.Text;

namespace Telvinia.TE.Forms
{
    public class TextCaret : IDisposable
    {
        public event EventHandler PositionChanged;

        public TextCaret(ITextControl control)
        {
            _control = control;
            _control.GotFocus += new EventHandler(_GotFocus);
            _control.LostFocus += new EventHandler(_LostFocus);
        }

        /// <summary>
        /// The getter returns X as the column and Y as the line. A line change recreates the caret
        /// at the new line's height, e.g. moving from a 16-pixel line to a 24-pixel line gives a 1
        /// by 24 caret. While unfocused, only the stored line and column change.
        /// </summary>
        public Point Position
        {
            get
            {
                return new Point(Column, Line);
            }

            set
            {
                if(_line != value.Y)
                {
                    _line = value.Y;
                    if(_created)
                    {
                        User32Wrappers.DestroyCaret();
                    }

                    _created = false;

                    _size.Height = _control.GetLineSize(Line).Height;
                    _column = value.X;

                    _CreateSelf();
                }
                else
                {
                    // On the same line the caret is only moved. PositionChanged is raised even
                    // when no caret exists.
                    _column = value.X;
                    _SetPosition();
                }
            }
        }

        public int Line
        {
            get { return _line; }
            set
            {
                Position = new Point(Column, value);
            }
        }

        public int Column
        {
            get { return _column; }
            set
            {
                Position = new Point(value, Line);
            }
        }

        /// <summary>
        /// Insert and Overwrite create a caret of the same size; setting the mode recreates the
        /// caret either way.
        /// </summary>
        public TextCaretMode CaretMode
        {
            get { return _caretmode; }
            set
            {
                _caretmode = value;

                if(_created)
                {
                    User32Wrappers.DestroyCaret();
                }
                _created = false;
                _size.Height = _control.GetLineSize(Line).Height;
                _CreateSelf();
            }
        }

        public Size Size
        {
            get { return _size; }
        }

        /// <summary>
        /// Returns what GetCaretPos reports, or Point.Empty when the call fails.
        /// </summary>
        public Point ScreenPosition
        {
            get
            {
                Point pt = Point.Empty;
                if(User32Wrappers.GetCaretPos(ref pt))
                {
                    return pt;
                }
                else
                {
                    return Point.Empty;
                }
            }
        }

        public Font Font
        {
            // Prefers the IME's font, then an explicitly set font, then the control's font.
            get { return _ime != null ? _ime.Font : (_font ?? _control.Font); }
            set
            {
                _font = value;
                if(_ime != null)
                {
                    _ime.Font = value;
                }
                ValidateFont();
            }
        }

        public bool Visible
        {
            get { return _visible; }
            // Show and hide are called only on a change of state, because Win32 counts repeated
            // hides.
            set
            {
                if(!value && _visible)
                {
                    User32Wrappers.HideCaret(_control.Handle);
                }
                else if(value && !_visible)
                {
                    User32Wrappers.ShowCaret(_control.Handle);
                }

                _visible = value;
            }
        }

        /// <summary>
        /// Does nothing without a caret. If the line's height no longer matches the caret,
        /// ValidateFont recreates the caret, which places it at the same point; the move below then
        /// repeats it.
        /// </summary>
        public void ValidatePosition()
        {
            if(!_created)
            {
                return;
            }

            int height;
            Point pt;

            Size size = _control.GetLineSize(Line);
            height = size.Height;
            pt = _control.GetPointFromLineColumn(Line, Column);

            if(height != Size.Height)
            {
                ValidateFont();
            }

            User32Wrappers.SetCaretPos(pt.X, pt.Y);
			if (_ime != null)
			{
				_ime.SetIMEWindowLocation(pt.X, pt.Y);
			}
        }

        /// <summary>
        /// Recreates the caret at the current line's height. Nothing happens without an existing
        /// caret, so this cannot create one while the control is unfocused.
        /// </summary>
        public void ValidateFont()
        {
            if(!_created)
            {
                return;
            }

            if(_created)
            {
                User32Wrappers.DestroyCaret();
            }

            _created = false;
            _size.Height = _control.GetLineSize(Line).Height;
            _CreateSelf();
        }

        protected virtual void OnPositionChanged(EventArgs e)
        {
            if(PositionChanged != null)
            {
                PositionChanged(this, e);
            }
        }

        private void _GotFocus(object sender, EventArgs e)
        {
            // Makes up to 99 attempts, because attempts is decremented before each test; the loop
            // stops once creation succeeds.
            int attempts = 100;
            _size.Height = _control.GetLineSize(Line).Height;
            while(!_created && (--attempts) >0)
            {
                _CreateSelf();
            }
        }

        private void _LostFocus(object sender, EventArgs e)
        {
            User32Wrappers.DestroyCaret();
            _created = false;
        }

        /// <summary>
        /// Creates the caret with the stored size on the control's handle. It creates the Ime on
        /// first use or else updates its font, then positions the caret and shows it if Visible.
        /// </summary>
        private void _CreateSelf()
        {
            if(_created || !_control.Focused)
            {
                return;
            }

            switch(CaretMode)
            {
                case TextCaretMode.Insert:
                    _created = User32Wrappers.CreateCaret(_control.Handle, 0, this.Size.Width, this.Size.Height);
                    break;
                case TextCaretMode.Overwrite:
                    _created = User32Wrappers.CreateCaret(_control.Handle, 0, this.Size.Width, this.Size.Height);
                    break;
            }

            if(_ime == null)
            {
                _ime = new Ime(_control.Handle, _font ?? _control.Font);
            }
            else
            {
                _ime.Font = _font ?? _control.Font;
            }
            _SetPosition();

            if(_visible)
            {
                User32Wrappers.ShowCaret(_control.Handle);
            }
        }

        private void _SetPosition()
        {
            this.ValidatePosition();
            OnPositionChanged(EventArgs.Empty);
        }

        private ITextControl _control;
        private int _column;
        private int _line;
        private TextCaretMode _caretmode;
        private bool _created;
        private Ime _ime;
        private Font _font;
        /// <summary>
        /// Width stays 1; only the height is set from the line.
        /// </summary>
        private Size _size = new Size(1, 0);
        /// <summary>
        /// Starts true, so a newly created caret is shown.
        /// </summary>
        private bool _visible = true;


        /// <summary>
        /// Destroys the caret only if this instance currently holds one.
        /// </summary>
        public void Dispose()
        {
            if (_created)
            {
                User32Wrappers.DestroyCaret();
            }
            _created = false;
        }
    }
}
