/*
 * Holds one translation memory hit in values the constructor sets once and nothing changes
 * afterwards. It orders hits so that a sort puts higher similarity first and, among equal
 * similarities, the more recent change first.
 */
using System;
using Telvinia.Globalization;
using Telvinia.TE.Components;

namespace Telvinia.TE.DataSource
{
    /// <summary>
    /// A translation memory hit: the source and target text found for a searched text, how similar
    /// the source is (0..1) and by which method, and where the entry came from. Sorts best first.
    /// </summary>
    public class SimilarTranslation : IComparable<SimilarTranslation>, IComparable
    {
        public string SimilarityMethod { get; private set; }
        public float SimilarityValue { get; private set; }
        public bool isTemp { get; private set; }
        public string SourceText { get; private set; }
        public Cul SourceCulture { get; private set; }
        public string TargetText { get; private set; }
        public Cul TargetCulture { get; private set; }
        public string Project { get; private set; }
        public TEContentType ContentType { get; private set; }
        public DateTime ChangeDate { get; private set; }
        public string ChangeId { get; private set; }

        public SimilarTranslation(string method, float similarity, bool istemporary, string srctext, Cul srccul,
            string tgttext, Cul tgtcul, string projectname, TEContentType contenttype, DateTime changedate, string changeid)
        {
            SimilarityMethod = method;
            SimilarityValue = similarity;
            isTemp = istemporary;
            SourceText = srctext;
            SourceCulture = srccul;
            TargetText = tgttext;
            TargetCulture = tgtcul;
            Project = projectname;
            ContentType = contenttype;
            ChangeDate = changedate;
            ChangeId = changeid;
        }

        /// <summary>
        /// Both comparisons run from other to this, which sorts in descending order. With
        /// similarities 0.9 and 0.8, 0.8.CompareTo(0.9) gives -1, so the 0.9 hit comes first, and
        /// equal values fall back to ChangeDate with the newest first. A null other returns -1, so
        /// nulls sort after every hit.
        /// </summary>
        public int CompareTo(SimilarTranslation other)
        {
            if (ReferenceEquals(other, null)) return -1;
            int c = other.SimilarityValue.CompareTo(SimilarityValue);
            return c != 0 ? c : other.ChangeDate.CompareTo(ChangeDate);
        }

        public int CompareTo(object obj)
        {
            // An object that is not a SimilarTranslation becomes null through the as cast, so it
            // is ordered after this hit.
            return CompareTo(obj as SimilarTranslation);
        }
    }
}
