/*
 * Uppercase filter on a user-chosen column. PrepareDialog hands the grid's columns and the current
 * cell's column to the dialog, and PrepareFilter reads the chosen column and ratio back from it.
 */
using System;
using System.Windows.Forms;

using Telvinia.Globalization;
using Telvinia.TE.DataSource;

namespace TranslationEditor3
{
  public class BulkFilterUpper : AbsBulkFilterDelegate
  {
    private frmFilterUppercase dialog;


    public BulkFilterUpper()
      : base(FilterBits.Uppercase, BulkDelegateInitFact.CreateIniObject("mnuViewFilterUppercase"))
    {

    }

    public override Form Dialog
    {
      get { return dialog; }
    }

    public override void PrepareDialog()
    {
      // Stays null when the grid has no current cell, and the dialog then receives null as the
      // current column.
      DataGridViewColumn cur = null;
      if (para.dgv.CurrentCell != null)
      {
        cur = para.dgv.CurrentCell.OwningColumn;
      }
      dialog = new frmFilterUppercase(para.dgv.Columns, cur);
    }

    protected override void PrepareFilter()
    {
      Delegate = new FilterUppercase(dialog.FilterColumn, dialog.Ratio);
    }

  }
}
