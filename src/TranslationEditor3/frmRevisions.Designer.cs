namespace TranslationEditor3
{
	partial class frmRevisions
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.btnOK = new System.Windows.Forms.Button();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.graphRevisions = new Telvinia.Drawing.RevisionGraph.GraphControl();
			this.btnSwitchToRevision = new System.Windows.Forms.Button();
			this.btnCompareRevisions = new System.Windows.Forms.Button();
			this.btnDeleteRevision = new System.Windows.Forms.Button();
			this.btnCreateRevision = new System.Windows.Forms.Button();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// btnOK
			// 
			this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(591, 485);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(90, 23);
			this.btnOK.TabIndex = 3;
			this.btnOK.Text = "&OK";
			this.btnOK.UseVisualStyleBackColor = true;
			// 
			// groupBox1
			// 
			this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox1.Controls.Add(this.groupBox2);
			this.groupBox1.Controls.Add(this.graphRevisions);
			this.groupBox1.Controls.Add(this.btnSwitchToRevision);
			this.groupBox1.Controls.Add(this.btnCompareRevisions);
			this.groupBox1.Controls.Add(this.btnDeleteRevision);
			this.groupBox1.Controls.Add(this.btnCreateRevision);
			this.groupBox1.Location = new System.Drawing.Point(12, 12);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(669, 467);
			this.groupBox1.TabIndex = 5;
			this.groupBox1.TabStop = false;
			// 
			// groupBox2
			// 
			this.groupBox2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox2.Location = new System.Drawing.Point(542, 9);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(2, 452);
			this.groupBox2.TabIndex = 7;
			this.groupBox2.TabStop = false;
			// 
			// graphRevisions
			// 
			this.graphRevisions.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.graphRevisions.AutoScroll = true;
			this.graphRevisions.Location = new System.Drawing.Point(6, 19);
			this.graphRevisions.Name = "graphRevisions";
			this.graphRevisions.SelectedRevision = null;
			this.graphRevisions.ShowGrid = true;
			this.graphRevisions.Size = new System.Drawing.Size(530, 442);
			this.graphRevisions.TabIndex = 6;
			this.graphRevisions.Text = "graphControl1";
			// 
			// btnSwitchToRevision
			// 
			this.btnSwitchToRevision.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnSwitchToRevision.Location = new System.Drawing.Point(550, 101);
			this.btnSwitchToRevision.Name = "btnSwitchToRevision";
			this.btnSwitchToRevision.Size = new System.Drawing.Size(113, 35);
			this.btnSwitchToRevision.TabIndex = 5;
			this.btnSwitchToRevision.Text = "&Switch to revision";
			this.btnSwitchToRevision.UseVisualStyleBackColor = true;
			this.btnSwitchToRevision.Click += new System.EventHandler(this.btnSwitchToRevision_Click);
			// 
			// btnCompareRevisions
			// 
			this.btnCompareRevisions.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCompareRevisions.Location = new System.Drawing.Point(550, 60);
			this.btnCompareRevisions.Name = "btnCompareRevisions";
			this.btnCompareRevisions.Size = new System.Drawing.Size(113, 35);
			this.btnCompareRevisions.TabIndex = 3;
			this.btnCompareRevisions.Text = "Com&pare revisions";
			this.btnCompareRevisions.UseVisualStyleBackColor = true;
			this.btnCompareRevisions.Click += new System.EventHandler(this.btnCompareRevisions_Click);
			// 
			// btnDeleteRevision
			// 
			this.btnDeleteRevision.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnDeleteRevision.Location = new System.Drawing.Point(550, 142);
			this.btnDeleteRevision.Name = "btnDeleteRevision";
			this.btnDeleteRevision.Size = new System.Drawing.Size(113, 35);
			this.btnDeleteRevision.TabIndex = 2;
			this.btnDeleteRevision.Text = "&Delete revision";
			this.btnDeleteRevision.UseVisualStyleBackColor = true;
			this.btnDeleteRevision.Click += new System.EventHandler(this.btnDeleteRevision_Click);
			// 
			// btnCreateRevision
			// 
			this.btnCreateRevision.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCreateRevision.Location = new System.Drawing.Point(550, 19);
			this.btnCreateRevision.Name = "btnCreateRevision";
			this.btnCreateRevision.Size = new System.Drawing.Size(113, 35);
			this.btnCreateRevision.TabIndex = 1;
			this.btnCreateRevision.Text = "&Create revision";
			this.btnCreateRevision.UseVisualStyleBackColor = true;
			this.btnCreateRevision.Click += new System.EventHandler(this.btnCreateRevision_Click);
			// 
			// frmRevisions
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(693, 520);
			this.ControlBox = false;
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.btnOK);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmRevisions";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Revisions";
			this.groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);

		}

        #endregion

        private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Button btnCompareRevisions;
		private System.Windows.Forms.Button btnDeleteRevision;
		private System.Windows.Forms.Button btnCreateRevision;
		private System.Windows.Forms.Button btnSwitchToRevision;
		private Telvinia.Drawing.RevisionGraph.GraphControl graphRevisions;
        private System.Windows.Forms.GroupBox groupBox2;
    }
}
