/*
 * No-TM-match filter with a settings dialog created once in the constructor. PrepareFilter passes
 * the dialog's case-sensitivity, special-filter and threshold values together with the cultures,
 * the translation memory and the file name.
 */
using System;
using System.Windows.Forms;

using Telvinia.Globalization;
using Telvinia.TE.DataSource;

namespace TranslationEditor3
{
  public class NewFilterNoTM : AbsBulkFilterDelegate
  {
    private frmFilterTMMatch dialog;

    public NewFilterNoTM()
      : base(FilterBits.NoTMMatch, BulkDelegateInitFact.CreateIniObject("mnuViewFilterNoTMMatch"))
    {
      dialog = new frmFilterTMMatch();
    }

    public override Form Dialog
    {
      get { return dialog; }
    }


    protected override void PrepareFilter()
    {
      // This false is the only argument that differs from NewFilterTM, which passes true here.
      Delegate = new FilterNoTranslationMemoryMatch(para.SourceCulture,
          para.TargetCulture, para.Session.TranslationMemory,
          dialog.CaseSensitive, dialog.FilterSpecial, false,
          dialog.Threshold, para.Session.DataSource.Filename);
    }

  }
}
