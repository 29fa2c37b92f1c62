/*
 * Translation-memory multi-match filter, registered with FilterBits.None. PrepareFilter builds it
 * from the source and target cultures, the session's translation memory and the data source's file
 * name.
 */
using System;
using System.Windows.Forms;

using Telvinia.Globalization;
using Telvinia.TE.DataSource;

namespace TranslationEditor3
{
  public class BulkFilterTMMultiMatches : AbsBulkFilterDelegate
  {
    public BulkFilterTMMultiMatches()
      : base(FilterBits.None, BulkDelegateInitFact.CreateIniObject("mnuViewFilterTMMultiMatches"))
    {

    }


    protected override void PrepareFilter()
    {
      Delegate = new FilterTMMultiMatches(para.SourceCulture, para.TargetCulture, para.Session.TranslationMemory, para.Session.DataSource.Filename);
    }

  }
}
