/*
 * Holds terminology records and the orderings used to sort them. TermComparer orders terms by text
 * or by frequency in either direction. On equal text it breaks ties by creation date, and
 * MainTerm.Clone uses it to rebuild the sorted SubTerms list of a copy. TermMatchComparer puts
 * higher match percentages first. MainTerm keeps its sub terms as keys of a SortedList,
 * TermRelation groups main terms of several cultures, and TerminologyData holds the dictionaries
 * that link sub terms and main terms to those relations.
 */
using System;
using System.Collections.Generic;
using Telvinia.Globalization;

namespace Telvinia.TE.DataSource
{
    public class TermComparer : IComparer<ITerm>
    {
        public enum CompareMethods { TextAscending, TextDescending, FrequencyAscending, FrequencyDescending };

        public CompareMethods CompareMethod = CompareMethods.TextAscending;

        /// <summary>
        /// Descending orders come from swapping the arguments, not from negating the result. An
        /// unrecognised CompareMethod falls back to ascending text order.
        /// </summary>
        public int Compare( ITerm x, ITerm y )
        {
            switch (this.CompareMethod)
            {
                case CompareMethods.TextAscending:
                    return this.CompareByText(x, y);

                case CompareMethods.TextDescending:
                    return this.CompareByText(y, x);

                case CompareMethods.FrequencyAscending:
                    return this.CompareByFrequency(x, y);

                case CompareMethods.FrequencyDescending:
                    return this.CompareByFrequency(y, x);

                default:
                    return this.CompareByText(x, y);
            }
        }

        /// <summary>
        /// Equal frequencies fall through to text order, so terms with the same count still sort
        /// alphabetically. For example, frequencies 3 and 3 compare by Text, while 2 and 5 give a
        /// negative result.
        /// </summary>
        public int CompareByFrequency( ITerm x, ITerm y )
        {
            if ( x.Frequency == y.Frequency )
            {
                return CompareByText( x, y );
            }
            return x.Frequency.CompareTo( y.Frequency );
        }

        /// <summary>
        /// Identical text is ordered by CreateDate unless both arguments are the same object. Texts
        /// that differ but that culture-sensitive comparison calls equal are ordered ordinally, so
        /// two different texts never compare as 0.
        /// </summary>
        public int CompareByText( ITerm x, ITerm y )
        {
            Int32 result;
            if ( x.Text.Equals( y.Text) )
            {
                if ( x == y )
                {
                    return 0;
                }
                return x.CreateDate.CompareTo( y.CreateDate );
            }
            else if ( ( result = String.Compare( x.Text, y.Text ) ) == 0 )
            {
                return String.CompareOrdinal( x.Text, y.Text );
            }
            return result;
        }
    }

    public class TermMatchComparer : IComparer<ITerm>
    {
        /// <summary>
        /// Sorts by MatchPercent descending, so 90 comes before 75. Equal percentages fall back to
        /// text order, then CreateDate, then ascending ID.
        /// </summary>
        public int Compare( ITerm x, ITerm y ) 
        {  
            if ( x == y)
            { 
                return 0;
            }
            if ( x.MatchPercent == y.MatchPercent )
            {
                // Define which is the last created
                if ( x.Text.Equals( y.Text ) )
                {
                    if ( x.CreateDate.Equals( y.CreateDate ) )
                    {
                        return x.ID.CompareTo( y.ID ); // lower values at front
                    }
                    return x.CreateDate.CompareTo( y.CreateDate );
                }
                else
                {
                    Int32 result;
                    if ((result = String.Compare(x.Text, y.Text)) == 0)
                    {
                        return String.CompareOrdinal(x.Text, y.Text);
                    }
                    return result;
                }
            }
            return y.MatchPercent.CompareTo( x.MatchPercent ); // by default higher values at front
        }
    }

    /// <summary>
    /// Mutable record made only of fields. Clone is a MemberwiseClone, so a copy shares every
    /// reference held in its fields until an override replaces it.
    /// </summary>
    public class ITerm
    {
        public Guid ID;
        public TermType Type;
        public String Text;
        public Int32 MatchPercent;
        public Boolean HasTargetMatch;
        public Int32 Frequency;
        public DateTime CreateDate;
        public String CreateUser;
        public DateTime ChangeDate;
        public String ChangeUser;

        public virtual ITerm Clone()
        {
            return (ITerm) this.MemberwiseClone();
        }
    }

    public class SubTerm : ITerm {}

    public class MainTerm : ITerm
    {
        public Cul Culture;
        public String Category;
        public PartOfSpeech PartOfSpeech;

        public SortedList<ITerm, Object> SubTerms;

        /// <summary>
        /// base.Clone already copies every field, so the three assignments below keep the same
        /// values. SubTerms is replaced by a new SortedList, so adding to or removing from the copy
        /// leaves the original list unchanged. The ITerm keys themselves are still shared. The new
        /// list always uses a text-ascending TermComparer.
        /// </summary>
        public override ITerm Clone()
        {

            MainTerm newterm = (MainTerm) base.Clone();

            newterm.Culture = this.Culture;
            newterm.Category = this.Category;
            newterm.PartOfSpeech = this.PartOfSpeech;

            newterm.SubTerms =
                new SortedList<ITerm, Object>( this.SubTerms, new TermComparer() );

            return newterm;
        }

        /// <summary>
        /// Exact, case-sensitive text comparison. Each key is cast to SubTerm by the foreach, so
        /// every key must be a SubTerm.
        /// </summary>
        public bool ContainsSubTerm( String text )
        {
            foreach ( SubTerm t in this.SubTerms.Keys )
            {
                if ( t.Text == text )
                {
                    return true;
                }
            }
            return false;
        }
    }

    public class TermRelation
    {
        public Guid TermRelationID;
        public List<MainTerm> TermsRelated;

        /// <summary>
        /// Returns the first related term whose culture is the same language according to
        /// Culture.IsSameLanguage and whose text matches exactly. Returns null when no term
        /// matches.
        /// </summary>
        public MainTerm ContainsTerm( String text, Cul culture )
        {
            foreach ( MainTerm term in this.TermsRelated )
            {
                if ( Culture.IsSameLanguage( term.Culture, culture ) && term.Text == text )
                {
                    return term;
                }
            }

            return null;
        }
    }

    public class TerminologyData
    {
        public Cul SourceCulture;
        public Cul TargetCulture;

        // Holds the relation of MainTerms per language
        public Dictionary<MainTerm, TermRelation> Terms;

        // Holds the relation of SubTerms as triggers to MainTerms
        public Dictionary<SubTerm, MainTerm> SubTerms;

        public ITerminology Terminology;
    }
}
