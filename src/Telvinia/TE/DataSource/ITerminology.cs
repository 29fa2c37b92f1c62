/*
 * Abstract base for a terminology source. Derived classes supply storage, import, export and term
 * editing, and this class works on the terms they cache. Matching runs against a source and target
 * text pair in two ways: GetTranslation returns the matching terms with their relations, and
 * MarkTerminology records word positions in TerminologyDocumentMatches lists. Both rely on m_cache
 * being loaded and on its source language matching the caller's culture. ImportTranslation writes
 * rows from a translation table back through the abstract AddTerm, AddSubTerm and UpdateTerm
 * methods, and UpdateTermCounts refreshes term frequencies from a data source.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using Telvinia.Globalization;
using Telvinia.DbFactory;
using Telvinia.TE.Components;
using Telvinia.Data;

using System.Xml;
using TEMaster;

namespace Telvinia.TE.DataSource
{
    /// <summary>
    /// The IWorker base supplies the CancellationPending and ReportProgress members used by
    /// UpdateTermCounts. Equality between sources compares only their Description strings.
    /// </summary>
    public abstract class ITerminology : Components.IWorker, IDisposable, IEquatable<ITerminology>
    {
        #region IDataSource Members

        public abstract string Name { get; }

        public abstract DictionaryType Type { get; }

        public abstract string Description { get; }

        public abstract int LatestVersion { get; }

        public abstract bool Open();

        public abstract void PrepareTerminology(Cul sourceculture);
        public abstract TerminologyData GetTerminology(Cul sourceculture, Cul targetculture);

        public abstract int GetTermCount();

        public abstract XmlNode GetXML();

        public abstract void ImportXML(XmlNode import, ImportModes importmode);

        public abstract void Close();
        
        #endregion
        #region UpdateEvent

        /// <summary>
        /// Backing delegate for DataChanged; the explicit add and remove accessors keep it private
        /// so only OnDataChanged raises it.
        /// </summary>
        private EventHandler datachanged;

        public event EventHandler DataChanged
        {
            add { datachanged += value; }
            remove { datachanged -= value; }
        }

        #endregion
        #region DataSourceWarning

        /// <summary>
        /// Backing delegate for DataSourceWarning, invoked only from OnDataSourceWarning.
        /// </summary>
        private DataSourceWarningHandler warn;

        public event DataSourceWarningHandler DataSourceWarning
        {
            add { warn += value; }

            remove { warn -= value; }
        }

        /// <summary>
        /// Sets Frequency on every cached main term and subterm in the data source's effective
        /// source language, except Description terms, by asking the data source how often the term
        /// text occurs. Progress is reported across both loops, and a pending cancellation stops
        /// the current loop.
        /// </summary>
        public virtual void UpdateTermCounts(DataSourceBase datasource)
        {
            // Progress counts all entries. For example, 3 main terms and 1 subterm give a total of
            // 4, and the reports are 0, 25, 50 and 75 before each entry is handled.
            int total = m_cache.Terms.Count + m_cache.SubTerms.Count;
            int progress = 0;

            foreach (var term in m_cache.Terms)
            {
                if (CancellationPending) { break; }
                ReportProgress((progress++ * 100) / total);
                if (Culture.IsSameLanguage(term.Key.Culture, datasource.CulCol.Src.Eff)
                    && term.Key.Type != TermType.Description)
                {
                    term.Key.Frequency = datasource.GetTermCount(term.Key.Text);
                }
            }        

            foreach (var term in m_cache.SubTerms)
            {
                if (CancellationPending) { break; }
                ReportProgress((progress++ * 100) / total);
                // For subterms, the language checked is that of the owning main term (the
                // dictionary value), while the type checked is the subterm's own.
                if (Culture.IsSameLanguage(term.Value.Culture, datasource.CulCol.Src.Eff)
                    && term.Key.Type != TermType.Description)
                {
                    term.Key.Frequency = datasource.GetTermCount(term.Key.Text);
                }
            }


        }

        /// <summary>
        /// Logs a warning.
        /// </summary>
        /// <param name="textid">The text id that identifies the language specific warning message</param>
        /// <param name="args">Arguments for string </param>
        protected virtual void OnDataSourceWarning(string textid, params object[] args)
        {
            // Looks up the localized message by its text id, fills its placeholders with args and
            // passes the finished string to the subscribers; nothing is formatted when no one is
            // subscribed.
            if (warn != null) warn(string.Format(Globalization.LanguageTexts.DefaultTexts.GetText(textid), args));
        }

        #endregion

        /// <summary>
        /// called when all data is changed (eg after import)
        /// </summary>
        protected virtual void OnDataChanged()
        {
            // The sender is this terminology and the arguments are empty, so subscribers have to
            // reread whatever data they need.
            if (datachanged != null)
                datachanged(this, EventArgs.Empty);
        }



        public abstract void UpdateTerm(ITerm term);

        public abstract void DeleteTerm(ITerm term, bool deleterelated);

        public abstract void DeleteTerms(List<ITerm> terms, bool deleterelated);
        public Guid g = new Guid();

        public abstract MainTerm AddTerm(TermType type, string text, Cul cul, string category, PartOfSpeech pos, TermRelation relation);
        public abstract SubTerm AddSubTerm(MainTerm term, TermType type, string text);

        public abstract void CreateEntries(DataTable dataTable, bool casesensitive, bool translate);




        /// <summary>
        /// Cached terminology shared by all matching and import methods: Terms maps each MainTerm
        /// to its TermRelation, and SubTerms maps each SubTerm to its owning MainTerm. A null cache
        /// means no terminology is loaded.
        /// </summary>
        protected TerminologyData m_cache;
        
        protected bool m_haschanged;

        /// <summary>
        /// Reads through m_cache, so it needs a loaded cache.
        /// </summary>
        public Cul sourceCulture
        {
            get { return m_cache.SourceCulture; }
        }

        public Cul TargetCulture
        {
            get { return m_cache.TargetCulture; }
        }

        /// <summary>
        /// Plain flag with no notification on set; derived classes and callers decide when to set
        /// and clear it.
        /// </summary>
        public bool HasChanged
        {
            get
            { return m_haschanged; }
            set 
            {
                m_haschanged = value; 
            }
        }


        /// <summary>
        /// Controls GetTargetMatchPositions: markAllAboveTreshhold marks every match above the
        /// threshold for each target term; markAllBest keeps only each term's top-scoring matches;
        /// markFirstBest keeps only the first of them. The two "best" modes then write only the
        /// highest level found across all related terms.
        /// </summary>
        public enum MarkMatchMethod
        {
            markAllAboveTreshhold,
            markFirstBest,
            markAllBest
        }

        /// <summary>
        /// Returns true as soon as any related term in the target language that is not a NotTerm,
        /// or any of its abbreviation subterms, appears in the target text.
        /// </summary>
        private bool CheckTargetMatch(TermRelation rel, string targettext, List<string> targetwords, Cul targetculture)
        {
            bool isCJK = targetculture.IsCJK;

            //cycle through all target terms
            foreach (MainTerm c in rel.TermsRelated)
            {
                if (!Culture.IsSameLanguage(c.Culture, targetculture) ||
                    c.Type == TermType.NotTerm)
                    continue;

                string ttext = c.Text;

                //check against main term
                bool ucase = ExtString.ToUpper(ttext, targetculture).Equals(ttext);

                // A term containing any non-word character (such as a space or hyphen), and every
                // term in CJK text, is matched as a substring of the whole target text. Other
                // terms must equal a single target word.
                if (Regex.IsMatch(ttext, @"\W") || isCJK)
                {
                    string ttarget = ExtString.ToLower(targettext, targetculture);
                    string tmatch = ExtString.ToLower(ttext, targetculture);

                    // An all-uppercase abbreviation is compared case-sensitively, so "ABC" does
                    // not match "abc".
                    if (c.Type == TermType.Abbreviation)
                    {
                        if (ucase)
                        {
                            ttarget = targettext;
                            tmatch = ttext;
                        }
                    }

                    if (ttarget.Contains(tmatch)) return true;

                }
                else
                {
                    foreach (string ttargetword in targetwords)
                    {
                        string ttarget = ExtString.ToLower(ttargetword, targetculture);
                        string tmatch = ExtString.ToLower(ttext, targetculture);
                        // In the per-word branch, an abbreviation is also compared
                        // case-sensitively when the target word itself is all uppercase.
                        bool tworducase = (ExtString.ToUpper(ttargetword, targetculture).Equals(ttargetword));

                        if (c.Type == TermType.Abbreviation)
                        {
                            if (ucase || tworducase)
                            {
                                ttarget = ttargetword;
                                tmatch = ttext;
                            }
                        }

                        if (ttarget.Equals(tmatch))
                            return true;
                    }
                }
                //check with subterms too
                foreach (SubTerm s in c.SubTerms.Keys)
                {
                    // Only abbreviation subterms are checked against the target. The matching
                    // rules below repeat those for the main term.
                    if (s.Type != TermType.Abbreviation) continue; 

                    ttext = s.Text;

                    //check against subterm
                    ucase = ExtString.ToUpper(ttext, targetculture).Equals(ttext);

                    if (Regex.IsMatch(ttext, @"\W") || isCJK)
                    {
                        string ttarget = ExtString.ToLower(targettext, targetculture);
                        string tmatch = ExtString.ToLower(ttext, targetculture);

                        if (s.Type == TermType.Abbreviation)
                        {
                            if (ucase)
                            {
                                ttarget = targettext;
                                tmatch = ttext;
                            }
                        }

                        if (ttarget.Contains(tmatch)) return true;

                    }
                    else
                    {
                        foreach (string ttargetword in targetwords)
                        {
                            string ttarget = ExtString.ToLower(ttargetword, targetculture);
                            string tmatch = ExtString.ToLower(ttext, targetculture);
                            bool tworducase = (ExtString.ToUpper(ttargetword, targetculture).Equals(ttargetword));

                            if (s.Type == TermType.Abbreviation)
                            {
                                if (ucase || tworducase)
                                {
                                    ttarget = ttargetword;
                                    tmatch = ttext;
                                }
                            }

                            if (ttarget.Equals(tmatch))
                                return true;
                        }

                    }
                }
            }
            return false;
         }

        /// <summary>
        /// Marks where the target-language terms of one relation occur in the target words.
        /// updatedSourcePercent is raised to the best match percent found, and only matches with a
        /// percent strictly above treshhold are written to targetList.
        /// </summary>
        public void GetTargetMatchPositions(
            TerminologyDocumentMatches targetList
            , TermRelation rel
            , string targettext
            , List<WordEntryEx> targetwords
            , Cul targetCulture
            , ref int updatedSourcePercent
            , int treshhold = 55
            , MarkMatchMethod method = MarkMatchMethod.markAllAboveTreshhold)
        {
            //add these level to sourcebox if !=0

            Dictionary<int, List<MultiwordStringOps.MultiWordMatch>> alllevels = new Dictionary<int, List<MultiwordStringOps.MultiWordMatch>>(rel.TermsRelated.Count);
            // CJK target cultures are rejected. MarkTerminologyGetSourceMatches returns early for
            // CJK, so that path never reaches this throw.
            bool isCJK = targetCulture.IsCJK;

            //cycle through all target terms

            foreach (MainTerm c in rel.TermsRelated)
            {
                if (!Culture.IsSameLanguage(c.Culture, targetCulture) ||
                    c.Type == TermType.NotTerm)
                    continue;
                string ttext = c.Text;

                //check against main term
                bool ucase = ExtString.ToUpper(ttext, targetCulture).Equals(ttext);

                if (isCJK)
                {
                  throw new NotSupportedException();
                }
                else
                {
                    string ttarget = ExtString.ToLower(targettext, targetCulture);
                    string tmatch = ExtString.ToLower(ttext, targetCulture);
                    // Comparison is case-insensitive unless the term is an all-uppercase
                    // abbreviation; in that case the unlowered term text is searched.
                    bool bIgnoreCase = true;
                    if (c.Type == TermType.Abbreviation)
                    {
                        if (ucase)
                        {
                            bIgnoreCase = false;
                            tmatch = ttext;
                        }
                    }

                    var targettext_words = MultiwordStringOps.SplitWordsEx(tmatch);

                    var foundmatches = MultiwordStringOps.SearchMultiWordMatches(c.Culture
                        , targettext_words
                        , targetwords
                        , compareLoweredTerm: bIgnoreCase
                    );

                    //we are only interested in matches that are high enough
                    var marked = foundmatches
                        .Where(p => p.Percent > treshhold)
                        .ToList();

                    // Stays 0 when no match passes the threshold, so updatedSourcePercent is not
                    // raised by this term.
                    int bestMatch = 0;
                    if (marked.Count > 0)
                    {
                        // Takes the maximum over all found matches. Because at least one match is
                        // above the threshold, this maximum equals the best of the marked matches.
                        bestMatch = foundmatches.Aggregate((p, q) => p.Percent > q.Percent ? p : q).Percent;
                    }

                    if (method == MarkMatchMethod.markAllBest || method == MarkMatchMethod.markFirstBest)
                    {
                        marked = marked.Where(p => p.Percent == bestMatch).ToList();
                    }

                    // The caller's level is raised before the markFirstBest cut, so it reflects
                    // the best percent even when only one match gets marked.
                    updatedSourcePercent = Math.Max(  updatedSourcePercent, bestMatch);

                    // markFirstBest keeps only the first of the equally best matches, in the order
                    // the search returned them.
                    if (method == MarkMatchMethod.markFirstBest)
                    {
                        marked = marked.Take(1).ToList();
                    }

                    if (marked.Count > 0)
                    {
                        //store level for mark
                        if (method == MarkMatchMethod.markAllAboveTreshhold || alllevels.ContainsKey(bestMatch))
                        {
                            // Written immediately when every match above the threshold is wanted,
                            // or when a term at this same level has already been stored.
                            targetList.updateMultiple(
                                   targetwords
                                   , marked
                                   , keepMin: false
                                   , overWriteDefaultPercent: -1
                               );
                        }
                        else
                        {
                            // The first term to reach a given best level stores its matches here,
                            // to be written later only if its level is the highest.
                            alllevels.Add(bestMatch, marked);
                        }
                    }
                }
            }
            // Writes only the matches of the highest stored level. For example, if term A reached
            // 70 and term B reached 90, only B's matches are marked.
            if (method != MarkMatchMethod.markAllAboveTreshhold && alllevels.Count > 0)
            {
                var foundmatches = alllevels.Aggregate((p, q) => p.Key > q.Key ? p : q).Value;

                targetList.updateMultiple(
                       targetwords
                       , foundmatches
                       , keepMin: false
                       , overWriteDefaultPercent: -1
                   );


            }
        }

        /// <summary>
        /// Adds the term to termcloud if the term or a substring of it is found 
        /// </summary>
        private void AddMatches(Dictionary<ITerm, TermRelation> terms, ITerm term
            , string sourcetext, string targettext
            , List<string> sourcewords
            , List<string> targetwords
            , Cul sourceculture
            , Cul targetculture)
        {
            // Puts the term and its relation into terms when its text occurs in the source text,
            // sets MatchPercent, and decides HasTargetMatch through CheckTargetMatch.
            string txt = term.Text;

            bool ucase = ExtString.ToUpper(txt, sourceculture).Equals(txt);
            bool isCJK = sourceculture.IsCJK;

            // Same split as in CheckTargetMatch: multiword or punctuated terms, and CJK text, use
            // substring search on the whole source; single words are compared word by word with
            // tolerance for typos.
            if (Regex.IsMatch(txt, @"\W") || isCJK)
            {
                string tsource = ExtString.ToLower(sourcetext, sourceculture);
                string tmatch = ExtString.ToLower(txt, sourceculture);
                if (term.Type == TermType.Abbreviation)
                {
                    if (ucase)
                    {
                        tsource = sourcetext;
                        tmatch = txt;
                    }
                }
                // A substring hit always scores 100.
                if (tsource.Contains(tmatch))
                {
                    term.MatchPercent = 100;
                    // A subterm's relation is found through its owning main term, so both
                    // dictionary lookups need the term to be in the cache.
                    if (!terms.ContainsKey(term))
                        if (term is MainTerm)
                            terms.Add(term, m_cache.Terms[(MainTerm)term]);
                        else
                            terms.Add(term, m_cache.Terms[m_cache.SubTerms[(SubTerm)term]]);

                    term.HasTargetMatch = CheckTargetMatch(terms[term], targettext, targetwords, targetculture);
                }
            }
            else
            {
                foreach (string sword in sourcewords)
                {
                    string tsource = ExtString.ToLower(sword, sourceculture);
                    string tmatch = ExtString.ToLower(txt, sourceculture);
                    bool sworducase = (ExtString.ToUpper(sword, sourceculture).Equals(sword));

                    if (term.Type == TermType.Abbreviation)
                    {
                        if (ucase || sworducase)
                        {
                            tsource = sword;
                            tmatch = txt;
                        }
                    }
                    // Edit distance is allowed up to one fifth of the longer length, with integer
                    // division. For "colour" against "color", the max length is 6, so 6/5=1 edit
                    // is allowed; the distance is 1, and the percent is 100 - 100/6 = 84. Words
                    // shorter than 5 characters must match exactly.
                    int distance = StringOps.DamerauLevenshteinDistance(tsource, tmatch);
                    if (distance <= Math.Max(tsource.Length, tmatch.Length) / 5)
                    {
                        int percent = 100 - distance * 100 / Math.Max(tsource.Length, tmatch.Length);
                        if (!terms.ContainsKey(term))
                        {
                            if (term is MainTerm)
                                terms.Add(term, m_cache.Terms[(MainTerm)term]);
                            else
                                terms.Add(term, m_cache.Terms[m_cache.SubTerms[(SubTerm)term]]);

                            // The first hit sets the percent. Later words matching the same term
                            // can only raise it.
                            term.MatchPercent = percent;
                        }
                        else
                        {
                            //try to keep max percentage
                            if (term.MatchPercent < percent) term.MatchPercent = percent;
                        }

                        //only do this is ok, otherwise set false
                        if (percent == 100)
                        {
                            // The target check runs only on an exact word match; fuzzy matches
                            // leave HasTargetMatch as it was.
                            term.HasTargetMatch = CheckTargetMatch(terms[term], targettext, targetwords, targetculture);
                        }

                    }

                }
            }
        }

        /// <summary>
        /// Position-marking counterpart of AddMatches. It searches for the term's words in the
        /// source word list, records the term and its relation in terms, checks the target, and
        /// writes the source positions tagged with the target match level.
        /// </summary>
        private void MarkTerminologyGetSourceMatches(Dictionary<ITerm, TermRelation> terms, ITerm term
            , string sourcetext, string targettext
            , List<WordEntryEx> sourcewords
            , List<WordEntryEx> targetwords
            , Cul sourceculture
            , Cul targetculture
            , TerminologyDocumentMatches sourcePositions
            , TerminologyDocumentMatches targPositions)
        {
            string txt = term.Text;

            bool ucase = ExtString.ToUpper(txt, sourceculture).Equals(txt);
            bool isCJK = sourceculture.IsCJK || targetculture.IsCJK;

            // Nothing is marked when either language is CJK.
            if (isCJK) return;
            string tsource = ExtString.ToLower(sourcetext, sourceculture);
            string tmatch = ExtString.ToLower(txt, sourceculture);
            bool bIgnoreCase = true;
            if (term.Type == TermType.Abbreviation)
            {
                if (ucase)
                {
                    bIgnoreCase = false;
                    tmatch = txt;
                }
            }
            int terminology_max_level = 0;

            var terminology_words = MultiwordStringOps.SplitWordsEx(tmatch  );

            var foundmatches = MultiwordStringOps.SearchMultiWordMatches(sourceculture
                , terminology_words
                , sourcewords
                , treshhold: 100 
                , compareLoweredTerm: bIgnoreCase
            );

            // Seeded with -1, so an empty result gives -1 and fails the check below.
            terminology_max_level = foundmatches.Aggregate(-1, (max, next) => max > next.Percent ? max : next.Percent);

            if (terminology_max_level > 0)
            {
                if (!terms.ContainsKey(term))
                    if (term is MainTerm)
                        terms.Add(term, m_cache.Terms[(MainTerm)term]);
                    else
                        terms.Add(term, m_cache.Terms[m_cache.SubTerms[(SubTerm)term]]);
                
                // CheckTargetMatch works on plain strings, so the target word entries are reduced
                // to their words.
                term.HasTargetMatch = CheckTargetMatch(terms[term], targettext, targetwords.ConvertAll(entry => entry.word), targetculture);
                // Stays 0 when no target list is given or no target match passes the threshold of
                // 60; the source marks then get level 0.
                int targetlevel = 0;
                if (targPositions != null)
                {
                    GetTargetMatchPositions(
                        targPositions
                        , terms[term]
                        , targettext
                        , targetwords
                        , targetculture
                        , ref targetlevel
                        , 60
                        , method: MarkMatchMethod.markFirstBest
                    );
                }
                // Source marks use keepMin true and carry targetlevel as their percent, so each
                // marked source word records how well its translation was found.
                sourcePositions.updateMultiple(
                    sourcewords
                    , foundmatches
                    , true
                    , targetlevel
                );
                

            }
        }



        /// <summary>
        /// Find the subset of the current terminology that matches the specified text.
        /// Main source terms and their abbreviations are matched directly or by edit distance,
        /// and each match is checked for a translation in the target text.
        /// </summary>
        /// <param name="sourcetext"></param>
        /// <param name="targettext"></param>
        /// <returns></returns>
        public Dictionary<ITerm, TermRelation> GetTranslation(string sourcetext, Cul srcculture, string targettext, Cul tgtculture)
        {
            // Returns null when no terminology is loaded, the source language differs from the
            // cache, or the source text is empty. Otherwise it returns a dictionary that may be
            // empty.
            try
            {
                if (m_cache == null ||
                    !Culture.IsSameLanguage(srcculture, m_cache.SourceCulture) ||
                    string.IsNullOrEmpty(sourcetext))
                    return null;

                // Both texts are split once and reused for every term.
                List<string> sourcewords = StringOps.SplitWords(sourcetext,false);

                List<string> targetwords = StringOps.SplitWords(targettext, false);


                Dictionary<ITerm, TermRelation> terms = new Dictionary<ITerm, TermRelation>();


                //cycle through all source terms
                foreach (MainTerm term in m_cache.Terms.Keys)
                {
                    if (Culture.IsSameLanguage(term.Culture, srcculture))
                    {
                        // The percent is reset before matching, because AddMatches only sets it
                        // when the term is found.
                        term.MatchPercent = 0;
                        AddMatches(terms, term, sourcetext, targettext, sourcewords, targetwords, srcculture, tgtculture);

                        //check with subterms too
                        foreach (SubTerm s in term.SubTerms.Keys)
                        {
                            // Only abbreviation subterms are matched, each scored on its own.
                            if (s.Type == TermType.Abbreviation)
                                AddMatches(terms, s, sourcetext, targettext, sourcewords, targetwords, srcculture, tgtculture);
                        }
                    }
                }

                return terms;
            }
            catch (System.Exception)
            {

                throw;
            }
        }

        /// <summary>
        /// Gets the translated termcount, or -1 if no terminology is loaded
        /// </summary>
        /// <returns></returns>
        public virtual int GetTranslatedTermCount()
        {
            // Returns 0 whenever a cache is loaded.
            if (m_cache == null) return -1;

            return 0;
        }

        /// <summary>
        /// Import translation table as created by the translation form
        /// </summary>
        /// <param name="import"></param>
        public void ImportTranslation(DataTable import)
        {
            // Indexes every cached relation by TermRelationID and every related main term by ID,
            // so rows can refer to existing entries. Duplicate ids keep the first seen.
            Dictionary<Guid, TermRelation> relids = new Dictionary<Guid, TermRelation>();
            Dictionary<Guid, MainTerm> termids = new Dictionary<Guid,MainTerm>();
            foreach (TermRelation tr in m_cache.Terms.Values)
            {
                if (!relids.ContainsKey(tr.TermRelationID)) relids.Add(tr.TermRelationID, tr);
                foreach(MainTerm mt in tr.TermsRelated)
                {
                    if (!termids.ContainsKey(mt.ID)) termids.Add(mt.ID, mt);
                }
            }

            // Each row must hold non-null strings in term, termabbrev, comment, trans and
            // transabbrev, and a bool in transnoword. The casts fail on DBNull. Only groupid,
            // termid and transid may be DBNull.
            foreach (DataRow dt in import.Rows)
            {
                Guid? groupid = null;

                if (!(dt["groupid"] is DBNull))
                    groupid = (Guid)dt["groupid"];

                string t1 = (string)dt["term"];
                string t2 = (string)dt["termabbrev"];
                 var comment = (string)dt["comment"];
                string t3 = (string)dt["trans"];
                // When transnoword is true the translation is added as TermType.Term, and when it
                // is false as TermType.NotTerm.
                bool tno = (bool)dt["transnoword"];
                string t4 = (string)dt["transabbrev"];


                Guid? termid = null;
                if (!(dt["termid"] is DBNull))
                    termid = (Guid)dt["termid"];

                Guid? transid = null;
                if (!(dt["transid"] is DBNull))
                    transid = (Guid)dt["transid"];

                //if it does not contain source abbreviations then are main and subterm the same
                MainTerm main = null;

                // An empty term column skips the source side. main is set only when a new source
                // term is created here, not when an existing one is renamed.
                if (t1 != "")
                {
                    //check if term present

                    MainTerm maintermx = null;

                    if (termid != null)
                    {
                        // The id must be in the cache, or the dictionary lookup throws
                        // KeyNotFoundException. The term is saved through UpdateTerm only when its
                        // text differs.
                        maintermx = termids[(Guid)termid];

                        if (maintermx.Text != t1)
                        {
                            //change
                            maintermx.Text = t1; 
                            UpdateTerm(maintermx);
                        }
                    }
                    else
                    {
                        // A new source term joins the row's existing relation when groupid is
                        // given, and otherwise is added with a null relation.
                        maintermx = AddTerm(TermType.Term, t1, m_cache.SourceCulture, "", PartOfSpeech.Unspecified, 
                            groupid == null ? null : relids[(Guid)groupid]);
                        main = maintermx;
                    }

                    if (t2 != "")
                    {
                        // Abbreviations are pipe-separated and trimmed. Ones the term already
                        // contains are skipped, so reimporting the same row adds no duplicates.
                        string[] tt2 = t2.Split(new char[] { '|' });
                        foreach (string s1 in tt2)
                        {
                            if (!maintermx.ContainsSubTerm(s1.Trim()))
                            {
                                AddSubTerm(maintermx, TermType.Abbreviation, s1.Trim());
                            }

                        }
                    }

                }
                if (t3 != "")
                {

                    // A translation is kept only if the row created a new source term or names a
                    // group; otherwise the trans column is ignored.
                    if (main != null || groupid != null)
                    {
                        //check if term present

                        MainTerm maintermx = null;

                        // The new translation joins the new source term's relation; this lookup
                        // needs main to be a key of m_cache.Terms.
                        if (main != null)
                            maintermx = AddTerm((tno ? TermType.Term : TermType.NotTerm), t3, m_cache.TargetCulture, "", PartOfSpeech.Unspecified, m_cache.Terms[main]);
                        else if (groupid != null)
                        {
                            if (transid != null)
                            {
                                // An existing translation id renames that term if its text
                                // changed; without an id, a new target term is added to the group.
                                maintermx = termids[(Guid)transid];

                                if (t3 != maintermx.Text)
                                {
                                    //change
                                    maintermx.Text = t3; 
                                    UpdateTerm(maintermx);
                                }
                            }
                            else
                                maintermx = AddTerm((tno ? TermType.Term : TermType.NotTerm), t3, m_cache.TargetCulture, "", PartOfSpeech.Unspecified, relids[(Guid)groupid]);

                        }

                        // Target abbreviations follow the same pipe-separated, no-duplicates rule
                        // as the source ones.
                        if (t4 != "" && maintermx != null)
                        {
                            string[] tt4 = t4.Split(new char[] { '|' });
                            foreach (string s1 in tt4)
                            {
                                if (!maintermx.ContainsSubTerm(s1.Trim()))
                                {
                                    AddSubTerm(maintermx, TermType.Abbreviation, s1.Trim());
                                }

                            }

                        }
                    }
                }
            }
        }


        public bool AllEntriesTranslated()
        {
            // Always returns true.
            return true;
        }


        public bool Equals(ITerminology other)
        {
            // Two sources are equal when their Description strings are equal.
            return Description.Equals(other.Description);
        }

        /// <summary>
        /// dispose datasouce
        /// </summary>
        public abstract void Dispose();

        public void MarkTerminology(string sourcetext, Cul srcculture
            , string targettext, Cul tgtculture
            , TerminologyDocumentMatches sourceList, TerminologyDocumentMatches targetList)
        {
            // The three guards run in this order: no cache throws, a language mismatch throws, and
            // an empty source text just returns.
            if (m_cache == null) throw new ArgumentNullException();

            if (!Culture.IsSameLanguage(srcculture, m_cache.SourceCulture))
                throw new ArgumentException("MarkTerminology: Languages do not Match");

            if (string.IsNullOrEmpty(sourcetext))
                return;

            var srcwords = Telvinia.TE.Components.MultiwordStringOps.SplitWordsEx(sourcetext);

            var tgtwords = MultiwordStringOps.SplitWordsEx(targettext);

            // Only the first 500 target words are searched. This bounds the work that
            // CheckTargetMatch and GetTargetMatchPositions do for each term.
            if (tgtwords.Count > 500) tgtwords = tgtwords.GetRange(0, 500);

            // Shared by all terms in this call, so a term matched more than once is stored and
            // looked up only once.
            Dictionary<ITerm, TermRelation> terms = new Dictionary<ITerm, TermRelation>();

            //cycle through all source terms
            foreach (MainTerm term in m_cache.Terms.Keys)
            {
                if (Culture.IsSameLanguage(term.Culture, srcculture))
                {

                    // Each source-language main term and then each of its abbreviation subterms
                    // marks its own positions in sourceList and targetList.
                    MarkTerminologyGetSourceMatches(terms, term
                        , sourcetext, targettext
                        , srcwords, tgtwords
                        , srcculture, tgtculture
                        , sourceList, targetList);


                    //check with subterms too
                    foreach (SubTerm s in term.SubTerms.Keys)
                    {
                        if (s.Type == TermType.Abbreviation)
                            MarkTerminologyGetSourceMatches(terms, s
                            , sourcetext, targettext
                            , srcwords, tgtwords
                            , srcculture, tgtculture
                            , sourceList, targetList);

                    }
                }
            }



        }

    }


}
