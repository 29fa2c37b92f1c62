namespace TranslationEditor3
{
    partial class frmSearch
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            Telvinia.TE.Components.Search.SearchExtraSettings searchExtraSettings1 = new Telvinia.TE.Components.Search.SearchExtraSettings();
            Telvinia.TE.Components.Search.Searchsettings searchsettings1 = new Telvinia.TE.Components.Search.Searchsettings();
            Telvinia.TE.Components.Search.SearchExtraSettings searchExtraSettings2 = new Telvinia.TE.Components.Search.SearchExtraSettings();
            Telvinia.TE.Components.Search.Searchsettings searchsettings2 = new Telvinia.TE.Components.Search.Searchsettings();
            this.tbCContent = new System.Windows.Forms.TabControl();
            this.tbPFind = new System.Windows.Forms.TabPage();
            this.ucSearch = new TranslationEditor3.ucReplace();
            this.tbPReplace = new System.Windows.Forms.TabPage();
            this.ucReplace = new TranslationEditor3.ucReplace();
            this.tbPCodepoints = new System.Windows.Forms.TabPage();
            this.ucSearchCodepage1 = new TranslationEditor3.ucSearchCodepage();
            this.tbCContent.SuspendLayout();
            this.tbPFind.SuspendLayout();
            this.tbPReplace.SuspendLayout();
            this.tbPCodepoints.SuspendLayout();
            this.SuspendLayout();
            // 
            // tbCContent
            // 
            this.tbCContent.Controls.Add(this.tbPFind);
            this.tbCContent.Controls.Add(this.tbPReplace);
            this.tbCContent.Controls.Add(this.tbPCodepoints);
            this.tbCContent.Location = new System.Drawing.Point(0, 0);
            this.tbCContent.Margin = new System.Windows.Forms.Padding(0);
            this.tbCContent.MaximumSize = new System.Drawing.Size(1200, 800);
            this.tbCContent.Name = "tbCContent";
            this.tbCContent.SelectedIndex = 0;
            this.tbCContent.Size = new System.Drawing.Size(985, 353);
            this.tbCContent.TabIndex = 10;
            // 
            // tbPFind
            // 
            this.tbPFind.BackColor = System.Drawing.SystemColors.Control;
            this.tbPFind.Controls.Add(this.ucSearch);
            this.tbPFind.Location = new System.Drawing.Point(4, 22);
            this.tbPFind.Margin = new System.Windows.Forms.Padding(0);
            this.tbPFind.Name = "tbPFind";
            this.tbPFind.Size = new System.Drawing.Size(977, 327);
            this.tbPFind.TabIndex = 0;
            this.tbPFind.Text = "Search";
            // 
            // ucSearch
            // 
            this.ucSearch.AutoSize = true;
            this.ucSearch.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ucSearch.BackColor = System.Drawing.SystemColors.Control;
            this.ucSearch.Collapsed = false;
            this.ucSearch.Invert = false;
            this.ucSearch.Location = new System.Drawing.Point(0, 0);
            this.ucSearch.Margin = new System.Windows.Forms.Padding(0);
            this.ucSearch.Modus = TranslationEditor3.ucReplace.Mode.Search;
            this.ucSearch.Name = "ucSearch";
            this.ucSearch.Opts = searchExtraSettings1;
            this.ucSearch.SearchChanged = false;
            this.ucSearch.SearchType = Telvinia.TE.Components.Search.Searchsettings.SearchTypEnum.Plain;
            this.ucSearch.Settings = searchsettings1;
            this.ucSearch.Size = new System.Drawing.Size(560, 277);
            this.ucSearch.TabIndex = 12;
            // 
            // tbPReplace
            // 
            this.tbPReplace.Controls.Add(this.ucReplace);
            this.tbPReplace.Location = new System.Drawing.Point(4, 22);
            this.tbPReplace.Margin = new System.Windows.Forms.Padding(0);
            this.tbPReplace.Name = "tbPReplace";
            this.tbPReplace.Size = new System.Drawing.Size(977, 327);
            this.tbPReplace.TabIndex = 1;
            this.tbPReplace.Text = "Replace";
            this.tbPReplace.UseVisualStyleBackColor = true;
            // 
            // ucReplace
            // 
            this.ucReplace.AutoSize = true;
            this.ucReplace.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ucReplace.BackColor = System.Drawing.Color.DarkRed;
            this.ucReplace.Collapsed = false;
            this.ucReplace.Invert = false;
            this.ucReplace.Location = new System.Drawing.Point(0, 0);
            this.ucReplace.Margin = new System.Windows.Forms.Padding(0);
            this.ucReplace.Modus = TranslationEditor3.ucReplace.Mode.Replace;
            this.ucReplace.Name = "ucReplace";
            this.ucReplace.Opts = searchExtraSettings2;
            this.ucReplace.SearchChanged = false;
            this.ucReplace.SearchType = Telvinia.TE.Components.Search.Searchsettings.SearchTypEnum.Plain;
            this.ucReplace.Settings = searchsettings2;
            this.ucReplace.Size = new System.Drawing.Size(560, 248);
            this.ucReplace.TabIndex = 1;
            // 
            // tbPCodepoints
            // 
            this.tbPCodepoints.BackColor = System.Drawing.SystemColors.Control;
            this.tbPCodepoints.Controls.Add(this.ucSearchCodepage1);
            this.tbPCodepoints.Location = new System.Drawing.Point(4, 22);
            this.tbPCodepoints.Name = "tbPCodepoints";
            this.tbPCodepoints.Padding = new System.Windows.Forms.Padding(3);
            this.tbPCodepoints.Size = new System.Drawing.Size(977, 327);
            this.tbPCodepoints.TabIndex = 2;
            this.tbPCodepoints.Text = "Codepoints";
            // 
            // ucSearchCodepage1
            // 
            this.ucSearchCodepage1.AutoSize = true;
            this.ucSearchCodepage1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ucSearchCodepage1.Invert = false;
            this.ucSearchCodepage1.Location = new System.Drawing.Point(0, 0);
            this.ucSearchCodepage1.Margin = new System.Windows.Forms.Padding(0);
            this.ucSearchCodepage1.Name = "ucSearchCodepage1";
            this.ucSearchCodepage1.SearchChanged = false;
            this.ucSearchCodepage1.Size = new System.Drawing.Size(560, 256);
            this.ucSearchCodepage1.TabIndex = 10;
            // 
            // frmSearch
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ClientSize = new System.Drawing.Size(1197, 678);
            this.Controls.Add(this.tbCContent);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(1600, 900);
            this.MinimizeBox = false;
            this.Name = "frmSearch";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Text = "Search / Replace";
            this.TopMost = true;
            this.tbCContent.ResumeLayout(false);
            this.tbPFind.ResumeLayout(false);
            this.tbPFind.PerformLayout();
            this.tbPReplace.ResumeLayout(false);
            this.tbPReplace.PerformLayout();
            this.tbPCodepoints.ResumeLayout(false);
            this.tbPCodepoints.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.TabControl tbCContent;
        private System.Windows.Forms.TabPage tbPFind;
        private System.Windows.Forms.TabPage tbPReplace;
        private System.Windows.Forms.TabPage tbPCodepoints;
        private ucReplace ucReplace;
        private ucSearchCodepage ucSearchCodepage1;
        private ucReplace ucSearch;
    }
}
