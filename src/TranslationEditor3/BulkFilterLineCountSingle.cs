using System;
using System.Windows.Forms;

using Telvinia.TE.DataSource;

namespace TranslationEditor3
{
  /// <summary>
  /// Filter on the number of lines of one column (equal to / less than / greater than a count), dialog frmFltNumLin.
  /// </summary>
  public class BulkFilterLineCountSingle : AbsBulkFilterDelegate
  {
    private frmFltNumLin dialog;
    private dataFilterLineTarget data;

    public BulkFilterLineCountSingle()
      : base(BulkDelegateInitFact.CreateIniObject("mnuViewFilterLineTarget"))
    {
    }

    public override Form Dialog
    {
      get { return dialog; }
    }

    public override void PrepareDialog()
    {
      data = new dataFilterLineTarget(para.ColDisps, para.ColNames);
      dialog = FormFac.getDia(data);
    }

    protected override void PrepareFilter()
    {
      Delegate = new FilterLineCountSingle(data.rel, data.vals[data.index], data.count);
    }
  }
}
