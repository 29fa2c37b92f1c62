/*
 * Spelling filter over the target column. PrepareFilter passes the callback's spell checker cast
 * to DocSpellCheck, and the cast throws InvalidCastException if the checker is another type.
 */
using System;
using System.Windows.Forms;

using Telvinia.Globalization;
using Telvinia.TE.DataSource;
using Telvinia.Data.SpellCheck;

namespace TranslationEditor3
{
  public class BulkFilterSpelling : AbsBulkFilterDelegate
  {

    public BulkFilterSpelling()
      : base(FilterBits.Spelling, BulkDelegateInitFact.CreateIniObject("mnuViewFilterSpelling"))
    {

    }

    protected override void PrepareFilter()
    {
      Delegate = new FilterSpelling(para.TargetColumnName, (DocSpellCheck)para.Spellcheck);
    }

  }
}
