/*
 * Builds small WinForms dialogs out of fixed-cell tables, auto-sizing vertical lists, titled group
 * boxes and preset controls. A frm stacks the controls it is given top to bottom in a myLst. gbTbl
 * and gbLst wrap a table or list in a titled group box. panelOKCancel holds OK and Cancel buttons
 * that copy their DialogResult to the owning form and close it. dataFilterLineTarget keeps
 * parallel display and value lists with a selected index, a count and a rel for one filter line.
 */
using System.Windows.Forms;
using System.Collections.Generic;
using System.Drawing;
using Telvinia.TE.DataSource;
namespace TranslationEditor3
{
    #region diaContents
    public class diaContent
    {
        public string DiaTitle { get; protected set; }
    }

    public class dataFilterLineTarget : diaContent
    {
        public rel rel { get; set; }
        public List<string> Disps { get; protected set; }
        public List<string> vals { get; protected set; }
        public int index { get; set; }
        /// <summary>
        /// Returns null when index is 0 or below, so vals[0] is never returned; otherwise it
        /// returns vals[index], which throws if index is not below vals.Count.
        /// </summary>
        public object spalte
        {
            get
            {
                if (index <= 0) { return null; }
                return vals[index];
            }
        }
        public int count { get; set; }
        public dataFilterLineTarget(List<string> Disps, List<string> vals)
        {
            this.Disps = Disps;
            this.vals = vals;
            // Selection starts on the last display entry: with three Disps, index is 2 and spalte
            // returns vals[2]. With an empty Disps, index is -1 and spalte returns null.
            index = this.Disps.Count - 1;
            count = 1;
            rel = rel.eq;
        }
    }

    #endregion


    #region labels
    public class gbGridLbl : Label, doLayout
    {
        public gbGridLbl(string txt) : base()
        {
            this.TextAlign = ContentAlignment.BottomLeft;
            this.Text = txt;
            this.Dock = DockStyle.Fill;
        }
    }
    public class FixLbl : Label, doLayout
    {
        public FixLbl(string txt) : base()
        {
            this.TextAlign = ContentAlignment.BottomLeft;
            this.Text = txt;
        }
    }
    #endregion


    #region layout
    public abstract class myTbl : TableLayoutPanel, doChildren
    {
        public abstract int w { get; }
        public abstract int h { get; }

        /// <summary>
        /// Reads the abstract w and h before any derived constructor body has run, so the overrides
        /// only give real sizes if they need no derived fields. Example: a 2x1 table with w 80 and
        /// h 25 is 160x25.
        /// </summary>
        public myTbl(int c, int r)
        {
            for (int ic = 0; ic < c; ic += 1) { ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, w)); }
            for (int ir = 0; ir < r; ir += 1) { RowStyles.Add(new RowStyle(SizeType.Absolute, h)); }
            Size = new Size(w * c, h * r);
        }
        /// <summary>
        /// Puts the control in the given cell. The column and row are not checked against the
        /// styles the constructor created.
        /// </summary>
        public void Add(Control c, int col, int row)
        {
            Controls.Add(c);
            SetColumn(c, col);
            SetRow(c, row);
        }
    }
    public class myLst : TableLayoutPanel, doChildren
    {
        public myLst() : base()
        {
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        }
        public void Add(Control c)
        {
            // Each call adds one auto-size row. The new row index is Controls.Count - 1, so
            // controls stack in the order they are added, as long as only this method adds them.
            RowStyles.Add(new RowStyle(SizeType.AutoSize));
            Controls.Add(c);
            SetRow(c, Controls.Count - 1);
            SetColumn(c, 0);
        }
    }
    public class mytbl2 : myTbl
    {
        private int _w; private int _h;
        public override int w { get { return _w; } }
        public override int h { get { return _h; } }
        public mytbl2(int c, int r, Size s) : this(c, r, s.Width, s.Height) { }
        public mytbl2(int c, int r, int w, int h) : base(c, r)
        {
            _w = w; _h = h;
            // The base constructor ran while _w and _h were still 0 and created zero-sized styles.
            // Clearing them and rebuilding with the stored sizes makes mytbl2(2, 1, 80, 25) end up
            // 160x25.
            ColumnStyles.Clear(); RowStyles.Clear();
            for (int ic = 0; ic < c; ic += 1) { ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, this.w)); }
            for (int ir = 0; ir < r; ir += 1) { RowStyles.Add(new RowStyle(SizeType.Absolute, this.h)); }
            Size = new Size(this.w * c, this.h * r);

        }
    }
    #endregion
    public abstract class gbTbl : GroupBox, doLayout
    {
        protected myTbl l;
        public gbTbl(myTbl tbl, string title) : base()
        {
            Text = title;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Controls.Add(l = tbl);
            // The box starts at the table's size and then auto-sizes around the table, which sits
            // 5 px in and 15 px down.
            Size = l.Size;
            l.Location = new Point(5, 15);
        }
    }
    public abstract class gbLst : GroupBox, doChildren
    {
        protected myLst l;
        public gbLst(myLst tbl, string title) : base()
        {
            Text = title;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Controls.Add(l = tbl);
            Size = l.Size;
            l.Location = new Point(5, 15);
        }

    }

    #region diaControls
    public class gbNumUpDn : NumericUpDown, doLayout
    {
        /// <summary>
        /// Truncates the decimal Value. The range is 0 to 12. ReadOnly blocks typing, but the spin
        /// buttons still change the value.
        /// </summary>
        public int ValInt { get { return (int)Value; } }
        public gbNumUpDn() : base()
        {
            Dock = DockStyle.Fill;
            Minimum = new decimal(0);
            Maximum = new decimal(12);
            ReadOnly = true;
        }
    }
    public class gbCboBox : ComboBox, doLayout
    {
        public gbCboBox() : base()
        {
            DropDownStyle = ComboBoxStyle.DropDownList;
        }
        public gbCboBox(object[] items) : this()
        {
            Items.AddRange(items);
        }
    }

    #endregion

    #region DialogOkCancel

    public abstract class BtnSys : Button, doLayout
    {
        public Form f { get { return FindForm(); } }
        public BtnSys()
        {
            Size = Sizes.btn;
            Click += (o, e) => hClick();
        }
        protected void hClick()
        {
            // FindForm returns the containing form, so this throws if the button is not on a form.
            f.DialogResult = DialogResult; f.Close();
        }
        void dv(object o, System.EventArgs e) { hClick(); }
    }
    public class BtnOK : BtnSys
    {
        public BtnOK()
        {
            DialogResult = DialogResult.OK;
            Text = "OK";
        }
    }
    public class BtnCancel : BtnSys
    {
        public BtnCancel()
        {
            DialogResult = DialogResult.Cancel;
            Text = "Cancel";
        }
    }
    public class panelOKCancel : myTbl
    {
        public override int w { get { return Sizes.btn.Width; } }
        public override int h { get { return Sizes.btn.Height; } }
        /// <summary>
        /// Field initializers run before the base constructor, so both buttons already exist when
        /// the constructor adds them. Since w and h come from the shared Sizes.btn, the base
        /// constructor gets the real button size.
        /// </summary>
        public BtnOK btnOk = new BtnOK();
        public BtnCancel btnCancel = new BtnCancel();
        public panelOKCancel() : base(2, 1)
        {
            Add(btnOk, 0, 0);
            Add(btnCancel, 1, 0);
        }
    }

    #endregion
    public class frm : Form, doChildren
    {
        private Panel panel;
        /// <summary>
        /// Each given control becomes one row of a myLst, in argument order. The dialog auto-sizes
        /// to fit them and is brought to the front once it is shown.
        /// </summary>
        public frm(params Control[] cs) : base()
        {
            Icon = null;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Controls.Add(panel = new myLst());
            foreach (var c in cs) { ((myLst)panel).Add(c); }
            Shown += (o, e) => this.BringToFront();
            Style.S1.treatFrm(this);
        }
        void dw(object o, System.EventArgs e) { BringToFront(); }
    }
}
