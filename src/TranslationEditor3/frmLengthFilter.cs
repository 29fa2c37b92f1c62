/*
 * Collects length filter settings, with one of three modes chosen by radio buttons. The modes are
 * stored limits, a percentage threshold from 0 to 500 for the target-to-source ratio, or an
 * absolute character count with a comparison operator. The two computed modes each have a per-line
 * flag. The caller sets the properties before showing the dialog and reads them back afterwards.
 * Editing the threshold selects the relative mode, and editing the count or operator selects the
 * absolute mode, so the last control touched decides CurrentComparison. Operators appear as
 * localized texts and are mapped back to LengthComparisonType by comparing those texts.
 */
using System;
using Telvinia.TE.DataSource;

namespace TranslationEditor3
{
	/// <summary>
	/// A modal form whose public properties read and write its controls directly, so it keeps no
	/// state of its own and each getter reflects whatever the user last left in the controls. The
	/// constructor fills the operator list and wires a second SelectedIndexChanged handler, so it
	/// starts with the first operator selected and the absolute mode checked. Handlers on the
	/// threshold, count and operator controls move the radio selection. Because of this, setting a
	/// value property from code can change the mode as well. HasLengthInfo and CurrentComparison
	/// are best applied last.
	/// </summary>
	public class frmLengthFilter : System.Windows.Forms.Form
	{
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Label lblLengthThreshold;
        /// <summary>
        /// Its range is 0 to 500 as set in InitializeComponent, which bounds both what the user can
        /// enter and what Threshold accepts.
        /// </summary>
        private System.Windows.Forms.NumericUpDown numThreshold;
        private System.Windows.Forms.Label lblPercent;
        private System.Windows.Forms.CheckBox chkCompareByLinesRelative;
        #region Windows-Formular-Designer generierter Code

		private System.Windows.Forms.RadioButton radLengthInfo;
		private System.Windows.Forms.RadioButton radRelativeLength;
		private System.Windows.Forms.GroupBox grpType;
		private System.Windows.Forms.RadioButton radAbsoluteLength;
		private System.Windows.Forms.ComboBox cbxLength;
		/// <summary>
		/// The minimum stays at the NumericUpDown default of 0; the constructor raises the maximum
		/// after the operator list is filled.
		/// </summary>
		private System.Windows.Forms.NumericUpDown udLength;
		private System.Windows.Forms.Label lblLength;
		private System.Windows.Forms.Label lblCharacters;
		private System.Windows.Forms.CheckBox chkCompareByLinesAbsolute;

		/// <summary>
		/// Die verwendeten Ressourcen bereinigen.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Owned components are released only on an explicit dispose, while base.Dispose runs
			// on both paths so the form's own resources are freed.
			if( disposing && components != null )
				components.Dispose();
			base.Dispose( disposing );
		}

		/// <summary>
		/// Erforderliche Methode für die Designerunterstützung. 
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.lblLengthThreshold = new System.Windows.Forms.Label();
            this.numThreshold = new System.Windows.Forms.NumericUpDown();
            this.lblPercent = new System.Windows.Forms.Label();
            this.chkCompareByLinesRelative = new System.Windows.Forms.CheckBox();
            this.radLengthInfo = new System.Windows.Forms.RadioButton();
            this.radRelativeLength = new System.Windows.Forms.RadioButton();
            this.grpType = new System.Windows.Forms.GroupBox();
            this.chkCompareByLinesAbsolute = new System.Windows.Forms.CheckBox();
            this.lblCharacters = new System.Windows.Forms.Label();
            this.radAbsoluteLength = new System.Windows.Forms.RadioButton();
            this.cbxLength = new System.Windows.Forms.ComboBox();
            this.lblLength = new System.Windows.Forms.Label();
            this.udLength = new System.Windows.Forms.NumericUpDown();
            ((System.ComponentModel.ISupportInitialize)(this.numThreshold)).BeginInit();
            this.grpType.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.udLength)).BeginInit();
            this.SuspendLayout();
            // 
            // btnOK
            // 
            this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right))); 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(242, 238);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(90, 23);
            this.btnOK.TabIndex = 0;
            this.btnOK.Text = "&OK";
            this.btnOK.UseVisualStyleBackColor = true;
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right))); 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(338, 238);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(90, 23);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "&Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // lblLengthThreshold
            // 
            this.lblLengthThreshold.Location = new System.Drawing.Point(37, 84);
            this.lblLengthThreshold.Name = "lblLengthThreshold";
            this.lblLengthThreshold.Size = new System.Drawing.Size(216, 29);
            this.lblLengthThreshold.TabIndex = 0;
            this.lblLengthThreshold.Text = @"&Threshold for the filter from target to source language 1:";
            // 
            // numThreshold
            // 
            this.numThreshold.Location = new System.Drawing.Point(259, 84);
            this.numThreshold.Maximum = new decimal(new int[] {
            500,
            0,
            0,
            0});
            this.numThreshold.Name = "numThreshold";
            this.numThreshold.Size = new System.Drawing.Size(64, 20);
            this.numThreshold.TabIndex = 2;
            this.numThreshold.ValueChanged += new System.EventHandler(this.numThreshold_ValueChanged);
            this.numThreshold.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.numThreshold_KeyPress);
            // 
            // lblPercent
            // 
            this.lblPercent.AutoSize = true;
            this.lblPercent.Location = new System.Drawing.Point(329, 86);
            this.lblPercent.Name = "lblPercent";
            this.lblPercent.Size = new System.Drawing.Size(44, 13);
            this.lblPercent.TabIndex = 2;
            this.lblPercent.Text = "Percent";
            // 
            // chkCompareByLinesRelative
            // 
            this.chkCompareByLinesRelative.AutoSize = true;
            this.chkCompareByLinesRelative.Location = new System.Drawing.Point(40, 116);
            this.chkCompareByLinesRelative.Name = "chkCompareByLinesRelative";
            this.chkCompareByLinesRelative.Size = new System.Drawing.Size(138, 17);
            this.chkCompareByLinesRelative.TabIndex = 3;
            this.chkCompareByLinesRelative.Text = "Co&mpare lengths by line";
            this.chkCompareByLinesRelative.UseVisualStyleBackColor = true;
            // 
            // radLengthInfo
            // 
            this.radLengthInfo.AutoSize = true;
            this.radLengthInfo.Location = new System.Drawing.Point(6, 19);
            this.radLengthInfo.Name = "radLengthInfo";
            this.radLengthInfo.Size = new System.Drawing.Size(209, 17);
            this.radLengthInfo.TabIndex = 0;
            this.radLengthInfo.TabStop = true;
            this.radLengthInfo.Text = "Use length information from datasource";
            this.radLengthInfo.UseVisualStyleBackColor = true;
            // 
            // radRelativeLength
            // 
            this.radRelativeLength.AutoSize = true;
            this.radRelativeLength.Location = new System.Drawing.Point(6, 51);
            this.radRelativeLength.Name = "radRelativeLength";
            this.radRelativeLength.Size = new System.Drawing.Size(200, 17);
            this.radRelativeLength.TabIndex = 1;
            this.radRelativeLength.TabStop = true;
            this.radRelativeLength.Text = "Compare source and target language";
            this.radRelativeLength.UseVisualStyleBackColor = true;
            // 
            // grpType
            // 
            this.grpType.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right))); 
            this.grpType.Controls.Add(this.chkCompareByLinesAbsolute);
            this.grpType.Controls.Add(this.lblCharacters);
            this.grpType.Controls.Add(this.radAbsoluteLength);
            this.grpType.Controls.Add(this.cbxLength);
            this.grpType.Controls.Add(this.lblLength);
            this.grpType.Controls.Add(this.udLength);
            this.grpType.Controls.Add(this.radLengthInfo);
            this.grpType.Controls.Add(this.radRelativeLength);
            this.grpType.Controls.Add(this.lblLengthThreshold);
            this.grpType.Controls.Add(this.numThreshold);
            this.grpType.Controls.Add(this.chkCompareByLinesRelative);
            this.grpType.Controls.Add(this.lblPercent);
            this.grpType.Location = new System.Drawing.Point(12, 12);
            this.grpType.Name = "grpType";
            this.grpType.Size = new System.Drawing.Size(416, 218);
            this.grpType.TabIndex = 9;
            this.grpType.TabStop = false;
            this.grpType.Text = "Filter type";
            // 
            // chkCompareByLinesAbsolute
            // 
            this.chkCompareByLinesAbsolute.AutoSize = true;
            this.chkCompareByLinesAbsolute.Location = new System.Drawing.Point(40, 189);
            this.chkCompareByLinesAbsolute.Name = "chkCompareByLinesAbsolute";
            this.chkCompareByLinesAbsolute.Size = new System.Drawing.Size(138, 17);
            this.chkCompareByLinesAbsolute.TabIndex = 7;
            this.chkCompareByLinesAbsolute.Text = "Co&mpare lengths by line";
            this.chkCompareByLinesAbsolute.UseVisualStyleBackColor = true;
            // 
            // lblCharacters
            // 
            this.lblCharacters.AutoSize = true;
            this.lblCharacters.Location = new System.Drawing.Point(329, 165);
            this.lblCharacters.Name = "lblCharacters";
            this.lblCharacters.Size = new System.Drawing.Size(58, 13);
            this.lblCharacters.TabIndex = 9;
            this.lblCharacters.Text = "Characters";
            // 
            // radAbsoluteLength
            // 
            this.radAbsoluteLength.AutoSize = true;
            this.radAbsoluteLength.Location = new System.Drawing.Point(6, 139);
            this.radAbsoluteLength.Name = "radAbsoluteLength";
            this.radAbsoluteLength.Size = new System.Drawing.Size(162, 17);
            this.radAbsoluteLength.TabIndex = 4;
            this.radAbsoluteLength.TabStop = true;
            this.radAbsoluteLength.Text = "Absolute length in characters";
            this.radAbsoluteLength.UseVisualStyleBackColor = true;
            // 
            // cbxLength
            // 
            this.cbxLength.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
            this.cbxLength.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            this.cbxLength.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxLength.FormattingEnabled = true;
            this.cbxLength.Location = new System.Drawing.Point(86, 162);
            this.cbxLength.Name = "cbxLength";
            this.cbxLength.Size = new System.Drawing.Size(167, 21);
            this.cbxLength.TabIndex = 5;
            this.cbxLength.SelectedIndexChanged += new System.EventHandler(this.cbxLength_SelectedIndexChanged_1);
            // 
            // lblLength
            // 
            this.lblLength.AutoSize = true;
            this.lblLength.Location = new System.Drawing.Point(37, 165);
            this.lblLength.Name = "lblLength";
            this.lblLength.Size = new System.Drawing.Size(43, 13);
            this.lblLength.TabIndex = 0;
            this.lblLength.Text = @"&Length:";
            // 
            // udLength
            // 
            this.udLength.Location = new System.Drawing.Point(259, 163);
            this.udLength.Name = "udLength";
            this.udLength.Size = new System.Drawing.Size(64, 20);
            this.udLength.TabIndex = 6;
            this.udLength.ValueChanged += new System.EventHandler(this.udLength_ValueChanged);
            this.udLength.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.udLength_KeyPress);
            // 
            // frmLengthFilter
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(440, 273);
            this.Controls.Add(this.grpType);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmLengthFilter";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Length Filter";
            ((System.ComponentModel.ISupportInitialize)(this.numThreshold)).EndInit();
            this.grpType.ResumeLayout(false);
            this.grpType.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.udLength)).EndInit();
            this.ResumeLayout(false);

		}
		#endregion

        /// <summary>
        /// With no properties set afterwards, the caller gets the absolute mode, the first listed
        /// operator, a count of 0 and a threshold of 0.
        /// </summary>
        public frmLengthFilter()
        {
            //
            // Erforderlich für die Unterstützung des Windows Form-Designers
            //
            InitializeComponent();
            // Adds the localized name of every operator except None; the enum and the list are
            // linked only through these names, not through indices.
            foreach (LengthComparisonType eType in System.Enum.GetValues(typeof(LengthComparisonType)))
            {
                // Unknown is skipped, so the list has one entry per remaining enum member in
                // declaration order, and that order decides which operator index 0 selects.
                if (eType != LengthComparisonType.Unknown)
                {
                    cbxLength.Items.Add(GetLengthComparisionTypeName(eType));
                }
            }
            // InitializeComponent already attached cbxLength_SelectedIndexChanged_1, so selecting
            // the first operator below also checks the absolute mode.
            cbxLength.SelectedIndexChanged += new System.EventHandler(this.cbxLength_SelectedIndexChanged);
            cbxLength.SelectedIndex = 0;
            // Called directly so udLength's enabled state matches the selection without relying on
            // the event.
            cbxLength_SelectedIndexChanged(this, System.EventArgs.Empty);
            // Without this the NumericUpDown default maximum of 100 would cap TextLength. Raising
            // the maximum leaves Value as it is, so ValueChanged does not fire here.
            udLength.Maximum = int.MaxValue;

        }

        public LengthType CurrentComparison
        {
            get
            {
                // When neither of the first two radios is checked, including when none is, the
                // result is AbsoluteLength.
                if (radLengthInfo.Checked)
                    return LengthType.Pixel;
                if (radRelativeLength.Checked)
                    return LengthType.Relative;
                return LengthType.Absolute;
            }
            set
            {
                // Only these three values change the radios, and any other value leaves them as
                // they are. The radios share grpType, so checking one clears the others.
                switch (value)
                {
                    case LengthType.Pixel:
                        // A disabled LengthInfo button is never selected; the current mode is then
                        // kept unchanged.
                        if (radLengthInfo.Enabled)
                        {
                            radLengthInfo.Checked = true;
                        }
                        break;
                    case LengthType.Relative:
                        radRelativeLength.Checked = true;
                        break;
                    case LengthType.Absolute:
                        radAbsoluteLength.Checked = true;
                        break;
                }
            }
        }

        public int TextLength
        {
            // Value stays between 0 and int.MaxValue, so the conversion cannot overflow.
            get { return Convert.ToInt32(udLength.Value); }
            // NumericUpDown throws ArgumentOutOfRangeException below 0; a changed value raises
            // ValueChanged and so selects the absolute mode.
            set { udLength.Value = value; }
        }

        public LengthComparisonType LengthComparisonType
        {
            get
            {
                // A missing or unmatched selection yields None.
                return GetLengthComparisionType((string)cbxLength.SelectedItem);
            }
            set
            {
                // The lookup is by text, so the value must map to a text already in the list. When
                // the selection really changes, both SelectedIndexChanged handlers run, which
                // checks the absolute mode.
                cbxLength.SelectedItem = GetLengthComparisionTypeName(value);
            }
        }

        public int Threshold
        {
            // The explicit cast drops any fractional part of the decimal Value.
            get { return (int)numThreshold.Value; }
            // Values outside 0 to 500 make NumericUpDown throw; a changed value selects the
            // relative mode, so when restoring saved settings set CurrentComparison after
            // Threshold, TextLength and LengthComparisonType.
            set
            {
                numThreshold.Value = value;
            }
        }

        /// <summary>
        /// The two per-line flags are independent of each other and of the selected mode. Each one
        /// is returned as it stands, so the caller decides which flag applies.
        /// </summary>
        public bool CompareByLineAbsolute
        {
            get { return chkCompareByLinesAbsolute.Checked; }
            set { chkCompareByLinesAbsolute.Checked = value; }
        }

        public bool CompareByLineRelative
        {
            get { return chkCompareByLinesRelative.Checked; }
            set { chkCompareByLinesRelative.Checked = value; }
        }

        /// <summary>
        /// When false, the relative mode is checked before LengthInfo is disabled, so the selection
        /// never rests on a disabled button.
        /// </summary>
        public bool HasLengthInfo
        {
            // This property has only a setter. Setting it to true also checks LengthInfo, which
            // overrides any mode set earlier, so it should be set before CurrentComparison.
            set
            {
                if (value)
                {
                    radLengthInfo.Enabled = true;
                    radLengthInfo.Checked = true;
                }
                else
                {
                    radRelativeLength.Checked = true;
                    radLengthInfo.Enabled = false;
                }
            }
        }

        private void cbxLength_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // The count is disabled only while no operator is selected, that is while
            // SelectedIndex is -1.
            udLength.Enabled = (cbxLength.SelectedIndex != -1);
        }

        /// <summary>
        /// Returns an empty string for None, which is never added to the list.
        /// </summary>
        private static string GetLengthComparisionTypeName(LengthComparisonType t)
        {
            switch (t)
            {
                case LengthComparisonType.SmallerThan:
                    return Telvinia.Globalization.LanguageTexts.DefaultTexts.GetText("frmLengthFilter.SmallerThan");
                case LengthComparisonType.GreaterThan:
                    return Telvinia.Globalization.LanguageTexts.DefaultTexts.GetText("frmLengthFilter.GreaterThan");
                case LengthComparisonType.EqualTo:
                    return Telvinia.Globalization.LanguageTexts.DefaultTexts.GetText("frmLengthFilter.EqualTo");
            }
            return "";
        }

        /// <summary>
        /// Compares against the same localized texts used to fill the list, so both methods must
        /// use matching keys; a null or unknown name gives None.
        /// </summary>
        private static LengthComparisonType GetLengthComparisionType(string name)
        {
            // Each check calls GetText again and compares against the current texts. If two keys
            // ever gave the same text, the earlier branch would win, so SmallerThan takes
            // precedence.
            if (name == Telvinia.Globalization.LanguageTexts.DefaultTexts.GetText("frmLengthFilter.SmallerThan"))
            {
                return LengthComparisonType.SmallerThan;
            }
            if (name == Telvinia.Globalization.LanguageTexts.DefaultTexts.GetText("frmLengthFilter.GreaterThan"))
            {
                return LengthComparisonType.GreaterThan;
            }
            if (name == Telvinia.Globalization.LanguageTexts.DefaultTexts.GetText("frmLengthFilter.EqualTo"))
            {
                return LengthComparisonType.EqualTo;
            }
            return LengthComparisonType.Unknown;
        }

        private void cbxLength_SelectedIndexChanged_1(object sender, EventArgs e)
        {
            // Any operator change selects the absolute mode, matching the udLength handlers below.
            radAbsoluteLength.Checked = true;
        }

        /// <summary>
        /// Any character key sends the form to the absolute mode, even one that leaves the value
        /// unchanged.
        /// </summary>
        private void udLength_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            radAbsoluteLength.Checked = true;
        }

        /// <summary>
        /// Typed text reaches Value only once it is committed, so key presses switch the mode at
        /// once, before ValueChanged fires.
        /// </summary>
        private void numThreshold_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            radRelativeLength.Checked = true;
        }

        /// <summary>
        /// This fires only when Value actually changes, so setting Threshold to its current number
        /// does not move the mode.
        /// </summary>
        private void numThreshold_ValueChanged(object sender, EventArgs e)
        {
            radRelativeLength.Checked = true;
        }

        /// <summary>
        /// This fires for the spin buttons and committed edits, and also when the caller sets
        /// TextLength to a different number.
        /// </summary>
        private void udLength_ValueChanged(object sender, EventArgs e)
        {
            radAbsoluteLength.Checked = true;
        }
    }
}
