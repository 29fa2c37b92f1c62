using System;
using System.Text;

using System.Collections.Generic;//interface collection
using System.Windows.Forms;


using Telvinia.Globalization;//chartools
using Telvinia.Data;
using Telvinia.Data.RalroRix;
using System.Linq;
namespace Telvinia.TE.Components.Search
{ 
	public class GridTraverser
	{
		protected IDocument _doc;
		private void AttachEvents()
		{
			Grid.CurrentCellChanged += HandleCellChanged;
			Grid.CellValueChanged +=HandleCellValueChanged;
		}
		public void DetachEvents()
		{
			Grid.CurrentCellChanged -= HandleCellChanged;
			Grid.CellValueChanged -= HandleCellValueChanged;
		}
		//---------------------event handlers
		private void HandleCellValueChanged(object o, DataGridViewCellEventArgs e)
		{
			updateDoc();
		}
		
		void HandleCellChanged(object o, EventArgs e)
		{
			this.Cell = this.Grid.CurrentCell;
				if (Cell == null) {Doc = null; Pos = null;}
			updateDoc();
		}
		//----------------------
		public bool hasSelection
		{
			get{//highly dependent on resume search
				return (
			Grid.CurrentCell.IsInEditMode
			&& ((ITETextBoxEditingControl)
			    Grid.EditingControl).Document.SelectionLength>0);}
		}
		/// <summary>
		/// column indices wherein the previously selected data will be searched, also æused for cell match
		/// </summary>
	    public int[] ColIndices {get;set;}
	    /// <summary>
	    /// singles whether the traverser moves forwards or backwards
	    /// </summary>
	    public bool SearchDown {get;set;}
		/// <summary>
		/// the underlying search target
		/// </summary>
	    public DataGridView Grid {get;set;}

		//-------------------------main position-----------------------
		/// <summary>
		/// the current cell object
		/// </summary>
	    public DataGridViewCell Cell {get;set;}
	    /// <summary>
	    /// this is positioning of the matched element within the cell
	    /// </summary>
	    public SearchResult Pos {get;set;}
		
		
		//---computed----------'computer says no'----
		
		public SearchResult PosEnd
		{
			get
			{
				var result = (SearchResult)(Pos.Clone());
				if (SearchDown) {result.StartIndex = result.EndIndex;} else {result.EndIndex = result.StartIndex;}
				return result;
			}
		}

		public SearchResult PosStart
		{
			get{
				var result = (SearchResult)( Pos.Clone());
				if (!SearchDown) {result.StartIndex = result.EndIndex;} else {result.EndIndex = result.StartIndex;}
				return result;
			}
		}
		//--document is obtained lazily as its created anew every time
	    public IDocument Doc {
	    	get{
				return _doc;
	    	}
	    	set
	    	{
	    		if (_doc!=null) _doc.TextChanged -=HandleDocTextChanged;
	    		_doc = value;
	    		if (_doc != null) _doc.TextChanged +=HandleDocTextChanged;
	    	}
	    }

		private void HandleDocTextChanged(object o, EventArgs e)
		{
			updateText();
		}
		/// <summary>
		/// saved as direct member as a ;retrospection;
		/// it might get interesting when the returnvalue of DataSource can be changed by user,  i.e. by typing in the grid.
		/// when being called, the function updates itself
		/// </summary>
	    public string Text {get;set;}
	    /// <summary>
	    /// returns the selection
	    /// </summary>
	    public IDocument Selection
	    {
	    	get
	    	{
	    		return Doc.GetCurrentSelection();
	    	}
	    }
		/// <summary>
		/// convenience
		/// </summary>
		public string SelectionAsText
		{
			get
			{
				return getDocumentText(Selection);
			}
		}
		//------------
		//------------
		//chaining and object creation
	    public GridTraverser(DataGridView dgv,SearchEventArgs e)
		{
	    	Grid = dgv;
	    	AttachEvents();
	    	SearchDown = e.SearchDown;
	    	ColIndices = e.ColIndices;
	    	TravToFirstValidCell();
		}
	  

		protected void updateDoc()//hack suggest this as solution. some framework bug with caching of editingcontrols
		{
			if (Cell == null) 
			{
				Doc = null;
			}
			else if (Cell.IsInEditMode)
			{
				Doc = ((ITETextBoxEditingControl)Grid.EditingControl).Document;
			}
			else
			{
				Doc =TextParserFactory.CreateDocument(Grid["contenttype",Cell.RowIndex].Value as string, Convert.ToString(Cell.Value));
			
			}
			updateText();
		}
		
		/// <summary>
		/// update Doc and then update text!
		/// </summary>
		protected void updateText()
		{
				//convert doc --text,nocr,noeol--------------
				Text = getDocumentText(Doc);
				//--------------------------
		}
		
		protected void updateCell()//dont use >>note on seniorTE?
		{
		}
		//only works if not in edit-mode
		//________________________________________________
		/// <summary>
		/// includes remaining carriage return line feeds+ other miscellaneous EOL markers..>..>--- n.c.
		/// </summary>
		protected string getDocumentText(IDocument doc)
		{
			if (doc==null) return null;
			StringBuilder btxt = new StringBuilder();
			int i = 0;
			while (true)
			{
				btxt.Append(doc.GetLine(i));
				if (i>doc.LineCount-2) break;//(i==doc.LineCount-1)
				btxt.Append("\r\n");
			
				i++;
			}
			return btxt.ToString();
		}
		 protected void updatePosition()
			    {
			    	int start = 0;int end = 0;
			    	if (Cell.IsInEditMode)
			    	{
			    		start = Doc.GetTextOffsetWONLCR(Doc.SelectionStart);
			    		start = Doc.includeNLCRtoOffset(start);
			    	end = Doc.GetTextOffsetWONLCR(Doc.SelectionEnd);
			    	end = Doc.includeNLCRtoOffset(end);
			    	}
			    	else if (!SearchDown)
			    	{
			    		start = end = Text.Length;//start from the end ..o..o..o..o..o..o..o..
			    	}
			    	Pos = new SearchResult()
			    	{
			    		StartIndex = start,
			    		EndIndex = end,
			    		Col = Cell.ColumnIndex,	
			    		Row = Cell.RowIndex,
			    		PosState = (Cell.IsInEditMode?CellPosEnum.EDIT: CellPosEnum.ONLY),
			    		ReturnState = SearchResultEnum.None
			    	};
			    	if (!ColIndices.Contains(Pos.Col)) TravToNextCell();
			    }
		protected void TravToFirstValidCell()//legacy.
		{
			Cell = Grid.CurrentCell;
			updateDoc();
			updatePosition();
	    	if (!ColIndices.Contains(Cell.ColumnIndex)) TravToNextCell();
		}
		//--- needs refractoring obiously (Tipp:: MDD)
	    /// <summary>
	    /// tries to move to next cell, may or may not select a new one, returns false if the end or beginning is reached
	    /// </summary>
	    /// <returns></returns>
		public void TravToNextCell()
		{
			int currCol = -1;//grid col number in search_arg_col_indices
			int nextCol = -1;//this is the next selected grid col number
			int nextRow = Pos.Row;
			int currGridCol = Pos.Col;
			if (SearchDown)
			{
				for (int i = 0; i < ColIndices.Length; i++)
				{
					if (currGridCol == ColIndices[i]) {currCol = i;break;}
				}
				bool wrap;
				if (currCol < 0) {//current column is not searched: next searched column to its right
					currCol = Array.FindIndex(ColIndices, c => c > currGridCol);
					wrap = currCol < 0;
					if (wrap) currCol = 0;
				} else {
					currCol = (currCol + 1) % (ColIndices.Length);
					wrap = currCol == 0;
				}
				nextCol = ColIndices[currCol];
				if (wrap) {nextRow = (Pos.Row + 1) % Grid.RowCount;}
			}else
			{
				for (int i = ColIndices.Length-1; i >-1; i--)
				{
					if (currGridCol == ColIndices[i]) {currCol = i;break;}
				}
				if (currCol < 0) {//current column is not searched: next searched column to its left
					currCol = Array.FindLastIndex(ColIndices, c => c < currGridCol) + 1;
				}
				--currCol;//for previous indx
				if (currCol < 0) { 
					currCol += ColIndices.Length; //because Col is -1////not used - mod not remainder
				 	nextRow = nextRow - 1;
				 	if (nextRow < 0) {nextRow+=Grid.RowCount;}
				 }//cell[0,1] is -1 rows upwards
				nextCol = ColIndices[currCol];

			}
			//now select the next cell
			Cell = Grid[nextCol, nextRow];
			updateDoc();
			Pos = SearchResultFactory.CreateFresh(Text,SearchDown);
			Pos.Col = nextCol;Pos.Row = nextRow;
		}
	}
}
