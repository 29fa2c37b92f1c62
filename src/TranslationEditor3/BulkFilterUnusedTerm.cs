/*
 * Unused-terminology filter with a dialog created once in the constructor. isApplicable reloads
 * the callback parameters from WinTrans.Callback and allows the filter only when the session has
 * exactly one terminology. PrepareFilter adds the dialog's two options to the columns, cultures
 * and terminologies.
 */
using System;
using System.Windows.Forms;

using Telvinia.Globalization;
using Telvinia.TE.DataSource;

namespace TranslationEditor3
{
  public class BulkFilterUnusedTerm : AbsBulkFilterDelegate
  {
    private frmTerminologyFilter dialog;


    public BulkFilterUnusedTerm()
      : base(FilterBits.UnusedTerminology, BulkDelegateInitFact.CreateIniObject("mnuViewFilterUnusedTerminology"))
    {
      dialog = new frmTerminologyFilter();
    }

    protected override bool isApplicable()
    {
      para = WinTrans.Callback;
      return para.Session.Terminologies.Count == 1;
    }



    public override Form Dialog
    {
      get { return dialog; }
    }



    protected override void PrepareFilter()
    {
      Delegate = new FilterUnusedTerminology(para.SourceColumnName,
          para.Session.DataSource.EffSrcCul, para.TargetColumnName,
              para.Session.DataSource.EffTgtCul, para.Session.Terminologies, dialog.FilterNotWords, dialog.FilterUnusedTerms);
    }

  }
}
