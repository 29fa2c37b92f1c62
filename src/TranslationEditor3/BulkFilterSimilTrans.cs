/*
 * Similar-translation filter: the constructor registers it under its menu entry and FilterBits
 * flag. PrepareFilter builds a FilterSimilarTranslations over the source and target column names.
 */
using System;
using System.Windows.Forms;

using Telvinia.Globalization;
using Telvinia.TE.DataSource;

namespace TranslationEditor3
{
  public class BulkFilterSimilTrans : AbsBulkFilterDelegate
  {


    protected override void PrepareFilter()
    {
      Delegate = new FilterSimilarTranslations(para.SourceColumnName, para.TargetColumnName);
    }

    public BulkFilterSimilTrans()
      : base(FilterBits.SimTranslation, BulkDelegateInitFact.CreateIniObject("mnuViewFilterSimTranslation"))
    {
    }
  }
}
