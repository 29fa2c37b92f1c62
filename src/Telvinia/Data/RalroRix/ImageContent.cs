/*
 * Keeps a document's images keyed by line and column and shifts them as text, line breaks and
 * lines are inserted or removed. Each editing method works on a sorted snapshot from _Entries and
 * builds a new list. Untouched entries keep their key objects, and moved ones get new positions
 * from _Entry. _Rebuild then swaps in a fresh dictionary. The PositionComparer makes lookups match
 * by line and column rather than by object identity.
 */
using System;
using System.Collections.Generic;

namespace Telvinia.Data.RalroRix
{
	/// <summary>
	/// The image table of a document: images keyed by raw line and column. Each image takes one
	/// raw column; edits move the images behind them. The table is rebuilt in document order
	/// after every change, so enumerating Images runs from the first image to the last.
	/// </summary>
	[Serializable]
	public class ImageContent : IImageContent
	{
		/// <summary>
		/// Compares positions by line and column (Position hashes by reference).
		/// </summary>
		[Serializable]
		private class PositionComparer : IEqualityComparer<IPosition>
		{
			/// <summary>
			/// The reference check comes first, so two nulls are equal, while one null and one
			/// position are not.
			/// </summary>
			public bool Equals(IPosition a, IPosition b)
			{
				if(ReferenceEquals(a, b)) return true;
				if(ReferenceEquals(a, null) || ReferenceEquals(b, null)) return false;
				return a.Line == b.Line && a.Column == b.Column;
			}

			public int GetHashCode(IPosition p)
			{
				// Multiplication binds before XOR, so this is (Line*397)^Column. For example,
				// (1,0) and (0,397) both hash to 397; such collisions only slow lookups, because
				// Equals decides.
				return p.Line * 397 ^ p.Column;
			}
		}

		/// <summary>
		/// _Rebuild assigns a new dictionary here, so a reference to Images taken before an edit
		/// keeps showing the old table.
		/// </summary>
		private Dictionary<IPosition, ImageEntry> _images = new Dictionary<IPosition, ImageEntry>(new PositionComparer());

		public Dictionary<IPosition, ImageEntry> Images
		{
			get { return _images; }
		}

		public int Count
		{
			get { return _images.Count; }
		}

		/// <summary>
		/// Sorted copy of the table's entries.
		/// </summary>
		private List<KeyValuePair<IPosition, ImageEntry>> _Entries()
		{
			// Copying into a list means the edit loops never modify the dictionary they enumerate.
			List<KeyValuePair<IPosition, ImageEntry>> entries = new List<KeyValuePair<IPosition, ImageEntry>>(_images);
			entries.Sort(delegate(KeyValuePair<IPosition, ImageEntry> a, KeyValuePair<IPosition, ImageEntry> b)
			{
				return a.Key.CompareTo(b.Key);
			});
			return entries;
		}

		/// <summary>
		/// Rebuilds the table from (line, column, entry) triples, in document order.
		/// </summary>
		private void _Rebuild(List<KeyValuePair<IPosition, ImageEntry>> entries)
		{
			entries.Sort(delegate(KeyValuePair<IPosition, ImageEntry> a, KeyValuePair<IPosition, ImageEntry> b)
			{
				return a.Key.CompareTo(b.Key);
			});
			// The indexer overwrites rather than throws, so if two entries land on the same line
			// and column, only one of them stays.
			_images = new Dictionary<IPosition, ImageEntry>(new PositionComparer());
			foreach(KeyValuePair<IPosition, ImageEntry> kvp in entries)
			{
				_images[kvp.Key] = kvp.Value;
			}
		}

		private static KeyValuePair<IPosition, ImageEntry> _Entry(int line, int column, ImageEntry entry)
		{
			// Moved entries get a new position object, so the key objects of the previous table
			// are not changed.
			return new KeyValuePair<IPosition, ImageEntry>(PositionFactory.Create(line, column), entry);
		}

		public void Insert(IPosition pos, IImage image)
		{
			List<KeyValuePair<IPosition, ImageEntry>> entries = new List<KeyValuePair<IPosition, ImageEntry>>();
			foreach(KeyValuePair<IPosition, ImageEntry> kvp in _Entries())
			{
				IPosition p = kvp.Key;
				// images at or behind the new one move one column to the right
				if(p.Line == pos.Line && p.Column >= pos.Column)
					entries.Add(_Entry(p.Line, p.Column + 1, kvp.Value));
				else
					entries.Add(kvp);
			}
			// The new image is added after the shift, into the column it freed. For example, with
			// images at (2,3) and (2,5), inserting at (2,3) moves them to (2,4) and (2,6), and the
			// new image takes (2,3).
			entries.Add(_Entry(pos.Line, pos.Column, new ImageEntry(image)));
			_Rebuild(entries);
		}

		public void InsertNewLine(int line, int column)
		{
			List<KeyValuePair<IPosition, ImageEntry>> entries = new List<KeyValuePair<IPosition, ImageEntry>>();
			foreach(KeyValuePair<IPosition, ImageEntry> kvp in _Entries())
			{
				IPosition p = kvp.Key;
				// Lines below the break move down one. Images on the split line at or after the
				// column move to the next line, re-based to column 0: with a break at (4,6), an
				// image at (4,9) goes to (5,3) and one at (4,6) to (5,0).
				if(p.Line > line)
					entries.Add(_Entry(p.Line + 1, p.Column, kvp.Value));
				else if(p.Line == line && p.Column >= column)
					entries.Add(_Entry(line + 1, p.Column - column, kvp.Value));
				else
					entries.Add(kvp);
			}
			_Rebuild(entries);
		}

		public void ConcatLines(int first, int firstlength, int second)
		{
			List<KeyValuePair<IPosition, ImageEntry>> entries = new List<KeyValuePair<IPosition, ImageEntry>>();
			foreach(KeyValuePair<IPosition, ImageEntry> kvp in _Entries())
			{
				IPosition p = kvp.Key;
				// Images of the second line are appended after firstlength columns, and lines
				// after it move up. For example, with first=2, firstlength=10 and second=3, (3,1)
				// becomes (2,11) and (5,0) becomes (4,0).
				if(p.Line == second)
					entries.Add(_Entry(first, p.Column + firstlength, kvp.Value));
				else if(p.Line > second)
					entries.Add(_Entry(p.Line - 1, p.Column, kvp.Value));
				else
					entries.Add(kvp);
			}
			_Rebuild(entries);
		}

		public void Remove(int line, int column, int length)
		{
			List<KeyValuePair<IPosition, ImageEntry>> entries = new List<KeyValuePair<IPosition, ImageEntry>>();
			foreach(KeyValuePair<IPosition, ImageEntry> kvp in _Entries())
			{
				IPosition p = kvp.Key;
				// Images in the columns from column to column+length (exclusive) are dropped, and
				// later ones close the gap. For example, with column 4 and length 3, images at 4,
				// 5 and 6 go and one at 8 moves to 5.
				if(p.Line == line && p.Column >= column)
				{
					if(p.Column < column + length)
						continue;
					entries.Add(_Entry(line, p.Column - length, kvp.Value));
				}
				else
				{
					entries.Add(kvp);
				}
			}
			_Rebuild(entries);
		}

		public void RemoveLine(int line)
		{
			List<KeyValuePair<IPosition, ImageEntry>> entries = new List<KeyValuePair<IPosition, ImageEntry>>();
			foreach(KeyValuePair<IPosition, ImageEntry> kvp in _Entries())
			{
				IPosition p = kvp.Key;
				if(p.Line == line)
					continue;
				if(p.Line > line)
					entries.Add(_Entry(p.Line - 1, p.Column, kvp.Value));
				else
					entries.Add(kvp);
			}
			_Rebuild(entries);
		}

		public void MoveImages(int line, int column, int length)
		{
			List<KeyValuePair<IPosition, ImageEntry>> entries = new List<KeyValuePair<IPosition, ImageEntry>>();
			foreach(KeyValuePair<IPosition, ImageEntry> kvp in _Entries())
			{
				IPosition p = kvp.Key;
				if(p.Line == line && p.Column >= column)
					entries.Add(_Entry(line, p.Column + length, kvp.Value));
				else
					entries.Add(kvp);
			}
			_Rebuild(entries);
		}

		public IPosition GetNextImagePosition(int line, int column)
		{
			IPosition from = PositionFactory.Create(line, column);
			foreach(KeyValuePair<IPosition, ImageEntry> kvp in _Entries())
			{
				// Returns a copy of the first stored key in sorted order at or after the given
				// position, so the caller cannot alter a table key; null when no image follows.
				if(kvp.Key >= from)
					return PositionFactory.Create(kvp.Key);
			}
			return null;
		}

		public ImageEntry[] GetImages(int line)
		{
			return GetImages(line, 0, int.MaxValue);
		}

		/// <summary>
		/// Images on the line in the raw columns from column up to column+length (exclusive).
		/// </summary>
		public ImageEntry[] GetImages(int line, int column, int length)
		{
			List<ImageEntry> res = new List<ImageEntry>();
			// The sum is computed as a long because column plus int.MaxValue, as passed by the
			// one-line overload, would wrap negative as an int.
			long stop = (long)column + length;
			foreach(KeyValuePair<IPosition, ImageEntry> kvp in _Entries())
			{
				if(kvp.Key.Line == line && kvp.Key.Column >= column && kvp.Key.Column < stop)
					res.Add(kvp.Value);
			}
			return res.ToArray();
		}

		public bool HasImageAt(int line, int column, int length)
		{
			return GetImages(line, column, length).Length > 0;
		}

		public object Clone()
		{
			ImageContent copy = new ImageContent();
			List<KeyValuePair<IPosition, ImageEntry>> entries = new List<KeyValuePair<IPosition, ImageEntry>>();
			foreach(KeyValuePair<IPosition, ImageEntry> kvp in _images)
			{
				// Both the positions and the entries are copied, so edits to the clone leave this
				// table untouched.
				entries.Add(_Entry(kvp.Key.Line, kvp.Key.Column, (ImageEntry)kvp.Value.Clone()));
			}
			copy._Rebuild(entries);
			return copy;
		}
	}
}
