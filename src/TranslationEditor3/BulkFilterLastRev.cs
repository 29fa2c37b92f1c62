/*
 * Builds a changes-to-revision filter from a revision the user picks. PrepareDialog creates a
 * revision-selection dialog for the session, and PrepareFilter reads the selected revision number
 * from it.
 */
using System;
using System.Windows.Forms;

using Telvinia.Globalization;
using Telvinia.TE.DataSource;
using Telvinia.Drawing.RevisionGraph;

namespace TranslationEditor3
{
  public class BulkFilterLastRev : AbsBulkFilterDelegate
  {
    private frmRevisionSelection dlg;

    public BulkFilterLastRev()
      : base(FilterBits.ChangesToRevision, BulkDelegateInitFact.CreateIniObject("mnuViewFilterChangesToRevision"))
    {

    }


    public override Form Dialog
    {
      get { return dlg; }
    }

    public override void PrepareDialog()
    {
      dlg = new frmRevisionSelection(para.Session);
    }


    protected override void PrepareFilter()
    {
      // The cast requires a database-backed data source. Any data source that is not IDbDataSource
      // throws InvalidCastException here.
      Delegate = new FilterChangesToRevision((IDbDataSource)para.Session.DataSource, dlg.SelectedRevision.RevisionNumber);
    }

  }
}
