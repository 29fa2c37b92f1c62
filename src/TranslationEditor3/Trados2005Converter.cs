/*
 * Writes the current terminology's source and target term data as an XML file with an mtf root
 * element. Each term relation becomes a numbered conceptGrp, and inside it the related terms are
 * grouped by culture name into languageGrp elements holding one termGrp per term. An optional
 * BackgroundWorker receives percentage progress before each relation and can stop the export.
 * Export returns false when there is no current terminology, no data, or cancellation, and true
 * once the root element is closed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Xml;

using Telvinia.Globalization;
using Telvinia.TE.DataSource;

namespace TranslationEditor3
{
    /// <summary>
    /// Exports the current terminology as MultiTerm (Trados 2005) XML: one conceptGrp per term relation,
    /// one languageGrp per language with its terms.
    /// </summary>
    public class Trados2005Converter
    {
        private TerminologyCollection terminologies;
        private string filename;
        private BackgroundWorker worker;

        /// <summary>
        /// The worker may be null. In that case the export runs without progress reports and cannot
        /// be cancelled.
        /// </summary>
        public Trados2005Converter(TerminologyCollection terminologies, string filename, BackgroundWorker worker)
        {
            this.terminologies = terminologies;
            this.filename = filename;
            this.worker = worker;
        }

        public bool Export()
        {
            ITerminology term = terminologies.CurrentTerminology;
            if (term == null)
                return false;
            TerminologyData data = term.GetTerminology(term.sourceCulture, term.TargetCulture);
            if (data == null)
                return false;

            // Distinct removes repeated relation values among the dictionary's values, so each
            // relation is written as exactly one concept.
            List<TermRelation> relations = data.Terms.Values.Distinct().ToList();
            XmlWriterSettings settings = new XmlWriterSettings() { Indent = true, Encoding = Encoding.UTF8 };
            // The file is created before the loop. The using block disposes the writer on the
            // early cancellation return as well.
            using (XmlWriter w = XmlWriter.Create(filename, settings))
            {
                w.WriteStartElement("mtf");
                for (int n = 0; n < relations.Count; n++)
                {
                    if (worker != null)
                    {
                        if (worker.CancellationPending)
                            return false;
                        if (worker.WorkerReportsProgress)
                            worker.ReportProgress(n * 100 / relations.Count);
                    }
                    w.WriteStartElement("conceptGrp");
                    // Concept numbers are the 1-based positions in the relation list.
                    w.WriteElementString("concept", (n + 1).ToString());
                    // Terms are grouped by culture name in the order the groups first appear among
                    // TermsRelated.
                    foreach (IGrouping<string, MainTerm> lang in relations[n].TermsRelated.GroupBy(t => t.Culture.Name))
                    {
                        w.WriteStartElement("languageGrp");
                        w.WriteStartElement("language");
                        // type gets the full culture name. lang gets the part before the first
                        // hyphen in upper case, so "de-CH" gives "DE".
                        w.WriteAttributeString("type", lang.First().Culture.Name);
                        w.WriteAttributeString("lang", lang.Key.Split('-')[0].ToUpperInvariant());
                        w.WriteEndElement();
                        foreach (MainTerm t in lang)
                        {
                            w.WriteStartElement("termGrp");
                            w.WriteElementString("term", t.Text);
                            w.WriteEndElement();
                        }
                        w.WriteEndElement();
                    }
                    w.WriteEndElement();
                }
                w.WriteEndElement();
            }
            return true;
        }
    }
}
