/*
 * Creates a new project database (or, by its type, a translation memory database) on the server the
 * session is logged in to.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using Telvinia.DbFactory;
using Telvinia.Globalization;
using Telvinia.TE.DataSource;

namespace TranslationEditor3
{
	public class frmCreateDatabase : Form
	{
		private SessionData m_session;
		private TelviniaDBType m_type;
		private Label lblName;
		private TextBox txtName;
		private Button btnOK;
		private Button btnCancel;

		public frmCreateDatabase(SessionData session, TelviniaDBType type = TelviniaDBType.Translation)
		{
			m_session = session;
			m_type = type;
			Name = "frmCreateDatabase";
			Text = "Create Database";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = MinimizeBox = false;
			StartPosition = FormStartPosition.CenterParent;
			ShowInTaskbar = false;
			ClientSize = new System.Drawing.Size(320, 90);
			lblName = new Label() { Name = "lblName", Text = "Name", AutoSize = true, Left = 12, Top = 15 };
			txtName = new TextBox() { Name = "txtName", Left = 100, Top = 12, Width = 208 };
			btnOK = new Button() { Name = "btnOK", Text = "OK", Left = 152, Top = 52 };
			btnCancel = new Button() { Name = "btnCancel", Text = "Cancel", Left = 233, Top = 52, DialogResult = DialogResult.Cancel };
			Controls.AddRange(new Control[] { lblName, txtName, btnOK, btnCancel });
			ImportOptions = new ucImportOptions() { Left = 12, Top = 44 };
			if (type == TelviniaDBType.Translation && session.DataSource is FileDataSource)
			{
				// the open file goes into the new project: the choices of its import
				Controls.Add(ImportOptions);
				ClientSize = new System.Drawing.Size(320, 90 + ImportOptions.Height);
				btnOK.Top = btnCancel.Top += ImportOptions.Height;
			}
			AcceptButton = btnOK;
			CancelButton = btnCancel;
			btnOK.Click += HandleOKClick;
			LanguageTexts.DefaultTexts.LocalizeControls(this, Name);
		}

		/// <summary>
		/// The choices of the open file's import into the new project.
		/// </summary>
		public ucImportOptions ImportOptions { get; private set; }

		public string DatabaseName
		{
			get { return txtName.Text.Trim().ToLowerInvariant(); }
		}

		private void HandleOKClick(object sender, EventArgs e)
		{
			// database names: letters, digits and underscores, starting with a letter
			if (!Regex.IsMatch(DatabaseName, "^[a-z][a-z0-9_]{0,62}$"))
			{
				TEMessageBox.ShowError("error.InvalidDatabaseName", txtName.Text);
				DialogResult = DialogResult.None;
				return;
			}
			try
			{
				if (m_type == TelviniaDBType.Translation ? m_session.TEMaster.TranslationDatabaseExists(DatabaseName) : m_type == TelviniaDBType.Terminology ? m_session.TEMaster.TerminologyExists(DatabaseName) : m_session.TEMaster.TranslationMemoryExists(DatabaseName))
				{
					TEMessageBox.ShowError("error.DatabaseExists", DatabaseName);
					DialogResult = DialogResult.None;
					return;
				}
				Cursor = Cursors.WaitCursor;
				m_session.TEMaster.CreateDatabase(DatabaseName, m_type, false);
				DialogResult = DialogResult.OK;
			}
			catch (Exception ex)
			{
				Telvinia.Diagnostics.ErrorManager.Write("Creating database failed", ex);
				TEMessageBox.ShowError("error.CreateDatabase", DatabaseName, ex.Message);
				DialogResult = DialogResult.None;
			}
			finally
			{
				Cursor = Cursors.Default;
			}
		}
	}
}
