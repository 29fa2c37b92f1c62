/*
 * Represents one culture column of the data source. It holds an internal culture, the string it
 * was built from, and an optional effective culture that falls back to the internal one while
 * unset. The text info, code pages, name and display name all read through Eff, so they follow any
 * override set by SetEff or SetEffCul. Equality compares only the effective cultures.
 */
using System;
using System.Globalization;
using Telvinia.Globalization;

namespace Telvinia.TE.DataSource
{
    public class CultureEntry : IEquatable<CultureEntry>
    {
        public void XFormToNon()
        {
           // When the internal culture is a reference, it is replaced by its unreferenced culture,
           // and '*' characters are trimmed from both ends of the culture string. Otherwise
           // nothing changes.
           if(Int.isRef)
           {
               Int = Int.unRefered;
               IntCulStr = IntCulStr.Trim(new char[]{'*'});
           }
        }

        public string GetIntColName()
        {
            return GetColName(this.Int);
        }

        public string GetEffColName()
        {
            return GetColName(this.Eff);
        }

        /// <summary>
        /// A null culture gives null instead of throwing, so both column-name getters work before
        /// any culture is set.
        /// </summary>
        private string GetColName (Cul cul)
        {
            if (cul != null)
                return cul.ColNameText;
            else
                return null;
        }

        /// <summary>
        /// Eff, or Int as its fallback, must be non-null here, or reading TextInfo throws; the code
        /// page properties below inherit this.
        /// </summary>
        public TextInfo EffTextInfo
        {
            get
            {
                return this.Eff.TextInfo;
            }
        }

        public Int32 EffANSICodePage
        {
            get
            {
                return this.EffTextInfo.ANSICodePage;
            }
        }
        
        public Int32 EffOEMCodePage
        {
            get
            {
                return this.EffTextInfo.OEMCodePage;
            }
        }

        public string EffName
        {
            get
            {
                return this.Eff.Name;
            }
        }

        public string EffDispName
        {
            get
            {
                return this.Eff.DisplayName;
            }
        }

        public void SetEff(Cul ci)
        {
            this.Eff = ci;
        }
        
        public void SetEffCul(String s)
        {
            // Parses the string with CulFac.FromIETF and stores the result as the effective
            // culture.
            this.SetEff(CulFac.FromIETF(s, false));
        }

        public void SetIntCul(Cul ci)
        {
            this.Int = ci;
        }

        public Cul Int { get; private set; }

        public string IntCulStr { get; private set; }
        
        private Cul eff = null;
        public Cul Eff
        {
            get 
            { 
                // While no override is set, Eff tracks every SetIntCul call; setting Eff back to
                // null restores that fallback.
                return eff ?? this.Int;
            }
            internal set
            {
                this.eff = value;
            }
        }

        internal bool IsSourceCulture { get; set; }

        internal bool IsTargetCulture { get; set; }

        internal bool IsVisible { get; set; }


        public CultureEntry(Cul intcul, string intculturestring)
        {
            this.Int = intcul;
            this.IntCulStr = intculturestring;
        }

        public override String ToString()
        {
            return String.Format("({0} / Eff: {1} / Int {2})", this.IntCulStr, this.Eff, this.Int);
        }


        /// <summary>
        /// only compares cultures, but not tests texts!
        /// </summary>
        public bool Equals(CultureEntry other)
        {
            // Only the effective cultures are compared through CC.STRICT. Two entries with
            // different internal cultures or culture strings but the same effective culture are
            // therefore equal.
            return CC.STRICT.Equals(this.Eff, other.Eff);
        }
    }
}
