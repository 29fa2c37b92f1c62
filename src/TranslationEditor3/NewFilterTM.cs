/*
 * TM-match filter built from the same FilterNoTranslationMemoryMatch class as NewFilterNoTM. The
 * dialog created in the constructor supplies case sensitivity, special filtering and the
 * threshold.
 */
using System;
using System.Windows.Forms;

using Telvinia.Globalization;
using Telvinia.TE.DataSource;

namespace TranslationEditor3
{
  public class NewFilterTM : AbsBulkFilterDelegate
  {
    private frmFilterTMMatch dialog;

    public NewFilterTM()
      : base(FilterBits.TMMatch, BulkDelegateInitFact.CreateIniObject("mnuViewFilterTMMatch"))
    {
      dialog = new frmFilterTMMatch();
    }

    public override Form Dialog
    {
      get { return dialog; }
    }


    protected override void PrepareFilter()
    {
      // This true, where NewFilterNoTM passes false, is the only argument that differs between the
      // two filters.
      Delegate = new FilterNoTranslationMemoryMatch(para.SourceCulture, 
          para.TargetCulture, para.Session.TranslationMemory,
          dialog.CaseSensitive, dialog.FilterSpecial, true,
          dialog.Threshold, para.Session.DataSource.Filename);
    }

  }
}
