/*
 * The docking theme of the main window. DockPanelSuite 3 has no skin setter and ships no usable
 * theme in its main package (the themes are separate packages that are not served), so this
 * theme takes the package's own built-in parts, which DockPanel refuses only under their own
 * theme type; the tabs and captions, which those parts leave blank, are drawn here as plain text.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Reflection;
using System.Windows.Forms;

using WeifenLuo.WinFormsUI.Docking;

namespace TranslationEditor3
{
	internal class PlainDockTheme : ThemeBase
	{
		public PlainDockTheme()
		{
			// The default theme type is not public, so it is looked up by its full name and
			// created with a non-public constructor allowed.
			Type builtin = typeof(DockPanel).Assembly.GetType("WeifenLuo.WinFormsUI.Docking.DefaultTheme");
			ThemeBase defaults = (ThemeBase)Activator.CreateInstance(builtin, true);
			// Every property of the extender that can be both read and written is copied from the
			// built-in theme's extender into this theme's own extender, so this theme starts out
			// with the built-in parts.
			foreach (PropertyInfo p in typeof(DockPanelExtender).GetProperties())
			{
				if (p.CanRead && p.CanWrite)
					p.SetValue(Extender, p.GetValue(defaults.Extender, null), null);
			}
			// Next, the public instance properties of ThemeBase are copied through their setters,
			// including non-public setters. Extender is skipped because its contents were already
			// copied member by member above.
			foreach (PropertyInfo p in typeof(ThemeBase).GetProperties(BindingFlags.Instance | BindingFlags.Public))
			{
				MethodInfo setter = p.GetSetMethod(true);
				if (p.CanRead && setter != null && p.Name != "Extender")
					setter.Invoke(this, new object[] { p.GetValue(defaults, null) });
			}
			// These two factories are replaced only after the copy. If the steps were swapped, the
			// copy would overwrite them with the built-in strip and caption.
			Extender.DockPaneStripFactory = new StripFactory();
			Extender.DockPaneCaptionFactory = new CaptionFactory();
		}

		private class StripFactory : DockPanelExtender.IDockPaneStripFactory
		{
			public DockPaneStripBase CreateDockPaneStrip(DockPane pane)
			{
				return new PlainStrip(pane);
			}
		}

		private class CaptionFactory : DockPanelExtender.IDockPaneCaptionFactory
		{
			public DockPaneCaptionBase CreateDockPaneCaption(DockPane pane)
			{
				return new PlainCaption(pane);
			}
		}

		/// <summary>
		/// One tab per window of the pane, the active one highlighted; a click activates it.
		/// </summary>
		private class PlainStrip : DockPaneStripBase
		{
			private const int TabHeight = 22;
			private const int TabPadding = 8;

			public PlainStrip(DockPane pane)
				: base(pane)
			{
				// The strip paints itself fully in OnPaint with double buffering. ResizeRedraw
				// repaints it whenever its size changes.
				SetStyle(ControlStyles.ResizeRedraw | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
				Font = SystemFonts.MenuFont;
			}

			protected override int MeasureHeight()
			{
				return TabHeight;
			}

			/// <summary>
			/// Tabs are laid out from x = 0 with no scrolling, so this method has nothing to bring
			/// into view.
			/// </summary>
			protected override void EnsureTabVisible(IDockContent content)
			{
			}

			/// <summary>
			/// Returns the index of the first tab whose bounds contain the point. It returns -1 for
			/// the empty area after the last tab.
			/// </summary>
			protected override int HitTest(Point point)
			{
				for (int i = 0; i < Tabs.Count; i++)
				{
					if (GetTabBounds(Tabs[i]).Contains(point))
						return i;
				}
				return -1;
			}

			public override GraphicsPath GetOutline(int index)
			{
				GraphicsPath path = new GraphicsPath();
				// An index outside the tab list, such as -1, outlines the whole strip instead of
				// one tab. The rectangle is converted to screen coordinates.
				Rectangle r = index >= 0 && index < Tabs.Count ? GetTabBounds(Tabs[index]) : ClientRectangle;
				path.AddRectangle(RectangleToScreen(r));
				return path;
			}

			/// <summary>
			/// Widths are recomputed on every call by walking the tabs before this one. Each width
			/// is the measured text width plus 8 pixels on each side; a null TabText counts as
			/// empty and gives 16. For example, texts 40 and 60 pixels wide give widths 56 and 76,
			/// so the second tab spans x 56 to 132. A tab that is not in the pane gets
			/// Rectangle.Empty.
			/// </summary>
			protected override Rectangle GetTabBounds(Tab tab)
			{
				int x = 0;
				for (int i = 0; i < Tabs.Count; i++)
				{
					int w = TextRenderer.MeasureText(Tabs[i].Content.DockHandler.TabText ?? "", Font).Width + 2 * TabPadding;
					if (Tabs[i] == tab)
						return new Rectangle(x, 0, w, TabHeight);
					x += w;
				}
				return Rectangle.Empty;
			}

			protected override void OnRefreshChanges()
			{
				Invalidate();
			}

			protected override void OnPaint(PaintEventArgs e)
			{
				e.Graphics.Clear(SystemColors.Control);
				for (int i = 0; i < Tabs.Count; i++)
				{
					Rectangle r = GetTabBounds(Tabs[i]);
					// A tab is highlighted when its content is the pane's active content.
					bool active = Tabs[i].Content == DockPane.ActiveContent;
					if (active)
						e.Graphics.FillRectangle(SystemBrushes.Window, r);
					// Width - 1 and Height - 1 keep the right and bottom border lines inside the
					// tab's rectangle.
					e.Graphics.DrawRectangle(SystemPens.ControlDark, r.X, r.Y, r.Width - 1, r.Height - 1);
					TextRenderer.DrawText(e.Graphics, Tabs[i].Content.DockHandler.TabText ?? "", Font, r, SystemColors.ControlText,
						TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine);
				}
			}
		}

		/// <summary>
		/// The title bar of a tool window pane.
		/// </summary>
		private class PlainCaption : DockPaneCaptionBase
		{
			private const int CaptionHeight = 18;

			public PlainCaption(DockPane pane)
				: base(pane)
			{
				SetStyle(ControlStyles.ResizeRedraw | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
				Font = SystemFonts.MenuFont;
			}

			protected override int MeasureHeight()
			{
				return CaptionHeight;
			}

			protected override void OnRefreshChanges()
			{
				Invalidate();
			}

			protected override void OnPaint(PaintEventArgs e)
			{
				// Background and text colours follow whether the pane is activated, using the
				// system's active or inactive caption pair.
				bool active = DockPane.IsActivated;
				e.Graphics.Clear(active ? SystemColors.ActiveCaption : SystemColors.InactiveCaption);
				// The text starts 4 pixels in and is cut with an ellipsis when it is wider than
				// the caption.
				TextRenderer.DrawText(e.Graphics, DockPane.CaptionText ?? "", Font, new Rectangle(4, 0, Width - 4, Height),
					active ? SystemColors.ActiveCaptionText : SystemColors.InactiveCaptionText, TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis);
			}
		}
	}
}
