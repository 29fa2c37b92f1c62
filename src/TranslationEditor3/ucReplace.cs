/*
 * Implements a find-and-replace panel as a user control that a host drives through its public
 * members. The host reads the search text, replace text, engine, direction and target column from
 * it, and attaches its own click handlers to the exposed buttons. Text, column and mode changes
 * all funnel into updateButtons. That method reads getUseFlatSearch, whose getter also enables or
 * disables the direction group, and SearchDown later depends on that enabled state. Modus switches
 * between a search-only and a replace layout, and Collapsed hides the lower options grid. Settings
 * snapshots and restores the whole panel, and its setter applies values in an order that matters.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Globalization;
using Telvinia.TE.Components.Search;
#endregion


namespace TranslationEditor3
{
    public class ucReplace : UserControl, Telvinia.TE.Components.Search.ISearchWin
    {
        /// <summary>
        /// Search hides the replace box, its label and both replace buttons, and shrinks the panel;
        /// Replace shows them all.
        /// </summary>
        public enum Mode
        {
            Search,
            Replace
        }

        #region Fields

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.GroupBox gbSearchDirection;
        private System.Windows.Forms.RadioButton rbSearchDown;
        private System.Windows.Forms.RadioButton rbSearchUp;
        private System.Windows.Forms.GroupBox gbSearchMode;
        private System.Windows.Forms.RadioButton rbSearchModeRegex;
        private System.Windows.Forms.RadioButton rbSearchModeWildcard;
        private System.Windows.Forms.RadioButton rbSearchModeFlat;
        private ucSearchOptions ucSearchOptions;
        private System.Windows.Forms.Panel pnlButtons;
        private System.Windows.Forms.Button btnMoreLess;
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.Button btnFind;
        private System.Windows.Forms.Button btnReplace;
        private System.Windows.Forms.Button btnReplaceAll;
        private System.Windows.Forms.Panel pnlTextEnter;
        private System.Windows.Forms.Label lblFind;
        private System.Windows.Forms.Label lblReplace;
        private System.Windows.Forms.ComboBox cbxFind;
        private System.Windows.Forms.ComboBox cbxReplace;
        private System.Windows.Forms.ComboBox cbCulCol;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel3;
        private System.Windows.Forms.GroupBox gbExtra;
        private System.Windows.Forms.GroupBox gbColumn;

        /// <summary>
        /// Each engine is created once and reused for the panel's lifetime; Engine returns one of
        /// these three according to the checked mode radio button.
        /// </summary>
        private SearchEngineRegex rxEngine = new SearchEngineRegex();
        private SearchEnginePlain plainEngine = new SearchEnginePlain();
        private SearchEngineWildCard wcEngine = new SearchEngineWildCard();
        /// <summary>
        /// Defaults to Replace, so the constructor's initial Layout call sizes the panel for the
        /// replace layout.
        /// </summary>
        protected Mode _modus = Mode.Replace;
        #endregion

        #region Constructor

        public ucReplace()
        {
            //
            // The InitializeComponent() call is required for Windows Forms designer support.
            //
            InitializeComponent();
            // Column items are shown by their header text, so the list can hold DataGridViewColumn
            // objects directly.
            cbCulCol.DisplayMember = "HeaderText";
            pnlTextEnter.SizeChanged += HandleSizeChanged;
           

            cbFind.TextChanged += HandleTextChanged;
            cbReplace.TextChanged += HandleTextChanged;
            // Runs both handlers once so the button states and heights match the empty initial
            // text before any event fires.
            HandleTextChanged(this, EventArgs.Empty);
            HandleSizeChanged(this, EventArgs.Empty);
        }
      
        #endregion

        #region Windows Forms Designer generated code

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds a vertical table: the find/replace text panel, then the button row, then a
        /// two-by-two grid of mode, extras, direction and column groups.
        /// </summary>
        private void InitializeComponent()
        {
            Telvinia.TE.Components.Search.SearchExtraSettings searchExtraSettings1 = new Telvinia.TE.Components.Search.SearchExtraSettings();
            this.pnlButtons = new System.Windows.Forms.Panel();
            this.btnMoreLess = new System.Windows.Forms.Button();
            this.btnClose = new System.Windows.Forms.Button();
            this.btnFind = new System.Windows.Forms.Button();
            this.btnReplace = new System.Windows.Forms.Button();
            this.btnReplaceAll = new System.Windows.Forms.Button();
            this.pnlTextEnter = new System.Windows.Forms.Panel();
            this.lblFind = new System.Windows.Forms.Label();
            this.lblReplace = new System.Windows.Forms.Label();
            this.cbxFind = new System.Windows.Forms.ComboBox();
            this.cbxReplace = new System.Windows.Forms.ComboBox();
            this.gbSearchDirection = new System.Windows.Forms.GroupBox();
            this.rbSearchDown = new System.Windows.Forms.RadioButton();
            this.rbSearchUp = new System.Windows.Forms.RadioButton();
            this.cbCulCol = new System.Windows.Forms.ComboBox();
            this.gbSearchMode = new System.Windows.Forms.GroupBox();
            this.rbSearchModeRegex = new System.Windows.Forms.RadioButton();
            this.rbSearchModeWildcard = new System.Windows.Forms.RadioButton();
            this.rbSearchModeFlat = new System.Windows.Forms.RadioButton();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel3 = new System.Windows.Forms.TableLayoutPanel();
            this.gbExtra = new System.Windows.Forms.GroupBox();
            this.ucSearchOptions = new ucSearchOptions();
            this.gbColumn = new System.Windows.Forms.GroupBox();
            this.pnlButtons.SuspendLayout();
            this.pnlTextEnter.SuspendLayout();
            this.gbSearchDirection.SuspendLayout();
            this.gbSearchMode.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.tableLayoutPanel3.SuspendLayout();
            this.gbExtra.SuspendLayout();
            this.gbColumn.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlButtons
            // 
            this.pnlButtons.BackColor = System.Drawing.SystemColors.Control;
            this.pnlButtons.Controls.Add(this.btnMoreLess);
            this.pnlButtons.Controls.Add(this.btnClose);
            this.pnlButtons.Controls.Add(this.btnFind);
            this.pnlButtons.Controls.Add(this.btnReplace);
            this.pnlButtons.Controls.Add(this.btnReplaceAll);
            this.pnlButtons.Dock = System.Windows.Forms.DockStyle.Left;
            this.pnlButtons.Location = new System.Drawing.Point(0, 54);
            this.pnlButtons.Margin = new System.Windows.Forms.Padding(0);
            this.pnlButtons.Name = "pnlButtons";
            this.pnlButtons.Size = new System.Drawing.Size(560, 30);
            this.pnlButtons.TabIndex = 96;
            // 
            // btnMoreLess
            // 
            this.btnMoreLess.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnMoreLess.Location = new System.Drawing.Point(3, 4);
            this.btnMoreLess.Name = "btnMoreLess";
            this.btnMoreLess.Size = new System.Drawing.Size(90, 23);
            this.btnMoreLess.TabIndex = 91;
            this.btnMoreLess.Text = ">>";
            this.btnMoreLess.UseVisualStyleBackColor = true;
            this.btnMoreLess.Click += new System.EventHandler(this.HandleMoreLessClick2);
            // 
            // btnClose
            // 
            this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnClose.Location = new System.Drawing.Point(466, 4);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(90, 23);
            this.btnClose.TabIndex = 95;
            this.btnClose.Text = "&Close";
            this.btnClose.UseVisualStyleBackColor = true;
            // 
            // btnFind
            // 
            this.btnFind.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnFind.Enabled = false;
            this.btnFind.Location = new System.Drawing.Point(370, 4);
            this.btnFind.Name = "btnFind";
            this.btnFind.Size = new System.Drawing.Size(90, 23);
            this.btnFind.TabIndex = 94;
            this.btnFind.Text = "&Find Next";
            this.btnFind.UseVisualStyleBackColor = true;
            // 
            // btnReplace
            // 
            this.btnReplace.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnReplace.Location = new System.Drawing.Point(178, 4);
            this.btnReplace.Name = "btnReplace";
            this.btnReplace.Size = new System.Drawing.Size(90, 23);
            this.btnReplace.TabIndex = 92;
            this.btnReplace.Text = "&Replace";
            this.btnReplace.UseVisualStyleBackColor = true;
            // 
            // btnReplaceAll
            // 
            this.btnReplaceAll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnReplaceAll.Location = new System.Drawing.Point(274, 4);
            this.btnReplaceAll.Name = "btnReplaceAll";
            this.btnReplaceAll.Size = new System.Drawing.Size(90, 23);
            this.btnReplaceAll.TabIndex = 93;
            this.btnReplaceAll.Text = "Replace &All";
            this.btnReplaceAll.UseVisualStyleBackColor = true;
            // 
            // pnlTextEnter
            // 
            this.pnlTextEnter.BackColor = System.Drawing.SystemColors.Control;
            this.pnlTextEnter.Controls.Add(this.lblFind);
            this.pnlTextEnter.Controls.Add(this.lblReplace);
            this.pnlTextEnter.Controls.Add(this.cbxFind);
            this.pnlTextEnter.Controls.Add(this.cbxReplace);
            this.pnlTextEnter.Dock = System.Windows.Forms.DockStyle.Left;
            this.pnlTextEnter.Location = new System.Drawing.Point(0, 0);
            this.pnlTextEnter.Margin = new System.Windows.Forms.Padding(0);
            this.pnlTextEnter.Name = "pnlTextEnter";
            this.pnlTextEnter.Size = new System.Drawing.Size(560, 54);
            this.pnlTextEnter.TabIndex = 41;
            // 
            // lblFind
            // 
            this.lblFind.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.lblFind.AutoSize = true;
            this.lblFind.Location = new System.Drawing.Point(3, 3);
            this.lblFind.Margin = new System.Windows.Forms.Padding(3);
            this.lblFind.Name = "lblFind";
            this.lblFind.Padding = new System.Windows.Forms.Padding(3);
            this.lblFind.Size = new System.Drawing.Size(36, 19);
            this.lblFind.TabIndex = 15;
            this.lblFind.Text = "Find:";
            // 
            // lblReplace
            // 
            this.lblReplace.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.lblReplace.AutoSize = true;
            this.lblReplace.Location = new System.Drawing.Point(3, 31);
            this.lblReplace.Margin = new System.Windows.Forms.Padding(3);
            this.lblReplace.Name = "lblReplace";
            this.lblReplace.Padding = new System.Windows.Forms.Padding(3);
            this.lblReplace.Size = new System.Drawing.Size(78, 19);
            this.lblReplace.TabIndex = 16;
            this.lblReplace.Text = "Replace with:";
            // 
            // cbxFind
            // 
            this.cbxFind.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.cbxFind.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            this.cbxFind.FormattingEnabled = true;
            this.cbxFind.Location = new System.Drawing.Point(90, 3);
            this.cbxFind.Name = "cbxFind";
            this.cbxFind.Size = new System.Drawing.Size(467, 21);
            this.cbxFind.TabIndex = 1;
            // 
            // cbxReplace
            // 
            this.cbxReplace.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.cbxReplace.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            this.cbxReplace.FormattingEnabled = true;
            this.cbxReplace.Location = new System.Drawing.Point(90, 32);
            this.cbxReplace.Name = "cbxReplace";
            this.cbxReplace.Size = new System.Drawing.Size(467, 21);
            this.cbxReplace.TabIndex = 2;
            // 
            // gbSearchDirection
            // 
            this.gbSearchDirection.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.gbSearchDirection.Controls.Add(this.rbSearchDown);
            this.gbSearchDirection.Controls.Add(this.rbSearchUp);
            this.gbSearchDirection.Location = new System.Drawing.Point(12, 101);
            this.gbSearchDirection.Margin = new System.Windows.Forms.Padding(12, 3, 12, 3);
            this.gbSearchDirection.Name = "gbSearchDirection";
            this.gbSearchDirection.Size = new System.Drawing.Size(240, 64);
            this.gbSearchDirection.TabIndex = 8;
            this.gbSearchDirection.TabStop = false;
            this.gbSearchDirection.Text = "Search direction";
            // 
            // rbSearchDown
            // 
            this.rbSearchDown.Checked = true;
            this.rbSearchDown.Location = new System.Drawing.Point(6, 42);
            this.rbSearchDown.Name = "rbSearchDown";
            this.rbSearchDown.Size = new System.Drawing.Size(100, 17);
            this.rbSearchDown.TabIndex = 12;
            this.rbSearchDown.TabStop = true;
            this.rbSearchDown.Text = "Down";
            this.rbSearchDown.UseVisualStyleBackColor = true;
            // 
            // rbSearchUp
            // 
            this.rbSearchUp.Location = new System.Drawing.Point(6, 19);
            this.rbSearchUp.Name = "rbSearchUp";
            this.rbSearchUp.Size = new System.Drawing.Size(100, 17);
            this.rbSearchUp.TabIndex = 11;
            this.rbSearchUp.Text = "Up";
            this.rbSearchUp.UseVisualStyleBackColor = true;
            // 
            // cbCulCol
            // 
            this.cbCulCol.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.cbCulCol.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbCulCol.FormattingEnabled = true;
            this.cbCulCol.Location = new System.Drawing.Point(6, 18);
            this.cbCulCol.Name = "cbCulCol";
            this.cbCulCol.Size = new System.Drawing.Size(225, 21);
            this.cbCulCol.TabIndex = 41;
            this.cbCulCol.SelectedIndexChanged += new System.EventHandler(this.cbCulCol_SelectedIndexChanged);
            // 
            // gbSearchMode
            // 
            this.gbSearchMode.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.gbSearchMode.Controls.Add(this.rbSearchModeRegex);
            this.gbSearchMode.Controls.Add(this.rbSearchModeWildcard);
            this.gbSearchMode.Controls.Add(this.rbSearchModeFlat);
            this.gbSearchMode.Location = new System.Drawing.Point(12, 3);
            this.gbSearchMode.Margin = new System.Windows.Forms.Padding(12, 3, 12, 3);
            this.gbSearchMode.Name = "gbSearchMode";
            this.gbSearchMode.Size = new System.Drawing.Size(240, 92);
            this.gbSearchMode.TabIndex = 9;
            this.gbSearchMode.TabStop = false;
            this.gbSearchMode.Text = "Search mode";
            // 
            // rbSearchModeRegex
            // 
            this.rbSearchModeRegex.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.rbSearchModeRegex.Location = new System.Drawing.Point(6, 65);
            this.rbSearchModeRegex.Name = "rbSearchModeRegex";
            this.rbSearchModeRegex.Size = new System.Drawing.Size(228, 17);
            this.rbSearchModeRegex.TabIndex = 23;
            this.rbSearchModeRegex.Text = "Enable regular Expr.";
            this.rbSearchModeRegex.UseVisualStyleBackColor = true;
            // 
            // rbSearchModeWildcard
            // 
            this.rbSearchModeWildcard.Location = new System.Drawing.Point(6, 42);
            this.rbSearchModeWildcard.Name = "rbSearchModeWildcard";
            this.rbSearchModeWildcard.Size = new System.Drawing.Size(228, 17);
            this.rbSearchModeWildcard.TabIndex = 22;
            this.rbSearchModeWildcard.Text = "Enable wildcards";
            this.rbSearchModeWildcard.UseVisualStyleBackColor = true;
            // 
            // rbSearchModeFlat
            // 
            this.rbSearchModeFlat.Checked = true;
            this.rbSearchModeFlat.Location = new System.Drawing.Point(6, 19);
            this.rbSearchModeFlat.Name = "rbSearchModeFlat";
            this.rbSearchModeFlat.Size = new System.Drawing.Size(228, 17);
            this.rbSearchModeFlat.TabIndex = 21;
            this.rbSearchModeFlat.TabStop = true;
            this.rbSearchModeFlat.Text = "Plain Text";
            this.rbSearchModeFlat.UseVisualStyleBackColor = true;
            this.rbSearchModeFlat.CheckedChanged += new System.EventHandler(this.rbSearchModeFlat_CheckedChanged);
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.AutoSize = true;
            this.tableLayoutPanel2.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel2.BackColor = System.Drawing.Color.Yellow;
            this.tableLayoutPanel2.ColumnCount = 1;
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel2.Controls.Add(this.pnlTextEnter, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.pnlButtons, 0, 1);
            this.tableLayoutPanel2.Controls.Add(this.tableLayoutPanel3, 0, 2);
            this.tableLayoutPanel2.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel2.Margin = new System.Windows.Forms.Padding(0);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 3;
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel2.Size = new System.Drawing.Size(560, 252);
            this.tableLayoutPanel2.TabIndex = 100;
            // 
            // tableLayoutPanel3
            // 
            this.tableLayoutPanel3.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.tableLayoutPanel3.AutoSize = true;
            this.tableLayoutPanel3.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel3.BackColor = System.Drawing.SystemColors.Control;
            this.tableLayoutPanel3.ColumnCount = 2;
            this.tableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel3.Controls.Add(this.gbSearchDirection, 0, 1);
            this.tableLayoutPanel3.Controls.Add(this.gbSearchMode, 0, 0);
            this.tableLayoutPanel3.Controls.Add(this.gbExtra, 1, 0);
            this.tableLayoutPanel3.Controls.Add(this.gbColumn, 1, 1);
            this.tableLayoutPanel3.Location = new System.Drawing.Point(0, 84);
            this.tableLayoutPanel3.Margin = new System.Windows.Forms.Padding(0);
            this.tableLayoutPanel3.Name = "tableLayoutPanel3";
            this.tableLayoutPanel3.RowCount = 2;
            this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel3.Size = new System.Drawing.Size(560, 168);
            this.tableLayoutPanel3.TabIndex = 97;
            // 
            // gbExtra
            // 
            this.gbExtra.Controls.Add(this.ucSearchOptions);
            this.gbExtra.Location = new System.Drawing.Point(292, 3);
            this.gbExtra.Margin = new System.Windows.Forms.Padding(12, 3, 12, 3);
            this.gbExtra.Name = "gbExtra";
            this.gbExtra.Size = new System.Drawing.Size(240, 92);
            this.gbExtra.TabIndex = 44;
            this.gbExtra.TabStop = false;
            this.gbExtra.Text = "Extras";
            // 
            // ucSearchOptions
            // 
            this.ucSearchOptions.AutoSize = true;
            this.ucSearchOptions.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ucSearchOptions.Location = new System.Drawing.Point(3, 16);
            this.ucSearchOptions.Margin = new System.Windows.Forms.Padding(0);
            this.ucSearchOptions.Name = "ucSearchOptions";
            this.ucSearchOptions.Opts = searchExtraSettings1;
            this.ucSearchOptions.Size = new System.Drawing.Size(160, 70);
            this.ucSearchOptions.TabIndex = 40;
            // 
            // gbColumn
            // 
            this.gbColumn.Controls.Add(this.cbCulCol);
            this.gbColumn.Location = new System.Drawing.Point(292, 101);
            this.gbColumn.Margin = new System.Windows.Forms.Padding(12, 3, 12, 3);
            this.gbColumn.Name = "gbColumn";
            this.gbColumn.Size = new System.Drawing.Size(240, 64);
            this.gbColumn.TabIndex = 45;
            this.gbColumn.TabStop = false;
            this.gbColumn.Text = "Column";
            // 
            // ucReplace
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.BackColor = System.Drawing.Color.Red;
            this.Controls.Add(this.tableLayoutPanel2);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "ucReplace";
            this.Size = new System.Drawing.Size(560, 252);
            this.pnlButtons.ResumeLayout(false);
            this.pnlTextEnter.ResumeLayout(false);
            this.pnlTextEnter.PerformLayout();
            this.gbSearchDirection.ResumeLayout(false);
            this.gbSearchMode.ResumeLayout(false);
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.tableLayoutPanel3.ResumeLayout(false);
            this.gbExtra.ResumeLayout(false);
            this.gbExtra.PerformLayout();
            this.gbColumn.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        public Mode Modus
        {
            get { return _modus; }
            set
            {
                // Assigning the current mode is ignored, so controls are only shown, hidden or
                // resized on an actual change.
                if (_modus == value) return;
                _modus = value;
                updateMode();
            }
        }

        public new event EventHandler SizeChanged;
        

     

        void HandleSizeChanged(object sender, EventArgs e)
        {
            this.Layout();
        }

        void HandleTextChanged(object sender, EventArgs e)
        {
            updateButtons();
        }
        /// <summary>
        /// Toggles the options grid and then raises SizeChanged so the host can react to the
        /// panel's new height.
        /// </summary>
        void HandleMoreLessClick2(object sender, EventArgs e)
        {
            Collapsed = !Collapsed;
            
            if (SizeChanged != null) SizeChanged.Invoke(this, EventArgs.Empty);
            updateButtonMoreLess();
        }
        public void updateButtonMoreLess()
        {
            btnMoreLess.Text = Collapsed ? ">>" : "<<";
        }
        void updateMode()
        {
            btnReplace.Visible = Modus == Mode.Replace;
            lblReplace.Visible = Modus == Mode.Replace;
            btnReplaceAll.Visible = Modus == Mode.Replace;
            cbReplace.Visible = Modus == Mode.Replace;
            // In Search mode the replace combo box is taken out of the text panel entirely;
            // switching back to Replace re-adds it.
            if (Modus == Mode.Replace) pnlTextEnter.Controls.Add(cbxReplace);
            else pnlTextEnter.Controls.Remove(cbxReplace);
            Layout();
        }
        /// <summary>
        /// Find needs non-empty find text and a selected column. Replace and Replace All
        /// additionally need non-empty replace text and plain-text mode. For example, find "abc"
        /// with a column but empty replace text enables only Find. Reading getUseFlatSearch here
        /// also syncs the direction group's enabled state.
        /// </summary>
        internal void updateButtons()
        {
            btnFind.Enabled = !string.IsNullOrEmpty(cbFind.Text);
            if(cbCulCol.SelectedItem == null)
                btnFind.Enabled = false;
            btnReplace.Enabled = btnReplaceAll.Enabled = !string.IsNullOrEmpty(cbReplace.Text) && btnFind.Enabled && getUseFlatSearch;
            
        }
        /// <summary>
        /// The heights are fixed pixel values: the text panel is 27 in Search and 56 in Replace,
        /// and the whole control is 163 in Search and 192 in Replace.
        /// </summary>
        void Layout()
        {
            pnlTextEnter.Height = Modus == Mode.Search ? 27 : 56;
            Height = 192 - (Modus == Mode.Search ? 29 : 0);
        }

        private void localize(CultureInfo ci)
        {
            // The culture argument is not read; localized texts are applied to this control tree
            // under the key "ucReplace".
            Telvinia.Globalization.LanguageTexts.DefaultTexts.LocalizeControls(this, "ucReplace");
        }


        /// <summary>
        /// The getter has a side effect: it enables the direction group only in plain-text mode,
        /// then returns whether plain text is checked.
        /// </summary>
        public bool getUseFlatSearch
        {
            get
            {
                return gbSearchDirection.Enabled = rbSearchModeFlat.Checked;
            }
        }

        /// <summary>
        /// Only the plain-text radio button has this handler. Moving between wildcard and regex
        /// leaves plain text unchecked, so neither this event nor the resulting state changes.
        /// Leaving plain text forces the direction to Down.
        /// </summary>
        void rbSearchModeFlat_CheckedChanged(object sender, EventArgs e)
        {
            cbxReplace.Enabled = getUseFlatSearch;
            if(!rbSearchModeFlat.Checked) 
                rbSearchDown.Checked = true;
            updateButtons();
        }

        void cbCulCol_SelectedIndexChanged(object sender, EventArgs e)
        {
            updateButtons();
        }

        void CheckChanged(object sender, EventArgs e)
        {
            onSearchChanged();
        }
        
        void TextChanged(object sender, EventArgs e)
        {
            onSearchChanged();
        }

        /// <summary>
        /// Raises SearchChangedEvent only when a handler is attached.
        /// </summary>
        protected void onSearchChanged()
        {
            if (SearchChangedEvent != null)
                SearchChangedEvent(this, EventArgs.Empty);
        }

        public event EventHandler SearchChangedEvent;

        public bool SearchChanged { get; set; }

        private void CulColValueChanged(object o, EventArgs e)
        {
            cbxReplace.Enabled = getUseFlatSearch;
            updateButtons();
        }

        /// <summary>
        /// A null column returns early and leaves the current selection. A column not in the list
        /// clears the selection, which fires SelectedIndexChanged and so disables Find through
        /// updateButtons.
        /// </summary>
        public void setcol(DataGridViewColumn col)
        {
            if (col == null)
                return;
            cbCulCol.SelectedValueChanged -= CulColValueChanged;
            cbCulCol.SelectedValueChanged += CulColValueChanged;
            if (cboColumns.Items.Contains(col))
            {
                cboColumns.SelectedItem = col;
            } else
            {
                cboColumns.SelectedItem = null;
            }
        }

        public System.Windows.Forms.Button CloseBtn
        {
            get
            {
                return this.btnClose;
            }
        }

        public System.Windows.Forms.Button FindBtn
        {
            get
            {
                return this.btnFind;
            }
        }
        
        public System.Windows.Forms.Button ReplaceBtn
        {
            get
            {
                return this.btnReplace;
            }
        }

        public System.Windows.Forms.Button ReplaceAllBtn
        {
            get
            {
                return this.btnReplaceAll;
            }
        }

        public ComboBox cbFind
        {
            get
            {
                return this.cbxFind;
            }
        }
        
        public System.Windows.Forms.ComboBox cbReplace
        {
            get
            {
                return this.cbxReplace;
            }
        }

        public System.Windows.Forms.ComboBox cboColumns
        {
            get
            {
                return this.cbCulCol;
            }
        }

        public Telvinia.TE.Components.Search.SearchExtraSettings Opts
        {
            get
            {
                return ucSearchOptions.Opts;
            }
            set 
            {
                ucSearchOptions.Opts = value;
            }
        }

        /// <summary>
        /// Regex takes precedence, then plain text; any other state falls through to the wildcard
        /// engine.
        /// </summary>
        public ISearchEngine Engine
        {
            get
            {

                if (rbSearchModeRegex.Checked)
                    return rxEngine;
                else if (rbSearchModeFlat.Checked)
                    return plainEngine;
                else
                    return wcEngine;
            }
        }

        public string SearchString
        {
            get
            {
                return cbFind.Text;
            }
        }

        public string ReplaceString
        {
            get
            {
                return cbReplace.Text;
            }
        }

        /// <summary>
        /// Returns a new plain-text engine on every read, whichever mode is checked.
        /// </summary>
        public Telvinia.TE.Components.Search.ISearchEngine EngineGuid
        {
            get
            {
                return new Telvinia.TE.Components.Search.SearchEnginePlain();
            }
        }

       

        /// <summary>
        /// When the direction group is disabled, which getUseFlatSearch does outside plain-text
        /// mode, the search always runs downward regardless of the radio buttons.
        /// </summary>
        public bool SearchDown
        {
            get
            {
                if (!gbSearchDirection.Enabled)
                    return true;
                else
                    return rbSearchDown.Checked;
            }
        }

        public RadioButton ActivePatternRb
        {
            get
            {
                if (rbSearchModeRegex.Checked)
                    return rbSearchModeRegex;
                else if (rbSearchModeFlat.Checked)
                    return rbSearchModeFlat;
                else
                    return rbSearchModeWildcard;
            }
        }

        private bool checkFindRegex()
        {
            return !String.IsNullOrEmpty(cbFind.Text);
        }

        private bool checkFindWildCard()
        {
            return !String.IsNullOrEmpty(cbFind.Text);
        }

        private bool checkReplaceRegex()
        {
            return checkFindRegex() && !String.IsNullOrEmpty(cbReplace.Text);
        }

        private bool checkReplaceWildCard()
        {
            return checkFindWildCard() && !String.IsNullOrEmpty(cbReplace.Text);
        }

        /// <summary>
        /// The pattern check is chosen by a substring of the active radio button's Name, so
        /// renaming those controls changes which branch runs. An empty find text returns false
        /// first; in plain-text mode any non-empty text is valid.
        /// </summary>
        public bool ValidFindState
        {
            get
            {
                if (String.IsNullOrEmpty(cbFind.Text))
                    return false;

                if (ActivePatternRb.Name.ToLower().Contains("regex"))
                    return checkFindRegex();
                else if (ActivePatternRb.Name.ToLower().Contains("wildcard"))
                    return checkFindWildCard();
                else
                    return true;
            }
        }

        /// <summary>
        /// Regex and wildcard modes also need non-empty replace text. Plain-text mode returns true
        /// once find text exists, even with an empty replace box.
        /// </summary>
        public bool ValidReplaceState
        {
            get
            {
                if (String.IsNullOrEmpty(cbFind.Text))
                    return false;

                if (ActivePatternRb.Name.ToLower().Contains("regex"))
                    return checkReplaceRegex();
                else if (ActivePatternRb.Name.ToLower().Contains("wildcard"))
                    return checkReplaceWildCard();
                else
                    return true;
            }
        }

        public Telvinia.TE.Components.Search.Searchsettings.SearchTypEnum SearchType 
        { 
            get 
            {
                if (rbSearchModeWildcard.Checked)
                    return Searchsettings.SearchTypEnum.Wildcard;
                else if (rbSearchModeRegex.Checked)
                    return Searchsettings.SearchTypEnum.Regex;
                else return Searchsettings.SearchTypEnum.Plain;
            }
            set
            {
                // codepage (searched by ucSearchCodepage) leaves the current mode untouched. Otherwise setting Checked on all three
                // in turn leaves only the matching radio button checked.
                if (value == Searchsettings.SearchTypEnum.codepage) 
                    return;
                rbSearchModeFlat.Checked = value == Searchsettings.SearchTypEnum.Plain;
                rbSearchModeWildcard.Checked = value == Searchsettings.SearchTypEnum.Wildcard;
                rbSearchModeRegex.Checked = value == Searchsettings.SearchTypEnum.Regex;
            }
        }

        public bool Invert { get; set; }

        /// <summary>
        /// Collapsing hides the whole options grid (mode, extras, direction and column) and
        /// refreshes the toggle button's arrow text.
        /// </summary>
        public bool Collapsed
        {
            get
            {
                return _collapsed;
            }
            set
            {
                _collapsed = value;
                tableLayoutPanel3.Visible = !value;
                updateButtonMoreLess();
            }
        }
        protected bool _collapsed = false;
        protected Telvinia.TE.Components.Search.Searchsettings _settings;
        /// <summary>
        /// The getter builds a new snapshot on each read. Column is cast from the selected list
        /// item, so the list must only hold DataGridViewColumn objects, and no selection yields
        /// null. SearchDown reads the radio button directly, not the SearchDown property.
        /// </summary>
        public Telvinia.TE.Components.Search.Searchsettings Settings
        {
            get
            {
                return new Searchsettings() 
                { 
                    Collapsed = this.Collapsed, 
                    CurrentReplaceText = cbxReplace.Text, 
                    CurrentSearchText = cbxFind.Text, 
                    SearchDown = rbSearchDown.Checked,
                    SearchType = this.SearchType,
                    Options = Opts,
                    Invert = Invert,
                    Column = (DataGridViewColumn)cbCulCol.SelectedItem
                };
            }
            // value must not be null. Null texts keep the current box contents. The direction is
            // restored after SearchType, because leaving plain-text mode forces Down and would
            // otherwise overwrite the stored direction. Collapsed is applied last so the grid
            // visibility and arrow text match the restored state.
            set
            {
                _settings = value;
                setcol(_settings.Column);
                cbxFind.Text = value.CurrentSearchText ?? cbxFind.Text;
                cbxReplace.Text = value.CurrentReplaceText ?? cbxReplace.Text;
                SearchType = value.SearchType;
                rbSearchUp.Checked = !_settings.SearchDown;
                rbSearchDown.Checked = _settings.SearchDown;
                Opts = value.Options;
                Invert = value.Invert;
                Collapsed = value.Collapsed;
            }

        }
    }

}
