/*
 * Builds, loads and saves a TMX 1.4 translation memory wrapped in a dcctranslationfile root
 * element, exposing header metadata as properties and tu elements as TMXTUEntry wrappers. The
 * constructor creates an empty tree and fills fixed header values; Load instead adopts an existing
 * document and re-points the cached header and body nodes. Properties and wrappers read and write
 * the live XmlDocument, and changes reach disk only through Save. Timestamps use the compact form
 * produced by the two static date helpers, which TMXTUEntry and TMXTUVEntry also call.
 */
using Telvinia.TE.Components;
using System;
using System.Collections.Generic;
using System.Xml;
using Telvinia.Globalization;

namespace Telvinia.TE.XML
{
    public class TMXDocument
    {
        /// <summary>
        /// Fixed header values written into each new document by SetStandardDocumentHeaderAttribs;
        /// a loaded document keeps whatever its header holds.
        /// </summary>
        const string _CreationTool = "TELVINIA Translation Editor";
        const string _CreationToolVersion = "3.x";
        const string _DataType = "PlainText";
        const string _SegType = "sentence";
        const string _AdminLang = "de-DE";
        const string _OriginalTransMemFormat = "Memory";

        #region Privates
        /// <summary>
        /// Cached nodes of the current tree, set by makeDocumentStructure or by Load; the
        /// properties work through them instead of querying from the root each time.
        /// </summary>
        private XmlDocument m_doc;
        private XmlNode m_node_tmx;
        private XmlNode m_node_dcctranslationfile;
        private XmlNode m_node_tmxheader;
        private XmlNode m_node_tmxbody;
        #endregion

        #region Constructor
        public TMXDocument()
        {
            m_doc = new XmlDocument();
            // Order matters: SetStandardDocumentHeaderAttribs writes through Attributes[...]
            // indexers, which return null unless makeDocumentStructure has already created those
            // attributes.
            makeDocumentStructure();
            SetStandardDocumentHeaderAttribs();
        }
        #endregion

        public XmlNode TMXRoot
        {
            get
            {
                return m_node_tmx;
            }
        }

        public Cul SourceLang
        {
            // On a new document srclang stays empty until this setter stores the culture's Name.
            get { return CulFac.FromIETF(m_node_tmxheader.Attributes["srclang"].Value, false); }
            set { m_node_tmxheader.Attributes["srclang"].Value = value.Name; }
        }

        public DateTime CreationDate
        {
            get { return DateFromTMXDateString(m_node_tmxheader.Attributes["creationdate"].Value); }
            // The value is converted to UTC before formatting because the stored string always
            // ends in Z; the getter returns the parsed time without converting back.
            set { m_node_tmxheader.Attributes["creationdate"].Value = DateToTMXDateString(value.ToUniversalTime()); }
        }

        public string CreatorName
        {
            get { return m_node_tmxheader.Attributes["creationid"].Value; }
            set { m_node_tmxheader.Attributes["creationid"].Value = value; }
        }

        public DateTime ChangeDate
        {
            get { return DateFromTMXDateString(m_node_tmxheader.Attributes["changedate"].Value); }
            set { m_node_tmxheader.Attributes["changedate"].Value = DateToTMXDateString(value.ToUniversalTime()); }
        }

        public string ChangeName
        {
            get { return m_node_tmxheader.Attributes["changeid"].Value; }
            set { m_node_tmxheader.Attributes["changeid"].Value = value; }
        }

        public string ProjectName
        {
            get { return m_node_tmxheader.SelectSingleNode("prop[@type='x-projectid']").InnerText; }
            set { m_node_tmxheader.SelectSingleNode("prop[@type='x-projectid']").InnerText = value; }
        }

        public string TMOrigin
        {
            get
            {
                // Optional prop: the getter returns null while it is absent, and the setter
                // appends it to the header on first use and afterwards only overwrites its text.
                XmlNode node = m_node_tmxheader.SelectSingleNode("prop[@type='x-tmorigin']");
                if (node == null) return null;
                return node.InnerText;
            }
            set
            {
                XmlNode node = m_node_tmxheader.SelectSingleNode("prop[@type='x-tmorigin']");
                if (node == null)
                {
                    node = m_node_tmxheader.AppendChild(m_doc.CreateElement("prop"));
                    node.Attributes.Append(m_doc.CreateAttribute("type")).Value = "x-tmorigin";
                }
                node.InnerText = value;
            }
        }

        public TMXTUEntry this[Guid id]
        {
            get
            {
                // The tuid is compared as an exact string with Guid.ToString(), the lowercase
                // hyphenated form both CreateTranslationUnit overloads write; no match yields
                // null.
                XmlNode node = m_node_tmxbody.SelectSingleNode(string.Format("tu[@tuid='{0}']", id));
                if (node == null) return null;
                return new TMXTUEntry(m_doc, node);
            }
        }

        public List<TMXTUEntry> TranslationUnits
        {
            get
            {
                // Fresh wrappers are built on every call; they share the live tu nodes, so edits
                // through them change the document, but adding to or removing from the list does
                // not.
                List<TMXTUEntry> nodelist = new List<TMXTUEntry>();
                foreach (XmlNode node in m_node_tmxbody.SelectNodes("tu"))
                {
                    nodelist.Add(new TMXTUEntry(m_doc, node)); 
                }
                return nodelist;
            }
        }

        public void Save(string filename)
        {
            // A new document leaves srclang empty, so SourceLang must be set before saving or this
            // throws DataSourceException.
            if (m_node_tmxheader.Attributes["srclang"].Value == "") throw new DataSourceException("Source language not set."); 
            m_doc.Save(filename);
        }

        public void Load(string filename)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver the load fetches no external DTD or entity and reads the file from
            // its own content.
            doc.XmlResolver = null;
            doc.Load(filename);
            Load(doc);
        }

        public void Load(XmlDocument doc)
        {
            // The document is adopted as is, replacing the constructor's tree; only the
            // dcctranslationfile and tmx levels are checked, and header and body are taken as
            // found.
            m_doc = doc;
            m_node_dcctranslationfile = m_doc.SelectSingleNode("/dcctranslationfile");
            // Der Wurzelknoten wird an dieser Stelle nicht validiert.
            if (m_node_dcctranslationfile == null) throw new DataSourceException("TMXDocument: wrong format");

            m_node_tmx = m_node_dcctranslationfile["tmx"];
            if (m_node_tmx == null) throw new DataSourceException("TMXDocument: wrong format");
            m_node_tmxheader = m_node_tmx["header"];
            m_node_tmxbody = m_node_tmx["body"];
        }
        
        public void DeleteTranslationUnit(TMXTUEntry entry)
        {
            // The unit is found again by the entry's tuid rather than through entry.XmlNode, so an
            // entry from another document removes this document's unit with the same id; no match
            // is a silent no-op.
            XmlNode node = m_node_tmxbody.SelectSingleNode(string.Format("tu[@tuid='{0}']", entry.Id));
            if (node == null) return;
            node.ParentNode.RemoveChild(node);
        }

        public TMXTUEntry CreateTranslationUnit(Guid id)
        {
            XmlNode node = m_node_tmxbody.SelectSingleNode(string.Format("tu[@tuid='{0}']", id));
            // A duplicate id returns null instead of adding a second unit, letting callers tell an
            // existing id from a new one.
            if (node != null) return null;
            XmlElement node_tu = m_doc.CreateElement("tu");
            node_tu.Attributes.Append(m_doc.CreateAttribute("tuid")).Value = id.ToString();
            // Each new tu starts with the x-contenttype and x-projectname props, which
            // TMXTUEntry.ContentType and ProjectName expect to find.
            node_tu.AppendChild(CreateProperty("x-contenttype", TEContentTypes.NULL.ToString()));
            node_tu.AppendChild(CreateProperty("x-projectname", ""));
            m_node_tmxbody.AppendChild(node_tu);
            return new TMXTUEntry(m_doc, node_tu);
        }

        public TMXTUEntry CreateTranslationUnit()
        {
            // No duplicate lookup is made here; the tuid is a freshly generated Guid.
            XmlElement node_tu = m_doc.CreateElement("tu");
            node_tu.Attributes.Append(m_doc.CreateAttribute("tuid")).Value = Guid.NewGuid().ToString();
            node_tu.AppendChild(CreateProperty("x-contenttype", TEContentTypes.NULL.ToString()));
            node_tu.AppendChild(CreateProperty("x-projectname", ""));
            m_node_tmxbody.AppendChild(node_tu);
            return new TMXTUEntry(m_doc, node_tu);
        }

        private XmlElement CreateProperty(string proptype, string value)
        {
            XmlElement node_prop = m_doc.CreateElement("prop");
            node_prop.InnerText = value;
            node_prop.Attributes.Append(m_doc.CreateAttribute("type")).Value = proptype;
            return node_prop;     
        }

        public void ImportTranslationUnit(TMXTUEntry entry)
        {
            // ImportNode with deep set to true copies the tu with its props and tuv children into
            // this document; the source entry stays with its own document, and the copy's tuid is
            // not checked against existing units.
            m_node_tmxbody.AppendChild(m_doc.ImportNode(entry.XmlNode, true));
        }

        internal static string DateToTMXDateString(DateTime netDate)
        {
            // Formats the fields as given without converting to UTC, yet always appends Z; callers
            // convert first where needed. The result has 16 characters: four-digit year, then two
            // digits each for month, day, hour, minute and second, with T after the day.
            return netDate.Year.ToString("D4") +
                   netDate.Month.ToString("D2") +
                   netDate.Day.ToString("D2") + 'T' +
                   netDate.Hour.ToString("D2") +
                   netDate.Minute.ToString("D2") +
                   netDate.Second.ToString("D2") + 'Z';
        }

        internal static DateTime DateFromTMXDateString(string tmxDateString)
        {
            // Slices fixed offsets 0, 4, 6, 9, 11 and 13, skipping the T at index 8 and anything
            // after index 14, then reassembles the parts for ParseExact; a string shorter than 15
            // characters makes Substring throw ArgumentOutOfRangeException.
            string tmxParseDateString = "{0}. {1}. {2} {3}:{4}:{5}";
            string netDateString = string.Format(tmxParseDateString,
                tmxDateString.Substring(0, 4),
                tmxDateString.Substring(4, 2),
                tmxDateString.Substring(6, 2),
                tmxDateString.Substring(9, 2),
                tmxDateString.Substring(11, 2),
                tmxDateString.Substring(13, 2));
            // Without DateTimeStyles the result has an unspecified Kind, so the trailing Z is not
            // carried into the returned value.
            return DateTime.ParseExact(netDateString, "yyyy. MM. dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
        }

        private void SetStandardDocumentHeaderAttribs()
        {
            m_node_tmxheader.Attributes["creationtool"].Value = _CreationTool;
            m_node_tmxheader.Attributes["creationtoolversion"].Value = _CreationToolVersion;
            m_node_tmxheader.Attributes["datatype"].Value = _DataType;
            m_node_tmxheader.Attributes["segtype"].Value = _SegType;
            m_node_tmxheader.Attributes["adminlang"].Value = _AdminLang;
            m_node_tmxheader.Attributes["o-tmf"].Value = _OriginalTransMemFormat;
            
            // Creation and change stamps both start at the current UTC time, and the creator and
            // changer ids start empty.
            m_node_tmxheader.Attributes["creationdate"].Value = DateToTMXDateString(DateTime.Now.ToUniversalTime());
            m_node_tmxheader.Attributes["creationid"].Value = "";
            m_node_tmxheader.Attributes["changedate"].Value = DateToTMXDateString(DateTime.Now.ToUniversalTime());
            m_node_tmxheader.Attributes["changeid"].Value = "";
        }

        private void makeDocumentStructure()
        {
            // Builds dcctranslationfile, then tmx with version 1.4, then header and body inside
            // it; header attributes are created empty so later code can assign them through the
            // Attributes indexer.
            m_doc.AppendChild(m_doc.CreateXmlDeclaration("1.0", "UTF-8", "yes"));

            m_node_dcctranslationfile = m_doc.CreateElement("dcctranslationfile");
            
            m_node_tmx = m_doc.CreateElement("tmx");
            m_node_tmx.Attributes.Append(m_doc.CreateAttribute("version")).Value = "1.4";

            m_node_tmxheader = m_doc.CreateElement("header");
            m_node_tmxheader.Attributes.Append(m_doc.CreateAttribute("creationtool"));
            m_node_tmxheader.Attributes.Append(m_doc.CreateAttribute("creationtoolversion"));
            m_node_tmxheader.Attributes.Append(m_doc.CreateAttribute("datatype"));
            m_node_tmxheader.Attributes.Append(m_doc.CreateAttribute("segtype"));
            m_node_tmxheader.Attributes.Append(m_doc.CreateAttribute("adminlang"));
            m_node_tmxheader.Attributes.Append(m_doc.CreateAttribute("srclang"));
            m_node_tmxheader.Attributes.Append(m_doc.CreateAttribute("o-tmf"));
            m_node_tmxheader.Attributes.Append(m_doc.CreateAttribute("creationdate"));
            m_node_tmxheader.Attributes.Append(m_doc.CreateAttribute("creationid"));
            m_node_tmxheader.Attributes.Append(m_doc.CreateAttribute("changedate"));
            m_node_tmxheader.Attributes.Append(m_doc.CreateAttribute("changeid"));
            // An empty x-projectid prop is added so ProjectName can read and write it directly.
            m_node_tmxheader.AppendChild(CreateProperty("x-projectid", ""));

            m_node_tmxbody = m_doc.CreateElement("body");

            m_node_tmx.AppendChild(m_node_tmxheader);
            m_node_tmx.AppendChild(m_node_tmxbody);       

            m_node_dcctranslationfile.AppendChild(m_node_tmx); 
           
            m_doc.AppendChild(m_node_dcctranslationfile);
        }
    }
}
