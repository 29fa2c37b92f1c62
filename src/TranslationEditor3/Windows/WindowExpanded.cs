/*
 * Tool pane showing the current cell of the active window enlarged, in the expand control that
 * window provides (Window.GetExpandControl), so long texts can be read and edited.
 */
using System;
using System.Windows.Forms;

using Telvinia.Event;
using Telvinia.Globalization;
using Telvinia.TE.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace TranslationEditor3.Windows
{
	public class WindowExpanded : Window
	{
		private ExpandControl m_control;
		private DataGridViewCell m_cell;

		public WindowExpanded(SessionData session)
			: base(session, "WindowExpanded")
		{
			DockAreas = DockAreas.DockRight | DockAreas.DockBottom | DockAreas.DockLeft | DockAreas.DockTop | DockAreas.Float;
			Icon = Resources.Properties.Resources.IconWindowExpanded;
			UpdateLanguage();
		}

		public override bool CanActivate
		{
			get { return false; }
		}

		public override ContextTypes ContextTypes
		{
			get { return ContextTypes.None; }
		}

		protected override void UpdateLanguage()
		{
			Text = TabText = LanguageTexts.DefaultTexts.GetText("WindowExpanded.Title");
		}

		/// <summary>
		/// Takes over the text being edited in the expand control.
		/// </summary>
		public void ValidateInput()
		{
			if (m_control != null && DockPanel != null && !IsHidden) // a hidden control holds no edit of the user
				m_control.ValidateInput();
		}

		/// <summary>
		/// Lets go of the expand control.
		/// </summary>
		public void Reset()
		{
			if (m_control != null)
			{
				Controls.Remove(m_control);
				m_control = null;
			}
		}

		/// <summary>
		/// Shown, the expand control takes the current cell: its box would otherwise hold an older text (or
		/// none), written over the row when the box is left.
		/// </summary>
		protected override void OnDockStateChanged(EventArgs e)
		{
			base.OnDockStateChanged(e);
			if (m_control != null && m_cell != null && m_cell.DataGridView != null && DockPanel != null && !IsHidden)
				m_control.UpdateCell(m_cell);
		}

		private void SetControl(Window window)
		{
			ExpandControl control = window == null ? null : window.GetExpandControl();
			if (control == null || control == m_control)
				return;
			Reset();
			m_control = control;
			m_control.Dock = DockStyle.Fill;
			Controls.Add(m_control);
		}

		public override void Update(string name, WindowInfo info, params object[] data)
		{
			switch (info)
			{
				case WindowInfo.ActivateWindow:
					if (data != null && data.Length > 0)
						SetControl(data[0] as Window);
					break;
				case WindowInfo.SwitchIMEForColumn: // also TerminologySelectionChanged: the term editor's cell is no window's
					if (data != null && data.Length > 1 && data[1] is DataGridViewCell && ((DataGridViewCell)data[1]).DataGridView?.Parent is Window)
					{
						DataGridViewCell cell = m_cell = (DataGridViewCell)data[1];
						SetControl(cell.DataGridView.Parent as Window);
						if (m_control != null && DockPanel != null && !IsHidden)
							m_control.UpdateCell(cell);
					}
					break;
				case WindowInfo.DataSourceClosed:
					Reset();
					break;
			}
		}
	}
}
