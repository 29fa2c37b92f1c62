/*
 * Groups raw keyed counts into power-of-two intervals and reports each interval's bounds with its
 * summed text and word values. CreatePower2 builds the ascending upper borders, seeds one empty
 * entry per border and adds each raw entry into the first border not below its key. The grouped
 * class then reads the intervals by position in Keys, so results depend on Keys enumerating in the
 * order the borders were added.
 */
namespace Telvinia.Data {
	using System.Collections.Generic;
	using System.Linq;

	public class KompresscKollRaw : Dictionary<int, wordtext> {
		public KompresscKollRaw() : base() {
		}
	}
	public class KomprKlasseKollGrouped : Dictionary<int, wordtext> {

		/// <summary>
		/// The upper interval borders are the keys of the Dictionary.
		/// </summary>
		public KomprKlasseKollGrouped() : base() {
			upperIntervalBorders=new List<int>();
			intNum=new allCount();
		}
		public allCount intNum { get; protected set; }
		public List<int> upperIntervalBorders { get; protected internal set; }

		/// <summary>
		/// Sums text.shown over every interval; getTotalWord does the same for word.shown.
		/// </summary>
		public int getTotalText {
			get {
				int ret=0;
				foreach(var item in Values) {
					ret+=item.text.shown;
				}
				return ret;
			}
		}
		public int getTotalWord {
			get {
				int ret=0;
				foreach(var item in Values) {
					ret+=item.word.shown;
				}
				return ret;
			}
		}
		/// <summary>
		/// The last interval starts one past the previous border, or at 1 when only one interval
		/// exists; with CreatePower2 borders it spans 1025 to int.MaxValue.
		/// </summary>
		public KomprKlasse getResultTextMax() {
			var kcount=Count-1;
			KomprKlasse ret;
			ret=new KomprKlasseMax() { min=kcount==0? 1:System.Linq.Enumerable.ToList(Keys)[kcount-1]+1, max=System.Linq.Enumerable.ToList(Keys)[kcount], textSum=base[System.Linq.Enumerable.ToList(Keys)[kcount]].text.shown, wordSum=base[System.Linq.Enumerable.ToList(Keys)[kcount]].word.shown };
			return ret;
		}
		public KomprKlasse getResultText(int index) {
			if(index==Count-1) {
				return getResultTextMax();
			}
			KomprKlasse ret;
			// For index 3 with borders 1,2,4,8 the range is min 4+1=5, max 8; index 0 always
			// starts at 1.
			ret=new KomprKlasseRange { min=index==0? 1:System.Linq.Enumerable.ToList(Keys)[index-1]+1, max=System.Linq.Enumerable.ToList(Keys)[index], textSum=base[System.Linq.Enumerable.ToList(Keys)[index]].text.shown, wordSum=base[System.Linq.Enumerable.ToList(Keys)[index]].word.shown };
			return ret;
		}
		/// <summary>
		/// Every interval but the last is built as a range; the last one, if any exist, comes from
		/// getResultTextMax.
		/// </summary>
		public virtual KomprKlasse[] getResultsText() {
			var ret=new List<KomprKlasse>();
			for(int nn=0;nn<Count-1;nn++) {
				ret.Add(getResultText(nn));
			}
			if(Count>0) {
				ret.Add(getResultTextMax());
			}
			return ret.ToArray();
		}
	}

	public class KomprKlasseKollFac {
		/// <summary>
		/// 11 intervals of power 2
		/// </summary>
		public const int groupMax = 12; 

		public static KomprKlasseKollGrouped CreatePower2(KompresscKollRaw raw) {
			var ret=new KomprKlasseKollGrouped() { };
			// Eleven shifts give 1 through 1024, and int.MaxValue is added as a catch-all, making
			// groupMax borders in all.
			for(int i = 0; i < groupMax-1; i++) {
				ret.upperIntervalBorders.Add(1 << i);
			}
			ret.upperIntervalBorders.Add(int.MaxValue);
			foreach (var k in ret.upperIntervalBorders) {
				ret.Add( k, new wordtext());
			}
			// Borders ascend, so the first one at or above the key wins: key 5 goes to 8, keys up
			// to 1 to 1, keys above 1024 to int.MaxValue.
			foreach(var raw_keys in raw.Keys) {
				foreach(var l_keys in ret.upperIntervalBorders) {
					if(raw_keys<=l_keys) {
						ret[l_keys]+=raw[raw_keys]; break;
					}
				}
			}

			return ret;
		}
	}
}
