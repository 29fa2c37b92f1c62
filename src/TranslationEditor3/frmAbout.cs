/*
 * Builds the about dialog's content once, in the constructor, from the static license state in
 * ValidateLicense and the version list from Helpers. The save button reads the same sources again
 * and writes them to a text file, so the file holds the state at the time of the click. Licence
 * names and version lists arrive as semicolon-separated strings, and each entry becomes its own
 * line. The main window reference is kept only for the update-check dialog.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Xml.Serialization;
using System.Xml.XPath;
using Telvinia;
using Telvinia.Event;
using Telvinia.TE;
using Telvinia.TE.LicenseCheck;
using Telvinia.TE.ApplicationSettings;
using Telvinia.Data.RalroRix;
using Telvinia.IO;
using Telvinia.Diagnostics;
using Telvinia.Globalization;

namespace TranslationEditor3
{
	public class frmAbout : System.Windows.Forms.Form
	{
        #region Private Fields
        /// <summary>
        /// Set only in the constructor and used only to attach the update-check dialog to the main
        /// window.
        /// </summary>
        private frmMain m_mainwindow;
        #endregion Private Fields
 
		#region Designer Generated
		private System.Windows.Forms.Button btnClose;
		private System.Windows.Forms.Button btnSaveInfo;
        private System.Windows.Forms.Button btnCheckUpdate;
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.PictureBox picLogoBig;
        private System.Windows.Forms.Label lblCopyright;
		private System.Windows.Forms.LinkLabel lblTelviniaLink;
        private System.Windows.Forms.TabControl tabInfo;
        private System.Windows.Forms.TabPage tbpgLicense;
        private System.Windows.Forms.TabPage tbpgVersion;
        private System.Windows.Forms.Label lblSupportMail;
        private System.Windows.Forms.ListBox lbxTools;
        private System.Windows.Forms.ListBox lbxLanguages;
        private System.Windows.Forms.TextBox txtLicense;
        private System.Windows.Forms.Label lblSCADATools;
        private System.Windows.Forms.Label lblLanguages;
        private System.Windows.Forms.Label lblLicense;
        private System.Windows.Forms.TextBox txtVersions;
        private System.Windows.Forms.Label lblPrgStyle;
		#endregion

        #region Constructor
		/// <summary>
		/// InitializeComponent must run first, because the link label, text boxes and list boxes
		/// that the following steps fill exist only after it has run.
		/// </summary>
		public frmAbout(frmMain frmmain)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
            m_mainwindow = frmmain;

            // The link's target is whatever text the label shows, so changing the label text in
            // the designer also changes the page that is opened.
            lblTelviniaLink.Links[0].LinkData = lblTelviniaLink.Text;
			lblTelviniaLink.LinkClicked += new LinkLabelLinkClickedEventHandler(lblTelviniaLink_LinkClicked);

            SetupLicense();
            SetupVersions();
            string sProgramStyle = ValidateLicense.CurrentProgramStyleName;
            // An empty style leaves the bare title; any other style is appended after a comma, so
            // style "X" produces the title followed by ", X".
            if(sProgramStyle == "")
            {
                lblPrgStyle.Text = "TELVINIA Translation Editor";
            }
            else
            {
                lblPrgStyle.Text = "TELVINIA Translation Editor, " + sProgramStyle;
            }

		}
        #endregion

        #region Private Methods
        /// <summary>
        /// Fills the license tab and appends to the two list boxes, so calling it a second time
        /// would duplicate their entries.
        /// </summary>
        private void SetupLicense()
        {
            // A null LicenseName means no licence and is shown as DEMO; otherwise "A;B" is shown
            // as two lines.
            if (ValidateLicense.LicenseName == null)
            {
                txtLicense.Text = "DEMO";
            }
            else
            {
                txtLicense.Text = ValidateLicense.LicenseName.Replace(";", Environment.NewLine);
            }

            // Only valid entries are listed, and entries that are neither a language nor a tool
            // are skipped.
            foreach (LicenseData licCheck in ValidateLicense.LicenseCollection)
            {
                if (licCheck.Valid)
                {
                    if (licCheck.LicPart == LicPart.LicKey_Language)
                    {
                        string sLanguage = licCheck.KeyIdent;
                        // Each entry gets a localized suffix: the licence-file text when DongleID
                        // is "LicFile", otherwise the dongle text with the DongleID filled into
                        // its format placeholder.
                        if (licCheck.DongleID == "LicFile")
                        {
                            sLanguage = sLanguage + " " + LanguageTexts.DefaultTexts.GetText("frmAbout.LicFile");
                        }
                        else
                        {
                            sLanguage = sLanguage + " " + string.Format(LanguageTexts.DefaultTexts.GetText("frmAbout.LicDongle"), licCheck.DongleID);
                        }
                        lbxLanguages.Items.Add(sLanguage);
                    }
                    else if (licCheck.LicPart == LicPart.LicKey_ImExport)
                    {
                        string sTool = "";
                        // One tool identifier is shortened for display; every other tool is shown
                        // under its KeyIdent.
                        if (licCheck.KeyIdent == "WinCCFlexible_2005")
                        {
                            sTool = "WinCCFlexible";
                        }
                        else
                        {
                            sTool = licCheck.KeyIdent;
                        }
                        if (licCheck.DongleID == "LicFile")
                        {
                            sTool = sTool + " " + LanguageTexts.DefaultTexts.GetText("frmAbout.LicFile");
                        }
                        else
                        {
                            sTool = sTool + " " + string.Format(LanguageTexts.DefaultTexts.GetText("frmAbout.LicDongle"), licCheck.DongleID);
                        }
                        lbxTools.Items.Add(sTool);
                    }
                }
            }
        }
        private void SetupVersions()
        {
            txtVersions.Text = Helpers.GetAssemblyVersions().Replace(";", Environment.NewLine);
        }
        #endregion

		#region EventHandler
		private void lblTelviniaLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			string target = e.Link.LinkData as string;
			
            try
			{
				if (target != null && target.StartsWith("http://"))
				{
					System.Diagnostics.Process.Start(target);
				}
			}
			catch (System.ComponentModel.Win32Exception ex)
			{
				ErrorManager.Write("Could not start the browser", ex);
			}
		}
		#endregion

        #region Eventhandler: Button
		/// <summary>
		/// Nothing is written if the user cancels the file dialog. The saved lists contain only the
		/// raw KeyIdent values, without the file or dongle suffix and without the shortened tool
		/// name shown on screen.
		/// </summary>
		private void btnSaveInfo_Click(object sender, EventArgs e)
		{
			SaveFileDialog sfd = new SaveFileDialog();
			sfd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
			sfd.OverwritePrompt = true;
            sfd.Title = LanguageTexts.DefaultTexts.GetText("frmAbout.btnSaveInfo");
            sfd.FileName = "TELVINIA Translation Editor LicenseAndVersions.txt";
			if (sfd.ShowDialog() == DialogResult.OK)
			{
                string strVersions = Helpers.GetAssemblyVersions().Replace(";", Environment.NewLine);
                string strLanguages = "";
                string strTools = "";
                using (StreamWriter sw = new StreamWriter(sfd.FileName))
                {
                sw.WriteLine("Telvinia Translation Editor " + ValidateLicense.CurrentProgramStyleName);
                sw.WriteLine();
                sw.WriteLine("[Versions]");
                // Write adds no line break, so the first WriteLine ends the last version line and
                // the second one leaves a blank line before the next section.
                sw.Write(strVersions);
                sw.WriteLine();
                sw.WriteLine();
				foreach(LicenseData licItem in ValidateLicense.LicenseCollection)
				{
                    if (licItem.Valid)
                    {
                        if (licItem.LicPart == LicPart.LicKey_Language)
                        {
                            // Every entry is prefixed with a line break, and the Trim when writing
                            // removes the leading one; with no matching entries, the section gets
                            // an empty line.
                            strLanguages = strLanguages + Environment.NewLine + licItem.KeyIdent;
                        }
                        else if (licItem.LicPart == LicPart.LicKey_ImExport)
                        {
                            strTools = strTools + Environment.NewLine + licItem.KeyIdent;
                        }
                    }
				}
                sw.WriteLine("[License - Licensed For]");
                if (ValidateLicense.LicenseName == null)
                {
                    sw.WriteLine("DEMO");
                }
                else
                {
                    // The Trim strips CR and LF characters at both ends, so "A;B;" is written as
                    // two lines with no trailing blank line.
                    sw.WriteLine(ValidateLicense.LicenseName.Replace(";", Environment.NewLine).Trim(Environment.NewLine.ToCharArray()));
                }
                sw.WriteLine();
                sw.WriteLine("[License - Languages]");
                sw.WriteLine(strLanguages.Trim(Environment.NewLine.ToCharArray()));
                sw.WriteLine();
                sw.WriteLine("[License - Tools]");
                sw.WriteLine(strTools.Trim(Environment.NewLine.ToCharArray()));
				sw.Flush();
				sw.Close();
                }
                
                
				TEMessageBox.ShowInfo("frmAbout.SaveSuccess", sfd.FileName);
			}
		}
		
		/// <summary>
		/// A new update-check dialog is created on each click, attached to the main window,
		/// localized using its Name as the key, and shown modally above this dialog.
		/// </summary>
		private void btnCheckUpdate_Click(object sender, EventArgs e)
		{
            frmVersionCheck VersionCheckForm = new frmVersionCheck();
            VersionCheckForm.Add(m_mainwindow);
            LanguageTexts.DefaultTexts.LocalizeControls(VersionCheckForm, VersionCheckForm.Name);
            VersionCheckForm.ShowDialog();
		}
		#endregion
		#region Windows Form Designer generated code
		protected override void Dispose( bool disposing )
		{
			if( disposing )
				if (components != null)
					components.Dispose();
			base.Dispose( disposing );
		}
		/// <summary>
		/// btnClose returns DialogResult.Cancel and is both AcceptButton and CancelButton, so
		/// Enter, Esc and the button all close the dialog without a click handler.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof(frmAbout) );
			this.btnClose = new System.Windows.Forms.Button();
			this.btnSaveInfo = new System.Windows.Forms.Button();
			this.btnCheckUpdate = new System.Windows.Forms.Button();
            this.picLogoBig = new System.Windows.Forms.PictureBox();
            this.lblCopyright = new System.Windows.Forms.Label();
            this.lblTelviniaLink = new System.Windows.Forms.LinkLabel();
            this.tabInfo = new System.Windows.Forms.TabControl();
            this.tbpgLicense = new System.Windows.Forms.TabPage();
            this.lbxTools = new System.Windows.Forms.ListBox();
            this.lbxLanguages = new System.Windows.Forms.ListBox();
            this.txtLicense = new System.Windows.Forms.TextBox();
            this.lblSCADATools = new System.Windows.Forms.Label();
            this.lblLanguages = new System.Windows.Forms.Label();
            this.lblLicense = new System.Windows.Forms.Label();
            this.tbpgVersion = new System.Windows.Forms.TabPage();
            this.txtVersions = new System.Windows.Forms.TextBox();
            this.lblSupportMail = new System.Windows.Forms.Label();
            this.lblPrgStyle = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.picLogoBig)).BeginInit();
            this.tabInfo.SuspendLayout();
            this.tbpgLicense.SuspendLayout();
            this.tbpgVersion.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnClose
            // 
            this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnClose.Location = new System.Drawing.Point(380, 437);
			this.btnClose.Name = "btnClose";
			this.btnClose.Size = new System.Drawing.Size(90, 23);
			this.btnClose.TabIndex = 6;
			this.btnClose.Text = "&Close";
			this.btnClose.UseVisualStyleBackColor = true;
			// 
			// btnSaveInfo
			// 
			this.btnSaveInfo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnSaveInfo.Location = new System.Drawing.Point(284, 437);
			this.btnSaveInfo.Name = "btnSaveInfo";
			this.btnSaveInfo.Size = new System.Drawing.Size(90, 23);
			this.btnSaveInfo.TabIndex = 5;
			this.btnSaveInfo.Text = "&Save";
			this.btnSaveInfo.UseVisualStyleBackColor = true;
			this.btnSaveInfo.Click += new System.EventHandler(this.btnSaveInfo_Click);
			// 
			// btnCheckUpdate
			// 
            this.btnCheckUpdate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.btnCheckUpdate.AutoSize = true;
			this.btnCheckUpdate.Location = new System.Drawing.Point(12, 437);
			this.btnCheckUpdate.Name = "btnCheckUpdate";
			this.btnCheckUpdate.Size = new System.Drawing.Size(144, 23);
			this.btnCheckUpdate.TabIndex = 4;
            this.btnCheckUpdate.Text = "Check for &Updates...";
			this.btnCheckUpdate.UseVisualStyleBackColor = true;
            this.btnCheckUpdate.Click += new System.EventHandler(this.btnCheckUpdate_Click);
			// 
			// picLogoBig
			// 
            this.picLogoBig.BackColor = System.Drawing.Color.White;
            this.picLogoBig.Dock = System.Windows.Forms.DockStyle.Top;
			this.picLogoBig.Image = global::Resources.Properties.Resources.ImageTELogo;
			this.picLogoBig.Location = new System.Drawing.Point(0, 0);
			this.picLogoBig.Name = "picLogoBig";
			this.picLogoBig.Size = new System.Drawing.Size(482, 64);
			this.picLogoBig.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.picLogoBig.TabIndex = 3;
			this.picLogoBig.TabStop = false;
			// 
			// lblCopyright
			// 
            this.lblCopyright.Location = new System.Drawing.Point(9, 83);
			this.lblCopyright.Name = "lblCopyright";
			this.lblCopyright.Size = new System.Drawing.Size(461, 44);
			this.lblCopyright.TabIndex = 0;
			this.lblCopyright.Text = "Copyright";
			// 
			// lblTelviniaLink
			// 
			this.lblTelviniaLink.AutoSize = true;
            this.lblTelviniaLink.Location = new System.Drawing.Point(12, 135);
			this.lblTelviniaLink.Name = "lblTelviniaLink";
			this.lblTelviniaLink.Size = new System.Drawing.Size(151, 13);
			this.lblTelviniaLink.TabIndex = 1;
			this.lblTelviniaLink.TabStop = true;
			this.lblTelviniaLink.Text = "http://www.editorvendor.example/te";
			// 
			// tabInfo
			// 
			this.tabInfo.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
			this.tabInfo.Controls.Add(this.tbpgLicense);
			this.tabInfo.Controls.Add(this.tbpgVersion);
			this.tabInfo.Location = new System.Drawing.Point(12, 166);
			this.tabInfo.Name = "tabInfo";
			this.tabInfo.SelectedIndex = 0;
			this.tabInfo.Size = new System.Drawing.Size(458, 265);
			this.tabInfo.TabIndex = 3;
			// 
			// tbpgLicense
			// 
			this.tbpgLicense.Controls.Add(this.lbxTools);
			this.tbpgLicense.Controls.Add(this.lbxLanguages);
			this.tbpgLicense.Controls.Add(this.txtLicense);
			this.tbpgLicense.Controls.Add(this.lblSCADATools);
			this.tbpgLicense.Controls.Add(this.lblLanguages);
			this.tbpgLicense.Controls.Add(this.lblLicense);
			this.tbpgLicense.Location = new System.Drawing.Point(4, 22);
			this.tbpgLicense.Name = "tbpgLicense";
			this.tbpgLicense.Padding = new System.Windows.Forms.Padding(3);
			this.tbpgLicense.Size = new System.Drawing.Size(450, 239);
			this.tbpgLicense.TabIndex = 0;
			this.tbpgLicense.Text = "License";
			this.tbpgLicense.UseVisualStyleBackColor = true;
			// 
			// lbxTools
			// 
			this.lbxTools.BackColor = System.Drawing.SystemColors.Control;
			this.lbxTools.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.lbxTools.FormattingEnabled = true;
			this.lbxTools.Location = new System.Drawing.Point(229, 106);
			this.lbxTools.Name = "lbxTools";
			this.lbxTools.Size = new System.Drawing.Size(215, 119);
			this.lbxTools.TabIndex = 5;
			// 
			// lbxLanguages
			// 
			this.lbxLanguages.BackColor = System.Drawing.SystemColors.Control;
			this.lbxLanguages.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.lbxLanguages.FormattingEnabled = true;
			this.lbxLanguages.Location = new System.Drawing.Point(9, 106);
			this.lbxLanguages.Name = "lbxLanguages";
			this.lbxLanguages.Size = new System.Drawing.Size(215, 119);
			this.lbxLanguages.TabIndex = 3;
			// 
			// txtLicense
			// 
			this.txtLicense.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
						| System.Windows.Forms.AnchorStyles.Right)));
			this.txtLicense.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.txtLicense.Location = new System.Drawing.Point(9, 24);
			this.txtLicense.Multiline = true;
			this.txtLicense.Name = "txtLicense";
			this.txtLicense.ReadOnly = true;
			this.txtLicense.Size = new System.Drawing.Size(435, 63);
			this.txtLicense.TabIndex = 1;
			// 
			// lblSCADATools
			// 
			this.lblSCADATools.AutoSize = true;
			this.lblSCADATools.Location = new System.Drawing.Point(226, 90);
			this.lblSCADATools.Name = "lblSCADATools";
			this.lblSCADATools.Size = new System.Drawing.Size(75, 13);
			this.lblSCADATools.TabIndex = 4;
			this.lblSCADATools.Text = "SCADA Tools:";
			// 
			// lblLanguages
			// 
			this.lblLanguages.AutoSize = true;
			this.lblLanguages.Location = new System.Drawing.Point(6, 90);
			this.lblLanguages.Name = "lblLanguages";
			this.lblLanguages.Size = new System.Drawing.Size(63, 13);
			this.lblLanguages.TabIndex = 2;
			this.lblLanguages.Text = "Languages:";
			// 
			// lblLicense
			// 
			this.lblLicense.AutoSize = true;
			this.lblLicense.Location = new System.Drawing.Point(6, 8);
			this.lblLicense.Name = "lblLicense";
			this.lblLicense.Size = new System.Drawing.Size(62, 13);
			this.lblLicense.TabIndex = 0;
			this.lblLicense.Text = "License for:";
			// 
			// tbpgVersion
			// 
			this.tbpgVersion.Controls.Add(this.txtVersions);
			this.tbpgVersion.Location = new System.Drawing.Point(4, 22);
			this.tbpgVersion.Name = "tbpgVersion";
			this.tbpgVersion.Padding = new System.Windows.Forms.Padding(3);
			this.tbpgVersion.Size = new System.Drawing.Size(450, 239);
			this.tbpgVersion.TabIndex = 1;
			this.tbpgVersion.Text = "Version";
			this.tbpgVersion.UseVisualStyleBackColor = true;
			// 
			// txtVersions
			// 
			this.txtVersions.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
						| System.Windows.Forms.AnchorStyles.Left) 
						| System.Windows.Forms.AnchorStyles.Right)));
			this.txtVersions.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.txtVersions.Location = new System.Drawing.Point(6, 6);
			this.txtVersions.Multiline = true;
			this.txtVersions.Name = "txtVersions";
			this.txtVersions.ReadOnly = true;
			this.txtVersions.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.txtVersions.Size = new System.Drawing.Size(438, 227);
			this.txtVersions.TabIndex = 0;
			// 
			// lblSupportMail
			// 
			this.lblSupportMail.AutoSize = true;
			this.lblSupportMail.Location = new System.Drawing.Point(12, 150);
			this.lblSupportMail.Name = "lblSupportMail";
			this.lblSupportMail.Size = new System.Drawing.Size(142, 13);
			this.lblSupportMail.TabIndex = 2;
			this.lblSupportMail.Text = "Support: te@editorvendor.example";
			// 
			// lblPrgStyle
			// 
			this.lblPrgStyle.Location = new System.Drawing.Point(9, 66);
			this.lblPrgStyle.Name = "lblPrgStyle";
			this.lblPrgStyle.Size = new System.Drawing.Size(461, 17);
			this.lblPrgStyle.TabIndex = 7;
			this.lblPrgStyle.Text = "TELVINIA Trangslation Editor";
			// 
			// frmAbout
			// 
			this.AcceptButton = this.btnClose;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btnClose;
			this.ClientSize = new System.Drawing.Size(482, 472);
			this.Controls.Add(this.lblPrgStyle);
			this.Controls.Add(this.lblSupportMail);
			this.Controls.Add(this.tabInfo);
			this.Controls.Add(this.lblTelviniaLink);
			this.Controls.Add(this.lblCopyright);
			this.Controls.Add(this.picLogoBig);
			this.Controls.Add(this.btnCheckUpdate);
			this.Controls.Add(this.btnSaveInfo);
			this.Controls.Add(this.btnClose);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmAbout";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "About";
			((System.ComponentModel.ISupportInitialize)(this.picLogoBig)).EndInit();
			this.tabInfo.ResumeLayout(false);
			this.tbpgLicense.ResumeLayout(false);
			this.tbpgLicense.PerformLayout();
			this.tbpgVersion.ResumeLayout(false);
			this.tbpgVersion.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}	
}
