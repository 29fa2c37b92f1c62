/*
 * Hosts a text area with a vertical and a horizontal scroll bar and keeps the three in step. When
 * the text area reports a size change, or this control is resized or shown, _AreaSizeChanged
 * decides which bars are visible. It then resets the draw position on any axis whose bar
 * disappeared, lays out the area and bars, and sets the scroll ranges. Changes to a bar's value
 * move the text area's DrawPosition to the negated value, mirrored in right-to-left mode. Caret
 * moves nudge the bar values so the caret stays inside the padded bounds.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using Telvinia.Data.RalroRix;
using Telvinia.Drawing.Text;
using Telvinia.Data;

namespace Telvinia.TE.Forms
{
	/// <summary>
	/// The AreaControl represents the control containing the drawing area of the TETextBox and
	/// its scroll bars.
	/// </summary>
	[ToolboxItem(false)]
	public class AreaControl : ContainerControl
	{

		private TETextBox _textbox;
		private TextArea _textarea;
		private VScrollBar _vscroll = new VScrollBar();
		private HScrollBar _hscroll = new HScrollBar();

		protected override void OnScroll(ScrollEventArgs se)
		{
			base.OnScroll(se);
		}

		/// <summary>
		/// The base screen point is shifted left and up by the current scroll values, so it follows
		/// the scrolled content.
		/// </summary>
		public new Point PointToScreen(Point qPoint)
		{
			Point coord = base.PointToScreen(qPoint);
			coord.X -= _hscroll.Value;
			coord.Y -= _vscroll.Value;
			return coord;
		}

		public int ScrollOffsetVert { get { return _vscroll.Value; } }

		public int ScrollOffsetHor { get { return _hscroll.Value; } }

		/// <summary>
		/// Constructor taking a parent as input.
		/// </summary>
		/// <param name="textbox">The TETextBox to contain the AreaControl.</param>
		public AreaControl(TETextBox textbox)
		{
			SetStyle(ControlStyles.ContainerControl, true);
			SetStyle(ControlStyles.ResizeRedraw, true);

			BackColor = DefaultBackColor;

			_textbox = textbox;
			_textarea = new TextArea(textbox);
			// These bar and caret subscriptions match the ones EnableScrolling adds or removes as
			// a set.
			_vscroll.ValueChanged += new EventHandler(_VValueChanged);
			_hscroll.ValueChanged += new EventHandler(_HValueChanged);

			Controls.Add(_vscroll);
			Controls.Add(_hscroll);

			// Eventhandler to register when the content of the TextArea has changed,
			// and when the user presses a key.
			_textarea.AreaSizeChanged += new EventHandler(_AreaSizeChanged);
			_textarea.Caret.PositionChanged += new EventHandler(_ScrollToCaret);

			Controls.Add(_textarea);
		}

		// Document wrapper property
		public IDocument Document
		{
			get { return _textarea.Document; }
			set { _textarea.Document = value; }
		}

		// Encapsulated TextArea object
		internal TextArea _TextArea { get { return _textarea; } }

		// Resizing the scroll bars
		private void _SetScrollBarBounds()
		{
			int vsbarXPos = 0;
			int hsbarXPos = 0;

			Rectangle textAreaBounds = new Rectangle(
				_textarea.Left,
				_textarea.Top,
				_textarea.Bounds.Width,
				_textarea.Bounds.Height);

			// In right-to-left mode the vertical bar stays at X = 0, and the text area and
			// horizontal bar start after its width. Otherwise the text area starts at 0 and the
			// vertical bar sits at the right edge.
			if (RightToLeft == RightToLeft.Yes)
			{
				if (_vscroll.Visible) textAreaBounds.X = SystemInformation.VerticalScrollBarWidth;
				hsbarXPos = SystemInformation.VerticalScrollBarWidth;
			}
			else
			{
				textAreaBounds.X = 0;
				vsbarXPos = Width - SystemInformation.VerticalScrollBarWidth;
			}

			// With both bars shown, each is shortened by the other's thickness, so they do not
			// overlap in the bottom corner.
			if (_vscroll.Visible && _hscroll.Visible)
			{
				_vscroll.Bounds = new Rectangle(
					vsbarXPos, 0,
					SystemInformation.VerticalScrollBarWidth,
					Height - SystemInformation.HorizontalScrollBarHeight);

				_hscroll.Bounds = new Rectangle(
					hsbarXPos, Height - SystemInformation.HorizontalScrollBarHeight,
					Width - SystemInformation.VerticalScrollBarWidth,
					SystemInformation.HorizontalScrollBarHeight);
			}
			else if (_vscroll.Visible)
			{
				_vscroll.Bounds = new Rectangle(
					vsbarXPos, 0,
					SystemInformation.VerticalScrollBarWidth,
					Height);
			}
			else if (_hscroll.Visible)
			{
				_hscroll.Bounds = new Rectangle(
					0, Height - SystemInformation.HorizontalScrollBarHeight,
					Width,
					SystemInformation.HorizontalScrollBarHeight);
			}

			// Bounds are assigned only when they differ from the computed rectangle.
			if (!_textarea.Bounds.Equals(textAreaBounds))
			{
				_textarea.Bounds = textAreaBounds;
			}
		}

		// Resizes the text area according to the inclusion of scroll bars
		private void _ResizeArea()
		{
			// The area gets the control size minus any visible bar's thickness. For example, a
			// 400x300 control with both bars of thickness 17 gives a 383x283 area.
			int width = Width, height = Height;

			if (_vscroll.Visible)
			{
				width -= SystemInformation.VerticalScrollBarWidth;
			}
			else if (_textarea.Left != 0)
			{
				_textarea.Left = 0;
			}

			if (_hscroll.Visible)
			{
				height -= SystemInformation.HorizontalScrollBarHeight;
			}

			_textarea.Bounds = new Rectangle(_textarea.Left, _textarea.Top, width, height);

			_SetScrollBarBounds();
		}

		// Adjusting the scroll bars.
		private void _AdjustScrollBars(int width, int height)
		{
			int logFontHeight = 0;
			int logFontWidth = 0;

			_vscroll.Minimum = 0;
			_hscroll.Minimum = 0;

			// Because of horizontal scroll bar

			if (_hscroll.Visible) height += SystemInformation.HorizontalScrollBarHeight;
			// The content size is grown by each visible bar's thickness before the scroll ranges
			// are set.
			if (_vscroll.Visible) width += SystemInformation.VerticalScrollBarWidth;

			using (Graphics g = CreateGraphics())
			{
				// Absolute values are taken so the arrow-step sizes are never negative.
				logFontHeight = Math.Abs(GDI.GetLogFontHeight(g, (int)_textbox.Font.SizeInPoints));
				logFontWidth = Math.Abs(GDI.GetAverageCharWidth(g, _textbox.Font));
			}

			width = Math.Max(0, width);
			height = Math.Max(0, height);
			// With LargeChange equal to the control height, the reachable value is Maximum -
			// LargeChange + 1. Content 1000 high in a 300-high control scrolls to 701. Re-running
			// _VValueChanged reapplies the draw position. When the content is shorter, the range
			// collapses to zero.
			if (height - Height >= 0)
			{
				_vscroll.Maximum = Math.Max(0, height);
				_vscroll.SmallChange = logFontHeight;
				_vscroll.LargeChange = Height;
				_VValueChanged(this, EventArgs.Empty);
			}
			else
			{
				_vscroll.Minimum = 0;
				_vscroll.Maximum = 0;
				_vscroll.Value = 0;
			}

			if (width - Width >= 0)
			{
				_hscroll.Maximum = Math.Max(0, width);
				_hscroll.SmallChange = logFontWidth;
				_hscroll.LargeChange = Width;
				_HValueChanged(this, EventArgs.Empty);
			}
			else
			{
				_hscroll.Minimum = 0;
				_hscroll.Maximum = 0;
				_hscroll.Value = 0;
			}
		}

		// Event used to monitor if the text area changes

		private void _AreaSizeChanged(object sender, EventArgs e)
		{
			// Sizes come from the text area's absolute content size, not its visible bounds.
			Size size = _textarea.GetAbsoluteSize();
			int height = size.Height;
			int width = size.Width;
			bool prevHScrollVisible = _hscroll.Visible;
			bool prevVScrollVisible = _vscroll.Visible;
			bool visible = false;
			bool hscrollVisible = false;

			if (_hscroll.Visible)
			{
				// The first vertical guess accounts for the height the horizontal bar currently
				// takes.
				visible = height > Height - _hscroll.Height;
			}
			else
			{
				visible = height > Height;
			}

			if (visible)
			{
				// A horizontal bar is wanted when the content is wider than the width left beside
				// the vertical bar.
				hscrollVisible = width > Width - _vscroll.Width;

				// Despite its name, this tracks the tallest single line. The horizontal bar is
				// dropped when it, that line and the padding would not fit in the control's
				// height.
				int totalLineHeight = 0;
				for (int i = 0; i < _textarea.Document.LineCount; ++i)
				{
					Size lineSize = _textarea.GetLineSize(i);
					totalLineHeight = Math.Max(lineSize.Height, totalLineHeight);
				}

				if (_hscroll.Height + totalLineHeight + _textarea.Padding >= Height)
				{
					hscrollVisible = false;
				}
			}
			else
			{
				// Without a vertical bar, the horizontal need is judged against the full width,
				// with the same tallest-line limit.
				hscrollVisible = width > Width;

				int prevLineHeight = 0;
				for (int i = 0; i < _textarea.Document.LineCount; ++i)
				{
					prevLineHeight = Math.Max(_textarea.GetLineSize(i).Height, prevLineHeight);
				}

				if (_hscroll.Height + prevLineHeight + _textarea.Padding >= Height)
				{
					hscrollVisible = false;
				}
			}

			// The vertical decision is recomputed once the horizontal choice is final, since that
			// bar takes height.
			if (hscrollVisible)
			{
				visible = height > Height - _hscroll.Height;
			}
			else
			{
				visible = height > Height;
			}

			_hscroll.Visible = hscrollVisible;
			_vscroll.Visible = visible;

			// Adjusting the view if the scroll bars in combination
			// has disappeared, and the content is scrolled.

			if (prevHScrollVisible && !hscrollVisible && (prevVScrollVisible && !visible))
			{
				// When both bars vanish, content is drawn from the origin again. When only one
				// vanishes, only that axis is reset.
				_textarea.DrawPosition = new Point(0, 0);
			}
			else if (prevHScrollVisible && !hscrollVisible)
			{
				_textarea.DrawPosition = new Point(0, _textarea.DrawPosition.Y);
			}
			else if (prevVScrollVisible && !visible)
			{
				_textarea.DrawPosition = new Point(_textarea.DrawPosition.X, 0);
			}

			// The area and bars are laid out first, then the ranges are set from the content size
			// measured above.
			_ResizeArea();
			_AdjustScrollBars(width, height);
		}

		// Adjusting TextArea position based on scroll bar positions

		private void _VValueChanged(object sender, EventArgs e)
		{
			OnScroll(null);
			// The content is drawn shifted up by the bar value. A value of 120 starts drawing 120
			// pixels above the top.
			_textarea.DrawPosition = new Point(_textarea.DrawPosition.X, -_vscroll.Value);
		}

		private void _HValueChanged(object sender, EventArgs e)
		{
			OnScroll(null);

			int xPos = -_hscroll.Value;

			// In right-to-left mode the offset is mirrored. With content 900 wide in a 400-wide
			// control, value 0 gives -500, showing the right end, and value 500 gives 0.
			if (_textarea._IsRtl)
			{
				int width = Math.Max(_textarea.GetAbsoluteSize().Width, Width);

				xPos = -xPos - (width - Width);
			}

			_textarea.DrawPosition = new Point(xPos, _textarea.DrawPosition.Y);
		}

		// If the caret is moved, we should scroll to it, if it is possible

		private void _ScrollToCaret(object sender, EventArgs e)
		{
			// Get the location of the caret

			Point coord = _TextArea.Caret.ScreenPosition;
			// The caret position is compared with the text area bounds inset by padding.
			Size textAreaSize = _TextArea.GetAbsoluteSize();
			int padding = _TextArea.Padding;

			// Get the height of the current line.

			Size lineSize = _TextArea.GetAbsLineSize(_TextArea.Caret.Line);
			int lineHeight = lineSize.Height;
			int hAdjust = 0, vAdjust = 0;

			// Check if the caret is horisontally out of scope, then add the adjustment to hscroll
			if (coord.X > _TextArea.Bounds.Right - padding)
			{
				// Past the right edge, the bar moves by the overshoot plus the caret's width and
				// the padding.
				hAdjust = coord.X - _TextArea.Bounds.Right + _TextArea.Caret.Size.Width + padding;
			}
			else if (coord.X < _TextArea.Bounds.Left + padding)
			{
				hAdjust = coord.X - padding;
			}

			// The bottom test reserves the caret line's height, so the whole line is scrolled into
			// view.
			if (coord.Y > _TextArea.Bounds.Bottom - lineHeight - padding)
			{
				vAdjust = coord.Y - _TextArea.Bounds.Bottom + lineHeight + padding;
			}
			else if (coord.Y < _TextArea.Bounds.Top)
			{
				vAdjust = coord.Y - padding;
			}

			// The horizontal adjustment is negated because the bar runs mirrored in right-to-left
			// mode.
			if (_TextArea._IsRtl)
			{
				hAdjust = -hAdjust;
			}

			// New bar values are clamped to 0 through Maximum.
			if (hAdjust < 0)
			{
				_hscroll.Value = Math.Max(_hscroll.Value + hAdjust, 0);
			}
			else if (hAdjust > 0)
			{
				_hscroll.Value = Math.Min(_hscroll.Value + hAdjust, _hscroll.Maximum);
			}

			if (vAdjust < 0)
			{
				_vscroll.Value = Math.Max(_vscroll.Value + vAdjust, 0);
			}
			else if (vAdjust > 0)
			{
				_vscroll.Value = Math.Min(_vscroll.Value + vAdjust, _vscroll.Maximum);
			}
		}

		// Member functions

		internal void EnableScrolling(bool value)
		{
			// Enabling adds the bars and all four handlers. Disabling removes the same set,
			// leaving the text area unscrolled.
			if (value)
			{
				_vscroll.ValueChanged += new EventHandler(_VValueChanged);
				_hscroll.ValueChanged += new EventHandler(_HValueChanged);

				Controls.Add(_vscroll);
				Controls.Add(_hscroll);

				// Eventhandler to register when the content of the TextArea has changed,
				// and when the user presses a key.
				_textarea.AreaSizeChanged += new EventHandler(_AreaSizeChanged);
				_textarea.Caret.PositionChanged += new EventHandler(_ScrollToCaret);
			}
			else
			{
				_vscroll.ValueChanged -= new EventHandler(_VValueChanged);
				_hscroll.ValueChanged -= new EventHandler(_HValueChanged);

				Controls.Remove(_vscroll);
				Controls.Remove(_hscroll);

				// Eventhandler to register when the content of the TextArea has changed,
				// and when the user presses a key.
				_textarea.AreaSizeChanged -= new EventHandler(_AreaSizeChanged);
				_textarea.Caret.PositionChanged -= new EventHandler(_ScrollToCaret);
			}
		}

		// Events

		protected override void OnRightToLeftChanged(EventArgs e)
		{
			base.OnRightToLeftChanged(e);
			// A changed reading direction moves the bars to the other side, so their bounds are
			// recomputed.
			_SetScrollBarBounds();
		}

		protected override void OnVisibleChanged(EventArgs e)
		{
			// Visibility and layout are recomputed only when the control becomes visible, before
			// the base raises the event.
			if (Visible)
			{
				_AreaSizeChanged(null, null);
			}
			base.OnVisibleChanged(e);
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			// Each resize reruns the full visibility, layout and range pass.
			_AreaSizeChanged(null, null);
		}
	}
}
