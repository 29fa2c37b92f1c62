using System;
using System.Drawing;
using System.Windows.Forms;

using Telvinia.Globalization;

namespace TranslationEditor3
{
    /// <summary>
    /// Options of the upper case filter: the text column and the minimum share of upper case letters (1-100 %).
    /// </summary>
    public class frmFilterUppercase : Form
    {
        private Label lblColumn;
        private ComboBox cboColumn;
        private Label lblRatio;
        private NumericUpDown nudRatio;
        private Button btnOK;
        private Button btnCancel;

        private class ColumnItem
        {
            public DataGridViewColumn Column;
            public override string ToString() { return Column.HeaderText; }
        }

        public frmFilterUppercase(DataGridViewColumnCollection columns, DataGridViewColumn current)
        {
            lblColumn = new Label() { Name = "lblColumn", Text = "Column:", Location = new Point(12, 15), Size = new Size(120, 20) };
            cboColumn = new ComboBox() { Name = "cboColumn", DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(140, 12), Size = new Size(180, 21) };
            lblRatio = new Label() { Name = "lblRatio", Text = "Upper case letters (%):", Location = new Point(12, 45), Size = new Size(120, 20) };
            nudRatio = new NumericUpDown() { Name = "nudRatio", Minimum = 1, Maximum = 100, Value = 100, Location = new Point(140, 42), Size = new Size(60, 20) };
            btnOK = new Button() { Name = "btnOK", Text = "OK", DialogResult = DialogResult.OK, Location = new Point(164, 78), Size = new Size(75, 23) };
            btnCancel = new Button() { Name = "btnCancel", Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(245, 78), Size = new Size(75, 23) };

            foreach (DataGridViewColumn col in columns)
            {
                // only the visible text columns can be filtered
                if (!col.Visible || !col.Name.StartsWith("txt"))
                    continue;
                ColumnItem item = new ColumnItem() { Column = col };
                cboColumn.Items.Add(item);
                if (col == current)
                    cboColumn.SelectedItem = item;
            }
            if (cboColumn.SelectedIndex < 0 && cboColumn.Items.Count > 0)
                cboColumn.SelectedIndex = 0;
            btnOK.Enabled = cboColumn.Items.Count > 0;

            Controls.AddRange(new Control[] { lblColumn, cboColumn, lblRatio, nudRatio, btnOK, btnCancel });
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            ClientSize = new Size(332, 113);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Name = "frmFilterUppercase";
            Text = "Upper case filter";
            if (LanguageTexts.DefaultTexts != null)
                LanguageTexts.DefaultTexts.LocalizeControls(this, Name);
        }

        /// <summary>name of the chosen column</summary>
        public string FilterColumn
        {
            get { return cboColumn.SelectedItem == null ? null : ((ColumnItem)cboColumn.SelectedItem).Column.Name; }
        }

        public int Ratio { get { return (int)nudRatio.Value; } set { nudRatio.Value = value; } }
    }
}
