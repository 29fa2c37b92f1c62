using System;
using System.Collections.Generic;

namespace Telvinia.Data.RalroRix.Formatting
{
	/// <summary>
	/// The format segments of a document: ranges of text buffer offsets (no line breaks, no
	/// images), each with its FormatInformation. Segments are live objects: callers lengthen
	/// the ones GetFormatSegments returns, and undo keeps the pairs SplitFormats returns.
	/// </summary>
	[Serializable]
	public class FormattingManager : IFormatCollection
	{
		private Dictionary<GeneralSelection, FormatInformation> _segments = new Dictionary<GeneralSelection, FormatInformation>();

		public Dictionary<GeneralSelection, FormatInformation> Segments
		{
			get { return _segments; }
		}

		/// <summary>
		/// The stored key for a segment: the same object, or else one with the same range.
		/// </summary>
		private GeneralSelection _Find(GeneralSelection segment)
		{
			if(segment == null) return null;
			if(_segments.ContainsKey(segment)) return segment;
			foreach(GeneralSelection key in _segments.Keys)
			{
				if(key.Start == segment.Start && key.Stop == segment.Stop)
					return key;
			}
			return null;
		}

		private static bool _Covers(GeneralSelection seg, int offset, int length)
		{
			if(length > 0)
				return seg.Start < offset + length && seg.Stop > offset;
			// a position: the segment holds the character at or just before it
			return seg.Length > 0 && seg.Start <= offset && seg.Stop >= offset;
		}

		/// <summary>
		/// Copies of the formats touching the range, Start and Length taken from their segments,
		/// ordered by Start.
		/// </summary>
		public FormatInformation[] GetFormats(int offset, int length)
		{
			List<FormatInformation> res = new List<FormatInformation>();
			foreach(KeyValuePair<GeneralSelection, FormatInformation> kvp in _segments)
			{
				if(!_Covers(kvp.Key, offset, length)) continue;
				FormatInformation fmt = (FormatInformation)kvp.Value.Clone();
				fmt.Start = kvp.Key.Start;
				fmt.Length = kvp.Key.Length;
				res.Add(fmt);
			}
			res.Sort();
			return res.ToArray();
		}

		/// <summary>
		/// The stored segments that text inserted at offset extends: those that start before the
		/// offset and reach it.
		/// </summary>
		public GeneralSelection[] GetFormatSegments(int offset, int length)
		{
			List<GeneralSelection> res = new List<GeneralSelection>();
			foreach(GeneralSelection key in _segments.Keys)
			{
				if(length > 0 ? _Covers(key, offset, length) : (key.Start < offset && key.Stop >= offset))
					res.Add(key);
			}
			return res.ToArray();
		}

		public void Insert(GeneralSelection segment, FormatInformation format)
		{
			_segments[segment] = format;
		}

		public void Remove(GeneralSelection segment)
		{
			GeneralSelection key = _Find(segment);
			if(key != null) _segments.Remove(key);
		}

		/// <summary>
		/// Cuts the text range out: formats inside it go, later ones move left.
		/// </summary>
		public void Remove(int offset, int length)
		{
			if(length <= 0) return;
			int stop = offset + length;
			List<GeneralSelection> empty = new List<GeneralSelection>();
			foreach(GeneralSelection key in _segments.Keys)
			{
				bool hit = key.Start < stop && key.Stop > offset;
				int s = _Cut(key.Start, offset, stop);
				int e = _Cut(key.Stop, offset, stop);
				key.Start = s;
				key.Stop = e;
				if(hit && s == e) empty.Add(key);
			}
			foreach(GeneralSelection key in empty) _segments.Remove(key);
		}

		private static int _Cut(int p, int offset, int stop)
		{
			if(p <= offset) return p;
			if(p >= stop) return p - (stop - offset);
			return offset;
		}

		public void Replace(GeneralSelection segment, FormatInformation format)
		{
			GeneralSelection key = _Find(segment);
			_segments[key ?? segment] = format;
		}

		/// <summary>
		/// Takes every format off the range; a segment reaching over both ends is split in two.
		/// </summary>
		public void ClearFormats(int offset, int length)
		{
			if(length <= 0) return;
			int stop = offset + length;
			List<GeneralSelection> keys = new List<GeneralSelection>(_segments.Keys);
			foreach(GeneralSelection key in keys)
			{
				if(!(key.Start < stop && key.Stop > offset)) continue;
				FormatInformation fmt = _segments[key];
				if(key.Start >= offset && key.Stop <= stop)
				{
					_segments.Remove(key);
				}
				else if(key.Start < offset && key.Stop > stop)
				{
					GeneralSelection right = SelectionFactory.CreateFromStartAndStop(stop, key.Stop, key.ID);
					key.Stop = offset;
					_segments[right] = (FormatInformation)fmt.Clone();
				}
				else if(key.Start < offset)
				{
					key.Stop = offset;
				}
				else
				{
					key.Start = stop;
				}
			}
		}

		/// <summary>
		/// After length characters were inserted at offset, splits each segment that held the
		/// offset into the part before and the part after the inserted text. Returns the pairs.
		/// </summary>
		public List<GeneralSelection[]> SplitFormats(int offset, int length)
		{
			List<GeneralSelection[]> pairs = new List<GeneralSelection[]>();
			if(length <= 0) return pairs;
			List<GeneralSelection> keys = new List<GeneralSelection>(_segments.Keys);
			foreach(GeneralSelection key in keys)
			{
				if(key.Start < offset && key.Stop > offset)
				{
					GeneralSelection second = SelectionFactory.CreateFromStartAndStop(offset + length, key.Stop + length, key.ID);
					_segments[second] = (FormatInformation)_segments[key].Clone();
					key.Stop = offset;
					pairs.Add(new GeneralSelection[] { key, second });
				}
			}
			return pairs;
		}

		/// <summary>
		/// Moves the segments starting at or after offset by length.
		/// </summary>
		public void MoveFormats(int offset, int length)
		{
			foreach(GeneralSelection key in _segments.Keys)
			{
				if(key.Start >= offset)
				{
					key.Stop += length;
					key.Start += length;
				}
			}
		}

		/// <summary>
		/// Joins the second segment onto the first (the two halves of a split).
		/// </summary>
		public void MergeFormats(GeneralSelection first, GeneralSelection second)
		{
			GeneralSelection f = _Find(first);
			GeneralSelection s = _Find(second);
			if(f == null || s == null || f == s) return;
			f.Stop = Math.Max(f.Stop, s.Stop);
			f.Start = Math.Min(f.Start, s.Start);
			_segments.Remove(s);
		}

		public object Clone()
		{
			FormattingManager copy = new FormattingManager();
			foreach(KeyValuePair<GeneralSelection, FormatInformation> kvp in _segments)
			{
				copy._segments[(GeneralSelection)kvp.Key.Clone()] = (FormatInformation)kvp.Value.Clone();
			}
			return copy;
		}
	}
}
