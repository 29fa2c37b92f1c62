/*
 * Runs find, find-next, replace and replace-all over a Windows Forms grid by driving a
 * GridTraverser cell by cell, and leaves the text matching itself to subclasses through
 * StringFind. The shared state is gt.Pos. Each search step cuts the current cell text before or
 * after it, calls StringFind, maps the hit back to cell offsets and stores the result in gt.Pos,
 * so the next call continues from there. findNextGrid repeats this across cells, SetSelection
 * shows a hit in the cell editor, and replace-all rewrites each cell and the row cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Telvinia.Data;
using Telvinia.Data.RalroRix;
using System.Windows.Forms;

using Telvinia.Globalization;

namespace Telvinia.TE.Components.Search
{
	/// <summary>
	/// Subclasses must supply StringFind and may override the position searches, the cell-bounds
	/// check, RawReplace and isMatchedSelection.
	/// </summary>
	public abstract class AbsSearchEngine : ISearchEngine
	{
		/// <summary>
		/// Searches from the current position inclusively: going down, the text from Pos.StartIndex
		/// on; going up, the text before Pos.EndIndex. So the match at the current position can be
		/// found again.
		/// </summary>
		public virtual SearchResult DocFindFromPositionStart(GridTraverser gt, SearchEventArgs e)
		{
			var txt = gt.Text;
			try{
				if (e.SearchDown){
					// An index past the text length makes Substring throw, and the exception
					// reaches the caller.
					txt = txt.Substring(gt.Pos.StartIndex);
				}else{
					txt = txt.Substring(0, gt.Pos.EndIndex);
				}

			}
			catch (Exception){
				throw;
			}

			// StringFind starts at 0 in the downward tail and at the end of the upward head, and
			// its indices are relative to txt.
			SearchResult searchStateForThisText = StringFind(txt, e.SearchDown ? 0 : txt.Length, e);
			searchStateForThisText.Col = gt.Pos.Col;
			searchStateForThisText.Row = gt.Pos.Row;

			// Only the downward tail is offset. With StartIndex 10, a hit at 3 in txt becomes 13
			// in the cell. The upward head already starts at 0.
			if (e.SearchDown){
			       	searchStateForThisText.Translate(gt.Pos.StartIndex);
			}


			// A hit that fails the whole-cell rule becomes a NothingFound result parked at the
			// cell end (down) or start (up).
			if(searchStateForThisText.ReturnState == SearchResultEnum.SuccessFind && !CheckCellBounds(searchStateForThisText,e,gt.Doc)){
				searchStateForThisText =SearchResult.CreateAsEnd(e.SearchDown ? gt.Text.Length : 0 ,SearchResultEnum.NothingFound);
			}
			gt.Pos = searchStateForThisText;
			return gt.Pos;
		}

		/// <summary>
		/// Skips the current match: going down it searches after Pos.EndIndex, going up before
		/// Pos.StartIndex. This lets repeated calls step from match to match.
		/// </summary>
		public virtual SearchResult DocFindFromPositionEnd(GridTraverser gt, SearchEventArgs e)
		{
			var txt = gt.Text;
			try{
				if (e.SearchDown){
					txt = txt.Substring(gt.Pos.EndIndex);
				}else{
					txt = txt.Substring(0, gt.Pos.StartIndex);
				}
			}catch (Exception){
				throw;
			}


			SearchResult searchStateForThisText = StringFind(txt, e.SearchDown ? 0 : txt.Length, e);
			searchStateForThisText.Col = gt.Pos.Col;
			searchStateForThisText.Row = gt.Pos.Row;

			if (e.SearchDown){
			       searchStateForThisText.Translate(gt.Pos.EndIndex);
			}

			if(searchStateForThisText.ReturnState == SearchResultEnum.SuccessFind && !CheckCellBounds(searchStateForThisText,e,gt.Doc)){
				searchStateForThisText =SearchResult.CreateAsEnd(e.SearchDown ? gt.Text.Length : 0,SearchResultEnum.NothingFound);
			}

			gt.Pos = searchStateForThisText;
			return gt.Pos;
		}

		protected virtual bool CheckCellBounds(SearchResult res, SearchEventArgs e, IDocument doc){
			// With MatchCell set, a hit passes only if it starts at 0 and is as long as the
			// document's whole text. Without MatchCell, every hit passes.
			return  !e.MatchCell || res.StartIndex == 0 && doc.GetText().Length == res.Length;
		}

		/// <summary>
		/// Collects every match in the current cell. Each match is inserted at index 0, so the
		/// array is in reverse order of discovery.
		/// </summary>
		private SearchResult[] findAllCell(GridTraverser gt, SearchEventArgs e){
			//mache die gt.pos auch mal gültig :-)
			gt.Pos.StartIndex = gt.Pos.EndIndex = e.SearchDown ? 0 : gt.Text.Length;
			List<SearchResult> result = new List<SearchResult>();

			var doc = gt.Doc;
			SearchResult startPos = gt.Pos;

			DocFindFromPositionStart(gt, e);
			// Parses as (comparison >= 0) XOR searching up, so the hit must lie at or ahead of
			// startPos in the search direction. Later hits in the loop must lie strictly ahead.
			if(gt.Pos.ReturnState == SearchResultEnum.SuccessFind && gt.Pos.CompareTo(startPos) >= 0 ^ !e.SearchDown)
				result.Insert(0, gt.Pos);

			while(true){
			 	DocFindFromPositionEnd(gt, e);

				if(gt.Pos.ReturnState == SearchResultEnum.SuccessFind && gt.Pos.CompareTo(startPos) > 0 ^ !e.SearchDown){
					result.Insert(0, gt.Pos);
				}else{
					// The loop ends on the first miss or on a hit that does not move forward.
					break;
				}
			}
			return result.ToArray();
		}

        public virtual SearchResult FindNextAndSelect(GridTraverser gt, SearchEventArgs e)
        {
            var ret = findNextGrid(gt, e);

            if (SearchResult.Empty == ret || ret == null || ret == SearchResult.Empty || ret.ReturnState == SearchResultEnum.NothingFound || ret.ReturnState == SearchResultEnum.BeginReached)
            {
                TEMessageBox.ShowInfo(Application.OpenForms["frmSearch"], "info.NoMoreResults");
                return ret;
            }
            else if (ret.ReturnState == SearchResultEnum.IllegalExpression)
            {
                TEMessageBox.ShowInfo(Application.OpenForms["frmSearch"], "info.illegalRegex");
                return ret;
            }
            SetSelection(gt, ret);

            return ret;
        }

        /// <summary>
        /// Visits RowCount times column-count cells and replaces all matches in each, then selects
        /// where the last replacement ended up.
        /// </summary>
        public virtual SearchResult ReplaceAllAndSelectLast(GridTraverser gt, Telvinia.Data.IRowCache<int> cache, SearchEventArgs e)
        {
          
            SearchResult lastResult = null;

            int resultCount = 0;

            gt.Grid.SuspendLayout();
            // Commits any open editor text before the cells are rewritten.
            gt.Grid.EndEdit();

            for (int i = 0; i < gt.Grid.RowCount * gt.ColIndices.Count(); i++)
            {
                var result = findAllCell(gt, e);

                if (result.Count() > 0)
                {
                    // result.First() is the last match found. Going down, it follows the other
                    // matches, so each earlier replacement shifts it by vector. For example, "ab"
                    // at 0 and 5 replaced by "xyz" gives vector 1, a new start of 5 + 1 × 1 = 6,
                    // and an end of 9. Going up, it is the lowest match and does not move.
                    lastResult = result.First().Clone() as SearchResult;
                    var vector = e.ReplaceText.Length - lastResult.Length;
                    lastResult.StartIndex = lastResult.StartIndex + (e.SearchDown ? vector * (result.Count() - 1) : 0);
                    lastResult.EndIndex = lastResult.StartIndex + e.ReplaceText.Length;
                }

                resultCount += result.Count();
                replaceAllCell(gt, cache, e, result);

                gt.TravToNextCell();
            }
            if (lastResult != null)
            {
                SetSelection(gt, lastResult);
            }
            else
            {
                TEMessageBox.ShowInfo("info.NoMoreResults");
            }

            gt.Grid.ResumeLayout();
            return lastResult;
        }

        public virtual SearchResult ReplaceAndSelectNext(GridTraverser gt, SearchEventArgs e)
        {
            // With no selection there is nothing to replace, so the method only finds.
            if (!gt.hasSelection)
                return FindNextAndSelect(gt, e);

            var sel = gt.SelectionAsText;
            SearchResult ret;
            // Replaces only when the selected text equals the search text; otherwise it just moves
            // to the next match.
            if (isMatchedSelection(e, sel))
            {

                RawReplace(gt, e);

                gt.Grid.InvalidateCell(gt.Cell);

                // In edit mode RawReplace has moved Pos.EndIndex past the inserted text, so the
                // search resumes after it.
                ret = findNextGrid(gt, e);
                if (ret.ReturnState == SearchResultEnum.SuccessFind)
                {
                    ret.ReturnState = SearchResultEnum.SuccessReplace;
                    SetSelection(gt, ret);
                }
                else
                    ret = new SearchResult { ReturnState = SearchResultEnum.NothingFound };
            }
            else
                return FindNextAndSelect(gt, e);

            if (ret.ReturnState == SearchResultEnum.NothingFound)
            {
                TEMessageBox.ShowInfo("info.NoMoreResults");
            }
            return ret;
        }

        /// <summary>
        /// Uses the End variant so the match at gt.Pos is skipped.
        /// </summary>
        private SearchResult findNextCell(GridTraverser gt, SearchEventArgs e)
        {
            return DocFindFromPositionEnd(gt, e);
        }

        /// <summary>
        /// Steps through cells until a hit or an illegal expression. Reaching the end of the last
        /// cell (down) or the start of the first cell (up) sets begin. After that the loop stops
        /// once gt.Pos is back at or beyond callPos, so one full pass without a hit returns the
        /// last miss.
        /// </summary>
        private SearchResult findNextGrid(GridTraverser gt, SearchEventArgs e)
        {
		var callPos = gt.Pos;
            SearchResult ret = null;
            bool begin = false;

            while (true)
            {
                ret = findNextCell(gt, e);
                if (ret.ReturnState == SearchResultEnum.SuccessFind
                   || ret.ReturnState == SearchResultEnum.IllegalExpression
                   || (begin && (gt.Pos.CompareTo(callPos) >= 0 && e.SearchDown == true
                                 || gt.Pos.CompareTo(callPos) <= 0 && e.SearchDown == false))
                   )

                    break;
                if (ret.PosState == CellPosEnum.End && ret.Row == gt.Grid.RowCount - 1 && e.SearchDown == true && ret.Col == gt.ColIndices.Last())
                    begin = true;
                if (ret.PosState == CellPosEnum.End && ret.Row == 0 && e.SearchDown == false && ret.Col == gt.ColIndices.First())
                    begin = true;
                gt.TravToNextCell();
            }
            return ret;
        }

        private void replaceAllCell(GridTraverser gt, IRowCache<int> cache, SearchEventArgs e, SearchResult[] findResults)
        {
            if (findResults.Count() < 1)
                return;

            var doc = gt.Doc;
            // Replacing from the highest start index down keeps the offsets of the matches not yet
            // replaced valid.
            foreach (var result in findResults.OrderByDescending(r => r.StartIndex))
            {
                doc.RemoveW_NLCR(result.StartIndex, result.EndIndex);
                doc.InsertW_NLCR(result.StartIndex, e.ReplaceText);
            }
            {
                // Converts the edited document back to cell data with the parser for its content
                // type and stores it in the cache at the traverser's cell.
                var parser = TextParserFactory.GetParser(TEContentType.ParseContentType(gt.Doc.ContentType));
                var text = parser.GetData(gt.Doc);
                cache.Rows[gt.Cell.RowIndex][gt.Cell.ColumnIndex] = text;
            }
        }

        /// <summary>
        /// In edit mode the editor document's selection is replaced. Otherwise the span at gt.Pos
        /// is rewritten and the text goes into the cell value.
        /// </summary>
        protected virtual void RawReplace(GridTraverser gt, SearchEventArgs e)
        {
            if (gt.Cell.IsInEditMode)
            {
                // The offset is taken before RemoveSelection clears the selection.
                var begin = gt.Doc.GetTextOffsetW_NLCR(gt.Doc.SelectionStart);
                gt.Doc.RemoveSelection();
                gt.Doc.InsertW_NLCR(begin, e.ReplaceText);
                var end = begin + e.ReplaceText.Length;

                // For example, a selection at offset 4 replaced by "abc" gives EndIndex 7.
                gt.Pos.EndIndex = end;
                gt.Pos.ReturnState = SearchResultEnum.SuccessReplace;

                return;
            }
            {
                var transform = gt.Doc;
                transform.RemoveW_NLCR(gt.Pos.StartIndex, gt.Pos.EndIndex);
                transform.InsertW_NLCR(gt.Pos.StartIndex, e.ReplaceText);
                gt.Cell.Value = transform.GetText();
                gt.Cell.DataGridView.InvalidateCell(gt.Cell);
            }
        }


        /// <summary>
        /// Moves to res's cell if needed, opens the editor, selects the range with the caret at its
        /// end, and stores res in gt.Pos so the next search continues from it.
        /// </summary>
        protected void SetSelection(GridTraverser gt, SearchResult res)
        {
            if (gt.Grid.CurrentCell.RowIndex != res.Row || gt.Grid.CurrentCell.ColumnIndex != res.Col)
            {
                // Closes the edit in the old cell before switching cells.
                gt.Grid.EndEdit();
                gt.Grid.CurrentCell = gt.Grid[res.Col, res.Row];
            }
            if (!gt.Cell.IsInEditMode)
                gt.Grid.BeginEdit(false);

            var control = gt.Grid.EditingControl as ITETextBoxEditingControl;
            if (control == null) // a read-only grid (the translation memory's) opens no editor: the found cell is current
                return;

            control.Document.SelectW_NLCR(res.StartIndex, res.EndIndex);
            control.CaretPosition = control.Document.SelectionEnd;
            control.Focus();
            gt.Pos = res;
        }


        /// <summary>
        /// With MatchCase the strings must be exactly equal; otherwise both are lowercased with
        /// Cul.InvariantCulture first.
        /// </summary>
        public virtual bool isMatchedSelection(SearchEventArgs e, string selection)
        {
            bool ret;
            if (e.MatchCase)
            {
               ret = selection.Equals(e.SearchText);
            }
            else
               ret = selection.ToLower(Cul.InvariantCulture).Equals(e.SearchText.ToLower(Cul.InvariantCulture));
            return ret;
        }

		  /// <summary>
		  /// index is 0 for a downward search and txt.Length for an upward one; the returned
		  /// indices are relative to txt.
		  /// </summary>
		  public abstract SearchResult StringFind (string txt, int index, SearchEventArgs e);
	}
}
