/*
 * Wraps one entry element of a Telvinia XML file and exposes its numeric id, content type, source
 * file, optional English and German comments, an optional len reference and its per-language text
 * children. Values are read and written directly on the node; optional children and attributes are
 * created on first set, and texts come back as TelviniaXMLText wrappers keyed by lang.
 */
using System.Xml;
using Telvinia.Globalization;
using Telvinia.TE.Components;

namespace Telvinia.TE.XML
{
    public class TelviniaXMLEntry
    {
        private XmlDocument m_doc;
        private XmlNode m_entrynode;

        public TelviniaXMLEntry(XmlDocument doc, XmlNode entrynode)
        {
            m_doc = doc;
            m_entrynode = entrynode;
        }

        public int Id
        {
            get
            {
                // int.Parse throws FormatException when the id attribute is not a whole number.
                return int.Parse(m_entrynode.Attributes["id"].Value);
            }
        }

        public TEContentType ContentType
        {
            get { return TEContentType.ParseContentType(m_entrynode.Attributes["contenttype"].Value); }
            // Stores value.Value as text, which the getter turns back into a TEContentType through
            // ParseContentType.
            set { m_entrynode.Attributes["contenttype"].Value = value.Value.ToString(); }
        }

#region Views
        public string Sourcefile
        {
            get{ return m_entrynode.SelectSingleNode("sourcefile").InnerText; }
            set{ m_entrynode.SelectSingleNode("sourcefile").InnerText = value; }
        }

        public string CommentEN
        {
            get
            {
                XmlNode node = m_entrynode.SelectSingleNode("CommentEN");
                // A missing comment node reads as null and is appended on the first set; CommentDE
                // follows the same pattern.
                if(node == null) return null;
                else return node.InnerText;
            }
            set
            {
                XmlNode node = m_entrynode.SelectSingleNode("CommentEN");
                if(node == null) node = m_entrynode.AppendChild(m_doc.CreateElement("CommentEN"));
                node.InnerText = value;
            }
        }

        public string CommentDE
        {
            get
            {
                XmlNode node = m_entrynode.SelectSingleNode("CommentDE");
                if (node == null) return null;
                else return node.InnerText;
            }
            set
            {
                XmlNode node = m_entrynode.SelectSingleNode("CommentDE");
                if (node == null) node = m_entrynode.AppendChild(m_doc.CreateElement("CommentDE"));
                node.InnerText = value;
            }
        }                

        public string LengthRef
        {
            get
            {
                // len is optional: null when absent, and the setter creates the attribute before
                // assigning the value.
                XmlAttribute node = m_entrynode.Attributes["len"];
                if (node == null) return null;
                else return node.Value;
            }
            set
            {
                if (m_entrynode.Attributes["len"] == null) m_entrynode.Attributes.Append(m_doc.CreateAttribute("len"));
                m_entrynode.Attributes["len"].Value = value; 
            }
        }

        public XmlNode XmlNode
        {
            get
            {
                return m_entrynode;
            }
        }

        public TelviniaXMLText this[Cul culture]
        {
            get
            {
                // Exact match on the lang attribute with no fallback; null when the entry has no
                // text for that culture.
                XmlNode node = m_entrynode.SelectSingleNode(string.Format("text[@lang='{0}']", culture.Name));
                if (node == null) return null;
                return new TelviniaXMLText(node);
            }
        }

#endregion
    }
}
