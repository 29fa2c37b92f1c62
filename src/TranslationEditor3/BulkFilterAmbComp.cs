/*
 * Registers the ambiguous-compression filter under its menu entry and FilterBits flag.
 * PrepareFilter builds a FilterAmbiguousCompression that takes no columns or cultures from the
 * callback parameters.
 */
using System;
using System.Windows.Forms;

using Telvinia.Globalization;
using Telvinia.TE.DataSource;

namespace TranslationEditor3
{
  public class BulkFilterAmbComp : AbsBulkFilterDelegate
  {

    public BulkFilterAmbComp()
      : base(FilterBits.AmbiguousCompression, BulkDelegateInitFact.CreateIniObject("mnuViewFilterAmbiguousCompression"))
    {

    }


    protected override void PrepareFilter()
    {
      Delegate = new FilterAmbiguousCompression();
    }

  }
}
