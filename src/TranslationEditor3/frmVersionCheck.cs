/*
 * Shows the version available on the update server against the installed one, the server's
 * message and the download link (UpdateCheck). The link starts the updater (TEUpdater.exe beside the
 * program) on the setup it names, once the observers (the main window) have closed the open file, and
 * ends the program so the setup can replace it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

using Telvinia.Event;
using Telvinia.Globalization;

namespace TranslationEditor3
{
	public class frmVersionCheck : Form, ISubject
	{
		private List<IObserver> m_observers = new List<IObserver>();
		private UpdateCheck m_check;
		private Label lblInstalled;
		private Label lblAvailable;
		private TextBox txtMessage;
		private LinkLabel lnkDownload;
		private Button btnClose;

		public frmVersionCheck()
		{
			Name = "frmVersionCheck";
			Text = "Check for Updates";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = MinimizeBox = false;
			StartPosition = FormStartPosition.CenterParent;
			ShowInTaskbar = false;
			ClientSize = new System.Drawing.Size(420, 220);

			lblInstalled = new Label() { Name = "lblInstalled", AutoSize = true, Left = 12, Top = 12 };
			lblAvailable = new Label() { Name = "lblAvailable", AutoSize = true, Left = 12, Top = 36 };
			txtMessage = new TextBox() { Name = "txtMessage", Left = 12, Top = 60, Width = 396, Height = 90, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical };
			lnkDownload = new LinkLabel() { Name = "lnkDownload", AutoSize = true, Left = 12, Top = 158, Visible = false };
			lnkDownload.LinkClicked += HandleLinkClicked;
			btnClose = new Button() { Name = "btnClose", Text = "Close", Left = 332, Top = 186, DialogResult = DialogResult.OK };
			Controls.AddRange(new Control[] { lblInstalled, lblAvailable, txtMessage, lnkDownload, btnClose });
			AcceptButton = CancelButton = btnClose;

			LanguageTexts.DefaultTexts.LocalizeControls(this, Name);
			lblInstalled.Text = string.Format(LanguageTexts.DefaultTexts.GetText("frmVersionCheck.Installed"), Application.ProductVersion);
			lblAvailable.Text = LanguageTexts.DefaultTexts.GetText("frmVersionCheck.Checking");
			Shown += HandleShown;
		}

		public void Add(IObserver ob)
		{
			m_observers.Add(ob);
		}

		public void Remove(IObserver ob)
		{
			m_observers.Remove(ob);
		}

		public void Notify(WindowInfo type, params object[] data)
		{
			foreach (IObserver ob in m_observers.ToArray())
				ob.Update(Name, type, data);
		}

		private void HandleShown(object sender, EventArgs e)
		{
			Cursor = Cursors.WaitCursor;
			m_check = new UpdateCheck();
			m_check.UpdateInfoAvailable += (s, a) => { if (IsHandleCreated) BeginInvoke(new MethodInvoker(ShowResult)); };
			try
			{
				m_check.Start(false);
			}
			catch (Exception ex)
			{
				Telvinia.Diagnostics.ErrorManager.Write("Version check failed", ex);
			}
			Cursor = Cursors.Default;
			if (!m_check.CheckAvailable)
				lblAvailable.Text = LanguageTexts.DefaultTexts.GetText("frmVersionCheck.NotAvailable");
		}

		private void ShowResult()
		{
			if (!m_check.CheckAvailable)
			{
				lblAvailable.Text = LanguageTexts.DefaultTexts.GetText("frmVersionCheck.NotAvailable");
				return;
			}
			lblAvailable.Text = string.Format(LanguageTexts.DefaultTexts.GetText("frmVersionCheck.Available"), m_check.ServerVersion);
			txtMessage.Text = m_check.ServerMessage;
			lnkDownload.Text = string.IsNullOrEmpty(m_check.LinkText) ? m_check.LinkUrl : m_check.LinkText;
			lnkDownload.Visible = !string.IsNullOrEmpty(m_check.LinkUrl);
		}

		private void HandleLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			string cmd = Path.Combine(Application.StartupPath, "TEUpdater.exe");
			if (!File.Exists(cmd))
			{
				TEMessageBox.ShowError("error.InstallationBroken");
				return;
			}
			State<bool> closed = new State<bool>(true);
			Notify(WindowInfo.CheckSaved, closed);
			if (!closed.Value)
				return;
			Process.Start(new ProcessStartInfo(cmd, String.Concat("\"", Application.StartupPath, "\" \"", m_check.LinkUrl.Replace("\"", "%22"), "\" ", LanguageTexts.DefaultTexts.CurrentCulture.Name)));
			// exit once no dialog is left open above the main window (under Mono, an exit from within a
			// dialog leaves the main window's message loop running)
			Close();
			Timer exit = new Timer() { Interval = 100 };
			exit.Tick += (s, a) =>
			{
				foreach (Form f in Application.OpenForms)
					if (f.Modal) { f.Close(); return; }
				exit.Stop();
				Application.Exit();
			};
			exit.Start();
		}
	}
}
