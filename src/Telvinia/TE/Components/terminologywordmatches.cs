using Telvinia.Data;

namespace Telvinia.TE.Components
{
    /// <summary>
    /// match information of a single word of the document
    /// </summary>
    public class TerminologyWordMatches : WordEntryEx
    {
        public TermMatchTypev1 matchType;

        public TerminologyWordMatches()
        {
            initClass();
        }

        public TerminologyWordMatches(WordEntryEx we) : base(we)
        {
            initClass();
        }

        protected virtual void initClass()
        {
            linePercent = leadingPercent = trailingPercent = WSTrailPercent = WSLeadPercent = -1;
        }

        public int linePercent { get; internal set; }
        public int leadingPercent { get; internal set; }
        public int trailingPercent { get; internal set; }
        public int WSLeadPercent { get; internal set; }
        public int WSTrailPercent { get; internal set; }

        /// <summary>
        /// offset including the prefix and the leading whitespace where those are part of the match
        /// </summary>
        public int offsetEx
        {
            get
            {
                return offset - (leadingPercent >= 0 ? prefix.Length + (WSLeadPercent >= 0 ? leadingWS.Length : 0) : 0);
            }
        }
    }
}
