/*
 * Downloads an installer and runs it to update an installed program, showing progress in a small
 * localized dialog. The constructor reads the install folder, download URL and language from the
 * command line, sets the texts, and starts an asynchronous download into the temp folder. When the
 * download completes, the handler runs the downloaded file with silent-install arguments, waits
 * for it, deletes the file and exits the application in every outcome.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using System.Security.Cryptography;
using FileDownload;

namespace TEUpdater
{
    public class WindowMain : Form
    {
	    string tepath;
		string tmpdir;
		string dlurl;
		string lang;
		string txtUpdateFailed;
		string txtDownloadingSetup;
		string txtWaitingSetup;
		string txtCancel;
		string txtUpdate;
		string txtUpdateCancelled;

		FileDownloader downloader;
		string file;

		private IContainer components;
		private Button btnCancel;
		private ProgressBar progressBar1;
		private Label lblDesc;
		private Label lblUpdate;

		public WindowMain()
        {
            InitializeComponent();
			progressBar1.Style = ProgressBarStyle.Blocks;
            tmpdir = Path.GetTempPath();
            // GetCommandLineArgs()[0] is the executable itself, so the three values come from
            // positions 1 to 3; with fewer arguments this throws before the try block is reached.
            tepath = Environment.GetCommandLineArgs()[1];
			dlurl = Environment.GetCommandLineArgs()[2];
			lang = Environment.GetCommandLineArgs()[3];
			SetTexts(lang);
			lblDesc.Text = txtDownloadingSetup;
            try
            {
				downloader = new FileDownloader();
                // Both handlers are attached before DownloadAsync starts, so the download's
                // progress and completion events reach the form.
                downloader.DownloadProgressChanged += new EventHandler<FileDownloadProgressChangedEventArgs>(dl_DownloadProgressChanged);
				downloader.DownloadCompleted += new EventHandler<FileDownloadCompletedEventArgs>(dl_DownloadCompleted);
				downloader.DownloadAsync(dlurl, tmpdir);
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message + "\n" + exp);
            }
        }

		/// <summary>
		/// An error or a cancellation only shows a message and returns, but the finally block still
		/// runs, so the application exits in those cases too.
		/// </summary>
		void dl_DownloadCompleted(object sender, FileDownloadCompletedEventArgs e)
		{
			try
			{
				if (e.Error != null)
				{
					MessageBox.Show(txtUpdateFailed + e.Error.Message);
					return;
				}
				if (e.Canceled)
				{
					MessageBox.Show(txtUpdateCancelled);
					return;
				}
				file = e.Result;
				lblDesc.Text = txtWaitingSetup;
				ProcessStartInfo info = new ProcessStartInfo();
				info.FileName = e.Result;
				// The install folder follows /D= unquoted, so a folder C:\Apps\Editor gives the
				// arguments "/S /D=C:\Apps\Editor".
				info.Arguments = "/S /D=" + tepath;
				Process process = Process.Start(info);
				process.WaitForExit();
				while (!process.HasExited)
					Application.DoEvents();
				Thread.Sleep(1000);
			}
			catch (Exception exp)
			{
				MessageBox.Show(exp.Message + "\n" + exp);
			}
			finally
			{
				try
				{
					// file is only set after a successful download, so nothing is deleted after an
					// error or a cancellation; a failed delete is swallowed so that
					// Application.Exit still runs.
					if (file != null && File.Exists(file))
						File.Delete(file);
				}
				catch (Exception)
				{
				}
				Application.Exit();
			}
		}

		void dl_DownloadProgressChanged(object sender, FileDownloadProgressChangedEventArgs e)
		{
			progressBar1.Value = e.ProgressPercentage;
		}

		void SetTexts(string lang)
		{
			// Any language other than exactly "de-DE", null included, falls back to English.
			if (lang == "de-DE")
			{
				txtUpdateFailed = "Update fehlgeschlagen:\n";
				txtDownloadingSetup = "Lade Setup herunter...";
				txtWaitingSetup = "Warte auf Setup...";
				txtCancel = "&Abbrechen";
				txtUpdate = "Aktualisiere TELVINIA Translation Editor:";
				txtUpdateCancelled = "Update abgebrochen";
			}
			else
			{
				txtUpdateFailed = "Update failed:\n";
				txtDownloadingSetup = "Downloading Setup...";
				txtWaitingSetup = "Waiting for Setup...";
				txtCancel = "&Cancel";
				txtUpdate = "Updating TELVINIA Translation Editor:";
				txtUpdateCancelled = "Update cancelled";
			}
			btnCancel.Text = txtCancel;
			lblUpdate.Text = txtUpdate;
		}

		private void btnCancel_Click(object sender, EventArgs e)
		{
			downloader.DownloadAsyncCancel();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			btnCancel = new Button();
			progressBar1 = new ProgressBar();
			lblDesc = new Label();
			lblUpdate = new Label();
			SuspendLayout();
			btnCancel.Anchor = AnchorStyles.Bottom;
			btnCancel.DialogResult = DialogResult.Cancel;
			btnCancel.Location = new Point(162, 71);
			btnCancel.Name = "btnCancel";
			btnCancel.Size = new Size(80, 23);
			btnCancel.TabIndex = 0;
			btnCancel.Text = "Cancel";
			btnCancel.UseVisualStyleBackColor = true;
			btnCancel.Click += new EventHandler(btnCancel_Click);
			progressBar1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			progressBar1.Location = new Point(15, 42);
			progressBar1.Name = "progressBar1";
			progressBar1.Size = new Size(378, 23);
			progressBar1.TabIndex = 1;
			lblDesc.Location = new Point(12, 26);
			lblDesc.Name = "lblDesc";
			lblDesc.Size = new Size(381, 13);
			lblDesc.TabIndex = 2;
			lblDesc.Text = "Text";
			lblUpdate.Location = new Point(12, 9);
			lblUpdate.Name = "lblUpdate";
			lblUpdate.Size = new Size(381, 17);
			lblUpdate.TabIndex = 3;
			lblUpdate.Text = "Aktualisiere TELVINIA Translation Editor...";
			AcceptButton = btnCancel;
			AutoScaleDimensions = new SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			CancelButton = btnCancel;
			ClientSize = new Size(405, 106);
			ControlBox = false;
			Controls.Add(lblUpdate);
			Controls.Add(lblDesc);
			Controls.Add(progressBar1);
			Controls.Add(btnCancel);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			Name = "WindowMain";
			Text = "Software-Update";
			ResumeLayout(false);
		}
    }

	public delegate void DownloadProgressHandler(object sender, DownloadEventArgs e);
}
