/*
 * Asks whether the spell-check dictionaries offered by the download server should be installed;
 * Link holds the server's description of the download.
 */
using System;
using System.Windows.Forms;

using Telvinia.Globalization;

namespace TranslationEditor3
{
	public class frmInstallDictionaries : Form
	{
		private Label lblQuestion;
		private TextBox txtLink;
		private Button btnOK;
		private Button btnCancel;

		public frmInstallDictionaries()
		{
			Name = "frmInstallDictionaries";
			Text = "Install Dictionaries";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = MinimizeBox = false;
			StartPosition = FormStartPosition.CenterParent;
			ShowInTaskbar = false;
			ClientSize = new System.Drawing.Size(400, 180);
			lblQuestion = new Label() { Name = "lblQuestion", AutoSize = true, Left = 12, Top = 12, Text = "Install the newest dictionaries?" };
			txtLink = new TextBox() { Name = "txtLink", Left = 12, Top = 36, Width = 376, Height = 96, Multiline = true, ReadOnly = true };
			btnOK = new Button() { Name = "btnOK", Text = "OK", Left = 232, Top = 146, DialogResult = DialogResult.OK };
			btnCancel = new Button() { Name = "btnCancel", Text = "Cancel", Left = 313, Top = 146, DialogResult = DialogResult.Cancel };
			Controls.AddRange(new Control[] { lblQuestion, txtLink, btnOK, btnCancel });
			AcceptButton = btnOK;
			CancelButton = btnCancel;
		}

		public string Link
		{
			get { return txtLink.Text; }
			set { txtLink.Text = value; }
		}
	}
}
