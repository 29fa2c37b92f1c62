namespace TranslationEditor3
{
    partial class TermEditor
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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.comboBox1 = new System.Windows.Forms.ComboBox();
            this.label5 = new System.Windows.Forms.Label();
            this.txtFilter = new System.Windows.Forms.TextBox();
            this.btnAddTerm = new System.Windows.Forms.Button();
            this.label4 = new System.Windows.Forms.Label();
            this.picSourceTerm = new System.Windows.Forms.PictureBox();
            this.lstSourceTerms = new System.Windows.Forms.ListBox();
            this.lblSourceTerm = new System.Windows.Forms.Label();
            this.picTargetTerm = new System.Windows.Forms.PictureBox();
            this.lstTargetTerms = new System.Windows.Forms.ListBox();
            this.lblTargetTerm = new System.Windows.Forms.Label();
            this.grpTermDetail = new System.Windows.Forms.GroupBox();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnEdit = new System.Windows.Forms.Button();
            this.lblCategory = new System.Windows.Forms.Label();
            this.lblPartOfSpeech = new System.Windows.Forms.Label();
            this.cboCategory = new System.Windows.Forms.ComboBox();
            this.cboPartOfSpeech = new System.Windows.Forms.ComboBox();
            this.cboLanguage = new System.Windows.Forms.ComboBox();
            this.cboType = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.btnDeleteTerm = new System.Windows.Forms.Button();
            this.label6 = new System.Windows.Forms.Label();
            this.chkFilterTerm = new System.Windows.Forms.CheckBox();
            this.chkFilterAbbrev = new System.Windows.Forms.CheckBox();
            this.dgvTerms = new System.Windows.Forms.DataGridView();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.btnDeleteTermSource = new System.Windows.Forms.Button();
            this.btnAddSynonymSource = new System.Windows.Forms.Button();
            this.btnAddSubTermSource = new System.Windows.Forms.Button();
            this.panel3 = new System.Windows.Forms.Panel();
            this.btnDeleteTermTarget = new System.Windows.Forms.Button();
            this.btnAddSynonymTarget = new System.Windows.Forms.Button();
            this.btnAddSubTermTarget = new System.Windows.Forms.Button();
            this.txtTerm = new System.Windows.Forms.TextBox();
            ((System.ComponentModel.ISupportInitialize)(this.picSourceTerm)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picTargetTerm)).BeginInit();
            this.grpTermDetail.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvTerms)).BeginInit();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.panel3.SuspendLayout();
            this.SuspendLayout();
            // 
            // comboBox1
            // 
            this.comboBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.comboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox1.FormattingEnabled = true;
            this.comboBox1.Location = new System.Drawing.Point(79, 29);
            this.comboBox1.Name = "comboBox1";
            this.comboBox1.Size = new System.Drawing.Size(270, 21);
            this.comboBox1.TabIndex = 5;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(3, 32);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(52, 13);
            this.label5.TabIndex = 4;
            this.label5.Text = "Kategorie";
            // 
            // txtFilter
            // 
            this.txtFilter.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtFilter.Location = new System.Drawing.Point(79, 3);
            this.txtFilter.Name = "txtFilter";
            this.txtFilter.Size = new System.Drawing.Size(270, 20);
            this.txtFilter.TabIndex = 3;
            this.txtFilter.TextChanged += new System.EventHandler(this.HandleTextChanged_txtFilter);
            // 
            // btnAddTerm
            // 
            this.btnAddTerm.AutoSize = true;
            this.btnAddTerm.Location = new System.Drawing.Point(6, 77);
            this.btnAddTerm.Name = "btnAddTerm";
            this.btnAddTerm.Size = new System.Drawing.Size(123, 23);
            this.btnAddTerm.TabIndex = 7;
            this.btnAddTerm.Text = "Neuer Term";
            this.btnAddTerm.UseVisualStyleBackColor = true;
            this.btnAddTerm.Click += new System.EventHandler(this.HandleClick_btnNewTerm);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(3, 6);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(29, 13);
            this.label4.TabIndex = 1;
            this.label4.Text = "Filter";
            // 
            // picSourceTerm
            // 
            this.picSourceTerm.Image = global::Resources.Properties.Resources.ImageFlag_de;
            this.picSourceTerm.Location = new System.Drawing.Point(3, 6);
            this.picSourceTerm.Name = "picSourceTerm";
            this.picSourceTerm.Size = new System.Drawing.Size(17, 12);
            this.picSourceTerm.TabIndex = 2;
            this.picSourceTerm.TabStop = false;
            // 
            // lstSourceTerms
            // 
            this.lstSourceTerms.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lstSourceTerms.FormattingEnabled = true;
            this.lstSourceTerms.IntegralHeight = false;
            this.lstSourceTerms.Location = new System.Drawing.Point(0, 24);
            this.lstSourceTerms.Name = "lstSourceTerms";
            this.lstSourceTerms.Size = new System.Drawing.Size(258, 401);
            this.lstSourceTerms.TabIndex = 0;
            // 
            // lblSourceTerm
            // 
            this.lblSourceTerm.AutoSize = true;
            this.lblSourceTerm.Location = new System.Drawing.Point(28, 6);
            this.lblSourceTerm.Name = "lblSourceTerm";
            this.lblSourceTerm.Size = new System.Drawing.Size(35, 13);
            this.lblSourceTerm.TabIndex = 1;
            this.lblSourceTerm.Text = "label6";
            // 
            // picTargetTerm
            // 
            this.picTargetTerm.Image = global::Resources.Properties.Resources.ImageFlag_de;
            this.picTargetTerm.Location = new System.Drawing.Point(3, 6);
            this.picTargetTerm.Name = "picTargetTerm";
            this.picTargetTerm.Size = new System.Drawing.Size(17, 12);
            this.picTargetTerm.TabIndex = 4;
            this.picTargetTerm.TabStop = false;
            // 
            // lstTargetTerms
            // 
            this.lstTargetTerms.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lstTargetTerms.FormattingEnabled = true;
            this.lstTargetTerms.IntegralHeight = false;
            this.lstTargetTerms.Location = new System.Drawing.Point(0, 25);
            this.lstTargetTerms.Name = "lstTargetTerms";
            this.lstTargetTerms.Size = new System.Drawing.Size(258, 400);
            this.lstTargetTerms.TabIndex = 0;
            // 
            // lblTargetTerm
            // 
            this.lblTargetTerm.AutoSize = true;
            this.lblTargetTerm.Location = new System.Drawing.Point(28, 6);
            this.lblTargetTerm.Name = "lblTargetTerm";
            this.lblTargetTerm.Size = new System.Drawing.Size(35, 13);
            this.lblTargetTerm.TabIndex = 3;
            this.lblTargetTerm.Text = "label7";
            // 
            // grpTermDetail
            // 
            this.grpTermDetail.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.grpTermDetail.Controls.Add(this.txtTerm);
            this.grpTermDetail.Controls.Add(this.btnCancel);
            this.grpTermDetail.Controls.Add(this.btnEdit);
            this.grpTermDetail.Controls.Add(this.lblCategory);
            this.grpTermDetail.Controls.Add(this.lblPartOfSpeech);
            this.grpTermDetail.Controls.Add(this.cboCategory);
            this.grpTermDetail.Controls.Add(this.cboPartOfSpeech);
            this.grpTermDetail.Controls.Add(this.cboLanguage);
            this.grpTermDetail.Controls.Add(this.cboType);
            this.grpTermDetail.Controls.Add(this.label3);
            this.grpTermDetail.Controls.Add(this.label2);
            this.grpTermDetail.Controls.Add(this.label1);
            this.grpTermDetail.Location = new System.Drawing.Point(361, 479);
            this.grpTermDetail.Name = "grpTermDetail";
            this.grpTermDetail.Size = new System.Drawing.Size(522, 180);
            this.grpTermDetail.TabIndex = 8;
            this.grpTermDetail.TabStop = false;
            this.grpTermDetail.Text = "Termdaten";
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(200, 150);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(108, 23);
            this.btnCancel.TabIndex = 11;
            this.btnCancel.Text = "Verwerfen";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.HandleClick_btnCancel);
            // 
            // btnEdit
            // 
            this.btnEdit.Location = new System.Drawing.Point(86, 150);
            this.btnEdit.Name = "btnEdit";
            this.btnEdit.Size = new System.Drawing.Size(108, 23);
            this.btnEdit.TabIndex = 10;
            this.btnEdit.Text = "Speichern";
            this.btnEdit.UseVisualStyleBackColor = true;
            this.btnEdit.Click += new System.EventHandler(this.HandleClick_btnEdit);
            // 
            // lblCategory
            // 
            this.lblCategory.AutoSize = true;
            this.lblCategory.Location = new System.Drawing.Point(14, 99);
            this.lblCategory.Name = "lblCategory";
            this.lblCategory.Size = new System.Drawing.Size(52, 13);
            this.lblCategory.TabIndex = 9;
            this.lblCategory.Text = "Kategorie";
            // 
            // lblPartOfSpeech
            // 
            this.lblPartOfSpeech.AutoSize = true;
            this.lblPartOfSpeech.Location = new System.Drawing.Point(14, 126);
            this.lblPartOfSpeech.Name = "lblPartOfSpeech";
            this.lblPartOfSpeech.Size = new System.Drawing.Size(60, 13);
            this.lblPartOfSpeech.TabIndex = 8;
            this.lblPartOfSpeech.Text = "Wortklasse";
            // 
            // cboCategory
            // 
            this.cboCategory.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cboCategory.FormattingEnabled = true;
            this.cboCategory.Location = new System.Drawing.Point(86, 96);
            this.cboCategory.Name = "cboCategory";
            this.cboCategory.Size = new System.Drawing.Size(411, 21);
            this.cboCategory.TabIndex = 7;
            this.cboCategory.SelectedIndexChanged += new System.EventHandler(this.HandleSelectedIndexChanged_cboCategory);
            // 
            // cboPartOfSpeech
            // 
            this.cboPartOfSpeech.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cboPartOfSpeech.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboPartOfSpeech.FormattingEnabled = true;
            this.cboPartOfSpeech.Location = new System.Drawing.Point(86, 123);
            this.cboPartOfSpeech.Name = "cboPartOfSpeech";
            this.cboPartOfSpeech.Size = new System.Drawing.Size(411, 21);
            this.cboPartOfSpeech.TabIndex = 6;
            this.cboPartOfSpeech.SelectedIndexChanged += new System.EventHandler(this.HandleSelectedIndexChanged_cboPartOfSpeech);
            // 
            // cboLanguage
            // 
            this.cboLanguage.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cboLanguage.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboLanguage.FormattingEnabled = true;
            this.cboLanguage.Location = new System.Drawing.Point(86, 69);
            this.cboLanguage.Name = "cboLanguage";
            this.cboLanguage.Size = new System.Drawing.Size(411, 21);
            this.cboLanguage.TabIndex = 4;
            this.cboLanguage.SelectedIndexChanged += new System.EventHandler(this.HandleSelectedIndexChanged_cboLanguage);
            // 
            // cboType
            // 
            this.cboType.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cboType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboType.FormattingEnabled = true;
            this.cboType.Location = new System.Drawing.Point(86, 16);
            this.cboType.Name = "cboType";
            this.cboType.Size = new System.Drawing.Size(411, 21);
            this.cboType.TabIndex = 3;
            this.cboType.SelectedIndexChanged += new System.EventHandler(this.HandleSelectedIndexChanged_cboType);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(14, 72);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(47, 13);
            this.label3.TabIndex = 2;
            this.label3.Text = "Sprache";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(14, 46);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(28, 13);
            this.label2.TabIndex = 1;
            this.label2.Text = "Text";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(14, 19);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(45, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Termtyp";
            // 
            // btnDeleteTerm
            // 
            this.btnDeleteTerm.AutoSize = true;
            this.btnDeleteTerm.Location = new System.Drawing.Point(135, 77);
            this.btnDeleteTerm.Name = "btnDeleteTerm";
            this.btnDeleteTerm.Size = new System.Drawing.Size(123, 23);
            this.btnDeleteTerm.TabIndex = 6;
            this.btnDeleteTerm.Text = "Term löschen";
            this.btnDeleteTerm.UseVisualStyleBackColor = true;
            this.btnDeleteTerm.Click += new System.EventHandler(this.HandleClick_btnDeleteTerm);
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(3, 57);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(25, 13);
            this.label6.TabIndex = 8;
            this.label6.Text = "Typ";
            // 
            // chkFilterTerm
            // 
            this.chkFilterTerm.AutoSize = true;
            this.chkFilterTerm.Checked = true;
            this.chkFilterTerm.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkFilterTerm.Location = new System.Drawing.Point(79, 56);
            this.chkFilterTerm.Name = "chkFilterTerm";
            this.chkFilterTerm.Size = new System.Drawing.Size(50, 17);
            this.chkFilterTerm.TabIndex = 9;
            this.chkFilterTerm.Text = "Term";
            this.chkFilterTerm.UseVisualStyleBackColor = true;
            this.chkFilterTerm.CheckedChanged += new System.EventHandler(this.HandleCheckedChanged_chkFilterTerm);
            // 
            // chkFilterAbbrev
            // 
            this.chkFilterAbbrev.AutoSize = true;
            this.chkFilterAbbrev.Checked = true;
            this.chkFilterAbbrev.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkFilterAbbrev.Location = new System.Drawing.Point(164, 56);
            this.chkFilterAbbrev.Name = "chkFilterAbbrev";
            this.chkFilterAbbrev.Size = new System.Drawing.Size(77, 17);
            this.chkFilterAbbrev.TabIndex = 10;
            this.chkFilterAbbrev.Text = "Abkürzung";
            this.chkFilterAbbrev.UseVisualStyleBackColor = true;
            this.chkFilterAbbrev.CheckedChanged += new System.EventHandler(this.HandleCheckedChanged_chkFilterAbbrev);
            // 
            // dgvTerms
            // 
            this.dgvTerms.AllowUserToAddRows = false;
            this.dgvTerms.AllowUserToDeleteRows = false;
            this.dgvTerms.AllowUserToResizeColumns = false;
            this.dgvTerms.AllowUserToResizeRows = false;
            this.dgvTerms.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dgvTerms.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvTerms.Location = new System.Drawing.Point(3, 106);
            this.dgvTerms.Name = "dgvTerms";
            this.dgvTerms.ReadOnly = true;
            this.dgvTerms.RowHeadersVisible = false;
            this.dgvTerms.Size = new System.Drawing.Size(346, 550);
            this.dgvTerms.TabIndex = 11;
            this.dgvTerms.VirtualMode = true;
            // 
            // panel1
            // 
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel1.Controls.Add(this.dgvTerms);
            this.panel1.Controls.Add(this.chkFilterTerm);
            this.panel1.Controls.Add(this.label6);
            this.panel1.Controls.Add(this.chkFilterAbbrev);
            this.panel1.Controls.Add(this.comboBox1);
            this.panel1.Controls.Add(this.btnDeleteTerm);
            this.panel1.Controls.Add(this.label4);
            this.panel1.Controls.Add(this.txtFilter);
            this.panel1.Controls.Add(this.btnAddTerm);
            this.panel1.Controls.Add(this.label5);
            this.panel1.Location = new System.Drawing.Point(3, 3);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(352, 659);
            this.panel1.TabIndex = 11;
            // 
            // panel2
            // 
            this.panel2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel2.Controls.Add(this.btnDeleteTermSource);
            this.panel2.Controls.Add(this.lstSourceTerms);
            this.panel2.Controls.Add(this.btnAddSynonymSource);
            this.panel2.Controls.Add(this.btnAddSubTermSource);
            this.panel2.Controls.Add(this.lblSourceTerm);
            this.panel2.Controls.Add(this.picSourceTerm);
            this.panel2.Location = new System.Drawing.Point(361, 3);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(258, 470);
            this.panel2.TabIndex = 12;
            // 
            // btnDeleteTermSource
            // 
            this.btnDeleteTermSource.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnDeleteTermSource.AutoSize = true;
            this.btnDeleteTermSource.Location = new System.Drawing.Point(175, 431);
            this.btnDeleteTermSource.Name = "btnDeleteTermSource";
            this.btnDeleteTermSource.Size = new System.Drawing.Size(80, 36);
            this.btnDeleteTermSource.TabIndex = 15;
            this.btnDeleteTermSource.Text = "Eintrag\r\nlöschen";
            this.btnDeleteTermSource.UseVisualStyleBackColor = true;
            this.btnDeleteTermSource.Click += new System.EventHandler(this.HandleClick_btnDeleteTermSource);
            // 
            // btnAddSynonymSource
            // 
            this.btnAddSynonymSource.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnAddSynonymSource.AutoSize = true;
            this.btnAddSynonymSource.Location = new System.Drawing.Point(3, 431);
            this.btnAddSynonymSource.Name = "btnAddSynonymSource";
            this.btnAddSynonymSource.Size = new System.Drawing.Size(80, 36);
            this.btnAddSynonymSource.TabIndex = 14;
            this.btnAddSynonymSource.Text = "Synonym\r\nhinzufügen";
            this.btnAddSynonymSource.UseVisualStyleBackColor = true;
            this.btnAddSynonymSource.Click += new System.EventHandler(this.HandleClick_btnAddSynonymSource);
            // 
            // btnAddSubTermSource
            // 
            this.btnAddSubTermSource.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnAddSubTermSource.AutoSize = true;
            this.btnAddSubTermSource.Location = new System.Drawing.Point(89, 431);
            this.btnAddSubTermSource.Name = "btnAddSubTermSource";
            this.btnAddSubTermSource.Size = new System.Drawing.Size(80, 36);
            this.btnAddSubTermSource.TabIndex = 13;
            this.btnAddSubTermSource.Text = "Zusatzinfo\r\nhinzufügen";
            this.btnAddSubTermSource.UseVisualStyleBackColor = true;
            this.btnAddSubTermSource.Click += new System.EventHandler(this.HandleClick_btnAddSubTermSource);
            // 
            // panel3
            // 
            this.panel3.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel3.Controls.Add(this.btnDeleteTermTarget);
            this.panel3.Controls.Add(this.btnAddSynonymTarget);
            this.panel3.Controls.Add(this.btnAddSubTermTarget);
            this.panel3.Controls.Add(this.picTargetTerm);
            this.panel3.Controls.Add(this.lstTargetTerms);
            this.panel3.Controls.Add(this.lblTargetTerm);
            this.panel3.Location = new System.Drawing.Point(625, 3);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(258, 470);
            this.panel3.TabIndex = 13;
            // 
            // btnDeleteTermTarget
            // 
            this.btnDeleteTermTarget.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnDeleteTermTarget.AutoSize = true;
            this.btnDeleteTermTarget.Location = new System.Drawing.Point(175, 431);
            this.btnDeleteTermTarget.Name = "btnDeleteTermTarget";
            this.btnDeleteTermTarget.Size = new System.Drawing.Size(80, 36);
            this.btnDeleteTermTarget.TabIndex = 12;
            this.btnDeleteTermTarget.Text = "Eintrag\r\nlöschen";
            this.btnDeleteTermTarget.UseVisualStyleBackColor = true;
            this.btnDeleteTermTarget.Click += new System.EventHandler(this.HandleClick_btnDeleteTermTarget);
            // 
            // btnAddSynonymTarget
            // 
            this.btnAddSynonymTarget.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnAddSynonymTarget.AutoSize = true;
            this.btnAddSynonymTarget.Location = new System.Drawing.Point(3, 431);
            this.btnAddSynonymTarget.Name = "btnAddSynonymTarget";
            this.btnAddSynonymTarget.Size = new System.Drawing.Size(80, 36);
            this.btnAddSynonymTarget.TabIndex = 11;
            this.btnAddSynonymTarget.Text = "Übersetzung\r\nhinzufügen";
            this.btnAddSynonymTarget.UseVisualStyleBackColor = true;
            this.btnAddSynonymTarget.Click += new System.EventHandler(this.HandleClick_btnAddSynonymTarget);
            // 
            // btnAddSubTermTarget
            // 
            this.btnAddSubTermTarget.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnAddSubTermTarget.AutoSize = true;
            this.btnAddSubTermTarget.Location = new System.Drawing.Point(89, 431);
            this.btnAddSubTermTarget.Name = "btnAddSubTermTarget";
            this.btnAddSubTermTarget.Size = new System.Drawing.Size(80, 36);
            this.btnAddSubTermTarget.TabIndex = 10;
            this.btnAddSubTermTarget.Text = "Zusatzinfo\r\nhinzufügen";
            this.btnAddSubTermTarget.UseVisualStyleBackColor = true;
            this.btnAddSubTermTarget.Click += new System.EventHandler(this.HandleClick_btnAddSubTermTarget);
            // 
            // txtTerm
            // 
            this.txtTerm.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtTerm.Location = new System.Drawing.Point(86, 43);
            this.txtTerm.Name = "txtTerm";
            this.txtTerm.Size = new System.Drawing.Size(411, 20);
            this.txtTerm.TabIndex = 12;
            // 
            // TermEditor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.grpTermDetail);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel3);
            this.Controls.Add(this.panel1);
            this.Name = "TermEditor";
            this.Size = new System.Drawing.Size(883, 665);
            ((System.ComponentModel.ISupportInitialize)(this.picSourceTerm)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picTargetTerm)).EndInit();
            this.grpTermDetail.ResumeLayout(false);
            this.grpTermDetail.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvTerms)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ListBox lstSourceTerms;
        private System.Windows.Forms.Button btnAddTerm;
        private System.Windows.Forms.Button btnDeleteTerm;
        private System.Windows.Forms.ListBox lstTargetTerms;
        private System.Windows.Forms.GroupBox grpTermDetail;
        private System.Windows.Forms.Label lblCategory;
        private System.Windows.Forms.Label lblPartOfSpeech;
        private System.Windows.Forms.ComboBox cboCategory;
        private System.Windows.Forms.ComboBox cboPartOfSpeech;
        private System.Windows.Forms.ComboBox cboLanguage;
        private System.Windows.Forms.ComboBox cboType;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnEdit;
        private System.Windows.Forms.PictureBox picSourceTerm;
        private System.Windows.Forms.Label lblSourceTerm;
        private System.Windows.Forms.PictureBox picTargetTerm;
        private System.Windows.Forms.Label lblTargetTerm;
        private System.Windows.Forms.ComboBox comboBox1;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TextBox txtFilter;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.CheckBox chkFilterTerm;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.CheckBox chkFilterAbbrev;
        private System.Windows.Forms.DataGridView dgvTerms;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Button btnAddSynonymTarget;
        private System.Windows.Forms.Button btnAddSubTermTarget;
        private System.Windows.Forms.Button btnDeleteTermSource;
        private System.Windows.Forms.Button btnAddSynonymSource;
        private System.Windows.Forms.Button btnAddSubTermSource;
        private System.Windows.Forms.Button btnDeleteTermTarget;
        private System.Windows.Forms.TextBox txtTerm;
    }
}
