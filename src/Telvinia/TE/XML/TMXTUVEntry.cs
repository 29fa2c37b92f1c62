/*
 * Exposes one tuv element of a translation unit: the seg text, the lang attribute as a Cul, and
 * the creation and change stamps and ids kept as attributes, all read and written in place.
 */
using System;
using System.Xml;
using Telvinia.Globalization;

namespace Telvinia.TE.XML
{
    public class TMXTUVEntry
    {
        private XmlDocument m_doc;
        private XmlNode m_tuvnode;

        public TMXTUVEntry(XmlDocument doc, XmlNode node)
        {
            m_doc = doc;
            m_tuvnode = node;
        }
        public string Text
        {
            // Needs a seg child, as TMXTUEntry.CreateTranslationUnit creates; setting InnerText
            // replaces any markup inside seg with plain text.
            get { return m_tuvnode.SelectSingleNode("seg").InnerText; }
            set { m_tuvnode.SelectSingleNode("seg").InnerText = value; }
        }

        public Cul Culture
        {
            get { return CulFac.FromIETF(m_tuvnode.Attributes["lang"].Value, false); }
            set { m_tuvnode.Attributes["lang"].Value = value.Name; }
        }

        public DateTime CreateDate
        {
            get { return TMXDocument.DateFromTMXDateString(m_tuvnode.Attributes["creationdate"].Value); }
            // The value is formatted as given, without the UTC conversion the TMXDocument header
            // setters apply, though the string still ends in Z.
            set { m_tuvnode.Attributes["creationdate"].Value = TMXDocument.DateToTMXDateString(value); }
        }

        public DateTime ChangeDate
        {
            get { return TMXDocument.DateFromTMXDateString(m_tuvnode.Attributes["changedate"].Value); }
            set { m_tuvnode.Attributes["changedate"].Value = TMXDocument.DateToTMXDateString(value); }
        }

        public string CreateId
        {
            get { return m_tuvnode.Attributes["creationid"].Value; }
            set { m_tuvnode.Attributes["creationid"].Value = value; }
        }

        public string ChangeId
        {
            get { return m_tuvnode.Attributes["changeid"].Value; }
            set { m_tuvnode.Attributes["changeid"].Value = value; }
        }
    }
}
