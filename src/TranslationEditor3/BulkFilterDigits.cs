/*
 * Digit filter: PrepareFilter builds a digits-type FilterSimilarity between the source and target
 * columns, passing null character and string lists.
 */
using System;
using System.Windows.Forms;

using Telvinia.Globalization;
using Telvinia.TE.DataSource;

namespace TranslationEditor3
{
  public class BulkFilterDigits : AbsBulkFilterDelegate
  {

    public BulkFilterDigits()
      : base(FilterBits.Digits, BulkDelegateInitFact.CreateIniObject("mnuViewFilterDigits"))
    {

    }

    protected override void PrepareFilter()
    {
      // The final true sits in the position where BulkFilterPunkt passes the dialog's UseASCII
      // value.
      Delegate = new FilterSimilarity(SimilarityType.Digits, null, null,
          para.SourceColumnName, para.TargetColumnName, para.SourceCulture,
          para.TargetCulture, true);
    }

  }
}
