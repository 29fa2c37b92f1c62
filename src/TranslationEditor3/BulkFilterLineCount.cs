/*
 * Line-count filter: PrepareFilter builds a FilterLineCount over the source and target columns.
 * Unlike most filters here, its base constructor receives no FilterBits value.
 */
using System;
using System.Windows.Forms;

using Telvinia.Globalization;
using Telvinia.TE.DataSource;

namespace TranslationEditor3
{
  public class BulkFilterLineCount : AbsBulkFilterDelegate
  {

    public BulkFilterLineCount()
      : base(BulkDelegateInitFact.CreateIniObject("mnuViewFilterLineCount"))
    {

    }


    protected override void PrepareFilter()
    {
      Delegate = new FilterLineCount(para.SourceColumnName, para.TargetColumnName);
    }

  }
}
