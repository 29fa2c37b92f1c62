/*
 * Punctuation filter driven by a similarity dialog. PrepareDialog creates and localizes the
 * dialog, then seeds it from each FilterSimilarity already in the cache, so a later filter
 * overwrites what an earlier one set; with none cached it falls back to defaults. PrepareFilter
 * builds either a strings-based or a characters-based similarity filter, depending on the dialog's
 * choice.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Telvinia.Globalization;
using Telvinia.TE.DataSource;

namespace TranslationEditor3
{
  public class BulkFilterPunkt : AbsBulkFilterDelegate
  {
    private frmSimilarityFilter dialog;


    public BulkFilterPunkt()
      : base(FilterBits.Punctuation, BulkDelegateInitFact.CreateIniObject("mnuViewFilterPunctuation"))
    {

    }

    public override Form Dialog
    {
      get { return dialog; }
    }

    public override void PrepareDialog()
    {
      dialog = new frmSimilarityFilter(para.Session);

      LanguageTexts.DefaultTexts.LocalizeControls(dialog, 
        "frmSimilarityFilter");

      // Numbers the similarity filters seen so far. It is passed to setDefaultStringValue and
      // decides whether the defaults below are applied.
      int count = 0;
      foreach (IFilter f in para.Cache.Filters)
      {
        if (f is FilterSimilarity)
        {
          count++;
          SimilarityFilter filt = ((FilterSimilarity)f).SimFilter;

          if (filt.Characters != null)
          {
            // The dialog gets a copy of the filter's list, so edits in the dialog leave the cached
            // filter's list unchanged.
            dialog.Characters = new List<char>(filt.Characters);
            dialog.setDefaultStringValue(count);
            
          }

          if (filt.Strings != null)
          {
            dialog.Strings = new List<string>(filt.Strings);
            dialog.setDefaultCheckBox();
            
          }

          dialog.UseASCII = filt.UseASCII;
        }
      }
      // No similarity filter is cached, so both default setups are applied, with count still 0.
      if (count == 0)
      {
        dialog.setDefaultCheckBox();
        dialog.setDefaultStringValue(count);
      }

    }



    protected override void PrepareFilter()
    {
      // If strings only have to be filtered
      if (dialog.WantsString)
      {
        Delegate = new FilterSimilarity(SimilarityType.Strings, null,
            dialog.Strings, para.SourceColumnName, para.TargetColumnName,
            para.Session.DataSource.EffSrcCul, para.Session.DataSource.EffTgtCul, dialog.UseASCII);
        // Returning here means exactly one of the two similarity filters is built per call.
        return;
      }

      // if chars have to be filtered
      Delegate = new FilterSimilarity(SimilarityType.Characters, dialog.Characters,
          null, para.SourceColumnName, para.TargetColumnName,
          para.Session.DataSource.EffSrcCul, para.Session.DataSource.EffTgtCul, dialog.UseASCII);
    }

  }
}
