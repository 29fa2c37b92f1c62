/*
 * Keeps a translation memory in a TMX document held in memory, loaded from a file or an
 * XmlDocument, and edited in place. GetTranslationMemory builds a browsing table for one culture
 * pair and, in the same pass, rebuilds m_entrycache, which maps source text to the translation
 * units that carry it. UpdateEntry finds existing units only through that cache, so it sees the
 * units indexed by the last table build plus the ones it added itself. Similar-match lookup and
 * FilterTranslations scan every unit and score source texts with q-gram similarity.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using Telvinia.TE.Components;
using Telvinia.Globalization;
using Telvinia.TE.XML;

namespace Telvinia.TE.DataSource
{
    public class TMXTranslationMemory :
        ITranslationMemory
    {
        /// <summary>
        /// Reported through LatestVersion.
        /// </summary>
        private const int CURRENT_DB_VERSION = 1;
        
        #region Special Properties

        public override int LatestVersion
        {
            get { return CURRENT_DB_VERSION; }
        }

        public override DictionaryType Type
        {
            get { return DictionaryType.TMXTM; }
        }

        /// <summary>
        /// Holds the file path only when the filename constructor was used; the other constructors
        /// leave it null.
        /// </summary>
        public override string Name
        {
            get { return m_filename; }
        }

        #endregion //Special Properties

        #region Member Variables

        private string m_filename;
        /// <summary>
        /// Every read and write goes to this one document, so units added or deleted here are what
        /// GetXML later returns.
        /// </summary>
        private TMXDocument m_doc = new TMXDocument();

        // Data cache
        private Dictionary<string, List<TMXTUEntry>> m_entrycache = new Dictionary<string, List<TMXTUEntry>>();

        // User ID
        private string m_username;

        #endregion //Member Variables

        #region Constructor / Destructor

        /// <summary>
        /// Leaves the document empty; the username is stamped as CreateId and ChangeId on every
        /// unit variant that UpdateEntry creates or touches.
        /// </summary>
        public TMXTranslationMemory(string username)
        {
            m_username = username;
        }

        public TMXTranslationMemory(string filename, string username)
            : this(username)
        {
            m_filename = filename;
            m_doc.Load(filename);
        }

        public TMXTranslationMemory(XmlDocument doc, string username)
            : this(username)
        {
            m_doc.Load(doc);
        }

        #endregion //Constructor / Destructor

        #region Management Methods

        public override void Open()
        {
            // Nothing to do
        }

        public override void PrepareTranslationMemory(Cul sourceculture)
        {
            // Nothing to do
        }

        #region Similar Matches

        /// <summary>
        /// Returns a list of similar existing translations for the specified text in the specified
        /// source and target cultures.
        /// </summary>
        /// <param name="text">Text to search for</param>
        /// <param name="contenttype">Content type</param>
        /// <param name="srcculture">Source culture to search for</param>
        /// <param name="tgtculture">Target culture to search for</param>
        public override List<SimilarTranslation> GetSimilarTranslations(
            BackgroundWorker worker, string text, TEContentType contenttype, Cul srcculture, Cul tgtculture, string projectname)
        {
            // Keeps candidates in a list and sorts them at the end, so their order comes from
            // SimilarTranslation's own comparison.
            QGramsDistance distcalc = new QGramsDistance();
            List<SimilarTranslation> result = new List<SimilarTranslation>();

            // Compares languages rather than full cultures, so a query in one regional variant
            // still searches a document in another variant of the same language.
            if (!Culture.IsSameLanguage(srcculture, m_doc.SourceLang))
                return result;

            List<System.Xml.XmlNode> nodes = null;
            // The query is trimmed and normalized once here, and each unit's trimmed source is
            // scored against this form.
            string txt = StringOps.SubstituteXMLText(text.Trim(), false, true, contenttype);
            // The field tags come from the raw query text, and they are later used to fill the
            // replacement tags of each XML-content unit.
            if (contenttype.IsXMLContent)
                nodes = StringOps.GetTagList(text, "field");

            foreach (TMXTUEntry tu in m_doc.TranslationUnits)
            {
                // Stops the scan early, and the check after the loop then discards the partial
                // result.
                if (worker != null && worker.CancellationPending)
                    break;

                TEContentType ty = tu.ContentType;
                // A unit is skipped unless it has variants for both cultures, allowing fallback,
                // and both texts are non-empty.
                TMXTUVEntry srctu = tu.GetLanguageEntryWithFallback(srcculture);
                if (srctu != null)
                {
                    string src = srctu.Text;
                    TMXTUVEntry tgttu = tu.GetLanguageEntryWithFallback(tgtculture);
                    if (tgttu != null)
                    {
                        string tgt = tgttu.Text;

                        if (src != null &&
                            tgt != null &&
                            !src.Equals("") &&
                            !tgt.Equals(""))
                        {

                            string src1 = src.Trim();

                            float sim = distcalc.getSimilarity(txt, src1);
                            // Only scores strictly above 0.2 are kept, so a score of exactly 0.2
                            // is dropped.
                            if (sim > 0.2)
                            {
                                if (ty.IsXMLContent)
                                {
                                    src = Telvinia.TE.Components.StringOps.SubstituteReplacementTags(src, nodes, ty);
                                    tgt = Telvinia.TE.Components.StringOps.SubstituteReplacementTags(tgt, nodes, ty);
                                }
                                result.Add(new SimilarTranslation(
                                    "QGram", sim, false,
                                    src,
                                    srctu.Culture,
                                    tgt,
                                    tgttu.Culture,
                                    tu.ProjectName,
                                    tu.ContentType,
                                    tgttu.ChangeDate,
                                    tgttu.ChangeId));
                            }
                        }
                    }
                }
            }

            // A cancelled search returns an empty list rather than the matches found so far.
            if (worker != null && worker.CancellationPending)
            {
                result.Clear();
                return result;
            }
            else
            {
                var sarray = result.ToArray();
                Array.Sort(sarray);
                return new List<SimilarTranslation>(sarray);
            }
        }

        #endregion //Similar Matches

        /// <summary>
        /// Gets the TM in TMX format as XML
        /// </summary>
        public override TMXDocument GetXML()
        {
            return m_doc;
        }

        public override void ImportXML(TMXDocument import)
        {
            // The imported source language replaces the current one for both the document and the
            // table cache key.
            m_sourceculture = import.SourceLang;
            m_doc.SourceLang = import.SourceLang;

            foreach (TMXTUEntry tu in import.TranslationUnits)
            {
                // Units are matched by id, so an imported unit replaces any existing unit with the
                // same id rather than sitting beside it.
                TMXTUEntry existing = m_doc[tu.Id];
                if (existing != null)
                {
                    m_doc.DeleteTranslationUnit(existing);
                }

                m_doc.ImportTranslationUnit(tu);
                
            }
            // Clearing the table forces the call below to rebuild it and m_entrycache, so the
            // imported units become visible to UpdateEntry.
            m_tblCache = null;
            if (m_targetculture != null)
                GetTranslationMemory(m_sourceculture, m_targetculture);
        }

        /// <summary>
        /// Add new entries from an XML document
        /// </summary>
        public override int CreateEntries(TelviniaXMLDocument doc, Cul srcculture, Cul tgtculture)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Update DB with a new entry
        /// </summary>
        public override void UpdateEntry(string src, string tgt, 
            TEContentType contenttype, Cul srccul, Cul tgtcul, string projectname)
        {
            // While changes are locked, the call is ignored and nothing is cached.
            if (m_lockchanges)
                return;

            // Entries are only recorded for the source culture selected by the last
            // GetTranslationMemory or ImportXML.
            if (!srccul.Equals(m_sourceculture))
                return;

            // The cache key and stored texts are the normalized forms.
            src = StringOps.SubstituteXMLText(src, false, true, contenttype);
            tgt = StringOps.SubstituteXMLText(tgt, false, true, contenttype);

            bool found = false;
            DateTime now = DateTime.Now;
            // Example: the cache holds "Save" with unit A (permanent, target "Speichern") and unit
            // B (temporary, project P). With target "Speichern", A is a duplicate, so B is deleted
            // and nothing is added. With "Sichern" for P, B's target is updated. With "Sichern"
            // for project Q, no temporary unit matches, so a new one is created.
            if (m_entrycache.ContainsKey(src))
            {
                List<TMXTUEntry> cleanup = new List<TMXTUEntry>();
                bool duplicate = false;
                // A permanent unit whose target already equals the new text makes the entry a
                // duplicate.
                foreach (TMXTUEntry tu in m_entrycache[src])
                {
                    // Check for duplicates
                    if (tu[tgtcul] != null &&
                        tu[tgtcul].Text == tgt &&
                        !tu.IsTemporary)
                    {
                        duplicate = true;
                        // Once a permanent duplicate exists, every temporary unit for this source
                        // is queued for removal.
                        foreach (TMXTUEntry tu1 in m_entrycache[src])
                        {
                            if (tu1.IsTemporary)
                                cleanup.Add(tu1);
                        }
                    }
                }
                // Deletions run after the scan because the cached list cannot be modified while it
                // is being enumerated.
                if (duplicate)
                {
                    // Clean up obsolete entries
                    foreach (TMXTUEntry tu2 in cleanup)
                    {
                        m_doc.DeleteTranslationUnit(tu2);
                        m_entrycache[src].Remove(tu2);
                    }
                }
                else
                {
                    // Update target only
                    bool found1 = false;
                    // Every temporary unit of the same project gets the new target, not only the
                    // first one.
                    foreach (TMXTUEntry tu in m_entrycache[src])
                    {
                        if (tu.IsTemporary && tu.ProjectName == projectname)
                        {
                            TMXTUVEntry srctu = tu[srccul];
                            srctu.ChangeDate = now;
                            srctu.ChangeId = m_username;

                            TMXTUVEntry tgttu = tu[tgtcul];
                            // Creates the target variant when the temporary unit had none for this
                            // culture.
                            if (tgttu == null)
                            {
                                tgttu = tu.CreateTranslationUnit(tgtcul);
                                tgttu.CreateDate = now;
                                tgttu.CreateId = m_username;
                                tgttu.Culture = tgtcul;
                            }
                            tgttu.ChangeDate = now;
                            tgttu.ChangeId = m_username;
                            tgttu.Text = tgt;

                            found1 = true;
                        }
                    }

                    // A new unit is needed only when no temporary unit of this project was
                    // updated.
                    if (!found1)
                        found = true;
                }
            }
            else
            {
                found = true;
            }


            if (found)
            {
                // New entry required
                TMXTUEntry newtu = m_doc.CreateTranslationUnit();
                newtu.ProjectName = projectname;
                newtu.ContentType = contenttype;
                // New units are temporary and tagged with the project, which is what
                // HasTemporaryEntries and the update logic above look for.
                newtu.IsTemporary = true;

                TMXTUVEntry srctu = newtu.CreateTranslationUnit(srccul);
                srctu.Culture = srccul;
                srctu.Text = src;
                srctu.CreateDate = now;
                srctu.CreateId = m_username;
                srctu.ChangeDate = now;
                srctu.ChangeId = m_username;

                TMXTUVEntry tgttu = newtu.CreateTranslationUnit(tgtcul);
                tgttu.Culture = tgtcul;
                tgttu.Text = tgt;
                tgttu.CreateDate = now;
                tgttu.CreateId = m_username;
                tgttu.ChangeDate = now;
                tgttu.ChangeId = m_username;

                // Registers the new unit so that later calls with the same source find it without
                // rebuilding the table.
                if (!m_entrycache.ContainsKey(src))
                    m_entrycache.Add(src, new List<TMXTUEntry>());
                m_entrycache[src].Add(newtu);
            }
        }

        public override bool HasTemporaryEntries(string projectname)
        {
            // Linear scan over all units; returns on the first temporary unit of the project.
            foreach (TMXTUEntry tu in m_doc.TranslationUnits)
            {
                if (tu.IsTemporary && tu.ProjectName == projectname)
                    return true;
            }
            return false;
        }

        public override void ConvertTemporaryEntries(string projectname)
        {
        }

        /// <summary>
        /// Get the translations as a data table for browsing
        /// </summary>
        public override DataTable GetTranslationMemory(Cul srccul, Cul tgtcul)
        {
            // The cached table is reused only for the same culture pair; ImportXML clears it to
            // force a rebuild.
            if (m_tblCache != null && srccul.Equals(m_sourceculture) && tgtcul.Equals(m_targetculture))
                return m_tblCache;

            m_sourceculture = srccul;
            m_targetculture = tgtcul;
            // The source-text cache is rebuilt from scratch to match the newly selected source
            // culture.
            m_entrycache.Clear();

            m_tblCache = new DataTable();
            m_tblCache.Columns.Add("id", typeof(Guid));
            m_tblCache.Columns.Add("contenttype", typeof(String));
            // Column names come from each culture's ColNameText, so callers must read rows using
            // the same culture objects.
            m_tblCache.Columns.Add(srccul.ColNameText, typeof(String));
            m_tblCache.Columns.Add(tgtcul.ColNameText, typeof(String));
            m_tblCache.Columns.Add("projectname", typeof(String));

            foreach (TMXTUEntry tu in m_doc.TranslationUnits)
            {
                DataRow row = m_tblCache.NewRow();
                row["id"] = tu.Id;
                row["contenttype"] = tu.ContentType.ToString();
                TMXTUVEntry srctu = tu.GetLanguageEntryWithFallback(srccul);
                if (srctu != null)
                {
                    String src = srctu.Text;
                    // Units with a source but no target variant are still cached for UpdateEntry,
                    // though they get no table row.
                    if (!m_entrycache.ContainsKey(src))
                        m_entrycache.Add(src, new List<TMXTUEntry>());
                    m_entrycache[src].Add(tu);

                    TMXTUVEntry tgttu = tu.GetLanguageEntryWithFallback(tgtcul);
                    if (tgttu != null)
                    {
                        String tgt = tgttu.Text;
                        row[srccul.ColNameText] = src;
                        row[tgtcul.ColNameText] = tgt;
                        row["projectname"] = tu.ProjectName;
                        m_tblCache.Rows.Add(row);
                    }
                }
            }
            // Marks all loaded rows as unchanged, so later edits to the table show up as
            // modifications rather than additions.
            m_tblCache.AcceptChanges();

            return m_tblCache;
        }

        /// <summary>
        /// Removes a particular entry from the database by the specified guid
        /// </summary>
        public override void RemoveEntry(Guid id)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Based on filter settings, checks for duplicates or matching source term
        /// </summary>
        public override List<System.Data.DataRow> FilterTranslations(List<System.Data.DataRow> rowstofilter, Cul sourcecul,  Cul targetcul, string projectname, bool casesensitive, bool showmatching, bool filterspecial, double threshold)
        {
            List<object[]> tmdict = new List<object[]>();

            // Collects every non-empty source and target pair first, so each row to filter is
            // compared against one flat list.
            int tucount = m_doc.TranslationUnits.Count;
            int curcount = 0;
            foreach (TMXTUEntry tu in m_doc.TranslationUnits)
            {
                if (CancellationPending)
                    return null;

                // Progress for this phase runs from 0 up to just below 100; with 4 units it
                // reports 0, 25, 50 and 75.
                ReportProgress(curcount++ * 100 / (tucount));
                TMXTUVEntry srctu = tu.GetLanguageEntryWithFallback(sourcecul);
                if (srctu != null)
                {
                    string src = srctu.Text;
                    TMXTUVEntry tgttu = tu.GetLanguageEntryWithFallback(targetcul);
                    if (tgttu != null)
                    {
                        string tgt = tgttu.Text;

                        if (src != null &&
                            tgt != null &&
                            !src.Equals("") &&
                            !tgt.Equals(""))
                        {
                            object[] entry = new object[]{src, tgt};
                            tmdict.Add(entry);
                        }
                    }
                }
            }

            QGramsDistance distcalc = new QGramsDistance();
            List<DataRow> result = new List<DataRow>();

            string srccol = sourcecul.ColNameText;
            string tgtcol = targetcul.ColNameText;

            int rowcnt = 0;
            int totalcnt = rowstofilter.Count;
            foreach (DataRow row in rowstofilter)
            {

                // The second phase reports progress again from the start, reaching 100 on the last
                // row.
                ReportProgress(++rowcnt * 100 / totalcnt);

                string src = (row[srccol]).ToString().Trim();
                string tgt = (row[tgtcol]).ToString().Trim();
                // The row's content type decides how its texts are normalized, the same way stored
                // entries are normalized on update.
                TEContentType ty = TEContentType.ParseContentType(row["contenttype"]);

                src = Telvinia.TE.Components.StringOps.SubstituteXMLText(src, false, true, ty);
                tgt = Telvinia.TE.Components.StringOps.SubstituteXMLText(tgt, false, true, ty);
                // Case folding and special-character filtering are applied to the row target here
                // and to each candidate target below, so both sides are compared in the same form.
                if (!casesensitive)
                    tgt = tgt.ToLower(targetcul);
                if (filterspecial)
                    tgt = Telvinia.TE.Components.StringOps.FilterSpecial(tgt);

                bool matchingtgt = false;
                bool matchingsrc = false;
                foreach (object[] entry in tmdict)
                {
                    if (CancellationPending)
                        return null;

                    string tmsrc = entry[0].ToString().Trim();
                    string tmtgt = entry[1].ToString().Trim();
                    if (tmtgt.Equals(""))
                        continue;

                    // The row source counts as matching when any memory source scores at or above
                    // the threshold; targets are compared only for such entries.
                    float sim = distcalc.getSimilarity(src, tmsrc);
                    if (sim >= threshold)
                    {
                        matchingsrc = true;

                        if (!casesensitive)
                            tmtgt = tmtgt.ToLower(targetcul);
                        if (filterspecial)
                            tmtgt = Telvinia.TE.Components.StringOps.FilterSpecial(tmtgt);

                        // An exact target match on any similar-source entry ends the scan for this
                        // row.
                        if (tgt.Equals(tmtgt))
                        {
                            matchingtgt = true;
                            break;
                        }
                    }

                }

                // With showmatching, a row is kept only if a similar source has an identical
                // target; otherwise only rows with a similar source and no identical target are
                // kept. Rows with no similar source are dropped in both modes.
                if (showmatching)
                {
                    if (matchingsrc)
                    {
                        if (matchingtgt)
                            result.Add(row);
                    }
                }
                else
                {
                    if (matchingsrc && !matchingtgt)
                        result.Add(row);
                }
            }

            // A cancelled filter returns null instead of a list, so callers must tell that apart
            // from an empty result.
            return result;
        }

        #endregion //Management Methods
    }
}
