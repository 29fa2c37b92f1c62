/*
 * Group box for editing a line-count filter. It loads the column, comparison and break count from
 * the target once, and each control then writes its changes straight back into that same object.
 */
using System;
using System.Linq;
using Telvinia.TE.DataSource;
using TranslationEditor3.Properties;

namespace TranslationEditor3
{
    public class gbLstFltNumLin : gbLst
    {
        internal gbNumUpDn nudLineCount;
        internal gbCboBox cboSpalte;
        internal gbCboBox cboOp;

        public gbLstFltNumLin(dataFilterLineTarget dflt) : 
			base(new myLst(), "Filter Zeilenanzahl")
        {
            l.Add(new FixLbl("Spalte:"));
            l.Add(cboSpalte = 
				new gbCboBox(dflt.Disps.Cast<object>().ToArray()));
            l.Add(new FixLbl("Vergleich:"));
            l.Add(cboOp = new gbCboBox(new object[] { "gleich", "kleiner als", "grösser als" }));
            l.Add(new FixLbl("Umbrüche:"));
            l.Add(nudLineCount = new gbNumUpDn());

            dataFilterLineTarget = dflt;

            // Clamps the stored column index to the last available column. For example, index 5
            // with three columns selects 2.
            cboSpalte.SelectedIndex = 
				Math.Min(cboSpalte.Items.Count - 1, dataFilterLineTarget.index);
            nudLineCount.Value = dataFilterLineTarget.count;
            // Comparison items map to rel values by position, so their order must match the enum.
            cboOp.SelectedIndex = (int)dataFilterLineTarget.rel;

            // Handlers are attached only after the initial values are set, so loading those values
            // does not write back into the target.
            cboSpalte.SelectedIndexChanged += (o, e) =>
                dataFilterLineTarget.index = cboSpalte.SelectedIndex;
            cboOp.SelectedIndexChanged += (o, e) =>
                dataFilterLineTarget.rel = (rel)cboOp.SelectedIndex;
            nudLineCount.ValueChanged += (o, e) =>
                dataFilterLineTarget.count = nudLineCount.ValInt;
        }
        public dataFilterLineTarget dataFilterLineTarget
        {
            get;
            protected set; 
        }
    }
}
