/*
 * A modal dialog that builds the similarity filter's ignore settings: thirteen punctuation check
 * boxes or a single free-text string, plus a language-neutral comparison flag. Callers fill it
 * through the Characters, Strings and UseASCII setters or through setDefaultCheckBox and
 * setDefaultStringValue, then read Characters, Strings, WantsString and UseASCII after OK closes
 * it. The string check box switches the dialog between punctuation mode and string mode by
 * toggling which controls are enabled, and the save button uses that enabled state to decide which
 * mode to store. Saved defaults live in msession.UserSettings, where the punctuation choices are
 * kept as a 13-character string of '1' and '0' flags.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System;

namespace TranslationEditor3
{
    public class frmSimilarityFilter : System.Windows.Forms.Form
    {
        /// <summary>
        /// Session whose UserSettings supply and receive the saved defaults; every load and save
        /// method reads through it, so it must be set before either setDefault method runs.
        /// </summary>
        private SessionData msession;

        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.GroupBox grpCharacters;
        private System.Windows.Forms.TextBox txtString;
        private System.Windows.Forms.CheckBox chkDoubleQuote;
        private System.Windows.Forms.CheckBox chkDegree;
        private System.Windows.Forms.CheckBox chkQuestionMark;
        private System.Windows.Forms.CheckBox chkMinus;
        private System.Windows.Forms.CheckBox chkPlus;
        private System.Windows.Forms.CheckBox chkComma;
        private System.Windows.Forms.CheckBox chkSemicolon;
        private System.Windows.Forms.CheckBox chkColon;
        private System.Windows.Forms.CheckBox chkPeriod;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.CheckBox chkString;
        private System.Windows.Forms.GroupBox grpComparision;
        private System.Windows.Forms.CheckBox chkUseASCII;
        private System.Windows.Forms.CheckBox chkExclamationMark;
        private System.Windows.Forms.CheckBox chkGreaterThan;
        private System.Windows.Forms.CheckBox chkLessThan;
        private System.Windows.Forms.CheckBox chkSelectAll;
        private System.Windows.Forms.CheckBox chkUnderline;
        private System.Windows.Forms.Button btnSaveAsStandard;

        /// <summary>
        /// InitializeComponent must run first because every control field is null until it does.
        /// The text box starts disabled to match chkString, which starts unchecked;
        /// language-neutral comparison is on until a caller or a saved default changes it.
        /// </summary>
        public frmSimilarityFilter(SessionData msession)
        {
            this.InitializeComponent();

            txtString.Enabled = false;
            chkUseASCII.Checked = true;

            this.msession = msession;
        }


        /// <summary>
        /// Restores saved punctuation choices from a flag string whose positions run period, comma,
        /// colon, semicolon, double quote, less than, underline, plus, minus, question mark,
        /// exclamation mark, degree, greater than, the same order btnSaveAsStandard_Click writes.
        /// Only '1' acts, and only by checking a box; nothing is ever unchecked here, so earlier
        /// choices survive. The string needs at least 13 characters or indexing throws.
        /// </summary>
        public void setDefaultCheckBox()
        {
            char c1 = msession.UserSettings.SimilarityFilterSettings[0];
            if (c1.Equals('1'))
            {
                chkPeriod.Checked = true;
            }

            char c2 = msession.UserSettings.SimilarityFilterSettings[1];
            if (c2.Equals('1'))
            {
                chkComma.Checked = true;
            }

            char c3 = msession.UserSettings.SimilarityFilterSettings[2];
            if (c3.Equals('1'))
            {
                chkColon.Checked = true;
            }

            char c4 = msession.UserSettings.SimilarityFilterSettings[3];
            if (c4.Equals('1'))
            {
                chkSemicolon.Checked = true;
            }

            char c5 = msession.UserSettings.SimilarityFilterSettings[4];
            if (c5.Equals('1'))
            {
                chkDoubleQuote.Checked = true;
            }

            char c6 = msession.UserSettings.SimilarityFilterSettings[5];
            if (c6.Equals('1'))
            {
                chkLessThan.Checked = true;
            }

            char c7 = msession.UserSettings.SimilarityFilterSettings[6];
            if (c7.Equals('1'))
            {
                chkUnderline.Checked = true;
            }

            char c8 = msession.UserSettings.SimilarityFilterSettings[7];
            if (c8.Equals('1'))
            {
                chkPlus.Checked = true;
            }

            char c9 = msession.UserSettings.SimilarityFilterSettings[8];
            if (c9.Equals('1'))
            {
                chkMinus.Checked = true;
            }

            char c10 = msession.UserSettings.SimilarityFilterSettings[9];
            if (c10.Equals('1'))
            {
                chkQuestionMark.Checked = true;
            }

            char c11 = msession.UserSettings.SimilarityFilterSettings[10];
            if (c11.Equals('1'))
            {
                chkExclamationMark.Checked = true;
            }

            char c12 = msession.UserSettings.SimilarityFilterSettings[11];
            if (c12.Equals('1'))
            {
                chkDegree.Checked = true;
            }

            char c13 = msession.UserSettings.SimilarityFilterSettings[12];
            if (c13.Equals('1'))
            {
                chkGreaterThan.Checked = true;
            }

            // The saved flag counts as on for '1' or for the 'w' that btnSaveAsStandard_Click
            // writes; any other first character turns the option off.
            char ascii = msession.UserSettings.SimilarityFilterCheckBoxLanguageDefaultValue[0];
            if (ascii.Equals('1') || ascii.Equals('w'))
            {
                chkUseASCII.Checked = true;
            }
            else
            {
                chkUseASCII.Checked = false;
            }

            // Select All is ticked only when all thirteen boxes ended up checked. Setting it here
            // fires no Click, so the boxes are not rewritten.
            if (chkComma.Checked && chkColon.Checked && chkDegree.Checked && chkDoubleQuote.Checked && chkMinus.Checked &&
                chkPeriod.Checked && chkPlus.Checked && chkQuestionMark.Checked && chkExclamationMark.Checked &&
                chkSemicolon.Checked && chkLessThan.Checked && chkGreaterThan.Checked && chkUnderline.Checked)
            {
                chkSelectAll.Checked = true;
            }
        }

        /// <summary>
        /// A saved value of exactly one space leaves the text box alone. Any other value is copied
        /// in, and the string check box is ticked only when string mode was the saved choice and
        /// the argument is 0.
        /// </summary>
        public void setDefaultStringValue(int AnzahlAufrufe)
        {

            if (!msession.UserSettings.SimilarityFilterDefaultStringValue.Equals(" "))
            {
                txtString.Text = msession.UserSettings.SimilarityFilterDefaultStringValue;

                if (msession.UserSettings.SimilarityFilterStringValueOrCheckBoxDefault.Equals("StringValue") && AnzahlAufrufe == 0)
                {
                    chkString.Checked = true;
                }
            }
        }

        /// <summary>
        /// The getter lists checked marks in its own order (comma first), not the order of the
        /// saved flag string; for example, period and minus checked give ['-', '.']. Disabled boxes
        /// still count, because string mode only disables them.
        /// </summary>
        public List<char> Characters
        {
            get
            {
                List<char> characters = new List<char>();
                if (chkComma.Checked) characters.Add(',');
                if (chkColon.Checked) characters.Add(':');
                if (chkDegree.Checked) characters.Add('°');
                if (chkDoubleQuote.Checked) characters.Add('\"');
                if (chkMinus.Checked) characters.Add('-');
                if (chkPeriod.Checked) characters.Add('.');
                if (chkPlus.Checked) characters.Add('+');
                if (chkQuestionMark.Checked) characters.Add('?');
                if (chkExclamationMark.Checked) characters.Add('!');
                if (chkSemicolon.Checked) characters.Add(';');
                if (chkLessThan.Checked) characters.Add('<');
                if (chkGreaterThan.Checked) characters.Add('>');
                if (chkUnderline.Checked) characters.Add('_');
                return characters;
            }
            // Only checks boxes: marks missing from the value leave their boxes as they were, and
            // characters without a box are ignored.
            set
            {
                foreach (char c in value)
                {
                    switch (c)
                    {
                        case ',': chkComma.Checked = true; break;
                        case ':': chkColon.Checked = true; break;
                        case '°': chkDegree.Checked = true; break;
                        case '\"': chkDoubleQuote.Checked = true; break;
                        case '-': chkMinus.Checked = true; break;
                        case '.': chkPeriod.Checked = true; break;
                        case '+': chkPlus.Checked = true; break;
                        case '?': chkQuestionMark.Checked = true; break;
                        case '!': chkExclamationMark.Checked = true; break;
                        case ';': chkSemicolon.Checked = true; break;
                        case '<': chkLessThan.Checked = true; break;
                        case '>': chkGreaterThan.Checked = true; break;
                        case '_': chkUnderline.Checked = true; break;
                    }
                }
            }
        }

        /// <summary>
        /// The getter returns the whole text box as a single entry, or an empty list when the text
        /// is empty, so it never holds more than one string.
        /// </summary>
        public List<string> Strings
        {
            get
            {
                List<string> strings = new List<string>();
                if (txtString.Text.Length != 0)
                    strings.Add(txtString.Text);
                return strings;
            }
            // Appends each string to the current text with no separator, so ["ab", "cd"] adds
            // "abcd". A non-empty list also ticks chkString, which fires chkString_CheckedChanged
            // and switches the dialog to string mode.
            set
            {
                foreach (string a in value)
                {
                    txtString.AppendText(a);
                }

                if (value.Count != 0)
                    chkString.Checked = true;
            }
        }
        /// <summary>
        /// Tells callers whether to use Strings or Characters: true when string mode is selected.
        /// </summary>
        public bool WantsString
        {
            get { return chkString.Checked; }
        }
        public bool UseASCII
        {
            get { return chkUseASCII.Checked; }
            set { chkUseASCII.Checked = value; }
        }

        /// <summary>
        /// Keeps the two modes exclusive in the UI: the text box is enabled exactly when the string
        /// box is checked, and every punctuation box, Select All included, is enabled exactly when
        /// it is not. btnSaveAsStandard_Click relies on txtString.Enabled mirroring this state.
        /// </summary>
        private void chkString_CheckedChanged(object sender, EventArgs e)
        {
            chkColon.Enabled = !chkString.Checked;
            chkComma.Enabled = !chkString.Checked;
            chkDegree.Enabled = !chkString.Checked;
            chkDoubleQuote.Enabled = !chkString.Checked;
            chkMinus.Enabled = !chkString.Checked;
            chkPeriod.Enabled = !chkString.Checked;
            chkPlus.Enabled = !chkString.Checked;
            chkQuestionMark.Enabled = !chkString.Checked;
            chkExclamationMark.Enabled = !chkString.Checked;
            chkSemicolon.Enabled = !chkString.Checked;
            chkGreaterThan.Enabled = !chkString.Checked;
            chkLessThan.Enabled = !chkString.Checked;
            chkUnderline.Enabled = !chkString.Checked;
            chkSelectAll.Enabled = !chkString.Checked;

            txtString.Enabled = chkString.Checked;
        }

        /// <summary>
        /// Wired to Click rather than CheckedChanged, so it reacts only to the user, after the box
        /// has toggled, and setting Select All from code changes no other box.
        /// </summary>
        private void chkSelectAll_Click(object sender, EventArgs e)
        {
            if (chkSelectAll.Checked)
            {
                chkPeriod.Checked = true;
                chkComma.Checked = true;
                chkColon.Checked = true;
                chkSemicolon.Checked = true;
                chkDoubleQuote.Checked = true;
                chkLessThan.Checked = true;
                chkUnderline.Checked = true;
                chkPlus.Checked = true;
                chkMinus.Checked = true;
                chkQuestionMark.Checked = true;
                chkExclamationMark.Checked = true;
                chkDegree.Checked = true;
                chkGreaterThan.Checked = true;
            }
            else
            {
                chkPeriod.Checked = false;
                chkComma.Checked = false;
                chkColon.Checked = false;
                chkSemicolon.Checked = false;
                chkDoubleQuote.Checked = false;
                chkLessThan.Checked = false;
                chkUnderline.Checked = false;
                chkPlus.Checked = false;
                chkMinus.Checked = false;
                chkQuestionMark.Checked = false;
                chkExclamationMark.Checked = false;
                chkDegree.Checked = false;
                chkGreaterThan.Checked = false;
            }
        }

        private void btnSaveAsStandard_Click(object sender, EventArgs e)
        {
            // The text box being enabled means string mode, so only the string and the mode marker
            // are saved, and the stored punctuation flags stay unchanged.
            if (txtString.Enabled)
            {
                msession.UserSettings.SimilarityFilterDefaultStringValue = null;
                msession.UserSettings.SimilarityFilterDefaultStringValue = txtString.Text;
                msession.UserSettings.SimilarityFilterStringValueOrCheckBoxDefault = "StringValue";
            }
            else
            {
                // Concatenating a char onto a null string treats the null as empty, so the
                // assignments below rebuild the flag string from scratch. For example, with only
                // period and comma checked the result is "1100000000000". The order must match the
                // indices read in setDefaultCheckBox.
                msession.UserSettings.SimilarityFilterSettings = null;

                msession.UserSettings.SimilarityFilterSettings += chkPeriod.Checked ? '1' : '0';

                msession.UserSettings.SimilarityFilterSettings += chkComma.Checked ? '1' : '0';
                msession.UserSettings.SimilarityFilterSettings += chkColon.Checked ? '1' : '0';

                msession.UserSettings.SimilarityFilterSettings += chkSemicolon.Checked ? '1' : '0';

                msession.UserSettings.SimilarityFilterSettings += chkDoubleQuote.Checked ? '1' : '0';
                msession.UserSettings.SimilarityFilterSettings += chkLessThan.Checked ? '1' : '0';
                msession.UserSettings.SimilarityFilterSettings += chkUnderline.Checked ? '1' : '0';
                msession.UserSettings.SimilarityFilterSettings += chkPlus.Checked ? '1' : '0';
                msession.UserSettings.SimilarityFilterSettings += chkMinus.Checked ? '1' : '0';
                msession.UserSettings.SimilarityFilterSettings += chkQuestionMark.Checked ? '1' : '0';
                msession.UserSettings.SimilarityFilterSettings += chkExclamationMark.Checked ? '1' : '0';
                msession.UserSettings.SimilarityFilterSettings += chkDegree.Checked ? '1' : '0';
                msession.UserSettings.SimilarityFilterSettings += chkGreaterThan.Checked ? '1' : '0';

                msession.UserSettings.SimilarityFilterStringValueOrCheckBoxDefault = "Checkbox";
            }

            // Saved in both modes: "w" when checked, "f" otherwise; setDefaultCheckBox reads 'w'
            // back as checked.
            msession.UserSettings.SimilarityFilterCheckBoxLanguageDefaultValue = chkUseASCII.Checked ? "w" : "f";
        }

        /// <summary>
        /// Releases the designer container when disposing, then lets the base Form free the
        /// controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout. OK and Cancel carry DialogResult values and are set as the form's
        /// accept and cancel buttons, so Enter or Escape closes the dialog with that result. The
        /// save button has no DialogResult, so saving leaves the dialog open.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.grpCharacters = new System.Windows.Forms.GroupBox();
            this.chkUnderline = new System.Windows.Forms.CheckBox();
            this.chkGreaterThan = new System.Windows.Forms.CheckBox();
            this.chkLessThan = new System.Windows.Forms.CheckBox();
            this.chkSelectAll = new System.Windows.Forms.CheckBox();
            this.chkExclamationMark = new System.Windows.Forms.CheckBox();
            this.chkString = new System.Windows.Forms.CheckBox();
            this.label2 = new System.Windows.Forms.Label();
            this.txtString = new System.Windows.Forms.TextBox();
            this.chkDoubleQuote = new System.Windows.Forms.CheckBox();
            this.chkDegree = new System.Windows.Forms.CheckBox();
            this.chkQuestionMark = new System.Windows.Forms.CheckBox();
            this.chkMinus = new System.Windows.Forms.CheckBox();
            this.chkPlus = new System.Windows.Forms.CheckBox();
            this.chkComma = new System.Windows.Forms.CheckBox();
            this.chkSemicolon = new System.Windows.Forms.CheckBox();
            this.chkColon = new System.Windows.Forms.CheckBox();
            this.chkPeriod = new System.Windows.Forms.CheckBox();
            this.grpComparision = new System.Windows.Forms.GroupBox();
            this.chkUseASCII = new System.Windows.Forms.CheckBox();
            this.btnSaveAsStandard = new System.Windows.Forms.Button();
            this.grpCharacters.SuspendLayout();
            this.grpComparision.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnOK
            // 
            this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(144, 295);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(90, 23);
            this.btnOK.TabIndex = 17;
            this.btnOK.Text = "&OK";
            this.btnOK.UseVisualStyleBackColor = true;
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(240, 295);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(90, 23);
            this.btnCancel.TabIndex = 18;
            this.btnCancel.Text = "&Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // grpCharacters
            // 
            this.grpCharacters.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.grpCharacters.Controls.Add(this.chkUnderline);
            this.grpCharacters.Controls.Add(this.chkGreaterThan);
            this.grpCharacters.Controls.Add(this.chkLessThan);
            this.grpCharacters.Controls.Add(this.chkSelectAll);
            this.grpCharacters.Controls.Add(this.chkExclamationMark);
            this.grpCharacters.Controls.Add(this.chkString);
            this.grpCharacters.Controls.Add(this.label2);
            this.grpCharacters.Controls.Add(this.txtString);
            this.grpCharacters.Controls.Add(this.chkDoubleQuote);
            this.grpCharacters.Controls.Add(this.chkDegree);
            this.grpCharacters.Controls.Add(this.chkQuestionMark);
            this.grpCharacters.Controls.Add(this.chkMinus);
            this.grpCharacters.Controls.Add(this.chkPlus);
            this.grpCharacters.Controls.Add(this.chkComma);
            this.grpCharacters.Controls.Add(this.chkSemicolon);
            this.grpCharacters.Controls.Add(this.chkColon);
            this.grpCharacters.Controls.Add(this.chkPeriod);
            this.grpCharacters.Location = new System.Drawing.Point(12, 12);
            this.grpCharacters.Name = "grpCharacters";
            this.grpCharacters.Size = new System.Drawing.Size(318, 277);
            this.grpCharacters.TabIndex = 0;
            this.grpCharacters.TabStop = false;
            this.grpCharacters.Text = "Characters";
            // 
            // chkUnderline
            // 
            this.chkUnderline.AutoSize = true;
            this.chkUnderline.Location = new System.Drawing.Point(170, 16);
            this.chkUnderline.Name = "chkUnderline";
            this.chkUnderline.Size = new System.Drawing.Size(96, 17);
            this.chkUnderline.TabIndex = 7;
            this.chkUnderline.Text = "Underline (\' _ \')";
            this.chkUnderline.UseVisualStyleBackColor = true;
            // 
            // chkGreaterThan
            // 
            this.chkGreaterThan.AutoSize = true;
            this.chkGreaterThan.Location = new System.Drawing.Point(170, 154);
            this.chkGreaterThan.Name = "chkGreaterThan";
            this.chkGreaterThan.Size = new System.Drawing.Size(110, 17);
            this.chkGreaterThan.TabIndex = 13;
            this.chkGreaterThan.Text = "Greater than (\' > \')";
            this.chkGreaterThan.UseVisualStyleBackColor = true;
            // 
            // chkLessThan
            // 
            this.chkLessThan.AutoSize = true;
            this.chkLessThan.Location = new System.Drawing.Point(6, 154);
            this.chkLessThan.Name = "chkLessThan";
            this.chkLessThan.Size = new System.Drawing.Size(97, 17);
            this.chkLessThan.TabIndex = 6;
            this.chkLessThan.Text = "Less than (\' < \')";
            this.chkLessThan.UseVisualStyleBackColor = true;
            // 
            // chkSelectAll
            // 
            this.chkSelectAll.AutoSize = true;
            this.chkSelectAll.Location = new System.Drawing.Point(6, 16);
            this.chkSelectAll.Name = "chkSelectAll";
            this.chkSelectAll.Size = new System.Drawing.Size(73, 17);
            this.chkSelectAll.TabIndex = 0;
            this.chkSelectAll.Text = "Select All ";
            this.chkSelectAll.UseVisualStyleBackColor = true;
            this.chkSelectAll.Click += new System.EventHandler(this.chkSelectAll_Click);
            // 
            // chkExclamationMark
            // 
            this.chkExclamationMark.AutoSize = true;
            this.chkExclamationMark.Location = new System.Drawing.Point(170, 108);
            this.chkExclamationMark.Name = "chkExclamationMark";
            this.chkExclamationMark.Size = new System.Drawing.Size(132, 17);
            this.chkExclamationMark.TabIndex = 11;
            this.chkExclamationMark.Text = "&Exclamation Mark (\' ! \')";
            this.chkExclamationMark.UseVisualStyleBackColor = true;
            // 
            // chkString
            // 
            this.chkString.AutoSize = true;
            this.chkString.Location = new System.Drawing.Point(6, 181);
            this.chkString.Name = "chkString";
            this.chkString.Size = new System.Drawing.Size(56, 17);
            this.chkString.TabIndex = 14;
            this.chkString.Text = "&String:";
            this.chkString.UseVisualStyleBackColor = true;
            this.chkString.CheckedChanged += new System.EventHandler(this.chkString_CheckedChanged);
            // 
            // label2
            // 
            this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.label2.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label2.Location = new System.Drawing.Point(9, 175);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(303, 2);
            this.label2.TabIndex = 9;
            // 
            // txtString
            // 
            this.txtString.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.txtString.Location = new System.Drawing.Point(6, 204);
            this.txtString.Name = "txtString";
            this.txtString.Size = new System.Drawing.Size(303, 20);
            this.txtString.TabIndex = 15;
            // 
            // chkDoubleQuote
            // 
            this.chkDoubleQuote.AutoSize = true;
            this.chkDoubleQuote.Location = new System.Drawing.Point(6, 131);
            this.chkDoubleQuote.Name = "chkDoubleQuote";
            this.chkDoubleQuote.Size = new System.Drawing.Size(116, 17);
            this.chkDoubleQuote.TabIndex = 5;
            this.chkDoubleQuote.Text = "&Double Quote (\' \" \')";
            this.chkDoubleQuote.UseVisualStyleBackColor = true;
            // 
            // chkDegree
            // 
            this.chkDegree.AutoSize = true;
            this.chkDegree.Location = new System.Drawing.Point(170, 131);
            this.chkDegree.Name = "chkDegree";
            this.chkDegree.Size = new System.Drawing.Size(84, 17);
            this.chkDegree.TabIndex = 12;
            this.chkDegree.Text = "De&gree (\' ° \')";
            this.chkDegree.UseVisualStyleBackColor = true;
            // 
            // chkQuestionMark
            // 
            this.chkQuestionMark.AutoSize = true;
            this.chkQuestionMark.Location = new System.Drawing.Point(170, 85);
            this.chkQuestionMark.Name = "chkQuestionMark";
            this.chkQuestionMark.Size = new System.Drawing.Size(120, 17);
            this.chkQuestionMark.TabIndex = 10;
            this.chkQuestionMark.Text = "&Question Mark (\' ? \')";
            this.chkQuestionMark.UseVisualStyleBackColor = true;
            // 
            // chkMinus
            // 
            this.chkMinus.AutoSize = true;
            this.chkMinus.Location = new System.Drawing.Point(170, 62);
            this.chkMinus.Name = "chkMinus";
            this.chkMinus.Size = new System.Drawing.Size(76, 17);
            this.chkMinus.TabIndex = 9;
            this.chkMinus.Text = "&Minus (\' - \')";
            this.chkMinus.UseVisualStyleBackColor = true;
            // 
            // chkPlus
            // 
            this.chkPlus.AutoSize = true;
            this.chkPlus.Location = new System.Drawing.Point(170, 39);
            this.chkPlus.Name = "chkPlus";
            this.chkPlus.Size = new System.Drawing.Size(71, 17);
            this.chkPlus.TabIndex = 8;
            this.chkPlus.Text = "P&lus (\' + \')";
            this.chkPlus.UseVisualStyleBackColor = true;
            // 
            // chkComma
            // 
            this.chkComma.AutoSize = true;
            this.chkComma.Location = new System.Drawing.Point(6, 62);
            this.chkComma.Name = "chkComma";
            this.chkComma.Size = new System.Drawing.Size(83, 17);
            this.chkComma.TabIndex = 2;
            this.chkComma.Text = "Comm&a (\' , \')";
            this.chkComma.UseVisualStyleBackColor = true;
            // 
            // chkSemicolon
            // 
            this.chkSemicolon.AutoSize = true;
            this.chkSemicolon.Location = new System.Drawing.Point(6, 108);
            this.chkSemicolon.Name = "chkSemicolon";
            this.chkSemicolon.Size = new System.Drawing.Size(97, 17);
            this.chkSemicolon.TabIndex = 4;
            this.chkSemicolon.Text = "S&emicolon (\' ; \')";
            this.chkSemicolon.UseVisualStyleBackColor = true;
            // 
            // chkColon
            // 
            this.chkColon.AutoSize = true;
            this.chkColon.Location = new System.Drawing.Point(6, 85);
            this.chkColon.Name = "chkColon";
            this.chkColon.Size = new System.Drawing.Size(75, 17);
            this.chkColon.TabIndex = 3;
            this.chkColon.Text = "Colo&n (\' : \')";
            this.chkColon.UseVisualStyleBackColor = true;
            // 
            // chkPeriod
            // 
            this.chkPeriod.AutoSize = true;
            this.chkPeriod.Location = new System.Drawing.Point(6, 39);
            this.chkPeriod.Name = "chkPeriod";
            this.chkPeriod.Size = new System.Drawing.Size(78, 17);
            this.chkPeriod.TabIndex = 1;
            this.chkPeriod.Text = "&Period (\' . \')";
            this.chkPeriod.UseVisualStyleBackColor = true;
            // 
            // grpComparision
            // 
            this.grpComparision.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.grpComparision.Controls.Add(this.chkUseASCII);
            this.grpComparision.Location = new System.Drawing.Point(12, 239);
            this.grpComparision.Name = "grpComparision";
            this.grpComparision.Size = new System.Drawing.Size(318, 44);
            this.grpComparision.TabIndex = 1;
            this.grpComparision.TabStop = false;
            this.grpComparision.Text = "Comparision";
            // 
            // chkUseASCII
            // 
            this.chkUseASCII.AutoSize = true;
            this.chkUseASCII.Location = new System.Drawing.Point(6, 19);
            this.chkUseASCII.Name = "chkUseASCII";
            this.chkUseASCII.Size = new System.Drawing.Size(109, 17);
            this.chkUseASCII.TabIndex = 16;
            this.chkUseASCII.Text = "Lang&uage neutral";
            this.chkUseASCII.UseVisualStyleBackColor = true;
            // 
            // btnSaveAsStandard
            // 
            this.btnSaveAsStandard.Location = new System.Drawing.Point(12, 295);
            this.btnSaveAsStandard.Name = "btnSaveAsStandard";
            this.btnSaveAsStandard.Size = new System.Drawing.Size(126, 23);
            this.btnSaveAsStandard.TabIndex = 19;
            this.btnSaveAsStandard.Text = "Speichern als Standard";
            this.btnSaveAsStandard.UseVisualStyleBackColor = true;
            this.btnSaveAsStandard.Click += new System.EventHandler(this.btnSaveAsStandard_Click);
            // 
            // frmSimilarityFilter
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(342, 330);
            this.Controls.Add(this.btnSaveAsStandard);
            this.Controls.Add(this.grpComparision);
            this.Controls.Add(this.grpCharacters);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmSimilarityFilter";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Similarity Filter";
            this.grpCharacters.ResumeLayout(false);
            this.grpCharacters.PerformLayout();
            this.grpComparision.ResumeLayout(false);
            this.grpComparision.PerformLayout();
            this.ResumeLayout(false);

        }
    }
}
