using System;
using System.Drawing;
using System.Windows.Forms;

using Telvinia.TE.Components.Search;

namespace TranslationEditor3
{
    /// <summary>
    /// Search tab "code points" of frmSearch: finds texts of a column with characters of (or, inverted,
    /// outside of) the selected code pages.
    /// </summary>
    public class ucSearchCodepage : UserControl, ISearchWin
    {
        private ucCodePage ucCodePage1;
        private Label lblColumns;
        private ComboBox _cboColumns;
        private CheckBox chkInvert;
        private Button btnFind;
        private Button btnClose;

        public ucSearchCodepage()
        {
            ucCodePage1 = new ucCodePage() { Location = new Point(0, 0) };
            int h = ucCodePage1.Height;
            lblColumns = new Label() { Name = "lblColumns", Text = "Column:", Location = new Point(6, h + 9), Size = new Size(70, 20) };
            _cboColumns = new ComboBox() { Name = "cboColumns", DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(80, h + 6), Size = new Size(200, 21) };
            chkInvert = new CheckBox() { Name = "chkInvert", Text = "Invert", Location = new Point(290, h + 6), Size = new Size(100, 24) };
            btnFind = new Button() { Name = "btnFind", Text = "Find", Location = new Point(6, h + 36), Size = new Size(90, 23) };
            btnClose = new Button() { Name = "btnClose", Text = "Close", Location = new Point(102, h + 36), Size = new Size(90, 23) };
            ucCodePage1.Changed += delegate(object sender, EventArgs e) { SearchChanged = true; };
            _cboColumns.SelectedIndexChanged += delegate(object sender, EventArgs e) { SearchChanged = true; };
            chkInvert.CheckedChanged += delegate(object sender, EventArgs e) { SearchChanged = true; };
            Controls.AddRange(new Control[] { ucCodePage1, lblColumns, _cboColumns, chkInvert, btnFind, btnClose });
            Size = new Size(Math.Max(ucCodePage1.Width, 400), h + 66);
            Name = "ucSearchCodepage";
        }

        public Button CloseBtn { get { return btnClose; } }
        public Button FindBtn { get { return btnFind; } }
        public Button ReplaceBtn { get { return null; } }
        public Button ReplaceAllBtn { get { return null; } }
        public ComboBox cbFind { get { return null; } }
        public ComboBox cbReplace { get { return null; } }
        public ComboBox cboColumns { get { return _cboColumns; } }

        public Searchsettings Settings
        {
            get
            {
                return new Searchsettings() { Invert = Invert, Options = Opts };
            }
            set
            {
                if (value != null)
                    Invert = value.Invert;
            }
        }

        public Searchsettings.SearchTypEnum SearchType { get { return Searchsettings.SearchTypEnum.codepage; } }
        public SearchExtraSettings Opts { get { return new SearchExtraSettings(); } }

        public bool Invert { get { return chkInvert.Checked; } set { chkInvert.Checked = value; } }
        public bool Collapsed { get { return false; } }
        public bool SearchDown { get { return true; } }

        /// <summary>all characters of the selected code pages</summary>
        public string SearchString { get { return ucCodePage1.AllChars; } }
        public string ReplaceString { get { return null; } }

        public ISearchEngine Engine
        {
            get
            {
                string s = SearchString;
                return string.IsNullOrEmpty(s) ? null : new SearchEngineCodePage(s.ToCharArray());
            }
        }

        public bool ValidFindState { get { return !string.IsNullOrEmpty(SearchString) && _cboColumns.SelectedItem != null; } }
        public bool ValidReplaceState { get { return false; } }
        public bool SearchChanged { get; set; }
    }
}
