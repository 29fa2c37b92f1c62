/*
 * Login to a database server: the server (one of the servers in the user settings, or the one
 * given), user name and password. SessionData.DatabaseLogin shows it until a login succeeds or
 * the user cancels, and puts the last error into LoginError.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Telvinia.Globalization;
using Telvinia.TE.ApplicationSettings;

namespace TranslationEditor3
{
	public class frmLogin : Form
	{
		private const int DEFAULT_PORT = 5432;

		private TEUserSettings m_settings;
		private bool m_rememberlastuser;
		private Label lblMessage;
		private Label lblServer;
		private ComboBox cboServer;
		private Label lblUsername;
		private TextBox txtUsername;
		private Label lblPassword;
		private TextBox txtPassword;
		private Label lblError;
		private Button btnOK;
		private Button btnCancel;

		public frmLogin(string fixedserver, TEUserSettings settings, bool rememberlastuser, string message)
		{
			m_settings = settings;
			m_rememberlastuser = rememberlastuser;
			Name = "frmLogin";
			Text = "Login";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = MinimizeBox = false;
			StartPosition = FormStartPosition.CenterParent;
			ShowInTaskbar = false;

			TableLayoutPanel table = new TableLayoutPanel() { Dock = DockStyle.Fill, ColumnCount = 2, Padding = new Padding(8), AutoSize = true };
			table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
			lblMessage = new Label() { Name = "lblMessage", AutoSize = true, Text = message ?? "", Visible = !string.IsNullOrEmpty(message) };
			lblServer = new Label() { Name = "lblServer", AutoSize = true, Text = "Server", Anchor = AnchorStyles.Left };
			cboServer = new ComboBox() { Name = "cboServer", DropDownStyle = ComboBoxStyle.DropDownList, Width = 240 };
			lblUsername = new Label() { Name = "lblUsername", AutoSize = true, Text = "User name", Anchor = AnchorStyles.Left };
			txtUsername = new TextBox() { Name = "txtUsername", Width = 240 };
			lblPassword = new Label() { Name = "lblPassword", AutoSize = true, Text = "Password", Anchor = AnchorStyles.Left };
			txtPassword = new TextBox() { Name = "txtPassword", Width = 240, UseSystemPasswordChar = true };
			lblError = new Label() { Name = "lblError", AutoSize = true, ForeColor = Color.Red, Text = "" };
			btnOK = new Button() { Name = "btnOK", Text = "OK", DialogResult = DialogResult.OK };
			btnCancel = new Button() { Name = "btnCancel", Text = "Cancel", DialogResult = DialogResult.Cancel };
			FlowLayoutPanel buttons = new FlowLayoutPanel() { FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Dock = DockStyle.Fill };
			buttons.Controls.Add(btnCancel);
			buttons.Controls.Add(btnOK);

			table.Controls.Add(lblMessage, 0, 0);
			table.SetColumnSpan(lblMessage, 2);
			table.Controls.Add(lblServer, 0, 1);
			table.Controls.Add(cboServer, 1, 1);
			table.Controls.Add(lblUsername, 0, 2);
			table.Controls.Add(txtUsername, 1, 2);
			table.Controls.Add(lblPassword, 0, 3);
			table.Controls.Add(txtPassword, 1, 3);
			table.Controls.Add(lblError, 0, 4);
			table.SetColumnSpan(lblError, 2);
			table.Controls.Add(buttons, 0, 5);
			table.SetColumnSpan(buttons, 2);
			Controls.Add(table);
			AutoSize = true;
			AutoSizeMode = AutoSizeMode.GrowAndShrink;
			AcceptButton = btnOK;
			CancelButton = btnCancel;

			if (!string.IsNullOrEmpty(fixedserver))
			{
				cboServer.Items.Add(fixedserver);
				cboServer.SelectedIndex = 0;
				cboServer.Enabled = false;
			}
			else
			{
				if (settings.Servers != null)
					foreach (string server in settings.Servers.Keys)
						cboServer.Items.Add(server);
				if (rememberlastuser && settings.LastSelectedServer != null && cboServer.Items.Contains(settings.LastSelectedServer))
					cboServer.SelectedItem = settings.LastSelectedServer;
				else if (cboServer.Items.Count > 0)
					cboServer.SelectedIndex = 0;
			}

			LanguageTexts.DefaultTexts.LocalizeControls(this, Name);
			Shown += HandleShown;
			btnOK.Click += HandleOKClick;
		}

		public string Username
		{
			get { return txtUsername.Text; }
			set { txtUsername.Text = value; }
		}

		public string PasswordPlain
		{
			get { return txtPassword.Text; }
			set { txtPassword.Text = value; }
		}

		public string LoginError
		{
			get { return lblError.Text; }
			set { lblError.Text = value ?? ""; }
		}

		/// <summary>
		/// The chosen server as "host:port", the key of the user settings' server list.
		/// </summary>
		public string ServerPort
		{
			get { return cboServer.SelectedItem as string ?? ""; }
		}

		public string Server
		{
			get { return ServerPort.Split(':')[0]; }
		}

		public int Port
		{
			get
			{
				string[] parts = ServerPort.Split(':');
				int port;
				if (parts.Length > 1 && int.TryParse(parts[1], out port))
					return port;
				return DEFAULT_PORT;
			}
		}

		private void HandleShown(object sender, EventArgs e)
		{
			if (m_rememberlastuser && string.IsNullOrEmpty(txtUsername.Text) && m_settings.LastSelectedUsername != null)
				txtUsername.Text = m_settings.LastSelectedUsername;
			if (string.IsNullOrEmpty(txtUsername.Text))
				txtUsername.Focus();
			else
				txtPassword.Focus();
		}

		private void HandleOKClick(object sender, EventArgs e)
		{
			if (cboServer.SelectedItem == null)
			{
				DialogResult = DialogResult.None;
				LoginError = LanguageTexts.DefaultTexts.GetText("frmLogin.NoServer");
				return;
			}
			if (m_rememberlastuser)
			{
				m_settings.LastSelectedServer = ServerPort;
				m_settings.LastSelectedUsername = Username;
			}
		}
	}
}
