/*
 * No-terminology-entry filter: PrepareFilter builds the check from the source and target columns,
 * the data source's effective source and target cultures, and the session's terminologies.
 */
using System;
using System.Windows.Forms;

using Telvinia.Globalization;
using Telvinia.TE.DataSource;

namespace TranslationEditor3
{
  public class BulkFilterNoTerm : AbsBulkFilterDelegate
  {

    public BulkFilterNoTerm()
      : base(FilterBits.NoTerminology, BulkDelegateInitFact.CreateIniObject("mnuViewFilterNoTerminologyEntry"))
    {

    }

    protected override void PrepareFilter()
    {
      Delegate = new FilterNoTerminologyEntry(para.SourceColumnName,
          para.Session.DataSource.EffSrcCul, para.TargetColumnName,
              para.Session.DataSource.EffTgtCul, para.Session.Terminologies);
    }

  }
}
