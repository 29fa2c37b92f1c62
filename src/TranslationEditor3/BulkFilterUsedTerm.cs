/*
 * Used-terminology filter: PrepareFilter builds it from the source and target columns, the data
 * source's effective cultures and the session's terminologies. These are the same inputs the
 * no-terminology-entry filter uses.
 */
using System;
using System.Windows.Forms;

using Telvinia.Globalization;
using Telvinia.TE.DataSource;

namespace TranslationEditor3
{
  public class BulkFilterUsedTerm : AbsBulkFilterDelegate
  {

    public BulkFilterUsedTerm()
      : base(FilterBits.UsedTerminology, BulkDelegateInitFact.CreateIniObject("mnuViewFilterUsedTerminology"))
    {

    }


    protected override void PrepareFilter()
    {
      Delegate = new FilterUsedTerminology(para.SourceColumnName,
          para.Session.DataSource.EffSrcCul, para.TargetColumnName,
              para.Session.DataSource.EffTgtCul, para.Session.Terminologies);
    }

  }
}
