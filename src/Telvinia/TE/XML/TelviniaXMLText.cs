/*
 * Wraps one text element of an entry, mapping its lang, editstate, changeuser and changedate
 * attributes and its inner text to typed properties.
 */
using Telvinia.TE.Components;
using System.Xml;
using Telvinia.Globalization;
using System;
using TEMaster;

namespace Telvinia.TE.XML
{
    public class TelviniaXMLText
    {
        private XmlNode m_node;
        public TelviniaXMLText(XmlNode node)
        {
            m_node = node;
        }

        public Cul Culture
        {
            get { return CulFac.FromIETF(m_node.Attributes["lang"].Value, false); }
            set { m_node.Attributes["lang"].Value = value.Name; }
        }

        public EditState EditState
        {
            // Enum.Parse here is case-sensitive and throws on names that are not EditState
            // members; the setter writes the member name, which parses back.
            get { return ((EditState)Enum.Parse(typeof(EditState), m_node.Attributes["editstate"].Value)); }
            set { m_node.Attributes["editstate"].Value = value.ToString(); }
        }

        public string ChangeUser
        {
            get { return m_node.Attributes["changeuser"].Value; }
            set { m_node.Attributes["changeuser"].Value = value; }
        }

        public DateTime ChangeDate
        {
            get { return ExtConvert.ToDateTime(m_node.Attributes["changedate"].Value, Cul.InvariantCulture); }
            // The stamp is written with the "s" format string, and both directions use the
            // invariant culture, independent of the user's locale.
            set { m_node.Attributes["changedate"].Value = ExtDateTime.ToString(value, "s", Cul.InvariantCulture); }
        }

        public string Text
        {
            get { return m_node.InnerText; }
            // Setting InnerText replaces all child content of the element with a single text node.
            set { m_node.InnerText = value; }
        }
    }
}
