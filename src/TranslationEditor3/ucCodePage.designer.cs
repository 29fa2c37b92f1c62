namespace TranslationEditor3
{
  public partial class ucCodePage
  {
    /// <summary> 
    /// Erforderliche Designervariable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary> 
    /// Verwendete Ressourcen bereinigen.
    /// </summary>
    /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
    protected override void Dispose( bool disposing )
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.btnLeftToRight = new System.Windows.Forms.Button();
      this.btnRightToLeft = new System.Windows.Forms.Button();
      this.lbLeft = new System.Windows.Forms.ListBox();
      this.lbRight = new System.Windows.Forms.ListBox();
      this.tableLayoutPanel_B = new System.Windows.Forms.TableLayoutPanel();
      this.tableLayoutPanel_A = new System.Windows.Forms.TableLayoutPanel();
      this.tableLayoutPanel_B.SuspendLayout();
      this.tableLayoutPanel_A.SuspendLayout();
      this.SuspendLayout();
      // 
      // btnLeftToRight
      // 
      this.btnLeftToRight.Location = new System.Drawing.Point(19, 65);
      this.btnLeftToRight.Name = "btnLeftToRight";
      this.btnLeftToRight.Size = new System.Drawing.Size(75, 23);
      this.btnLeftToRight.TabIndex = 2;
      this.btnLeftToRight.Text = ">>";
      this.btnLeftToRight.UseVisualStyleBackColor = true;
      this.btnLeftToRight.Click += new System.EventHandler(this.btnLeftToRight_Click);
      // 
      // btnRightToLeft
      // 
      this.btnRightToLeft.Location = new System.Drawing.Point(19, 94);
      this.btnRightToLeft.Name = "btnRightToLeft";
      this.btnRightToLeft.Size = new System.Drawing.Size(75, 23);
      this.btnRightToLeft.TabIndex = 3;
      this.btnRightToLeft.Text = "<<";
      this.btnRightToLeft.UseVisualStyleBackColor = true;
      this.btnRightToLeft.Click += new System.EventHandler(this.btnRightToLeft_Click);
      // 
      // lbLeft
      // 
      this.lbLeft.Dock = System.Windows.Forms.DockStyle.Fill;
      this.lbLeft.FormattingEnabled = true;
      this.lbLeft.Location = new System.Drawing.Point(3, 3);
      this.lbLeft.Name = "lbLeft";
      this.lbLeft.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
      this.lbLeft.Size = new System.Drawing.Size(190, 186);
      this.lbLeft.TabIndex = 1;
      this.lbLeft.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.lbLeft_MouseDoubleClick);
      // 
      // lbRight
      // 
      this.lbRight.Dock = System.Windows.Forms.DockStyle.Fill;
      this.lbRight.FormattingEnabled = true;
      this.lbRight.Location = new System.Drawing.Point(319, 3);
      this.lbRight.Name = "lbRight";
      this.lbRight.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
      this.lbRight.Size = new System.Drawing.Size(190, 186);
      this.lbRight.TabIndex = 4;
      this.lbRight.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.lbRight_MouseDoubleClick);
      // 
      // tableLayoutPanel_B
      // 
      this.tableLayoutPanel_B.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom;
      this.tableLayoutPanel_B.BackColor = System.Drawing.SystemColors.Control;
      this.tableLayoutPanel_B.ColumnCount = 3;
      this.tableLayoutPanel_B.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
      this.tableLayoutPanel_B.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 81F));
      this.tableLayoutPanel_B.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
      this.tableLayoutPanel_B.Controls.Add(this.btnRightToLeft, 1, 2);
      this.tableLayoutPanel_B.Controls.Add(this.btnLeftToRight, 1, 1);
      this.tableLayoutPanel_B.Location = new System.Drawing.Point(199, 3);
      this.tableLayoutPanel_B.Name = "tableLayoutPanel_B";
      this.tableLayoutPanel_B.RowCount = 4;
      this.tableLayoutPanel_B.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
      this.tableLayoutPanel_B.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 29F));
      this.tableLayoutPanel_B.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 32F));
      this.tableLayoutPanel_B.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
      this.tableLayoutPanel_B.Size = new System.Drawing.Size(114, 186);
      this.tableLayoutPanel_B.TabIndex = 6;
      // 
      // tableLayoutPanel_A
      // 
      this.tableLayoutPanel_A.ColumnCount = 3;
      this.tableLayoutPanel_A.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
      this.tableLayoutPanel_A.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 120F));
      this.tableLayoutPanel_A.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
      this.tableLayoutPanel_A.Controls.Add(this.tableLayoutPanel_B, 1, 0);
      this.tableLayoutPanel_A.Controls.Add(this.lbRight, 2, 0);
      this.tableLayoutPanel_A.Controls.Add(this.lbLeft, 0, 0);
      this.tableLayoutPanel_A.Dock = System.Windows.Forms.DockStyle.Fill;
      this.tableLayoutPanel_A.Location = new System.Drawing.Point(0, 0);
      this.tableLayoutPanel_A.Margin = new System.Windows.Forms.Padding(0);
      this.tableLayoutPanel_A.Name = "tableLayoutPanel_A";
      this.tableLayoutPanel_A.RowCount = 1;
      this.tableLayoutPanel_A.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
      this.tableLayoutPanel_A.Size = new System.Drawing.Size(560, 192);
      this.tableLayoutPanel_A.TabIndex = 7;
      // 
      // ucCodePage
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.BackColor = System.Drawing.SystemColors.Control;
      this.Controls.Add(this.tableLayoutPanel_A);
      this.Margin = new System.Windows.Forms.Padding(0);
      this.Name = "ucCodePage";
      this.Size = new System.Drawing.Size(560, 192);
      this.tableLayoutPanel_B.ResumeLayout(false);
      this.tableLayoutPanel_A.ResumeLayout(false);
      this.ResumeLayout(false);

    }

    private System.Windows.Forms.Button btnLeftToRight;
    private System.Windows.Forms.Button btnRightToLeft;
    private System.Windows.Forms.ListBox lbLeft;
    private System.Windows.Forms.ListBox lbRight;
    private System.Windows.Forms.TableLayoutPanel tableLayoutPanel_B;
    private System.Windows.Forms.TableLayoutPanel tableLayoutPanel_A;
  }
}
