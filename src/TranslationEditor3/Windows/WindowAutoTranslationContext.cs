/*
 * Tool pane with a machine translation of the current row's source text: the service is chosen
 * in the pane, the request runs when the user asks for it, and a double click on the result
 * writes it into the target cell of the translation window.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;

using Telvinia.AutoTranslation;
using Telvinia.Event;
using Telvinia.Globalization;
using Telvinia.TE.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace TranslationEditor3.Windows
{
	/// <summary>
	/// A pane that is never activated and remembers the translation grid's last reported cell. It
	/// reads the source text from that cell's row and writes the result into the same row's target
	/// column.
	/// </summary>
	public class WindowAutoTranslationContext : Window
	{
		private ComboBox cboService;
		private Button btnTranslate;
		private TextBox txtResult;
		/// <summary>
		/// Holds null until the translation window reports a cell and again after the data source
		/// closes. While it is null, both translating and inserting do nothing.
		/// </summary>
		private DataGridViewCell m_currentcell;

		public WindowAutoTranslationContext(SessionData session)
			: base(session, "WindowAutoTranslationContext")
		{
			DockAreas = DockAreas.DockRight | DockAreas.DockBottom | DockAreas.DockLeft | DockAreas.DockTop | DockAreas.Float;
			Icon = Resources.Properties.Resources.IconWindowTerminology;

			txtResult = new TextBox() { Name = "txtResult", Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical };
			txtResult.DoubleClick += HandleResultDoubleClick;
			FlowLayoutPanel top = new FlowLayoutPanel() { Dock = DockStyle.Top, AutoSize = true };
			cboService = new ComboBox() { Name = "cboService", DropDownStyle = ComboBoxStyle.DropDownList, Width = 150 };
			// The list holds every TranslationServices value in declaration order. The first one
			// is preselected when the enum has any values.
			foreach (TranslationServices s in Enum.GetValues(typeof(TranslationServices)))
				cboService.Items.Add(s);
			if (cboService.Items.Count > 0)
				cboService.SelectedIndex = 0;
			btnTranslate = new Button() { Name = "btnTranslate", AutoSize = true };
			btnTranslate.Click += HandleTranslateClick;
			top.Controls.Add(cboService);
			top.Controls.Add(btnTranslate);
			// The Fill text box is added before the top panel, so the panel is docked first and
			// the text box fills the space below it.
			Controls.Add(txtResult);
			Controls.Add(top);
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
			Text = TabText = LanguageTexts.DefaultTexts.GetText("WindowAutoTranslationContext.Title");
			btnTranslate.Text = LanguageTexts.DefaultTexts.GetText("WindowAutoTranslationContext.btnTranslate");
		}

		private void HandleTranslateClick(object sender, EventArgs e)
		{
			// Nothing happens without a current row with non-null source text or without a
			// selected service.
			string text = CurrentSourceText();
			if (text == null || cboService.SelectedItem == null)
				return;
			Cursor = Cursors.WaitCursor;
			try
			{
				// A new AutoTranslation is built on each click from the data source's effective
				// source and target cultures. It is initialised with both API keys from the user
				// settings, and then the service chosen in the combo box is set.
				AutoTranslation at = new AutoTranslation(Session_.DataSource.EffSrcCul, Session_.DataSource.EffTgtCul);
				at.tg.init(Session_.UserSettings.DeeplAPIkey, Session_.UserSettings.GoogleAPIkey);
				at.TranslationService = (TranslationServices)cboService.SelectedItem;
				TranslationRequest request = new TranslationRequest() { text = text, srcCul = at.srcCul, tgtCul = at.tgtCul };
				// The returned text is shown in all cases. A null translatedText in the request's
				// result signals failure, and its error text is shown as well.
				txtResult.Text = at.Translate(request);
				if (request.Result.translatedText == null)
					TEMessageBox.ShowError("error.GenericError", request.Result.ErrorTxt);
			}
			catch (Exception ex)
			{
				// Exceptions are logged, the result box is cleared and the message is shown. The
				// finally block restores the cursor on every path.
				Telvinia.Diagnostics.ErrorManager.Write("Auto translation failed", ex);
				txtResult.Text = "";
				TEMessageBox.ShowError("error.GenericError", ex.Message);
			}
			finally
			{
				Cursor = Cursors.Default;
			}
		}

		private void HandleResultDoubleClick(object sender, EventArgs e)
		{
			if (m_currentcell == null || string.IsNullOrEmpty(txtResult.Text) || Session_.DataSource == null)
				return;
			DataGridView grid = m_currentcell.DataGridView;
			// The target cell is found through the target culture's text column name in the same
			// grid row as the remembered cell.
			DataGridViewCell target = grid[Session_.DataSource.EffTgtCul.ColNameText, m_currentcell.RowIndex];
			// No text is written when the target cell or its whole column is read-only.
			if (target.ReadOnly || target.OwningColumn.ReadOnly)
				return;
			// The target cell becomes the grid's current cell before its value is set, and the
			// cell is then repainted.
			grid.CurrentCell = target;
			target.Value = txtResult.Text;
			grid.InvalidateCell(target);
		}

		private string CurrentSourceText()
		{
			if (m_currentcell == null || m_currentcell.RowIndex < 0 || Session_.DataSource == null || Session_.DataSource.EffSrcCul == null)
				return null;
			object v = m_currentcell.DataGridView[Session_.DataSource.EffSrcCul.ColNameText, m_currentcell.RowIndex].Value;
			return v == null ? null : v.ToString();
		}

		public override void Update(string name, WindowInfo info, params object[] data)
		{
			switch (info)
			{
				// Only the translation window's notice is used, and it must carry the cell at
				// data[1]. The old result is cleared so it cannot be written into a different row.
				case WindowInfo.SwitchIMEForColumn:
					if (name == "WindowTranslation" && data != null && data.Length > 1)
					{
						m_currentcell = data[1] as DataGridViewCell;
						txtResult.Text = "";
					}
					break;
				// After the data source closes, no cell is kept and the result is cleared.
				case WindowInfo.DataSourceClosed:
					m_currentcell = null;
					txtResult.Text = "";
					break;
			}
		}
	}
}
