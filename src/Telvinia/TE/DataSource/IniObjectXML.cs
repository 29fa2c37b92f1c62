/*
 * Reads INI-style sections from an XML node, where inisection children carry a name and hold named
 * inientry children, into the inherited m_sections dictionary. Save writes the dictionary back
 * into the same node. It finds each section and entry by name, creates any that are missing and
 * overwrites the entry text. Elements that exist in the XML but not in the dictionary are left as
 * they are.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Telvinia.Data;

namespace Telvinia.TE.DataSource
{
    public class IniObjectXML : IniObject
    {


        private XmlNode m_ininode;

        public IniObjectXML(XmlNode node)
        {
            // Kept so that Save writes into the same node that was read.
            m_ininode = node;
            
            string sec = "", key = "", val;
            XmlNodeList inis = node.SelectNodes("inisection");
            foreach (XmlNode inisection in inis)
            {
                // A section or entry without a name attribute makes Attributes["name"] null, and
                // reading Value then throws.
                sec = inisection.Attributes["name"].Value;
                XmlNodeList entries = inisection.SelectNodes("inientry");
                foreach (XmlNode entry in entries)
                {
                    key = entry.Attributes["name"].Value;
                    // For a text child, FirstChild.Value is its text. Entries with no children
                    // fall back to InnerText, which is an empty string.
                    if (entry.FirstChild != null)
                    {
                        val = entry.FirstChild.Value;
                    }
                    else
                    {
                        val = entry.InnerText;
                    }

                    if (!m_sections.ContainsKey(sec))
                    {
                        m_sections.Add(sec, new Dictionary<string, string>());
                    }
                    // Sections with the same name merge into one dictionary, but a repeated entry
                    // name within it makes Dictionary.Add throw.
                    m_sections[sec].Add(key, val);
                }
            }


        }

        public override void Save(bool quoted)
        {
            foreach (KeyValuePair<string, Dictionary<string, string>> iniSec in m_sections)
            {
                // The section name is placed inside single quotes in the XPath expression.
                XmlNode secNode = m_ininode.SelectSingleNode(String.Format("inisection[@name='{0}']", iniSec.Key));
                if (secNode == null)
                {
                    //Add new ini section node
                    secNode = m_ininode.OwnerDocument.CreateElement("inisection");
                    secNode.Attributes.Append(m_ininode.OwnerDocument.CreateAttribute("name")).Value = iniSec.Key;
                    m_ininode.AppendChild(secNode);
                }
                
                //Iterate thorough entries
                foreach (KeyValuePair<string, string> iniEntry in iniSec.Value)
                {
                    XmlNode entryNode = secNode.SelectSingleNode(String.Format("inientry[@name='{0}']", iniEntry.Key));
                    if (entryNode == null)
                    {
                        //Create a new entry
                        entryNode = m_ininode.OwnerDocument.CreateElement("inientry");
                        entryNode.Attributes.Append(m_ininode.OwnerDocument.CreateAttribute("name")).Value = iniEntry.Key;
                        secNode.AppendChild(entryNode);
                    }
                    // Setting InnerText replaces all existing children of the entry with one text
                    // node.
                    entryNode.InnerText = iniEntry.Value;
                } //End of iniEntry Loop
            } // End of iniSect Loop
        }
    }

}
