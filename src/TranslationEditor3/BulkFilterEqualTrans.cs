/*
 * Equal-translation filter: PrepareFilter builds a FilterEqualTranslations for the target column.
 * It passes a list of compare columns that holds only the source column.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Telvinia.Globalization;
using Telvinia.TE.DataSource;

namespace TranslationEditor3
{
  public class BulkFilterEqualTrans : AbsBulkFilterDelegate
  {

    public BulkFilterEqualTrans()
      : base(FilterBits.EqualTranslation, BulkDelegateInitFact.CreateIniObject("mnuViewFilterEqualTranslation"))
    {

    }


    protected override void PrepareFilter()
    {
      Delegate = new FilterEqualTranslations(new List<string>() { para.SourceColumnName }, para.TargetColumnName);
    }

  }
}
