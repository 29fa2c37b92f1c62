/*
 * Presents a TBX martif XML tree as a terminology. GetTerminology reads termEntry, langSet and tig
 * elements into the cached TerminologyData m_cache, and each edit method changes the XML and that
 * cache together, sets m_haschanged and raises OnDataChanged. Open must run first, because it
 * loads the file (or takes the given node) and creates m_cache holding only the source culture;
 * the term maps exist only after GetTerminology has run for a target culture. Close writes the
 * document back only for an instance built from a file name, while one built from a node edits
 * that node's owner document in place.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Telvinia.Data.SpellCheck;
using Telvinia.TE.Components;
using Telvinia.Data;
using Telvinia.Globalization;
using Telvinia.TE.Forms;
using System.Windows.Forms;

namespace Telvinia.TE.DataSource
{
    public class TBXTerminology : ITerminology
    {
        private const int CURRENT_DB_VERSION = 1;
        /// <summary>
        /// Path that Open loads and Close saves, also returned as Name and Description. The node
        /// constructor sets it to "??", which is never used as a path because such an instance
        /// neither loads nor saves.
        /// </summary>
        private string m_filename;
        /// <summary>
        /// For a node-built instance this is the node's owner document, so elements created through
        /// m_doc belong to that document and can be appended to its tree.
        /// </summary>
        private System.Xml.XmlDocument m_doc;
        /// <summary>
        /// Root element from which every XPath query in this class starts; a file-built instance
        /// has none until Open runs.
        /// </summary>
        private System.Xml.XmlNode m_martifnode;
        private bool m_noownfile;

        public override int LatestVersion { get { return CURRENT_DB_VERSION; } }

        public override DictionaryType Type
        {
            get { return DictionaryType.TBXTerm; }
        }

        public override string Name
        {
            get
            {
                return m_filename;
            }
        }

        /// <summary>
        /// Close saves to m_filename, so renaming also changes the file the next save writes.
        /// </summary>
        public void SetName(string name)
        {
            m_filename = name;
        }

        public override string Description
        {
            get
            {
                return m_filename;
            }
        }

        public TBXTerminology(string filename)
        {
            m_noownfile = false;
            m_filename = filename;
            m_doc = new System.Xml.XmlDocument();
        }

        /// <summary>
        /// The node is used directly as the martif root, so it must carry the xml:lang attribute
        /// and the text/body children that the other methods query.
        /// </summary>
        public TBXTerminology(System.Xml.XmlNode node)
        {
            m_noownfile = true;
            m_filename = "??";
            m_doc = node.OwnerDocument;
            m_martifnode = node;
        }

        public override bool Open()
        {
            if (!m_noownfile)
            {
                // Load throws on a missing file or malformed XML. A root element with any name
                // other than martif leaves m_martifnode null and triggers the exception below.
                m_doc.Load(m_filename);
                m_martifnode = m_doc.SelectSingleNode("martif");
            }

            if (m_martifnode == null)
                throw new DataSourceException("Document contains no martif node.");

            // The new cache holds only the source culture taken from the root's xml:lang, which
            // must be present. GetTerminology fills the target culture and the term maps.
            m_cache = new TerminologyData();
            string l = m_martifnode.Attributes["xml:lang"].Value;
            m_cache.SourceCulture = CulFac.FromIETF(l, false);

            return true;
        }

        public override void PrepareTerminology(Cul sourceculture)
        {
        }

        public override TerminologyData GetTerminology(Cul sourceculture, Cul targetculture)
        {
            // A request for a source language other than the document's gets null. This line reads
            // m_cache, so Open must have run first.
            if (!Culture.IsSameLanguage(sourceculture, m_cache.SourceCulture))
                return null;

            // The document is parsed again only when the cached source or target language differs
            // from the requested one. Otherwise the existing cache is returned as it is, including
            // any edits made through it since.
            if (m_cache == null || !Culture.IsSameLanguage(m_cache.SourceCulture, sourceculture) ||
                !Culture.IsSameLanguage(m_cache.TargetCulture, targetculture))
            {
                // terms and termrels are both keyed by term id and filled in the same step, so
                // every id in terms also has its entry's relation in termrels.
                Dictionary<Guid, MainTerm> terms = new Dictionary<Guid, MainTerm>();
                Dictionary<Guid, TermRelation> termentries = new Dictionary<Guid, TermRelation>();
                Dictionary<Guid, TermRelation> termrels = new Dictionary<Guid, TermRelation>();

                foreach (System.Xml.XmlNode termnode in m_martifnode.SelectNodes("text/body/termEntry"))
                {
                    // The entry id must be a GUID string. A missing or malformed id throws, and a
                    // repeated one makes termentries.Add throw.
                    Guid termrelid = new Guid(termnode.Attributes["id"].Value);

                    TermRelation r = new TermRelation();
                    r.TermRelationID = termrelid;
                    r.TermsRelated = new List<MainTerm>();

                    termentries.Add(termrelid, r);

                    // Every langSet is read whatever its language, so the cache holds the terms of
                    // all languages in the document, not only the source and target.
                    foreach (System.Xml.XmlNode langnode in termnode.SelectNodes("langSet"))
                    {
                        Cul lang = CulFac.FromIETF(langnode.Attributes["xml:lang"].Value, false);

                        foreach (System.Xml.XmlNode tignode in langnode.SelectNodes("tig"))
                        {
                            MainTerm term = new MainTerm();
                            term.Culture = lang;
                            term.PartOfSpeech = PartOfSpeech.Unspecified;
                            term.SubTerms = new SortedList<ITerm, object>(new TermComparer());
                            term.Text = "";
                            term.Type = TermType.Term;

                            // The term joins its relation before its children are read, so a tig
                            // without a term element still appears in TermsRelated, with empty
                            // text and no entry in terms.
                            r.TermsRelated.Add(term);

                            foreach (System.Xml.XmlNode datanode in tignode.ChildNodes)
                            {
                                if (datanode.Name == "term")
                                {
                                    // A term id that appears twice anywhere in the document makes
                                    // terms.Add throw.
                                    Guid id = new Guid(datanode.Attributes["id"].Value);
                                    term.Text = datanode.InnerText;
                                    term.ID = id;
                                    terms.Add(term.ID, term);
                                    termrels.Add(term.ID, r);
                                }
                                else if (datanode.Name == "termNote")
                                {
                                    string type = datanode.Attributes["type"].Value;

                                    if (type == "termType")
                                    {
                                        // The texts matched here are the ones AddTerm writes with
                                        // TermType.ToString(). Any other text leaves the type as
                                        // it was.
                                        switch (datanode.InnerText)
                                        {
                                            case "Term":
                                                term.Type = TermType.Term;
                                                break;
                                            case "Abbreviation":
                                                term.Type = TermType.Abbreviation;
                                                break;
                                            case "NotTerm":
                                                term.Type = TermType.NotTerm;
                                                break;
                                        }
                                    }
                                    if (type == "partOfSpeech")
                                    {
                                        // These cases match the lowercase names that AddTerm and
                                        // UpdateTerm write. For example, PartOfSpeech.Verb is
                                        // written as "verb" and read back here, while
                                        // "unspecified" matches no case and keeps the Unspecified
                                        // default.
                                        switch (datanode.InnerText)
                                        {
                                            case "adjective":
                                                term.PartOfSpeech = PartOfSpeech.Adjective;
                                                break;
                                            case "adverb":
                                                term.PartOfSpeech = PartOfSpeech.Adverb;
                                                break;
                                            case "noun":
                                                term.PartOfSpeech = PartOfSpeech.Noun;
                                                break;
                                            case "preposition":
                                                term.PartOfSpeech = PartOfSpeech.Preposition;
                                                break;
                                            case "verb":
                                                term.PartOfSpeech = PartOfSpeech.Verb;
                                                break;
                                            case "other":
                                                term.PartOfSpeech = PartOfSpeech.Other;
                                                break;
                                        }
                                    }

                                    if (type == "abbreviatedForm")
                                    {
                                        SubTerm sterm = new SubTerm();
                                        sterm.ID = new Guid(datanode.Attributes["id"].Value);
                                        sterm.Type = TermType.Abbreviation;
                                        sterm.Text = datanode.InnerText;
                                        // Without a changedate attribute the abbreviation gets the
                                        // time of loading, so its date changes on every reload.
                                        // AddSubTerm writes no such attribute.
                                        if (datanode.Attributes["changedate"] != null)
                                            sterm.ChangeDate = DateTime.Parse(datanode.Attributes["changedate"].Value);
                                        else
                                            sterm.ChangeDate = DateTime.Now;
                                        if (datanode.Attributes["changeuser"] != null)
                                            sterm.ChangeUser = datanode.Attributes["changeuser"].Value;
                                        else
                                            sterm.ChangeUser = "";
                                        term.SubTerms.Add(sterm, null);
                                    }
                                }
                                else if (datanode.Name == "descrip")
                                {
                                    SubTerm sterm = new SubTerm();
                                    sterm.ID = new Guid(datanode.Attributes["id"].Value);
                                    sterm.Type = TermType.Description;
                                    sterm.Text = datanode.InnerText;
                                    if (datanode.Attributes["changedate"] != null)
                                        sterm.ChangeDate = DateTime.Parse(datanode.Attributes["changedate"].Value);
                                    else
                                        sterm.ChangeDate = DateTime.Now;
                                    if (datanode.Attributes["changeuser"] != null)
                                        sterm.ChangeUser = datanode.Attributes["changeuser"].Value;
                                    else
                                        sterm.ChangeUser = "";
                                    term.SubTerms.Add(sterm, null);
                                }
                                else if (datanode.Name == "transacGrp")
                                {
                                    // The group must contain a transac element. For origination
                                    // and modification it must also contain transacNote and date,
                                    // or those lookups return null and throw. Other transaction
                                    // types are ignored.
                                    System.Xml.XmlNode tn = datanode.SelectSingleNode("transac");
                                    if (tn.Attributes["type"].Value == "transactionType" && tn.InnerText == "origination")
                                    {
                                        term.CreateUser = datanode.SelectSingleNode("transacNote").InnerText;
                                        term.CreateDate = DateTime.Parse(datanode.SelectSingleNode("date").InnerText);
                                    }
                                    else if (tn.Attributes["type"].Value == "transactionType" && tn.InnerText == "modification")
                                    {
                                        term.ChangeUser = datanode.SelectSingleNode("transacNote").InnerText;
                                        term.ChangeDate = DateTime.Parse(datanode.SelectSingleNode("date").InnerText);
                                    }
                                }
                            }
                        }
                    }
                }

                // The old cache is replaced by one built only from the document just read.
                m_cache = new TerminologyData();
                m_cache.SourceCulture = sourceculture;
                m_cache.TargetCulture = targetculture;
                m_cache.Terms = new Dictionary<MainTerm, TermRelation>();
                m_cache.SubTerms = new Dictionary<SubTerm, MainTerm>();
                m_cache.Terminology = this;

                foreach (MainTerm term in terms.Values)
                {
                    m_cache.Terms.Add(term, termrels[term.ID]);

                    foreach (SubTerm sterm in term.SubTerms.Keys)
                    {
                        // This reverse map from subterm to owning term is what DeleteTerm uses to
                        // take a subterm out of its term.
                        m_cache.SubTerms.Add(sterm, term);
                    }
                }
            }

            return m_cache;
        }

        public override void Close()
        {
            // a terminology of its own file writes its changes back; an embedded one is saved with its document
            if (!m_noownfile && m_haschanged)
            {
                m_doc.Save(m_filename);
                m_haschanged = false;
            }
        }

        public override void Dispose()
        {
        }

        public override void DeleteTerms(List<ITerm> terms, bool deleterelated)
        {
            foreach (ITerm term in terms)
            {
                // Main terms already gone from the cache are skipped, such as a second term of an
                // entry that was removed earlier in the same call with deleterelated set. Subterms
                // always go on to DeleteTerm.
                if (term is MainTerm && !m_cache.Terms.ContainsKey((MainTerm)term)) continue;
                DeleteTerm(term, deleterelated);
            }
        }

        /// <summary>
        /// Adds every word of the source texts that is not yet a term (or abbreviation) as a new term;
        /// taking over the translations, the target text of a row of one word is its target term.
        /// </summary>
        public override void CreateEntries(System.Data.DataTable dataTable, bool casesensitive, bool translate)
        {
            // Needs GetTerminology to have filled Terms; until then nothing is added.
            if (m_cache == null || m_cache.Terms == null)
                return;
            Cul sourceCulture = m_cache.SourceCulture;
            // The keys are the texts of every cached term, in any language, and of their
            // non-description subterms. A word whose text is already a key is not added again.
            Dictionary<string, int> sourcetermdict = new Dictionary<string, int>();
            foreach (KeyValuePair<MainTerm, TermRelation> keyvalue in m_cache.Terms)
            {
                if (!sourcetermdict.ContainsKey(keyvalue.Key.Text))
                    sourcetermdict.Add(keyvalue.Key.Text, 0);
                foreach (SubTerm comment in keyvalue.Key.SubTerms.Keys)
                {
                    if (comment.Type != TermType.Description && !sourcetermdict.ContainsKey(comment.Text))
                        sourcetermdict.Add(comment.Text, 0);
                }
            }
            int count = 0;
            foreach (System.Data.DataRow r in dataTable.Rows)
            {
                // Cancelling stops before the next row, and the terms added for earlier rows stay
                // in the document.
                if (CancellationPending)
                    return;
                // Reports the percentage of rows started: row 5 of 20 reports 25. An empty table
                // never enters the loop, so the division never sees zero.
                ReportProgress((count++) * 100 / dataTable.Rows.Count);
                TEContentType ct = TEContentType.ParseContentType(r["contenttype"]);
                string txt = StringOps.SubstituteXMLText(r[sourceCulture.ColNameText].ToString(), true, true, ct);
                List<string> words = StringOps.SplitWords(txt, true);
                foreach (string word in words)
                {
                    // Without casesensitive the word is lowercased by the source culture's rules,
                    // and that lowercased form becomes both the lookup key and the new term's
                    // text.
                    string text = casesensitive ? word : ExtString.ToLower(word, sourceCulture);
                    if (!sourcetermdict.ContainsKey(text))
                    {
                        MainTerm term = AddTerm(TermType.Term, text, sourceCulture, "", PartOfSpeech.Unspecified, null);
                        // A target is taken only when translating and only when the row holds
                        // exactly one word. A row "Save" translated as "Speichern" gives the
                        // target term "Speichern", while a row "Save file" gives none. The target
                        // text keeps its case.
                        string tgt = translate && words.Count == 1 ? StringOps.SubstituteXMLText(r[m_cache.TargetCulture.ColNameText].ToString(), true, true, ct) : "";
                        if (tgt.Trim() != "")
                            AddTerm(TermType.Term, tgt, m_cache.TargetCulture, "", PartOfSpeech.Unspecified, m_cache.Terms[term]);
                        // Recording the word stops later occurrences, in this row or later rows,
                        // from creating it again. The target text is not recorded.
                        sourcetermdict.Add(text, 1);
                        continue;
                    }
                    sourcetermdict[text]++;
                }
            }
        }

        /// <summary>
        /// Merges the term entries of another martif node: unknown entries and language sets are
        /// added, a known term is replaced when the mode lets the imported one win.
        /// </summary>
        public override void ImportXML(System.Xml.XmlNode import, ImportModes importmode)
        {
            System.Xml.XmlNode body = m_martifnode.SelectSingleNode("text/body");
            foreach (System.Xml.XmlNode termentry in import.SelectNodes("text/body/termEntry"))
            {
                string id = termentry.Attributes["id"].Value;
                // Entries are matched by their id attribute, whose value is inserted into the
                // XPath query as it stands.
                System.Xml.XmlNode own = body.SelectSingleNode(string.Format("termEntry[@id='{0}']", id));
                if (own == null)
                {
                    // An entry not known here is copied whole, with all its languages.
                    body.AppendChild(m_doc.ImportNode(termentry, true));
                    continue;
                }
                foreach (System.Xml.XmlNode tig in termentry.SelectNodes("langSet/tig"))
                {
                    System.Xml.XmlNode term = tig.SelectSingleNode("term");
                    // A tig is matched by its term id within the matched entry. A tig without a
                    // term element never matches, so it is added.
                    System.Xml.XmlNode owntig = term == null ? null : own.SelectSingleNode(string.Format("langSet/tig[term/@id='{0}']", term.Attributes["id"].Value));
                    if (owntig == null)
                    {
                        // ImportNode with deep set to false copies the langSet element and its
                        // attributes but not its children. Each new tig therefore gets its own new
                        // langSet, even where one of that language already exists.
                        System.Xml.XmlNode langset = own.AppendChild(m_doc.ImportNode(tig.ParentNode, false));
                        langset.AppendChild(m_doc.ImportNode(tig, true));
                    }
                    else if (importmode == ImportModes.External
                        || (importmode == ImportModes.LastChanged && GetChangeDate(tig) > GetChangeDate(owntig)))
                    {
                        owntig.ParentNode.ReplaceChild(m_doc.ImportNode(tig, true), owntig);
                    }
                }
            }
            // The document is marked as changed even when nothing was merged.
            m_haschanged = true;
            // The cache is replaced by one holding only the source culture, and GetTerminology is
            // called with the previous pair when a target culture was set. Without a target
            // culture Terms stays null, so CreateEntries returns at once.
            Cul src = m_cache.SourceCulture, tgt = m_cache.TargetCulture;
            m_cache = new TerminologyData();
            m_cache.SourceCulture = src;
            if (tgt != null)
                GetTerminology(src, tgt);
            OnDataChanged();
        }

        private static DateTime GetChangeDate(System.Xml.XmlNode tig)
        {
            // The predicate compares the text of transac with "modification", so only the
            // modification group's date counts. A missing or unparsable date gives
            // DateTime.MinValue.
            System.Xml.XmlNode date = tig.SelectSingleNode("transacGrp[transac='modification']/date");
            DateTime d;
            return date != null && DateTime.TryParse(date.InnerText, out d) ? d : DateTime.MinValue;
        }

        public override System.Xml.XmlNode GetXML()
        {
            // Returns the live root node, so changes made to it go straight into this
            // terminology's document.
            return m_martifnode;
        }

        public override int GetTermCount()
        {
            if (m_martifnode != null && m_cache != null)
                return m_cache.Terms.Count;
            else
                return -1;
        }

        public override void UpdateTerm(ITerm term)
        {
            if (term is MainTerm)
            {
                MainTerm mterm = ((MainTerm)term);
                // The term must exist in the document. An id with no term element leaves tigterm
                // null, and the next line throws.
                System.Xml.XmlNode tigterm = m_martifnode.SelectSingleNode(string.Format("text/body/termEntry/langSet/tig/term[@id='{0}']", mterm.ID.ToString()));
                tigterm.InnerText = mterm.Text;
                // The culture is written on the langSet, so it changes the language of every tig
                // in that set.
                tigterm.ParentNode.ParentNode.Attributes["xml:lang"].Value = mterm.Culture.Name;
                tigterm.ParentNode.SelectSingleNode("termNote[@type='termType']").InnerText = mterm.Type.ToString();
                System.Xml.XmlNode posnote = tigterm.ParentNode.SelectSingleNode("termNote[@type='partOfSpeech']");
                if (posnote == null)
                {
                    // the note is optional in TBX: a term read without one gets it
                    posnote = tigterm.ParentNode.InsertAfter(m_doc.CreateElement("termNote"), tigterm);
                    posnote.Attributes.Append(m_doc.CreateAttribute("type")).Value = "partOfSpeech";
                }
                // Written in lowercase so the loader's switch reads it back; for example,
                // PartOfSpeech.Noun becomes "noun".
                posnote.InnerText = mterm.PartOfSpeech.ToString().ToLowerInvariant();

                foreach (System.Xml.XmlNode xn in tigterm.ParentNode.SelectNodes("transacGrp"))
                {
                    // ismod becomes true at a transac whose text is modification, and only the
                    // transacNote and date elements after it in the same group are rewritten. The
                    // origination group never sets it, so the creation data stays as it is. This
                    // depends on transac coming first in the group, which is how AddTerm writes
                    // it.
                    bool ismod = false;
                    foreach (System.Xml.XmlNode xnn in xn.ChildNodes)
                    {
                        if (xnn.Name == "transac" && xnn.InnerText == "modification")
                            ismod = true;
                        else if (xnn.Name == "transacNote" && ismod != false)
                            xnn.InnerText = mterm.ChangeUser;
                        else if (xnn.Name == "date")
                        {
                            if (ismod)
                                xnn.InnerText = mterm.ChangeDate.ToString("s");
                        }
                    }
                }

                m_haschanged = true;
            }
            else if (term is SubTerm)
            {
                SubTerm sterm = ((SubTerm)term);
                // For subterms only the text is written back, found by id as a termNote for an
                // abbreviation or as a descrip for a description. Any other subterm type changes
                // nothing in the document but still marks it changed and raises OnDataChanged.
                if (sterm.Type == TermType.Abbreviation)
                {
                    System.Xml.XmlNode tigterm = m_martifnode.SelectSingleNode(string.Format("text/body/termEntry/langSet/tig/termNote[@id='{0}']", sterm.ID.ToString()));
                    tigterm.InnerText = sterm.Text;
                }
                else if (sterm.Type == TermType.Description)
                {
                    System.Xml.XmlNode tigterm = m_martifnode.SelectSingleNode(string.Format("text/body/termEntry/langSet/tig/descrip[@id='{0}']", sterm.ID.ToString()));
                    tigterm.InnerText = sterm.Text;
                }
            }

            m_haschanged = true;
            OnDataChanged();
        }

        public override void DeleteTerm(ITerm term, bool deleterelated)
        {
            if (term is MainTerm)
            {
                MainTerm mterm = ((MainTerm)term);

                // With deleterelated, the term's whole termEntry is removed, with every language
                // in it, and so are all its related terms in the cache.
                if (deleterelated)
                {
                    if (m_cache.Terms.ContainsKey(mterm))
                    {
                        System.Xml.XmlNode termentryid = m_martifnode.SelectSingleNode(string.Format("text/body/termEntry[@id='{0}']", m_cache.Terms[mterm].TermRelationID.ToString()));
                        termentryid.ParentNode.RemoveChild(termentryid);
                        m_haschanged = true;
                        // OnDataChanged is raised before the cache is updated, so handlers still
                        // find the deleted terms in m_cache.Terms.
                        OnDataChanged();

                        if (m_cache.Terms.ContainsKey(mterm))
                        {
                            foreach (MainTerm x in m_cache.Terms[mterm].TermsRelated)
                            {
                                m_cache.Terms.Remove(x);
                            }
                        }
                    }
                }
                else
                {
                    // the term's tig, or its language set when the term is the only one of its language
                    System.Xml.XmlNode tigterm = m_martifnode.SelectSingleNode(string.Format("text/body/termEntry/langSet/tig/term[@id='{0}']/..", mterm.ID.ToString()));
                    // For example, with tigs for "file" and "document" in one langSet, deleting
                    // "file" removes only its tig, and deleting "document" afterwards removes the
                    // langSet. The termEntry stays even when it has no langSet left.
                    if (tigterm.ParentNode.SelectNodes("tig").Count == 1)
                        tigterm = tigterm.ParentNode;
                    tigterm.ParentNode.RemoveChild(tigterm);
                    m_haschanged = true;
                    OnDataChanged();

                    if (m_cache.Terms.ContainsKey(mterm))
                    {
                        m_cache.Terms[mterm].TermsRelated.Remove(mterm);
                        m_cache.Terms.Remove(mterm);
                    }
                }
            }
            else if (term is SubTerm)
            {
                SubTerm sterm = ((SubTerm)term);

                // Only abbreviations and descriptions are looked up. For any other type, or an id
                // not in the document, nothing is removed from the XML, though the cache entry
                // below is still removed.
                System.Xml.XmlNode tigterm = null;

                if (sterm.Type == TermType.Abbreviation)
                {
                    tigterm = m_martifnode.SelectSingleNode(string.Format("text/body/termEntry/langSet/tig/termNote[@id='{0}']", sterm.ID.ToString()));
                }
                else if (sterm.Type == TermType.Description)
                {
                    tigterm = m_martifnode.SelectSingleNode(string.Format("text/body/termEntry/langSet/tig/descrip[@id='{0}']", sterm.ID.ToString()));
                }

                if (tigterm != null)
                {
                    tigterm.ParentNode.RemoveChild(tigterm);
                    m_haschanged = true;
                    OnDataChanged();
                }

                if (m_cache.SubTerms.ContainsKey(sterm))
                {
                    m_cache.SubTerms[sterm].SubTerms.Remove(sterm);
                    m_cache.SubTerms.Remove(sterm);
                }
            }
        }

        /// <summary>
        /// Creates a term with a new GUID, trimmed text, "unknown" as both users and the current
        /// time as both dates, writes it to the document and adds it to the cache. m_cache.Terms
        /// must exist, so GetTerminology has to have run first.
        /// </summary>
        public override MainTerm AddTerm(TermType type, string text, Cul cul, string category, PartOfSpeech pos, TermRelation relation)
        {
            MainTerm term = new MainTerm();
            term.ID = Guid.NewGuid();
            term.Type = type;
            term.Text = text.Trim();
            term.Culture = cul;
            term.Category = category;
            term.PartOfSpeech = pos;
            term.CreateUser = "unknown";
            term.CreateDate = DateTime.Now;
            term.ChangeUser = "unknown";
            term.ChangeDate = DateTime.Now;
            term.SubTerms = new SortedList<ITerm, object>(new TermComparer());

            System.Xml.XmlNode termentry;

            if (relation != null)
            {
                Guid relid = relation.TermRelationID;
                // A given relation must have its termEntry in the document; otherwise termentry is
                // null and appending the langSet throws.
                termentry = m_martifnode.SelectSingleNode(string.Format("text/body/termEntry[@id='{0}']", relid));
                relation.TermsRelated.Add(term);
            }
            else
            {
                Guid relid = Guid.NewGuid();
                termentry = m_doc.CreateElement("termEntry");
                termentry.Attributes.Append(m_doc.CreateAttribute("id")).Value = relid.ToString();
                m_martifnode.SelectSingleNode("text/body").AppendChild(termentry);
                relation = new TermRelation();
                relation.TermRelationID = relid;
                relation.TermsRelated = new List<MainTerm>();
                relation.TermsRelated.Add(term);
            }

            // A new langSet is created every time, even when the entry already has one for this
            // culture.
            System.Xml.XmlElement langset = m_doc.CreateElement("langSet");
            // The culture's Name is stored as xml:lang, which the loader turns back into a culture
            // with CulFac.FromIETF.
            langset.Attributes.Append(m_doc.CreateAttribute("xml:lang")).Value = term.Culture.Name;
            termentry.AppendChild(langset);

            System.Xml.XmlElement tignode = m_doc.CreateElement("tig");
            langset.AppendChild(tignode);

            System.Xml.XmlElement element = m_doc.CreateElement("term");
            element.Attributes.Append(m_doc.CreateAttribute("id")).Value = term.ID.ToString();
            element.InnerText = term.Text;
            tignode.AppendChild(element);

            System.Xml.XmlElement node = m_doc.CreateElement("termNote");
            node.Attributes.Append(m_doc.CreateAttribute("type")).Value = "termType";
            node.InnerText = term.Type.ToString();
            tignode.AppendChild(node);

            node = m_doc.CreateElement("termNote");
            node.Attributes.Append(m_doc.CreateAttribute("type")).Value = "partOfSpeech";
            node.InnerText = term.PartOfSpeech.ToString().ToLowerInvariant();
            tignode.AppendChild(node);

            // An origination group and a modification group are both written with the same user
            // and time, so the loader fills all four fields and GetChangeDate finds a modification
            // date.
            System.Xml.XmlElement grpnode = m_doc.CreateElement("transacGrp");
            tignode.AppendChild(grpnode);
            System.Xml.XmlElement infnode = m_doc.CreateElement("transac");
            infnode.Attributes.Append(m_doc.CreateAttribute("type")).Value = "transactionType";
            infnode.InnerText = "origination";
            grpnode.AppendChild(infnode);
            grpnode.AppendChild(m_doc.CreateElement("transacNote")).InnerText = term.CreateUser;
            grpnode.AppendChild(m_doc.CreateElement("date")).InnerText = term.CreateDate.ToString("s");
            grpnode = m_doc.CreateElement("transacGrp");
            tignode.AppendChild(grpnode);
            infnode = m_doc.CreateElement("transac");
            infnode.Attributes.Append(m_doc.CreateAttribute("type")).Value = "transactionType";
            infnode.InnerText = "modification";
            grpnode.AppendChild(infnode);
            grpnode.AppendChild(m_doc.CreateElement("transacNote")).InnerText = term.ChangeUser;
            grpnode.AppendChild(m_doc.CreateElement("date")).InnerText = term.ChangeDate.ToString("s");

            m_cache.Terms.Add(term, relation);

            m_haschanged = true;
            OnDataChanged();
            return term;
        }

        public override SubTerm AddSubTerm(MainTerm term, TermType type, string text)
        {
            SubTerm subterm = new SubTerm();
            subterm.ID = Guid.NewGuid();
            subterm.Text = text.Trim();
            subterm.Type = type;
            subterm.CreateDate = DateTime.Now;
            subterm.CreateUser = "unknown";
            subterm.ChangeDate = DateTime.Now;
            subterm.ChangeUser = "unknown";

            // The subterm is written into the tig of the given term, which must be in the
            // document. No changedate or changeuser attribute is written, so after a reload its
            // ChangeDate is the load time and its ChangeUser is empty.
            System.Xml.XmlNode mt = m_martifnode.SelectSingleNode(string.Format("text/body/termEntry/langSet/tig/term[@id='{0}']/..", term.ID.ToString()));

            // Only abbreviations and descriptions reach the XML. Any other type is added only to
            // the term and the cache.
            if (type == TermType.Abbreviation)
            {
                System.Xml.XmlElement node = m_doc.CreateElement("termNote");
                node.Attributes.Append(m_doc.CreateAttribute("type")).Value = "abbreviatedForm";
                node.Attributes.Append(m_doc.CreateAttribute("id")).Value = subterm.ID.ToString();
                node.InnerText = subterm.Text;
                mt.AppendChild(node);
            }
            else if (type == TermType.Description)
            {
                System.Xml.XmlElement node = m_doc.CreateElement("descrip");
                node.Attributes.Append(m_doc.CreateAttribute("id")).Value = subterm.ID.ToString();
                node.InnerText = subterm.Text;
                mt.AppendChild(node);
            }


            term.SubTerms.Add(subterm, null);

            m_cache.SubTerms.Add(subterm, term);

            m_haschanged = true;
            OnDataChanged();
            return subterm;
        }
    }
}
