/*
 * Asks for two terminology export options: whether to export only the entries in use and whether
 * to drop entries with an empty target language. The host reads them through RemoveEmpty and
 * ProjektOnly. OK and Cancel carry DialogResult values, so a modal form hosting the control closes
 * with that result. CancelButton hands out the cancel button so the host can register it as its
 * own cancel button.
 */
using System.Windows.Forms;

namespace TranslationEditor3
{
	/// <summary>
	/// Steuerelement zur Abfrage von Exportoptionen
	/// </summary>
	public class ucExportTerm : System.Windows.Forms.UserControl
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.CheckBox cbRemEmpty;
		private System.Windows.Forms.CheckBox cbProjOnly;
		private System.Windows.Forms.Button btnOk;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.GroupBox gpOpts;

		/// <summary>
		/// Hauptfunktion
		/// </summary>
		public ucExportTerm()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary>
		/// Liefert, ob die leeren Eintraege entfernt werden sollen
		/// </summary>
		public bool RemoveEmpty
		{
			get
			{
				return cbRemEmpty.Checked;
			}
		}

		/// <summary>
		/// Liefert, ob nur die verwendeten Eintraege exportiert werden sollen
		/// </summary>
		public bool ProjektOnly
		{
			get
			{
				// Starts as true, because the designer creates cbProjOnly already checked.
				return cbProjOnly.Checked;
			}
		}

		/// <summary>
		/// Liefert den Cancel-Button
		/// </summary>
		public Button CancelButton
		{
			get
			{
				return btnCancel;
			}
		}

		#region Vom Komponenten-Designer generierter Code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
				components.Dispose();
			base.Dispose( disposing );
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.cbRemEmpty = new System.Windows.Forms.CheckBox();
			this.cbProjOnly = new System.Windows.Forms.CheckBox();
			this.btnOk = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.gpOpts = new System.Windows.Forms.GroupBox();
			this.gpOpts.SuspendLayout();
			this.SuspendLayout();
			// 
			// cbRemEmpty
			// 
			this.cbRemEmpty.AutoSize = true;
			this.cbRemEmpty.Location = new System.Drawing.Point(6, 38);
			this.cbRemEmpty.Name = "cbRemEmpty";
			this.cbRemEmpty.Size = new System.Drawing.Size(222, 17);
			this.cbRemEmpty.TabIndex = 0;
			this.cbRemEmpty.Text = "Eintraege entfernen mit leerer Zielsprache";
			this.cbRemEmpty.UseVisualStyleBackColor = true;
			// 
			// cbProjOnly
			// 
			this.cbProjOnly.AutoSize = true;
			this.cbProjOnly.Checked = true;
			this.cbProjOnly.CheckState = System.Windows.Forms.CheckState.Checked;
			this.cbProjOnly.Location = new System.Drawing.Point(6, 19);
			this.cbProjOnly.Name = "cbProjOnly";
			this.cbProjOnly.Size = new System.Drawing.Size(130, 17);
			this.cbProjOnly.TabIndex = 1;
			this.cbProjOnly.Text = "nur verwendete Texte";
			this.cbProjOnly.UseVisualStyleBackColor = true;
			// 
			// btnOk
			// 
			this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOk.Location = new System.Drawing.Point(165, 94);
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = new System.Drawing.Size(90, 23);
			this.btnOk.TabIndex = 2;
			this.btnOk.Text = "OK";
			this.btnOk.UseVisualStyleBackColor = true;
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(261, 94);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(90, 23);
			this.btnCancel.TabIndex = 4;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			// 
			// gpOpts
			// 
			this.gpOpts.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.gpOpts.Controls.Add(this.cbRemEmpty);
			this.gpOpts.Controls.Add(this.cbProjOnly);
			this.gpOpts.Location = new System.Drawing.Point(10, 10);
			this.gpOpts.Name = "gpOpts";
			this.gpOpts.Size = new System.Drawing.Size(341, 61);
			this.gpOpts.TabIndex = 5;
			this.gpOpts.TabStop = false;
			this.gpOpts.Text = "Optionen";
			// 
			// ucExportTerm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.gpOpts);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOk);
			this.Name = "ucExportTerm";
			this.Size = new System.Drawing.Size(373, 130);
			this.gpOpts.ResumeLayout(false);
			this.gpOpts.PerformLayout();
			this.ResumeLayout(false);
		}
		#endregion
	}
}
