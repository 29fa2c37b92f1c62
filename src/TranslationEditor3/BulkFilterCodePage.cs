/*
 * Code-page filter that takes user input. PrepareDialog builds a code-page dialog for the target
 * culture, Dialog exposes it, and PrepareFilter reads the allowed characters and the invert choice
 * from it.
 */
using System;
using System.Windows.Forms;

using Telvinia.Globalization;
using Telvinia.TE.DataSource;

namespace TranslationEditor3
{
  public class BulkFilterCodePage : AbsBulkFilterDelegate
  {

    private frmFilterCodepage dia;

    public BulkFilterCodePage()
      : base(BulkDelegateInitFact.CreateIniObject("mnuViewFilterCodePage"))
    {

    }

    public override void PrepareDialog()
    {
      dia = new frmFilterCodepage(para.TargetCulture);
    }

    protected override void PrepareFilter()
    {
      // Relies on PrepareDialog having run first, since dia is only assigned there.
      Delegate = new FilterCodepage(dia.ValidChars, para.TargetColumnName, dia.invertSelected);
    }

    public override Form Dialog
    {
      get
      {
        return dia;
      }
    }    

  }
}
