/*
 * Lists the project databases (or, by their type, the translation memory databases) of the server the
 * session is logged in to and lets the user pick one, to open it or to delete it.
 */
using System;
using System.Windows.Forms;

using Telvinia.DbFactory;
using Telvinia.Globalization;

namespace TranslationEditor3
{
	public class frmOpenDatabase : Form
	{
		public enum Mode
		{
			Open,
			Delete,
		}

		private ListBox lstDatabases;
		private Button btnOK;
		private Button btnCancel;

		public frmOpenDatabase(SessionData session, Mode mode, TelviniaDBType type = TelviniaDBType.Translation)
		{
			Name = "frmOpenDatabase";
			Text = mode == Mode.Open ? "Open Database" : "Delete Database";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = MinimizeBox = false;
			StartPosition = FormStartPosition.CenterParent;
			ShowInTaskbar = false;
			ClientSize = new System.Drawing.Size(320, 300);
			lstDatabases = new ListBox() { Name = "lstDatabases", Left = 12, Top = 12, Width = 296, Height = 240, Sorted = true };
			btnOK = new Button() { Name = mode == Mode.Open ? "btnOpen" : "btnDelete", Text = mode == Mode.Open ? "Open" : "Delete", Left = 152, Top = 264, DialogResult = DialogResult.OK };
			btnCancel = new Button() { Name = "btnCancel", Text = "Cancel", Left = 233, Top = 264, DialogResult = DialogResult.Cancel };
			Controls.AddRange(new Control[] { lstDatabases, btnOK, btnCancel });
			AcceptButton = btnOK;
			CancelButton = btnCancel;
			lstDatabases.DoubleClick += (s, e) => { if (lstDatabases.SelectedItem != null) { DialogResult = DialogResult.OK; Close(); } };
			// The button's DialogResult is OK, so resetting it to None when nothing is selected
			// keeps the dialog open instead of closing with OK.
			btnOK.Click += (s, e) => { if (lstDatabases.SelectedItem == null) DialogResult = DialogResult.None; };

			// If listing fails, the error is logged and shown, and the dialog still opens with an
			// empty list in which OK does nothing.
			try
			{
				foreach (string db in session.TEMaster.GetDatabaseList(type))
					lstDatabases.Items.Add(db);
			}
			catch (Exception ex)
			{
				Telvinia.Diagnostics.ErrorManager.Write("Listing databases failed", ex);
				TEMessageBox.ShowError("error.GenericError", ex.Message);
			}
			// The list is sorted, so index 0 is the alphabetically first database name.
			if (lstDatabases.Items.Count > 0)
				lstDatabases.SelectedIndex = 0;
			LanguageTexts.DefaultTexts.LocalizeControls(this, Name);
		}

		public string DatabaseName
		{
			// Gives null when nothing is selected, as after a failed or empty listing;
			// double-click and OK both close only with a selection.
			get { return lstDatabases.SelectedItem as string; }
		}
	}
}
