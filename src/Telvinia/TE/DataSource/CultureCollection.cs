/*
 * Holds an ordered list of culture entries, each pairing an internal culture and its culture
 * string with an effective culture, and looks them up by position, string or culture. Source,
 * target and visibility are flags on the entries: the setters walk the whole list, and the source
 * and target getters return the first flagged entry. Reference entries, those whose internal
 * culture has isRef set, can be split from the rest and turned into plain entries when a culture
 * list for import is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telvinia.Globalization;

namespace Telvinia.TE.DataSource
{
    public class CultureCollection
    {
		/// <summary>
		/// Order follows the calls to AddInternalCulture, and the int indexer, GetIntIndex and
		/// GetEffIndex all refer to this order.
		/// </summary>
		private List<CultureEntry> culs = new List<CultureEntry>();

		public void xFormRefs()
		{
			// Conversion is all or nothing: if any two entries share an effective IETF tag, no
			// entry gets XFormToNon.
			if (this.hasDuplicates)
				return;

			foreach (CultureEntry ce in this.getAllCuls())
			{
				ce.XFormToNon();
			}
		}

		public IEnumerable<CultureEntry> getAllCuls()
		{
			// Hands out the collection's own list rather than a copy, so callers see later
			// additions.
			return culs;
		}

		public List<CultureEntry> getRefs()
		{
			// Works on a copy so that RemoveAll leaves the collection's own list untouched.
			List<CultureEntry> ret = new List<CultureEntry>(culs);
			ret.RemoveAll(new Predicate<CultureEntry>(p => !p.Int.isRef));
			return ret;
		}

		public List<CultureEntry> getNonRefs()
		{

			List<CultureEntry> ret = new List<CultureEntry>(culs);
			ret.RemoveAll(new Predicate<CultureEntry>(p => p.Int.isRef));
			return ret;
		}

		public CultureEntry refToNon(CultureEntry ce)
		{
			// Trim('*') drops any asterisks at either end of the internal culture string, and the
			// same trimmed string is stored in the new entry. The entry is returned but not added
			// to the collection.
			Cul cul = CulFac.FromIETF(ce.IntCulStr.Trim('*'), false);
			return new CultureEntry(cul, ce.IntCulStr.Trim('*'));
		}

		/// <summary>
		/// With no reference entries the non-reference entries are returned unchanged, and more
		/// than one reference entry makes it throw.
		/// </summary>
		public List<CultureEntry> getCulsForImport()
		{
			List<CultureEntry> srcs = this.getRefs();
			List<CultureEntry> cands = this.getNonRefs();
			
			if (srcs.Count < 1)
				return cands;

			if (srcs.Count > 1)
				throw null;

			// If a non-reference entry already has the reference's LCID, the reference adds
			// nothing and the candidates are returned as they are.
			if (cands.Any(p => p.Int.LCID == srcs[0].Int.LCID))
				return cands;


			List<CultureEntry> ret = new List<CultureEntry>(cands);
			
			CultureEntry ce = this.refToNon(srcs[0]);
			// Insert(0) puts the converted reference entry ahead of all the candidates.
			ret.Insert(0, ce);

			return ret;
			
		}


        /// <summary>
        /// Compares the IETF tags of the effective cultures, not the internal strings, and returns
        /// true at the first repeat it meets.
        /// </summary>
        public bool hasDuplicates
        {
            get
            {
                List<string> ietfs = new List<string>();
                
                foreach (CultureEntry ce in this.culs)
                {
                    if (ietfs.Contains(ce.Eff.IetfLanguageTag))
                        return true;
                    ietfs.Add(ce.Eff.IetfLanguageTag);
                }
                return false;
            }
        }

		public bool hasRef
		{
			get
			{
				return culs.Any(p => p.Int.isRef);
			}
		}
        
        public bool hasTgtCul
        {
            // True only when a target entry exists and its effective culture is set.
            get { return this.Tgt != null && this.Tgt.Eff != null; }
            
        }

        public int Count
        {
            get
            {
                return this.culs.Count;
            }
        }

		public CultureEntry this[int i]
		{
			get
			{
				return this.culs[i];
			}
		}

        public CultureEntry this[string internalculture]
        {
            get
            {
                foreach (CultureEntry ce in culs)
                {
                    // string.Equals(string) is an exact, case-sensitive ordinal match on the
                    // internal culture string.
                    if (ce.IntCulStr.Equals(internalculture))
                        return ce;
                }
                return null;
            }
        }
        
        /// <summary>
        /// Matches through the culture's own Equals rather than CC.STRICT, and returns null when
        /// nothing matches.
        /// </summary>
        public CultureEntry this[Cul internalculture]
        {
            get
            {
                foreach (CultureEntry ce in culs)
                {
                    if (ce.Int.Equals(internalculture))
                        return ce;
                }
                return null;
            }
        }
        
        public CultureEntry Src
        {
            get
            {
                foreach (CultureEntry ce in culs)
                {
                    if (ce.IsSourceCulture)
                        return ce;
                }
                return null;
            }
        }

        /// <summary>
        /// Returns the effective culture of the first visible entry that is neither source nor
        /// target, not the entry itself.
        /// </summary>
        public Cul SecondSourceCulture
        {
            get
            {
                foreach (CultureEntry ce in culs)
                {
                    if (!ce.IsSourceCulture && !ce.IsTargetCulture && ce.IsVisible)
                        return ce.Eff;
                }
                return null;
            }
        }
        public CultureEntry Tgt
        {
            get
            {
                foreach (CultureEntry ce in culs)
                {
                    if (ce.IsTargetCulture)
                        return ce;
                }
                return null;
            }
        }

        /// <summary>
        /// Unlike SecondSourceCulture, this includes hidden entries.
        /// </summary>
        public List<CultureEntry> AdditionalSourceCultures
        {
            get
            {
                List<CultureEntry> ret = new List<CultureEntry>();

                foreach (CultureEntry ce in culs)
                {
                    if (!ce.IsSourceCulture && !ce.IsTargetCulture)
                    {
                        ret.Add(ce);
                    }
                }
                return ret;
            }
        }

        public CultureEntry AddInternalCulture(Cul cul, string culturestring)
        {
            // A repeated culture string throws ArgumentException before anything is added.
            if (culs.Any(p => p.IntCulStr == culturestring))
                throw new ArgumentException("culture already in the collection", culturestring);
            CultureEntry ce = new CultureEntry(cul, culturestring);
            this.culs.Add(ce);
            return ce;
        }

        /// <summary>
        /// Every entry whose effective culture strictly matches becomes source and visible. All
        /// others lose the source flag but keep their visibility, so an earlier source stays shown.
        /// </summary>
        public void SetSrc(Cul cul)
        {
			foreach (CultureEntry ce in culs)
			{
				if (CC.STRICT.Equals(ce.Eff, cul))
				{
					ce.IsSourceCulture = ce.IsVisible = true;
				}
				else
				{
					ce.IsSourceCulture = false;
				}
			}
    
        }

        /// <summary>
        /// Works like SetSrc for the target flag. Passing the source culture here makes that entry
        /// both source and target.
        /// </summary>
        public void SetTgt(Cul cul)
        {
			foreach (CultureEntry ce in culs)
			{
				if (CC.STRICT.Equals(ce.Eff, cul))
				{
					ce.IsTargetCulture = ce.IsVisible = true;
				}
				else
				{
					ce.IsTargetCulture = false;
				}
			}
        }

		public void HideAll()
		{
			foreach (CultureEntry ce in culs)
			{
				ce.IsVisible = false;
			}
		}

		/// <summary>
		/// Matches on the internal culture, while IsVisible matches on the effective one, so the
		/// two can address different entries once an effective culture differs.
		/// </summary>
		public void SetVisible(Cul cul, bool visible)
		{
			foreach (CultureEntry ce in culs)
			{
				if (CC.STRICT.Equals(ce.Int, cul))
				{
					ce.IsVisible = visible;
				}
			}
		}

		public bool IsVisible(Cul cul)
		{
			foreach (CultureEntry ce in culs)
			{
				// Only the first matching entry decides, and the method returns false when none
				// matches.
				if (CC.STRICT.Equals(ce.Eff, cul))
				{
					return ce.IsVisible;
				}
			}
			return false;

		}

		/// <summary>
		/// Every entry whose internal culture matches gets the new effective culture.
		/// </summary>
		public void SetEffectiveCulture(Cul intc, Cul effc)
		{
			foreach (CultureEntry ce in culs)
			{
				if (CC.STRICT.Equals(ce.Int, intc))
				{
					ce.SetEff(effc);
				}
			}

		}
        public int GetIntIndex(CultureEntry ce)
        {
            return this.GetIntIndex(ce.Int);
        }
        /// <summary>
        /// Returns -1 when no entry's internal culture matches, and HasIntCul relies on that.
        /// </summary>
        private int GetIntIndex(Cul cul)
        {
            for (int i = 0; i < culs.Count; i++)
            {
                if (CC.STRICT.Equals(culs[i].Int, cul))
                {
                    return i;
                }
            }
            return -1;
        }

        public int GetEffIndex(CultureEntry cul)
        {
            return this.GetEffIndex(cul.Eff);
        }
        private int GetEffIndex(Cul cul)
        {

            for (int i = 0; i < culs.Count; i++)
            {
                if (CC.STRICT.Equals(culs[i].Eff, cul))
                {
                    return i;
                }
            }
            return -1;
        }

        public bool HasIntCul(Cul c)
        {
            return (this.GetIntIndex(c) > -1);
        }

        /// <summary>
        /// Uses the same exact string match as the string indexer.
        /// </summary>
        public bool HasIntCul(string culturestring)
        {
            foreach (CultureEntry ce in culs)
            {
                if (ce.IntCulStr.Equals(culturestring))
                    return true;
            }
            return false;
        }
        
        
        public bool HasEffCul(Cul c)
        {
            return (this.GetEffIndex(c) > -1);

        }
    }
}
