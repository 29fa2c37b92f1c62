/*
 * Format-match filter with no settings of its own. PrepareFilter builds a FilterFormats over the
 * source and target column names from the callback parameters.
 */
using System;
using System.Windows.Forms;

using Telvinia.Globalization;
using Telvinia.TE.DataSource;

namespace TranslationEditor3
{
  public class BulkFilterFormats : AbsBulkFilterDelegate
  {

    public BulkFilterFormats()
      : base(FilterBits.FormatMatch, BulkDelegateInitFact.CreateIniObject("mnuViewFilterFormats"))
    {

    }


    protected override void PrepareFilter()
    {
      Delegate = new FilterFormats(para.SourceColumnName, para.TargetColumnName);
    }

  }
}
