/*
 * Keeps each known code page in one of two binding lists, left for available and right for
 * selected, and moves pages between them by button or double-click. Every move removes a page from
 * one list and inserts it at the index findIndex computes in the other, so both lists stay ordered
 * by Name without a full re-sort. The two selection handlers let only one list box hold a
 * selection at a time and enable the matching button. Each move raises Changed, and AllChars then
 * builds its characters from the right list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using System.Windows.Forms;

using Telvinia.Globalization;

namespace TranslationEditor3
{
  public partial class ucCodePage : UserControl
  {
    System.Globalization.CultureInfo ci;
    List<CodePage> cps;
    /// <summary>
    /// Available pages, ordered by Name; bound through a BindingSource so lbLeft follows every
    /// insert and remove.
    /// </summary>
    BindingList<CodePage> left;
    /// <summary>
    /// Selected pages, ordered the same way; Selection and AllChars read only this list.
    /// </summary>
    BindingList<CodePage> right;

    public ucCodePage()
    {
      this.InitializeComponent();
      // Must run after InitializeComponent, because it binds and wires the list boxes created
      // there.
      myInit();
      Name = "ucCodepage";
    }

    public ListBox SelectionControl { get { return lbRight; } }
    void myInit()
    {
      cps = CodePageCollection.Singleton.GetAllKnownPages();
      left = new BindingList<CodePage>();
      // Inserting at findIndex sorts the pages whatever order they arrive in: B then A gives B at
      // 0, then A at 0, so the list is A, B.
      foreach (var cp in cps)
        left.Insert(findIndex(left, cp), cp);

      right = new BindingList<CodePage>();
      BindingSource bsLeft = new BindingSource();
      BindingSource bsRight = new BindingSource();
      bsLeft.DataSource = left;
      lbLeft.DataSource = bsLeft;
      lbLeft.DisplayMember = "Name";
      lbLeft.SelectedIndexChanged += new EventHandler(selectionLeftChanged);
      // Sets the button's Enabled state from the initial selection before the user acts.
      selectionLeftChanged(this, EventArgs.Empty);
      bsRight.DataSource = right;
      lbRight.DataSource = bsRight;
      lbRight.DisplayMember = "Name";
      lbRight.SelectedIndexChanged += new EventHandler(selectionRightChanged);
      selectionRightChanged(this, EventArgs.Empty);
    }

    /// <summary>
    /// ToList returns a new list, so callers can change it without touching the right list.
    /// </summary>
    public List<CodePage> Selection { get { return right.ToList(); } }

    /// <summary>
    /// creates a complete string containing all characters in all selected CodePages.
    /// multiple occurences of the same character are skipped.
    /// </summary>
    string CombineAllSelected()
    {
      // The dictionary works as a sorted set: the keys come out in char order with duplicates
      // dropped, so pages "ba" and "ac" give "abc".
      var collection = new SortedDictionary<char, bool>();
      foreach (var cp in right)
        foreach (var c in cp.chars)
          if (!collection.ContainsKey(c))
            collection.Add(c, true);
      return new string(collection.Keys.ToArray());
    }

    public string AllChars
    {
      get
      {
        // One page returns its characters in its own order with any repeats kept; no pages returns
        // null; two or more return the sorted, combined set.
        if (Selection.Count == 1)
          return new string(right[0].chars.ToArray());
        else if (Selection.Count < 1)
          return null;
        return CombineAllSelected();
      }
    }

    private void btnLeftToRight_Click( object sender, EventArgs e )
    {
      SuspendLayout();
      moveCurrentLTR();
      ResumeLayout();
      onChanged();
    }

    private void btnRightToLeft_Click( object sender, EventArgs e )
    {
      SuspendLayout();
      moveCurrentRTL();
      ResumeLayout();
      onChanged();
    }

    void moveCurrentLTR()
    {
      lbLeft.BeginUpdate();
      lbRight.BeginUpdate();
      // SelectedItems is copied first because removing items from the bound list changes it while
      // it would be enumerated.
      List<object> selection = new List<object>();
      foreach (var item in lbLeft.SelectedItems)
        selection.Add(item);
      foreach (var sel in selection)
      {
        left.Remove(sel as CodePage);
        int idx = findIndex(right, sel as CodePage);
        right.Insert(idx, sel as CodePage);
      }
      lbLeft.ClearSelected();
      lbLeft.EndUpdate();
      lbRight.EndUpdate();
      // The moved pages are selected again on the right so they can be sent straight back;
      // selectionRightChanged then clears the left selection.
      lbRight.SelectedItems.Clear();
      foreach( var item in selection )
        lbRight.SelectedItems.Add(item);
      btnLeftToRight.Enabled = false;
      lbRight.Focus();
    }

    int findIndex(BindingList<CodePage> list, CodePage cp)
    {
      // Counts the entries whose Name sorts before cp.Name. In an already sorted list this count
      // is the insertion point: [A, C, D] with B gives 1.
      var ien = from p in list where p.Name.CompareTo(cp.Name) < 0 select p;
      return ien.Count();
    }
    void moveCurrentRTL()
    {
      lbLeft.BeginUpdate();
      lbRight.BeginUpdate();
      List<object> selection = new List<object>();
      foreach (var item in lbRight.SelectedItems)
        selection.Add(item);
      foreach (var sel in selection)
      {
        right.Remove(sel as CodePage);
        int idx = findIndex(left, sel as CodePage);
        left.Insert(idx, sel as CodePage);
      }
      lbRight.ClearSelected();
      lbLeft.EndUpdate();
      lbRight.EndUpdate();
      lbLeft.SelectedItems.Clear();
      foreach (var item in selection)
        lbLeft.SelectedItems.Add(item);
      btnRightToLeft.Enabled = false;
      lbLeft.Focus();
    }

    private void lbRight_MouseDoubleClick( object sender, MouseEventArgs e )
    {
      int idx = lbRight.IndexFromPoint(e.Location);
      // IndexFromPoint gives a negative index when the click is not on an item.
      if (idx < 0)
        return;
      // The index is taken in the other list, so removing from this list cannot shift it.
      int newIndex = findIndex(left,right[idx]);
      object si = right[idx];
      right.RemoveAt(idx);
      lbRight.SelectedItems.Clear();
      left.Insert(newIndex, si as CodePage);
      onChanged();
    }

    private void lbLeft_MouseDoubleClick( object sender, MouseEventArgs e )
    {
      int idx = lbLeft.IndexFromPoint(e.Location);
      if (idx < 0)
        return;
      int newIndex = findIndex(right,left[idx]);
      object si = left[idx];
      left.RemoveAt(idx);
      lbLeft.SelectedItems.Clear();
      right.Insert(newIndex, si as CodePage );
      onChanged();
    }

    bool suspendedSelectionChange { get; set; }

    private void selectionLeftChanged( object sender, EventArgs e )
    {
      // Selecting on one side clears the other, so a button only ever acts on one list.
      btnLeftToRight.Enabled = lbLeft.SelectedItems.Count > 0;
      if (lbLeft.SelectedItems.Count > 0)
        lbRight.SelectedItems.Clear();
    }

    private void selectionRightChanged( object sender, EventArgs e )
    {
      btnRightToLeft.Enabled = lbRight.SelectedItems.Count > 0;
      if (lbRight.SelectedItems.Count > 0)
        lbLeft.SelectedItems.Clear();
    }

    private void onChanged()
    {
      if (ei != null)
        ei(this, EventArgs.Empty);
    }

    EventHandler ei;
    public event EventHandler Changed
    {
      add
      {
        EventHandler eh, eh2;
        eh = ei;
        // Combines onto a snapshot and stores the result only if ei still equals that snapshot; if
        // another thread changed it first, the loop retries.
        do
        {
          eh2 = eh;
          EventHandler eh3 = (EventHandler)System.Delegate.Combine(eh2, value);
          eh = System.Threading.Interlocked.CompareExchange(ref ei, eh3, eh2);
        }
        while (eh != eh2);
      }
      remove
      {
        EventHandler eh, eh2;
        eh = ei;
        do
        {
          eh2 = eh;
          // Same compare-and-retry loop as add, using Delegate.Remove.
          EventHandler eh3 = (EventHandler)System.Delegate.Remove(eh2, value);
          eh = System.Threading.Interlocked.CompareExchange(ref ei, eh3, eh2);
        }
        while (eh != eh2);
      }
    }
  }
}
