/*
 * Keeps context information entries as entry elements under a contextinfo node of an XML document,
 * each with id and datatype attributes and title, description and base64 content child elements.
 * The constructor finds that node and records the highest id, which CreateContent and StoreFiles
 * then advance to hand out new ids. GetAllContent builds a DataTable cache once and hooks
 * HandleColumnChanged, so edits made in the table are written back to the XML. StoreContent,
 * StoreFiles and RemoveContent change the XML and keep that cache in step. Each change sets
 * m_haschanged and raises OnDataChanged.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Data;
using System.IO;
using Telvinia.TE.Components;

namespace Telvinia.TE.DataSource
{
    /// <summary>
    /// Represents a context information data provider that
    /// gets the content references from an xml file.
    /// </summary>
    public class XMLContextInformation : IContextInformation
    {

        /// <summary>
        /// The node in the xmldocument that is used
        /// as base to create the other entries.
        /// </summary>
        XmlNode m_contextnode;

        /// <summary>
        /// Internal cache for GetAllContent().
        /// </summary>
        DataTable m_tblCache;

        /// <summary>
        /// Simple wrapper constructor.
        /// </summary>
        /// <param name="contextnode">
        /// the contextinfo node that holds the entries, or the translation document that has it.
        /// </param>
        public XMLContextInformation(XmlNode contextnode)
        {
            // the callers hand in the whole translation document; the entries live in its contextinfo node
            if (contextnode is XmlDocument)
                contextnode = contextnode.SelectSingleNode("//dcctranslationfile/contextinfo");
            // Stays null when the document has no contextinfo node; Count then reports 0, and most
            // methods that read or write entries throw DataSourceException.
            m_contextnode = contextnode;
            // Must run after m_contextnode is set, since new ids are counted on from the highest
            // id found there.
            CalcLastCID();
        }

        /// <summary>
        /// Gets the amount of context information entries.
        /// </summary>
        public override int Count
        { 
            get 
            {
                if (m_contextnode == null)
                {
                    return 0;
                }
                return m_contextnode.ChildNodes.Count; 
            } 
        }

        /// <summary>
        /// Calculates the current highest id.
        /// </summary>
        private void CalcLastCID()
        {
            // Collects every entry id and keeps the largest; for ids 2, 7 and 5 the sorted list
            // ends in 7, so the next CreateContent hands out 8.
            List<int> clist = new List<int>();
            if (m_contextnode == null)
            {
                // Without a node m_lastcid keeps its initial -1, so the first CreateContent
                // returns id 0.
                return;
            }
            XmlNodeList nl = m_contextnode.SelectNodes("entry");
            foreach (XmlNode n in nl)
            {
                // Every entry needs an integer id attribute here, or the conversion fails.
                clist.Add(XmlConvert.ToInt32(n.Attributes["id"].Value));
            }
            clist.Sort();
            if (clist.Count == 0)
            {
                // A node with no entries starts numbering new entries at 1.
                m_lastcid = 0;
                return;
            }
            m_lastcid = clist[clist.Count - 1];

        }

        /// <summary>
        /// The last id used by a context information entry.
        /// </summary>
        int m_lastcid = -1;

        /// <summary>
        /// Flag if we want to suppress the HandleColumnChanged event.
        /// </summary>
        bool _suspendcolumnchanged;

        /// <summary>
        /// Handles the events within the returned context information table.
        /// </summary>
        private void HandleColumnChanged(object sender, DataColumnChangeEventArgs e)
        {
            // Rows made by NewRow stay detached until added; StoreContent and StoreFiles fill such
            // rows after writing the XML themselves. The flag covers StoreContent's update of an
            // existing row, so in both cases the XML is not written a second time.
            if (e.Row.RowState == DataRowState.Detached || _suspendcolumnchanged)
            {
                return;
            }
            string colname = e.Column.ColumnName;
            // The row's id picks the entry; an edited title in the row with id 3 lands in the
            // title element of the entry with id 3.
            int cid = (int)e.Row["id"];
            XmlNode cinfo;
            if (m_contextnode == null)
            {
                throw new DataSourceException("no context information found");
            }
            cinfo = m_contextnode.SelectSingleNode(
                string.Format("entry[@id='{0}']", cid));
            if (cinfo == null)
            {
                throw new DataSourceException("no context information found for the specific id");
            }
            // Looks for a child element named like the column first, then for an attribute,
            // because id and datatype are kept as attributes while title and description are
            // elements.
            XmlNode colnode = cinfo.SelectSingleNode(colname);
            if (colnode == null)
            {
                // special case: we could have something like datatype
                // that could also be an attribute instead of an element...
                colnode = cinfo.Attributes.GetNamedItem(colname);
                if (colnode == null)
                {
                    // Columns with no matching node, such as _hascontent, are ignored and raise no
                    // change.
                    return;
                }
            }
            // A content value is a stream stored base64 encoded; null, DBNull and Stream.Null all
            // store an empty string, and any other value must be a MemoryStream.
            if (colname == "content")
            {
                MemoryStream ms;
                if (e.ProposedValue == Stream.Null
                    || e.ProposedValue == null
                    || e.ProposedValue == DBNull.Value)
                {
                    ms = new MemoryStream(new byte[0]);
                } else
                {
                    ms = (MemoryStream)e.ProposedValue;
                }
                colnode.InnerText = (string)Encode(ms);
            }
            else
            {
                // Any other column is written as the string form of the proposed value.
                colnode.InnerText = e.ProposedValue.ToString();
            }
            m_haschanged = true;
            OnDataChanged();
        }

        /// <summary>
        /// Gets the content of a given context information id.
        /// </summary>
        public override ContentStream GetContent(int id)
        {
            string title = "";
            string desc="";
            string content="";
            if (m_contextnode == null)
            {
                throw new DataSourceException("no context information found");
            }
            // Entries are matched on the id attribute; with duplicate ids the first in document
            // order is used.
            XmlNode entry = m_contextnode.SelectSingleNode(
                string.Format("entry[@id='{0}']", id));
            if (entry == null)
            {
                throw new DataSourceException("no context information found for the specific id");
            }
            // Missing title, description or content elements read as empty strings, but the
            // datatype attribute must be present.
            XmlNode ttl = entry.SelectSingleNode("title");
            if (ttl != null)
            {
                title = ttl.InnerText;
            }
            XmlNode description = entry.SelectSingleNode("description");
            if (description != null)
            {
                desc=description.InnerText;
            }
            XmlNode cnt = entry.SelectSingleNode("content");
            if (cnt != null)
            {
                content = cnt.InnerText;
            }
            // An empty content element decodes to an empty MemoryStream.
            return new ContentStream(entry.Attributes["datatype"].Value,
                Decode(content), id, title, desc);
        }

        /// <summary>
        /// Gets all content entries referenced to a given
        /// stringid.
        /// </summary>
        public override List<ContentStream> GetReferencedContent(int stringid)
        {
            // This source keeps no references between strings and content, so a new empty list is
            // returned.
            return new List<ContentStream>();
        }

        /// <summary>
        /// Creates a default context information entry id.
        /// </summary>
        public override ContentStream CreateContent()
        {
            // Only reserves the next id; nothing is written until StoreContent is called with the
            // returned object. Ids reserved but never stored are not handed out again by this
            // instance.
            m_lastcid++;
            return new ContentStream("", Stream.Null, m_lastcid, "", "");
        }
        
        /// <summary>
        /// Stores a context information to the xml document.
        /// </summary>
        public override void StoreContent(ContentStream content)
        {
            bool newentry = false;
            if (m_contextnode == null)
            {
                throw new DataSourceException("no context information found");
            }
            // Encodes the stream before touching the XML, so a failure in Encode leaves the
            // document unchanged.
            object cnt = Encode(content.Stream);
            XmlNode cinfo = m_contextnode.SelectSingleNode(
                string.Format("entry[@id='{0}']", content.Id));
            if (cinfo == null)
            {
                newentry = true;
                // A new entry gets the layout that GetAllContent and GetContent read: id and
                // datatype attributes, then title, description and content elements.
                cinfo = m_contextnode.OwnerDocument.CreateElement("entry");
                cinfo.Attributes.Append(m_contextnode.OwnerDocument.CreateAttribute("id")).Value=content.Id.ToString();
                cinfo.Attributes.Append(m_contextnode.OwnerDocument.CreateAttribute("datatype")).Value = content.DataType;
                m_contextnode.AppendChild(cinfo);
                XmlNode ttl = m_contextnode.OwnerDocument.CreateElement("title");
                ttl.InnerText = content.Title;
                XmlNode desc = m_contextnode.OwnerDocument.CreateElement("description");
                desc.InnerText = content.Description;
                XmlNode cntnt = m_contextnode.OwnerDocument.CreateElement("content");
                cntnt.InnerText = (string)cnt;
                cinfo.AppendChild(ttl);
                cinfo.AppendChild(desc);
                cinfo.AppendChild(cntnt);
            }
            else
            {
                // An existing entry must already have a datatype attribute and title, description
                // and content elements; each is overwritten in place.
                cinfo.Attributes["datatype"].Value = content.DataType;
                XmlNode ttl = cinfo.SelectSingleNode("title");
                ttl.InnerText = content.Title;
                XmlNode desc = cinfo.SelectSingleNode("description");
                desc.InnerText = content.Description;
                XmlNode cntnt = cinfo.SelectSingleNode("content");
                cntnt.InnerText = (string)cnt;
            }
            m_haschanged = true;

            // if we have a cache, update / add the content
            // entry
            if (m_tblCache != null)
            {
                DataRow entry;
                if (newentry)
                {
                    // A new row stays detached until Rows.Add below, so HandleColumnChanged
                    // ignores these assignments and the XML just written is left alone.
                    entry = m_tblCache.NewRow();
                }
                else
                {
                    entry = null;
                    foreach (DataRow row in m_tblCache.Rows)
                    {
                        if ((int)row["id"] == content.Id)
                        {
                            entry = row;
                            break;
                        }
                    }
                    if (entry == null)
                    {
                        throw new DataSourceException("inconsistent table");
                    }

                    // The row is already in the table, so the flag keeps HandleColumnChanged from
                    // writing these values back into the XML; it is cleared after the last
                    // assignment.
                    _suspendcolumnchanged = true;

                }
                entry["id"] = content.Id;
                entry["datatype"] = content.DataType;
                entry["title"] = content.Title;
                entry["description"] = content.Description;
                // Only whether content exists is cached; an empty stream encodes to an empty
                // string and gives false.
                entry["_hascontent"] = ((string)cnt).Length != 0;
                if (newentry)
                {
                    m_tblCache.Rows.Add(entry);
                }
                else
                {
                    _suspendcolumnchanged = false;
                }
            }

            OnDataChanged();
        }

        /// <summary>
        /// Stores a group of physical files.
        /// </summary>
        public override void StoreFiles(ICollection<string> files)
        {
            // An empty collection returns before the node check, so it never throws and raises no
            // change.
            if (files.Count == 0)
            {
                return;
            }

            int ctr, fctr = 0;
            int oldlastcid;

            List<DataRow> entries=new List<DataRow>();
            List<XmlNode> newnodes=new List<XmlNode>();
            // Saved so that a cancelled import can give back the ids it reserved.
            oldlastcid = m_lastcid;

            if (m_contextnode == null)
            {
                throw new DataSourceException("no context information found");
            }

            try
            {
                ctr = files.Count;

                XmlNode entry;
                XmlNode title;
                XmlNode content;
                object encodedcontent;
                XmlNode description;
                FileStream fs;
                foreach (string filename in files)
                {
                    if (CancellationPending)
                    {
                        // Nothing has been appended yet at this point, so restoring the counter
                        // leaves the document and the cache as they were before the call.
                        m_lastcid = oldlastcid;
                        return; // abort mission
                    }
                    try
                    {
                        fs = new FileStream(filename, FileMode.Open, FileAccess.Read);
                        try
                        {
                            encodedcontent = Encode(fs);
                        }
                        finally
                        {
                            fs.Close();
                        }
                    }
                    catch (Exception)
                    {
                        // A file that cannot be opened or read is skipped before an id is taken,
                        // so the imported files get consecutive ids.
                        continue; // don't import broken files
                    }
                    m_lastcid++;
                    // Progress counts only files that were read, measured against the total; with
                    // four files of which one is unreadable, the reports are 25, 50 and 75.
                    ReportProgress(++fctr * 100 / ctr);
                    entry = m_contextnode.OwnerDocument.CreateElement("entry");
                    entry.Attributes.Append(m_contextnode.OwnerDocument.CreateAttribute("id")).Value = m_lastcid.ToString();
                    // The datatype is the extension without its dot: report.pdf gives pdf, and a
                    // name without an extension gives an empty string.
                    entry.Attributes.Append(m_contextnode.OwnerDocument.CreateAttribute("datatype")).Value = Path.GetExtension(filename).TrimStart(new char[] { '.' });
                    title = m_contextnode.OwnerDocument.CreateElement("title");
                    title.InnerText = Path.GetFileName(filename);
                    description = m_contextnode.OwnerDocument.CreateElement("description");
                    description.InnerText = "";
                    content = m_contextnode.OwnerDocument.CreateElement("content");
                    content.InnerText = (string)encodedcontent; 
                    entry.AppendChild(title);
                    entry.AppendChild(description);
                    entry.AppendChild(content);
                    // Nodes and rows are only collected here and added after the loop, so an
                    // exception, rethrown as DataSourceException, leaves the document and the
                    // cache without any of this call's entries.
                    newnodes.Add(entry);
                    if (m_tblCache != null)
                    {
                        // The row stays detached until it is added after the loop, so
                        // HandleColumnChanged ignores these assignments.
                        DataRow drow=m_tblCache.NewRow();
                        drow["id"]=m_lastcid;
                        drow["datatype"]=Path.GetExtension(filename).TrimStart(new char[] { '.' });
                        drow["title"]= Path.GetFileName(filename);
                        drow["description"]="";
                        drow["_hascontent"]= ((string)encodedcontent).Length != 0;
                        entries.Add(drow);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new DataSourceException("Could not write the context information", ex);
            }
            foreach (XmlNode n in newnodes)
            {
                m_contextnode.AppendChild(n);
            }
            if (m_tblCache != null)
            {
                foreach (DataRow drow in entries)
                {
                    m_tblCache.Rows.Add(drow);
                }
            }
            m_haschanged = true;
            OnDataChanged();
        }

        /// <summary>
        /// Not implemented.
        /// </summary>
        public override void SetContentReference(int stringid, int contentid)
        {
        }


        /// <summary>
        /// Not implemented.
        /// </summary>
        public override void RemoveContentReference(int stringid, int contentid)
        {
        }

        /// <summary>
        /// Gets a DataTable with a cache about all context information.
        /// </summary>
        /// <returns></returns>
        public override DataTable GetAllContent()
        {
            // The table is built once and the same instance is returned on later calls, so every
            // caller shares it and sees what the store and remove methods change.
            if (m_tblCache != null)
            {
                return m_tblCache;
            }

            if (m_contextnode == null)
            {
                throw new DataSourceException("no context information found");
            }

            // Only summary columns are kept; the content itself is not loaded, only whether it is
            // non-empty.
            m_tblCache = new DataTable();
            m_tblCache.Columns.Add("id",typeof(int));
            m_tblCache.Columns.Add("datatype", typeof(string));
            m_tblCache.Columns.Add("title", typeof(string));
            m_tblCache.Columns.Add("description", typeof(string));
            m_tblCache.Columns.Add("_hascontent", typeof(bool));
            DataRow entry;
            XmlNodeList nl = m_contextnode.SelectNodes("entry");
            foreach (XmlNode n in nl)
            {
                entry = m_tblCache.NewRow();
                entry["id"] = XmlConvert.ToInt32(n.Attributes["id"].Value);
                entry["datatype"] = n.Attributes["datatype"].Value;
                // Every entry must have a datatype attribute and title, description and content
                // elements here.
                entry["title"] = n.SelectSingleNode("title").InnerText;
                entry["description"] = n.SelectSingleNode("description").InnerText;
                entry["_hascontent"] = n.SelectSingleNode("content").InnerText.Length != 0;
                m_tblCache.Rows.Add(entry);
            }
            // Marks the loaded rows as unchanged, and the handler is attached only afterwards, so
            // filling the table writes nothing back to the XML.
            m_tblCache.AcceptChanges();
            m_tblCache.ColumnChanged+=new DataColumnChangeEventHandler(this.HandleColumnChanged);
            return m_tblCache;
        }

        /// <summary>
        /// Gets all context information as a typed list structure.
        /// </summary>
        public override List<ContentStream> GetAllContentAsList()
        {
            if (m_contextnode == null)
            {
                throw new DataSourceException("no context information found");
            }

            XmlNodeList nl = m_contextnode.SelectNodes("entry");
            List<ContentStream> cl = new List<ContentStream>();
            foreach (XmlNode n in nl)
            {
                // Each entry is fetched again by id through GetContent, so each content is decoded
                // into its own stream; a duplicated id returns the first matching entry both
                // times.
                cl.Add(GetContent(XmlConvert.ToInt32(n.Attributes["id"].Value)));
            }
            return cl;
        }


        /// <summary>
        /// Not implemented.
        /// </summary>
        public override Dictionary<int, List<int>> GetContentReferences()
        {
            // Returns a new empty map, as this source stores no string references.
            return new Dictionary<int, List<int>>();
        }

        /// <summary>
        /// Removes a context information entry from the xml document.
        /// </summary>
        /// <param name="cid">
        /// the context information id to remove.
        /// </param>
        public override void RemoveContent(int cid)
        {
            if (m_contextnode == null)
            {
                throw new DataSourceException("no context information found");
            }
            XmlNode cinfo = m_contextnode.SelectSingleNode(
                string.Format("entry[@id='{0}']", cid));
            if (cinfo == null)
            {
                throw new DataSourceException("invalid content id");
            }
            // The id counter is not lowered, so a removed id is not handed out again by this
            // instance.
            m_contextnode.RemoveChild(cinfo);
            if (m_tblCache != null)
            {
                foreach (DataRow dr in m_tblCache.Rows)
                {
                    if ((int)dr["id"] == cid)
                    {
                        // Breaking right after Remove ends the enumeration before the changed row
                        // collection is read again.
                        m_tblCache.Rows.Remove(dr);
                        break;
                    }
                }
            }
            m_haschanged = true;
            OnDataChanged();
        }

        /// <summary>
        /// Encodes a filestream into a base64 string.
        /// </summary>
        /// <returns>an object that can be stored as a xml element.</returns>
        public override object Encode(Stream data)
        {
            // Rewinds first so the whole stream is encoded whatever its position; the stream must
            // support seeking, and after the seek len equals Length.
            data.Seek(0, SeekOrigin.Begin);
            long len = data.Length - data.Position;
            if (len > int.MaxValue)
            {
                throw new ArgumentOutOfRangeException("data", "stream size exceeds limits");
            }
            if (len == 0)
            {
                // Empty data gives an empty string, which the cache reports as no content.
                return "";
            }
            byte[] buf = new byte[len];
            data.Read(buf, 0, (int)len);
            // Every 3 bytes become 4 base64 characters, and a line break is inserted after every
            // 76 output characters.
            return Convert.ToBase64String(buf, Base64FormattingOptions.InsertLineBreaks);
        }

        /// <summary>
        /// Decodes an base64 xml element content into a stream.
        /// </summary>
        /// <returns>A buffered memory filestream.</returns>
        public override Stream Decode(object data)
        {
            char[] chardata;
            // Accepts the string or char array form that Encode produces; any other type throws
            // ArgumentException.
            if (data.GetType()==typeof(char[]))
            {
                chardata=(char[])data;
            } else if (data.GetType()==typeof(string))
            {
                chardata=((string)data).ToCharArray();
            } else
            {
                throw new ArgumentException("cannot decode non-character data");
            }
            long len = chardata.LongLength;
            if (len > int.MaxValue)
            {
                throw new ArgumentOutOfRangeException("data", "data size exceeds limits");
            }
            if (len == 0)
            {
                // Empty input gives an empty stream without going through the base64 decoder.
                return new MemoryStream(new byte[] { });
            }
            // The base64 decoder skips white space, so the line breaks that Encode inserts are
            // accepted.
            return new MemoryStream(Convert.FromBase64CharArray(chardata, 0, chardata.Length));
        }
    }
}
