using System;
using System.Collections.Generic;

namespace Telvinia.Data.RalroRix.LineManagement
{
	[System.Serializable]
	internal class LineManager : ICloneable
	{
		private List<int> _lines = new List<int>();
		
		public LineManager()
		{
		}
		
		/// <summary>
		/// Reports 1 for an empty list, matching the single empty line of an empty document.
		/// </summary>
		public int TotalLines{
			get{
				int i = _lines.Count;
				if(i==0)
					return 1;
				return i;
			}
		}

		public int TotalLength{
			get{
				int i = 0;
				for(int j = 0; j < _lines.Count; j++){
					i += _lines[j];
				}
				return i;
			}
		}
		
		public void Clear(){
			_lines.Clear();
		}

		public void Add(int i){
			_lines.Add(i);
		}

		/// <summary>
		/// Insert a number of Characters in the document.
		/// </summary>
		/// <param name="line">The line the characters should be inserted into.</param>
		/// <param name="length">The amount of characters to be inserted.</param>
		public void Insert(int line, int length){
			if(length == 0)
				return;
			// A line index at or past the end appends a new entry, however far past the end it is.
			if(line >= this._lines.Count){
				this._lines.Add(length);
				return;
			}
			this._lines[line] = this._lines[line] + length;
		}

		/// <summary>
		/// Splits a line at column. A 10-character line split at 4 keeps 4 and gets a new
		/// 6-character line after it. A line past the end only appends an empty line.
		/// </summary>
		public void InsertNewLine(int line, int column){			
			if(this._lines.Count == 0)
				this._lines.Add(0);
			if(line+1 > this.TotalLines){
				this._lines.Add(0);
				return;
			}
			int tmp = this._lines[line];
			this._lines.Insert(line+1, tmp - column);
			this._lines[line] = column;
		}

		/// <summary>
		/// Removing more characters than the line holds drops the whole entry. Removing exactly its
		/// length leaves a zero-length line.
		/// </summary>
		public void Remove(int line, int length){
			if(length <= 0 || line >= this.TotalLines)
				return;
			int i = this._lines[line];
			if(length > i){
				this._lines.RemoveAt(line);
				return;
			}
			this._lines[line] = i-length;
		}

		/// <summary>
		/// Adds the second line's length to the first, then removes the second entry.
		/// </summary>
		public void ConcatLines(int first, int second){
			int tmp = this._lines[second];
			this._lines[first] += tmp;
			this._lines.RemoveAt(second);
		}

		public int GetLengthWONLCR(int line){
			if(line >= this.TotalLines)
				throw new ArgumentOutOfRangeException("line", line, "Line exceeds the total amount of lines.");
			if(this._lines.Count == 0)
				return 0;
			return this._lines[line];
		}

		/// <summary>
		/// Adds the platform newline length, so a 10-character line counts 12 where
		/// Environment.NewLine is \r\n.
		/// </summary>
		public int GetLengthW_NLCR(int line){
			if(line >= this.TotalLines)
				throw new ArgumentOutOfRangeException("line", line, "Line exceeds the total amount of lines.");
			return GetLengthWONLCR(line) + Environment.NewLine.Length;
		}
		
		#region ICloneable Members

		/// <summary>
		/// Copies the list so that edits to the clone leave this instance unchanged.
		/// </summary>
		public object Clone()
		{
			LineManager lines = new LineManager();
			lines._lines = new List<int>(this._lines);
			return lines;
		}
		#endregion
	}
}
