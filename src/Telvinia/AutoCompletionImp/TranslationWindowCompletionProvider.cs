/*
 * Builds an autocompletion list of target-language texts drawn from a translation memory and a
 * terminology source. A culture-aware SortedList maps each trimmed text to the rows or terms
 * behind it, and four parallel lists (original, comparable, displayed, source objects) mirror that
 * list index for index. setTextSource fills everything in one pass and raises TextSourceChanged.
 * After that, TMChangedHandler moves insert and delete notifications onto the given control's
 * thread, and getInvoke patches the sorted list and the parallel lists at the same index. Icons
 * come from three base bitmaps, which are rescaled whenever Size or a bitmap changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using Telvinia.Data;
using Telvinia.TE.DataSource;
using Telvinia.Globalization;

using Telvinia.AutoCompletion;


namespace Telvinia.AutoCompletionImp
{

	/// <summary>
	/// Also serves as the comparer for its own SortedList, so keys that differ only in case under
	/// the target culture share one entry; for example, "Pump" and "pump" collect their rows under
	/// whichever arrived first.
	/// </summary>
	public class TranslationWindowCompletionProvider : ITextProvider, IIconProvider, IComparer<KeyValuePair<string, object>>, IComparer<string>
	{
		#region IIconIndexProvider Members
		/// <summary>
		/// Resolves the icon through getIcon, then finds it by reference among the current scaled
		/// bitmaps. The result is the slot 0 to 2, or -1 if no slot holds that bitmap.
		/// </summary>
		public int getIconIndex(Object Item)
		{
			Bitmap bm = getIcon(Item);
			for(int i=0;i< _bitmapsInstanced.Length;i++)
			{
				if (_scaledBitMapsKVPs[i].Value == bm)
					return i;
			}
			return -1;
		}

		public event EventHandler TextSourceChanged;

		/// <summary>
		/// Without an explicit sender this object is passed; args may stay null.
		/// </summary>
		protected void onTextSourceChanged(object sender = null, EventArgs args=null)
		{
			if (TextSourceChanged != null)
				TextSourceChanged(sender??this, args);
		}



		public IEnumerable<string> getSourceTexts()
		{
			return _textsOriginal;
		}



		public IEnumerable<string> getComparableTexts()
		{
			return _textsComparable;
		}

		public IEnumerable<string> getDisplayedTexts()
		{
			return _textsDisplayed;
		}

		/// <summary>
		/// gets the icon for the source object at position n
		/// </summary>
		/// <param name="n"></param>
		/// <returns></returns>
		public Bitmap getIcon(int n)
		{
                    if (_objects.Count > n)
                    {
                        return getIcon(_objects[n]);
                    }
                    else
                    {
                        throw new Exception("autocompletion: invalid index argument in TranslationWindowCompletionProvider");
                    }
		}

		/// <summary>
		/// Gets the icon for an object returned by getSourceObjects
		/// </summary>
		/// <param name="o"></param>
		/// <returns></returns>
		public Bitmap getIcon(Object o)
		{
			// Slot 2 is the default for entries without MainTerms, such as translation-memory rows
			// alone. A MainTerm of type ttUnwort returns slot 0 at once, wherever it sits in the
			// list, and any other MainTerm moves the choice to slot 1.
			int iconIndex = 2;

			if (o is List<Object>)
			{
				foreach (Object p in (o as List<Object>))
				{
					if(p is MainTerm)
					{
						MainTerm mt = p as MainTerm ;
						if( mt.Type == TermType.ttUnwort  )
						{
							return this._scaledBitMapsKVPs[0].Value;
						}
						else
						{
							iconIndex = 1 ;
						}
					}
						
				}
			}
			return _scaledBitMapsKVPs[iconIndex].Value;

		}

		public Size Size
		{
			get
			{
				return _size;
			}

			set
			{
				_size = value;
				// Setting the size rebuilds every scaled bitmap, so earlier returned bitmaps no
				// longer match getIconIndex.
				scaleBitMaps();
			}
		}

		#endregion
		#region ICultureInfoProvider Members

		public Cul getCultureInfo()
		{
			// Falls back to the invariant culture when no target culture was given.
			return targetCul != null ? targetCul : Cul.InvariantCulture;

		}

		#endregion
		#region ISourceObjectsProvider Members

		public IEnumerable<Object> getSourceObjects()
		{
			return _objects;
		}

		#endregion
		#region IconStringProvider Members

		/// <summary>
		/// The tab and line-break markers are padded with spaces so entries spanning several lines
		/// show on one line.
		/// </summary>
		protected static readonly string tabReplacement = " " + '↝' + " ";
		protected static readonly string endlineReplacement = " " + '¶' + " ";

		protected string getComparableString(string s)
		{
			// Keys are already trimmed when stored; lowercasing uses the target culture.
			return ExtString.ToLower(s, targetCul).Trim();
		}

		protected string getDisplayedString(string s)
		{
			return s.Replace(Environment.NewLine, endlineReplacement).Replace("\t", tabReplacement);
		}

		#endregion
		#region AutocompletionProvider Members

		public int Compare(KeyValuePair<string, Object> x, KeyValuePair<string, object> y)
		{
			// Both overloads lowercase in the target culture and then compare ignoring case.
			return ExtString.Compare(ExtString.ToLower(x.Key, targetCul), ExtString.ToLower(y.Key, targetCul), true, targetCul);
		}

		public int Compare(string x, string y)
		{
			return ExtString.Compare(ExtString.ToLower(x, targetCul), ExtString.ToLower(y, targetCul), true, targetCul);
		}
		#endregion
		#region Constructor
		public TranslationWindowCompletionProvider(Control c, object term, object transl, Cul targetCul, Cul sourceCul)
		{
			this.invokeControl = c;
			this.sourceCul = sourceCul;
			this.targetCul = targetCul;

			// Slot order matters: getIcon uses slot 0 for ttUnwort terms, slot 1 for other main
			// terms and slot 2 otherwise.
			_bitmapsInstanced = new Bitmap[3];
			_bitmapsInstanced[0] = Icons.term_unwort_klein;
			_bitmapsInstanced[1] = Icons.term;
			_bitmapsInstanced[2] = Icons.tm;
			// Going through the Size setter creates the scaled bitmaps that getIcon needs before
			// any lookup.
			this.Size = new Size(SystemFonts.DefaultFont.Height, SystemFonts.DefaultFont.Height);
		}
		#endregion
		private Control invokeControl;

		protected Action getInvoke(Object o, TMDataChangedEventargs args)
		{
			return new Action(() =>
			{
				bool textSourceChanged = false;
				// A new key's position in the sorted list is used to insert into all four parallel
				// lists, keeping them aligned.
				if (args.Action == TMDataChangeActions.Insert)
				{
					foreach (System.Data.DataRow dr in args.Data)
					{
						string n = dr[this.tmTargetColName].ToString().Trim();
						if (!_textSources.ContainsKey(n))
						{
							textSourceChanged = true;
							this._textSources.Add(n, new List<Object>() { dr });
							int index = this._textSources.IndexOfKey(n);
							this._textsOriginal.Insert(index, n);
							this._textsDisplayed.Insert(index, getDisplayedString(n));
							this._textsComparable.Insert(index, getComparableString(n));
							// _objects holds the same list instance as _textSources, so rows added
							// later under this key also appear there.
							this._objects.Insert(index, this._textSources[n]);
						}
						else
						{
							if (!_textSources[n].Contains(dr))
							{
								this._textSources[n].Add(dr);
							}
						}

					}
				}

				// A row is matched by equal column count and equal string values from column 1
				// onward; column 0 is not compared. Only the first match is removed, and non-row
				// entries such as terms are skipped.
				if (args.Action == TMDataChangeActions.Delete)
				{
				foreach (System.Data.DataRow dr in args.Data)
				{
					string n = dr[this.tmTargetColName].ToString().Trim();
					int index = _textSources.IndexOfKey(n);
					if (index >= 0)
					{
						Object savedObject = null;
						foreach (Object candidate in _textSources[n]) 
						{
							System.Data.DataRow dro = candidate as System.Data.DataRow;
							if (dro == null)
							{
								continue;
							}
							bool match = true;
							if (!dro.ItemArray.Count().Equals(dr.ItemArray.Count()))
							{
								match = false ;
								continue;
							}
							for(int i=1;i<dr.ItemArray.Count();i++)
							{
								if(!dr.ItemArray[i].ToString().Equals(dro.ItemArray[i].ToString())) 
								{
									match = false;
									break;
								}
							}

							if(match)
							{
								savedObject = candidate;
								break;
							}
						}
						// With no match, savedObject stays null and nothing is removed.
						int i2 = _textSources[n].IndexOf(savedObject);
						if (i2 >= 0)
						{
							_textSources[n].RemoveAt(i2);
						}
						// The text leaves the list only when it has no backing objects left; it is
						// then removed at the same index from every parallel list.
						if (_textSources[n].Count() < 1) 
						{
							_textSources.Remove(n);
							this._objects.RemoveAt(index);
							this._textsOriginal.RemoveAt(index);
							this._textsComparable.RemoveAt(index);
							this._textsDisplayed.RemoveAt(index);
							textSourceChanged = true;
						}
					}
				}
				}
				// Raised at most once per notification, and only when keys were added or removed,
				// not when rows were merely attached.
				if(textSourceChanged) 
				{
					onTextSourceChanged();
				}

			});
		}

		public void TMChangedHandler(Object o, TMDataChangedEventargs args)
		{
			// Invoke blocks until the update has run on the control's thread, where all list
			// changes happen.
			invokeControl.Invoke(getInvoke(o, args));
		}

		protected void scaleBitMaps()
		{
			// Fresh scaled bitmaps are created on each call, each paired with its unscaled source.
			_scaledBitMapsKVPs = new KeyValuePair<Bitmap, Bitmap>[_bitmapsInstanced.Count()];
			for (int i = 0; i < _bitmapsInstanced.Count(); i++)
			{
				Bitmap scaled = new Bitmap(_bitmapsInstanced[i], _size.Width, _size.Height);
				_scaledBitMapsKVPs[i] =  new KeyValuePair<Bitmap, Bitmap>(_bitmapsInstanced[i], scaled);
			}
		}

		#region ISourceObjectsProvider Members

		public ITranslationMemory TMSource
		{
			get
			{
				return _TMSource;
			}

			set
			{
				// Only detaches the handler from the previous memory; setTextSource attaches it to
				// the new one.
				if (this.TMSource != null)
				{
					this.TMSource.DataChangedEx -= TMChangedHandler;
				}
				_TMSource = value;
			}
		}

		#endregion
		#region ITextsourceProvider Members

		/// <summary>
		/// sets the TM (Translation memory) and Term (Terminology) texts from which AutoCompletion derives its names and icons.
		/// </summary>
		/// <param name="termSource">Source of terms</param>
		/// <param name="tmSource">Source of translations</param>
		/// <param name="FileName">file whose temporary translations are included</param>
		public void setTextSource(Telvinia.TE.DataSource.TerminologyData termSource, ITranslationMemory tmSource, string FileName)
		{
			clearDataSource();

			TMSource = tmSource;

			List<KeyValuePair<string, object>> transforMTTData;

			// Every reload starts with an empty sorted list that uses this object as its comparer.
			_textSources = new SortedList<string, List<object>>(this);

			// The target culture's column name selects the text column in the memory rows.
			tmTargetColName = targetCul.ColNameText;

			if (tmSource != null)
			{
				if (tmSource is PostgresDBTranslationMemory)
				{
					// For this memory type, temporary translations for FileName are loaded before
					// the stored memory.
					foreach (System.Data.DataRow dr in (tmSource as PostgresDBTranslationMemory).GetTemporaryTranslationsCultureInfo(sourceCul, targetCul, FileName).Select())
					{
						string key = dr[tmTargetColName].ToString().Trim();
						if (!_textSources.ContainsKey(key))
						{
							_textSources.Add(key, new List<object>() { dr });
						}
						else
						{
							_textSources[key].Add(dr);
						}
					}
				}

				tmSource.DataChangedEx += TMChangedHandler;

				foreach (System.Data.DataRow dr in tmSource.GetTranslationMemory(sourceCul, targetCul).Select())
				{
					string key = dr[tmTargetColName].ToString().Trim() ;
					if (!_textSources.ContainsKey(key))
					{
						_textSources.Add(key, new List<object> { dr });
					}
					else
					{
						_textSources[key].Add(dr);
					}
				}

			}
			if (termSource != null)
			{
				// Main terms are matched on their own culture and sub terms on their value's
				// culture; in both, terms of type ttWunschterminus are left out.
				IEnumerable<MainTerm> mslMainTerms = from mts in termSource.Terms where mts.Key.Culture.Equals(this.targetCul) select mts.Key;

				transforMTTData = (from p in mslMainTerms where !(p.Type == TermType.ttWunschterminus) select new KeyValuePair<string, object>(p.Text.Trim(), p)).ToList();

				transforMTTData.AddRange((from p in (from p in termSource.SubTerms where p.Value.Culture.Equals(this.targetCul) select p) where !(p.Key.Type == TermType.ttWunschterminus) select new KeyValuePair<string, object>(p.Key.Text.Trim(), p.Key)).ToList());


				foreach (KeyValuePair<string, object> p in transforMTTData)
				{
					if (!_textSources.ContainsKey(p.Key))
					{
						_textSources.Add(p.Key, new List<object> { p.Value });
					}
					else
					{
						_textSources[p.Key].Add(p.Value);
					}
				}

			}

			// The parallel lists follow the sorted key order; _objects keeps the same list
			// instances as the sorted list.
			_textsOriginal = (_textSources.Select(p => p.Key)).ToList();
			_textsComparable = _textsOriginal.Select(p => getComparableString(p)).ToList();
			_textsDisplayed = _textsOriginal.Select(p => getDisplayedString(p)).ToList();
			_objects = (from n in _textSources.Select(p => p.Value) select n).Cast<object>().ToList();
			onTextSourceChanged();
		}

		public void clearDataSource()
		{
			TMSource = null;
		}
		#endregion

		#region Bitmaps
		/// <summary>
		/// Icons for TM and for terminology, depending on whether the list contains term omly or translations incl TM
		/// </summary>
		/// <param name="bm"></param>
		public void setBitmap(int i, Bitmap bm)
		{
			// Replacing one slot rescales all three bitmaps.
			_bitmapsInstanced[i] = bm;
			scaleBitMaps();
		}
		#endregion


		private string tmTargetColName;
		protected Cul targetCul;
		protected Cul sourceCul;


		protected Size _size;
		protected Bitmap[] _bitmapsInstanced;
		protected KeyValuePair<Bitmap, Bitmap>[] _scaledBitMapsKVPs;

		protected SortedList<string, List<Object>> _textSources;

		protected List<string> _textsOriginal;
		protected List<string> _textsDisplayed;
		protected List<string> _textsComparable;
		protected List<Object> _objects;

		protected ITranslationMemory _TMSource;


	}
}
