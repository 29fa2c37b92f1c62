/*
 * Wraps one tu element of a TMX body, reading and writing its props and tuv children in place; the
 * owning XmlDocument is kept because new nodes must be created through it. Language variants come
 * back as TMXTUVEntry wrappers found by the lang attribute, either exactly, with one parent step
 * of fallback, or created on demand.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using Telvinia.TE.Components;
using Telvinia.Globalization;

namespace Telvinia.TE.XML
{
    public class TMXTUEntry
    {
        private XmlDocument m_doc;
        private XmlNode m_tunode;

        private TMXTUEntry() { }
        public TMXTUEntry(XmlDocument doc, XmlNode entrynode)
        {
            m_doc = doc;
            m_tunode = entrynode;
        }

        public Guid Id
        {
            get
            {
                // new Guid throws FormatException if the tuid is not a valid Guid string.
                return new Guid(m_tunode.Attributes["tuid"].Value);
            }
        }

        public TEContentType ContentType
        {
            // Both accessors need the x-contenttype prop that TMXDocument.CreateTranslationUnit
            // adds; the setter stores value.Value as text.
            get { return TEContentType.ParseContentType(m_tunode.SelectSingleNode("prop[@type='x-contenttype']").InnerText); }
            set 
            {
                XmlNode node = m_tunode.SelectSingleNode("prop[@type='x-contenttype']");
                node.InnerText = value.Value.ToString();
            }
        }

        public bool IsTemporary
        {
            get
            {
                // An absent prop reads as false; the setter adds it on first use and writes "True"
                // or "False", which bool.Parse reads back.
                XmlNode node = m_tunode.SelectSingleNode("prop[@type='x-istemporary']");
                if (node == null) return false;
                return bool.Parse(node.InnerText);
            }
            set
            {
                XmlNode node = m_tunode.SelectSingleNode("prop[@type='x-istemporary']");
                if (node == null)
                {
                    node = m_tunode.AppendChild(m_doc.CreateElement("prop"));
                    node.Attributes.Append(m_doc.CreateAttribute("type")).Value = "x-istemporary";
                }
                node.InnerText = value.ToString();
            }
        }

        public string ProjectName
        {
            get { return m_tunode.SelectSingleNode("prop[@type='x-projectname']").InnerText; }
            set { m_tunode.SelectSingleNode("prop[@type='x-projectname']").InnerText = value; }
        }

        public XmlNode XmlNode
        {
            get { return m_tunode; }
        }

        public List<TMXTUVEntry> Entries
        {
            get
            {
                // Fresh wrappers over the live tuv nodes, in document order, on every call.
                List<TMXTUVEntry> nodelist = new List<TMXTUVEntry>();
                foreach (XmlNode node in m_tunode.SelectNodes("tuv"))
                {
                    nodelist.Add(new TMXTUVEntry(m_doc, node));
                }
                return nodelist;
            }
        }
        public TMXTUVEntry this[Cul culture]
        {
            get
            {
                XmlNode node = m_tunode.SelectSingleNode(string.Format("tuv[@lang='{0}']", culture.Name));
                if (node == null) return null;
                return new TMXTUVEntry(m_doc, node);
            }
        }

        public TMXTUVEntry GetLanguageEntryWithFallback(Cul culture)
        {
            // Tries the exact lang first, then at most one step up to culture.Parent; a neutral
            // culture gets no fallback, and null comes back when neither lang matches.
            XmlNode node = m_tunode.SelectSingleNode(string.Format("tuv[@lang='{0}']", culture.Name));
            if (node == null)
            {
                if (culture.IsNeutralCulture) return null;
                Cul parent = culture.Parent;
                node = m_tunode.SelectSingleNode(string.Format("tuv[@lang='{0}']", parent.Name));
                if (node == null) return null;
            }
            return new TMXTUVEntry(m_doc, node);
        }

        public TMXTUVEntry CreateTranslationUnit(Cul c)
        {
            // An existing tuv for the culture is returned as is, so repeated calls add no
            // duplicates. A new tuv gets equal creation and change stamps from UtcNow, empty ids
            // and an empty seg, which TMXTUVEntry.Text needs.
            XmlNode node = m_tunode.SelectSingleNode(string.Format("tuv[@lang='{0}']", c.Name));
            if (node == null) // create an empty tuv node
            {
                string sNow = TMXDocument.DateToTMXDateString(DateTime.UtcNow);
                node = m_doc.CreateElement("tuv");
                node.Attributes.Append(m_doc.CreateAttribute("lang")).Value = c.Name;
                node.Attributes.Append(m_doc.CreateAttribute("creationdate")).Value = sNow;
                node.Attributes.Append(m_doc.CreateAttribute("creationid")).Value = "";
                node.Attributes.Append(m_doc.CreateAttribute("changedate")).Value = sNow;
                node.Attributes.Append(m_doc.CreateAttribute("changeid")).Value = "";
                node.AppendChild(m_doc.CreateElement("seg")).InnerText = "";
                m_tunode.AppendChild(node);
            }
            return new TMXTUVEntry(m_doc, node);
        }
    }
}
