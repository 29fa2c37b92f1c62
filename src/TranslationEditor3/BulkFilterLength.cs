/*
 * Length filter with three modes, chosen in one dialog that is created with the object and reused
 * on every run. PrepareDialog tells the dialog whether the data source carries length info before
 * the base preparation runs. PrepareFilter then builds an absolute, relative or length-info filter
 * from the selected comparison.
 */
using System;
using System.Windows.Forms;

using Telvinia.Globalization;
using Telvinia.TE.DataSource;

namespace TranslationEditor3
{
  public class BulkFilterLength : AbsBulkFilterDelegate
  {
    private frmLengthFilter dialog = new frmLengthFilter();


    public BulkFilterLength()
      : base(FilterBits.TextLength, BulkDelegateInitFact.CreateIniObject("mnuViewFilterLength"))
    {
    }

    public override Form Dialog
    {
      get { return dialog; }
    }

    public override void PrepareDialog()
    {
      dialog.HasLengthInfo = para.Session.DataSource.HasLengthInfo;
      base.PrepareDialog();
    }

    protected override void PrepareFilter()
    {
      if (dialog.CurrentComparison == LengthType.Absolute)
      {
        Delegate = new FilterLengthAbsolute(para.TargetColumnName, dialog.TextLength,
            dialog.LengthComparisonType, dialog.CompareByLineAbsolute);
      }
      else if (dialog.CurrentComparison == LengthType.Relative)
      {
        Delegate = new FilterLengthRelative(para.SourceColumnName, para.TargetColumnName,
            dialog.Threshold, dialog.CompareByLineRelative);
      }
      else
      {
        // Any comparison other than Absolute or Relative lands here. It uses the data source's
        // stored length info instead of any dialog values.
        Delegate = new FilterLengthInfo(para.TargetColumnName, para.Session.DataSource.LengthInfo);
      }
    }
  }
}
