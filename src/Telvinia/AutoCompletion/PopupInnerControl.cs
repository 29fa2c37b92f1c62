/*
 * Owner-drawn, scrollable list shown inside a PopupWindow, with an icon and a line of text for
 * each entry of the shared completion state. The font sets the item height, the icon size and the
 * viewport height, so setFont feeds setVirtualSize, which in turn sets Height and ScrollMax. The
 * scroll position is snapped to whole items and kept in step with the parent's scrollbar.
 * Scrolling moves the existing pixels with ScrollWindowEx and repaints only the strip that is
 * uncovered, drawing through an off-screen bitmap. Selection changes, mouse clicks and wheel
 * messages all go through the scroll and index helpers here.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Linq;

namespace Telvinia.AutoCompletion
{
    [System.ComponentModel.DesignerCategory("")]
    public class PopupInnerControl : Control, IProcTap
    {
        // plus vertical scrollbar
        protected Size _virtualSize = new Size(0,0);
        /// <summary>
        /// Zero pointer passed for the optional rectangle, clip, region and update-rect arguments
        /// of ScrollWindowEx.
        /// </summary>
        protected static readonly IntPtr ptz = IntPtr.Zero;
        private const int WM_NCHITTEST = 0x84;
        protected IControlWrapper _wrapper;
        /// <summary>
        /// The as-cast gives null until the parent is a PopupWindow, so any scroll code that runs
        /// before then throws.
        /// </summary>
        protected VScrollBar vscroll { get { return (Parent as PopupWindow).vScroll;} }
        public Size virtualSize { 
            get{ return _virtualSize; }
            // Height is capped at MaxSize.Height and the rest becomes scroll range. For example,
            // 20 items of 13 px give 260 px, so Height = min(260,156) = 156 and ScrollMax = 104.
            // The Parent check is needed because ScrollMax writes to vscroll.
            protected set { 
                _virtualSize = value;
                Size = new Size(_virtualSize.Width, Math.Min(virtualSize.Height,MaxSize.Height) );
                if(Parent != null) ScrollMax = Math.Max(0, virtualSize.Height - Height);
                Invalidate();
            }
        }
        protected CompletionWindowConfig conf { get { return _wrapper.Conf; } }
        protected CompletionWindowStatus state { get { return _wrapper.State; } }
        protected Size _unisize;
        public Size IconSize { get { return _unisize; } }
        protected Size _itemsize;
        public Size ItemSize { get { return _itemsize; } }
        protected Size _maxsize;
        public Size MaxSize { get { return _maxsize; } }
        //------------------------------------------------
        protected bool ScrollingSuspended;
        /// <summary>
        /// While scrolling is suspended, the getter reports this target and the setter stores it
        /// here without moving any pixels.
        /// </summary>
        protected int suspScrollPos;
        protected int _scrollPos;
        public int scrollPos {
            get { return ScrollingSuspended ? suspScrollPos : _scrollPos ; }
            protected set { 
                // snap y to factor of ItemSize.Height
                int y = value;
                // Integer division rounds to the nearest item, then the value is clamped to
                // 0..ScrollMax. With a height of 13, 20 becomes (20+6)/13*13 = 26 and 19 becomes
                // 13.
                y = (y+ItemSize.Height/2)/ItemSize.Height*ItemSize.Height;
                y = Math.Max(0,y);
                y = Math.Min(y, ScrollMax);
                // Compared with the last position that was actually painted, so the blit below
                // moves by exactly the distance still to go.
                int d = y - _scrollPos;
                if (d != 0)
                {
                    vscroll.Value = y;
                    if (!ScrollingSuspended)
                    { 
                        // Moves the painted pixels up by d (down when d is negative), so only the
                        // uncovered strip needs repainting through Invalidate(int).
                        DllWrapper.User32.ScrollWindowEx(Handle, 0, -d, ptz, ptz, ptz, ptz, 0);
                        vscroll.Invalidate();
                        _scrollPos = y;
                        Invalidate(d);
                    }
                    else
                        suspScrollPos = y;
                }
                // disable/enable scroll buttons
                updateScrollButtons();
            }
        }
        /// <summary>
        /// Invalidates the strip uncovered by a scroll of i pixels: the bottom i rows when i &gt;
        /// 0, the top -i rows when i &lt; 0.
        /// </summary>
        protected virtual void Invalidate(int i)
        {
            if (i == 0) return;
            Rectangle rect;
            if (i > 0)
                rect = new Rectangle(0, MaxSize.Height - i, MaxSize.Width, i);
            else  // i < 0: new content on top
                rect = new Rectangle(0,0,Width, -i);
            Invalidate(rect);
        }
        protected int _scrollMax;
        public int ScrollMax {
            get{ return _scrollMax; }
            protected set{
                _scrollMax = value;
                // Maximum is the scroll range plus the visible height, so the track stands for the
                // whole virtual height. A page is one viewport and an arrow step is two item
                // heights.
                vscroll.Maximum = _scrollMax + Size.Height;
                vscroll.LargeChange = _maxsize.Height;
                vscroll.SmallChange = IconSize.Height * 2;
            }
        }
        //------------------------------------------------
        public PopupInnerControl(IControlWrapper w) {
            _wrapper = w;
            // Must come first, because ItemSize and MaxSize are only derived from the font inside
            // setFont.
            setFont();
            Bounds = new Rectangle(0, 0, 
                                   ItemSize.Height * conf.MaxdisplayedIcons, 
                                   0);
            Margin = new Padding(0);
            // custom paint necessary
            SetStyle(ControlStyles.UserPaint, true);
            // receive wndProc evs
            SetStyle(ControlStyles.EnableNotifyMessage, true);
            // accurate hit tests under mouse, we don't take messages from the pane,
            // but we want to know!!
            SetStyle(ControlStyles.UserMouse, true);
            // determine hit
            MouseMove += (o, e) => { hitCoord = new Point(e.X,e.Y); };
            // Clearing hitClient makes clicks and wheel messages be ignored once the pointer has
            // left the list.
            MouseLeave += (o ,e) => { hitClient = false; };
            // repaint when icons are sent
            _wrapper.IconProviderChanged += (o, e) => Invalidate();
            state.ItemListChanged += (o,e) => setVirtualSize();
            // Scrolls the new selection into view, then repaints the union of the old and new item
            // rectangles. Nothing is repainted when neither index is valid.
            state.LBIndexChanged += (o, e) =>
            { 
                ScrollIndexIntoView();
                // invalidate rects
                Rectangle 
                  newR = IndexToRect(int.MinValue),
                  old = IndexToRect(e.prevIndex),
                  rect = new Rectangle();
                if (e.newIndex < 0)
                { // index < 0; nothing selected--undraw previous
                    if (e.prevIndex < 0)
                        return;
                    else 
                        rect = old;
                }
                else
                {
                    if (e.prevIndex < 0)
                        rect = newR;
                    else
                    {
                        rect.X = Math.Min(newR.Left, old.Left);
                        rect.Y = Math.Min(newR.Top, old.Top);
                        rect.Width = Math.Max(newR.Right, old.Right) - rect.Left;
                        rect.Height = Math.Max(newR.Bottom, old.Bottom) - rect.Top;
                    }
                }
                // IndexToRect gives virtual coordinates; subtracting scrollPos converts them to
                // client coordinates.
                rect.Y -= scrollPos;
                Invalidate(rect);
            };
            // Copies the parent's back colour and follows its later changes. The handler is
            // subscribed again each time the parent changes.
            ParentChanged += (o, e) => {
                if (Parent == null)
                    return;
                BackColor = Parent.BackColor;
                Parent.BackColorChanged += (o2, e2) => BackColor = Parent.BackColor;
            };
        }
        //------------------------------------------------
        protected override void OnPaintBackground(PaintEventArgs pevent) { }
        
        /// <summary>
        /// Fills the item background, then highlights it without the icon column when selected. It
        /// draws the icon at the item's left edge and the text to the right of the icon.
        /// </summary>
        protected virtual void OnDrawItem(DrawItemEventArgs e) {
            if (e.Index < 0) return;
            using (SolidBrush bg = new SolidBrush(BackColor))
                e.Graphics.FillRectangle(bg,e.Bounds);
            // highlight background
            if (e.State == DrawItemState.Selected && conf.useHighlightColor)
                using (SolidBrush hl = new SolidBrush(conf.HighLightColor1))
                e.Graphics.FillRectangle(hl, 
                                         new Rectangle()
                                            { X = e.Bounds.X + IconSize.Width,
                                              Y = e.Bounds.Y,
                                              Width = e.Bounds.Width - IconSize.Width,
                                              Height = e.Bounds.Height });
            // Draw icon
            e.Graphics.DrawImage(_wrapper.getIconProvider()
                                         .getIcon(state.LBObjects[e.Index]), e.Bounds.Location); 
            // display the text
            e.Graphics.DrawString(state.LBTexts[e.Index].ToString(), 
                                  Font, Brushes.Black, 
                                  new RectangleF(IconSize.Width + 0f + e.Bounds.X, e.Bounds.Y, 
                                        e.Bounds.Width - IconSize.Width, e.Bounds.Height)); // libgdiplus draws nothing into an unbounded clip rectangle
            
        }
        //-------------------------------------------------
        protected void paintDoublebuffered(PaintEventArgs e)
        {
            // rect is the item's position in client coordinates and is used for the clip test.
            // itemRect is the same position shifted by the clip top, because the target bitmap's
            // origin is the top of the clip.
            Rectangle rect = new Rectangle(0, -scrollPos, ItemSize.Width, ItemSize.Height);
            Rectangle itemRect = new Rectangle(0, -scrollPos - e.ClipRectangle.Y, ItemSize.Width, ItemSize.Height);
            for (int i = 0; i < state.LBIndices.Count; i++)
            {
                // Items outside the clip are skipped, but both rectangles still advance one item
                // height.
                if (!e.ClipRectangle.IntersectsWith(rect))
                {
                    rect.Y += ItemSize.Height;
                    itemRect.Y += ItemSize.Height;
                    continue;
                }
                
                // i indexes LBTexts and LBObjects inside OnDrawItem, while the loop runs over
                // LBIndices.Count.
                DrawItemEventArgs args =
                    new DrawItemEventArgs(e.Graphics, Font, itemRect, i,
                        i == state.SelectedLBIndex ? DrawItemState.Selected : DrawItemState.Default);
                OnDrawItem(args);
                rect.Y += ItemSize.Height;
                itemRect.Y += ItemSize.Height;
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // After an error has been flagged, painting stops entirely.
            if(_wrapper.ErrorFlag) return;
            try 
            { 
            Rectangle bounds = e.ClipRectangle;
            // Items are drawn into a bitmap the size of the clip and copied in one call.
            // OnPaintBackground is empty because this copy covers the whole clip.
            using (Bitmap b = new Bitmap(bounds.Width, e.ClipRectangle.Height))
            using (Graphics newBg = Graphics.FromImage(b))
            {
            paintDoublebuffered(new PaintEventArgs(newBg, e.ClipRectangle));
            
            e.Graphics.DrawImageUnscaled(b, e.ClipRectangle.Location);
            }
            }
            catch (Exception)
            {
                // Any drawing failure is passed to the wrapper instead of being thrown out of the
                // paint handler.
                _wrapper.HandleError();
            }
        }

        protected override void WndProc(ref Message m)
        {
            // Subscribers see every message first and can set suppressProc to skip the default
            // handling. The flag covers only this one message and is reset afterwards.
            onWndProcEv(this, new WndProcEventArgs(m));
            if (!suppressProc)
                base.WndProc(ref m);
            else suppressProc = false;
            // 1 = HTCLIENT
            if (m.Msg == WM_NCHITTEST) hitClient = m.Result.ToInt32() == 1;
        }
        
        public event WndProcHandler WndProcEv;
        public bool suppressProc { get; set; }
        /// <summary>
        /// Without arguments, the sender defaults to this control and the event arguments are null.
        /// </summary>
        public void onWndProcEv(object sender=null, WndProcEventArgs args=null) {
            if (WndProcEv != null)
                WndProcEv(sender ?? this, args);
        }
        private Point hitCoord = Point.Empty;
        public bool hitClient;


        /// <summary>
        /// Update LBIndex after mouse click
        /// </summary>
        /// <returns></returns>
        public int updateIndexToMouseClick()
        {
            // Returns -1 without changing the selection unless the last hit test found the pointer
            // in the client area. Otherwise the row comes from the pointer Y plus the scroll
            // offset: Y=30, scrollPos=26, height 13 gives 56/13 = 4.
            if (!hitClient) return -1;
            int index = (hitCoord.Y + scrollPos) / ItemSize.Height;
            state.SelectedLBIndex = index;
            return index;
        }

        public bool HandleMouseWheel(Message m)
        {
            if (!hitClient) return false;
            // Keeps only the sign bit. A negative wheel delta, turned towards the user, scrolls
            // down one item and a positive one scrolls up.
            int sign = unchecked((int)m.WParam.ToInt64()) & int.MinValue;
            int orig = scrollPos;
            scrollPos = scrollPos + (sign != 0 ? 1 : -1) * ItemSize.Height;
            // Returns false when the position is clamped, for example when already at the top or
            // the bottom.
            return scrollPos != orig;
        }
        
        /// <summary>
        /// Scroll lb value into view
        /// </summary>
        public void ScrollIndexIntoView()
        {
            // determine whether sel item is at lb border, then scroll
            Rectangle p = parentToRect(), li = IndexToRect();
            // The viewport and the item are both in virtual coordinates. With a viewport of 156 px
            // at scrollPos 0, item 12 (y=156, height 13) gives distDown 13, so the list scrolls by
            // one item. With no selection the item rectangle is empty, distUp equals -scrollPos,
            // and the list scrolls to the top.
            int distUp = li.Y - p.Y, distDown = li.Y + li.Height - p.Y - p.Height;
            if (distUp < 0) scrollPos += distUp;
            if (distDown > 0)  scrollPos += distDown;
        }

        /// <summary>
        /// Ensure scroll is not too large
        /// </summary>
        private void ScrollintoValidRegion()
        {
            int s = Math.Max(0, Math.Min(Height - MaxSize.Height, scrollPos));
            // set scroll attributes, get scroll Value restored on resize
            vscroll.Maximum = Math.Max(0, ScrollMax + Size.Height);
            vscroll.LargeChange = _maxsize.Height;
            vscroll.SmallChange = IconSize.Height * 2;
            vscroll.Value = s;
            int d = s - scrollPos;
            if (d != 0)
            {
                DllWrapper.User32.ScrollWindowEx(Handle, 0, d, ptz, ptz, ptz, ptz, 0);
                Invalidate(new Rectangle(0, Height - d, Width, Height));
                vscroll.Invalidate();
            }
            scrollPos = s;
        }

        protected internal void initScrollbar()
        {
            // Dragging the scrollbar goes through the snapping setter. This needs the parent
            // PopupWindow to be attached already.
            vscroll.Scroll += (o1,e1) => {
                scrollPos = e1.NewValue;
            };
        }
        
        
                //-------------------
        protected Rectangle IndexToRect(int i = int.MinValue)
        {
            Rectangle res = new Rectangle(Point.Empty,ItemSize);
            // The default argument stands for the current selection. Negative indices give an
            // empty rectangle, and others give row i in virtual coordinates.
            if (i == int.MinValue && state.SelectedLBIndex >= 0)
                res = IndexToRect(state.SelectedLBIndex);
            else if (i < 0)
                res = Rectangle.Empty;
            else
                res = new Rectangle(new Point(0, ItemSize.Height * i), ItemSize);
            return res;
        }

        protected Rectangle parentToRect()
        {
            // The visible window in virtual coordinates: it starts at the scroll offset and is
            // MaxSize tall.
            return new Rectangle(new Point(0, this.scrollPos), MaxSize);
        }
        
        private void updateScrollButtons()
        {
            // Greys out the down arrow at ScrollMax and the up arrow at 0 on the scrollbar control
            // itself, using SB_CTL.
            uint val = 0;
            if (scrollPos >= _scrollMax) // no scrolling down
                val |= DllWrapper.User32.ESB_DISABLE_DOWN;
            if (scrollPos <= 0)         // not scr up
                val |= DllWrapper.User32.ESB_DISABLE_UP;
            DllWrapper.User32.EnableScrollBar(vscroll.Handle, 
                                              DllWrapper.User32.SB_CTL, 
                                              val);

        }

        protected void setVirtualSize() { 
            // IconSize and ItemSize share the font height, so this is the item count times the
            // item height.
            virtualSize = new Size(ItemSize.Width, state.LBIndices.Count * IconSize.Height);
        }

        /// <summary>
        /// When no font is given, the owning control's font is used one point smaller and clamped
        /// to minFontSize..maxFontSize. So 12 pt gives 11, 20 pt gives 16, and 8 pt gives 8.
        /// </summary>
        protected internal void setFont(Font newFont = null)
        {
            // if null, use from TextBox
            if (newFont == null)
                Font =
                    new Font(_wrapper.State.OwningControl.Font.Name,
                        Math.Max(conf.minFontSize, Math.Min(conf.maxFontSize, _wrapper.State.OwningControl.Font.Size - 1)));
            else Font = newFont;
            // sync with icons - square icons anyway
            Size s = new Size(Font.Height, Font.Height);
            // Icons are square and as tall as a text line, so each row is exactly one icon high.
            // The viewport holds MaxdisplayedIcons rows.
            _wrapper.getIconProvider().Size = s;
            _unisize = new Size(s.Height, s.Height);
            _maxsize = new Size(conf.ItemSize.Width, s.Height * conf.MaxdisplayedIcons);
            _itemsize = new Size(_maxsize.Width, _unisize.Height);
            // *here* calc virtualSize
            setVirtualSize();
        }
    }
}
