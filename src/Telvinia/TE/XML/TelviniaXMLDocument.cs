/*
 * Keeps one translation file as an XmlDocument whose dcctranslationfile root holds a translation
 * section with creator, languages and numbered string entries, a workflow section with task data,
 * server settings and users, and optional contextinfo, fonts, lengths, tmx and martif sections.
 * The constructor builds an empty file of this shape. The Load overloads decompress and parse a
 * saved file, then check its root and version before adopting it, and Save compresses the
 * serialized XML again. Properties read and write the XML through three cached nodes that
 * makeDocumentStructure or Load(XmlDocument) set together, building new dictionaries, lists and
 * entry wrappers on every read.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using Telvinia.TE.Components;
using System.IO;
using Telvinia.TE.Forms;
using Telvinia.IO.Stream;
using Telvinia.Globalization;
using TEMaster;
using System.Drawing;

namespace Telvinia.TE.XML
{

    /// <summary>
    /// Entries returned by the indexer, Translations, CreateTranslation and ImportEntry are built
    /// from nodes of the current m_doc, so after Load swaps the document they no longer belong to
    /// it.
    /// </summary>
    public class TelviniaXMLDocument : IWorker
    {
        /// <summary>
        /// the current xml document version
        /// </summary>
        private const string CURRENT_VERSION = "1";
        /// <summary>
        /// The whole file; Load(XmlDocument) replaces it and makeDocumentStructure rebuilds it, so
        /// the node fields below must always come from this same instance.
        /// </summary>
        private XmlDocument m_doc;
        /// <summary>
        /// The translation element, parent of creator, languages and every string entry; Cultures,
        /// SourceCulture, Creator, Version, Comment and the translation access methods work
        /// relative to it.
        /// </summary>
        private XmlNode m_node_translation;
        /// <summary>
        /// The dcctranslationfile root element; it holds the name, exportdate and version
        /// attributes and is the parent of the workflow, translation, contextinfo, fonts, lengths,
        /// tmx and martif children.
        /// </summary>
        private XmlNode m_node_dcctranslationfile;
        /// <summary>
        /// The workflow element with taskstate, tasktype and taskid plus any workflowserver,
        /// masterdb, translationdb and user children; Load creates it with defaults when a file has
        /// none.
        /// </summary>
        private XmlNode m_node_workflow;

        /// <summary>
        /// Starts from the empty structure, so properties that expect creator, languages, the
        /// workflow task nodes or the root attributes work without a Load call.
        /// </summary>
        public TelviniaXMLDocument()
        {
            m_doc = new XmlDocument();
            makeDocumentStructure();
        }


        #region properties
        /// <summary>
        /// whether comments are present
        /// </summary>
        public bool HasComment
        {
            get
            {
                // The paths are relative to the root, so a CommentEN or CommentDE element under
                // any string entry counts; the result is false only when no entry has either.
                return m_node_dcctranslationfile.SelectSingleNode("translation/string/CommentEN") != null || m_node_dcctranslationfile.SelectSingleNode("translation/string/CommentDE") != null;
            }
        }


        /// <summary>
        /// Text of an optional workflowserver element; the getter returns null when the element is
        /// missing and the setter creates it on first use.
        /// </summary>
        public string WorkflowServer
        {
            get
            {
                // check out existing information
                XmlNode workflowserverNode = m_node_workflow.SelectSingleNode("workflowserver");
                if (workflowserverNode == null)
                    return null;
                return workflowserverNode.InnerText;
            }
            set
            {
                // check out existing node
                XmlNode workflowserverNode = m_node_workflow.SelectSingleNode("workflowserver");

                // create new node if necessary
                if (workflowserverNode == null)
                {
                    workflowserverNode = m_doc.CreateElement("workflowserver");
                    m_node_workflow.AppendChild(workflowserverNode);
                }

                // set values
                workflowserverNode.InnerText = value;
            }
        }

        /// <summary>
        /// The masterdb element packs three values: the server attribute (this property), the port
        /// attribute (MasterPort) and the inner text (MasterDB). Whichever setter runs first
        /// creates the element with both attributes present but empty, so the others can then index
        /// them without further checks.
        /// </summary>
        public string MasterServer
        {
            get
            {
                // check out existing information
                XmlNode masterdbNode = m_node_workflow.SelectSingleNode("masterdb");
                if (masterdbNode == null)
                    return null;
                // Expects the server attribute to exist, which holds for elements created by these
                // setters.
                return masterdbNode.Attributes["server"].Value;
            }
            set
            {
                // check out existing node
                XmlNode masterdbNode = m_node_workflow.SelectSingleNode("masterdb");

                // create new node if necessary
                if (masterdbNode == null)
                {
                    // Both attributes are added up front so later getters and setters can address
                    // them by name directly.
                    masterdbNode = m_doc.CreateElement("masterdb");
                    masterdbNode.Attributes.Append(m_doc.CreateAttribute("server"));
                    masterdbNode.Attributes.Append(m_doc.CreateAttribute("port"));
                    m_node_workflow.AppendChild(masterdbNode);
                }

                // set values
                masterdbNode.Attributes["server"].Value = value;
            }
        }

        /// <summary>
        /// Returns -1 when there is no masterdb element. If the element was created by MasterServer
        /// or MasterDB, the port attribute is still empty and Convert.ToInt32 on an empty string
        /// throws FormatException, so the port should be set before it is read.
        /// </summary>
        public int MasterPort
        {
            get
            {
                // check out existing information
                XmlNode masterdbNode = m_node_workflow.SelectSingleNode("masterdb");
                if (masterdbNode == null)
                    return -1;
                return Convert.ToInt32(masterdbNode.Attributes["port"].Value);
            }
            set
            {
                // check out existing node
                XmlNode masterdbNode = m_node_workflow.SelectSingleNode("masterdb");

                // create new node if necessary
                if (masterdbNode == null)
                {
                    masterdbNode = m_doc.CreateElement("masterdb");
                    masterdbNode.Attributes.Append(m_doc.CreateAttribute("server"));
                    masterdbNode.Attributes.Append(m_doc.CreateAttribute("port"));
                    m_node_workflow.AppendChild(masterdbNode);
                }

                // set values
                masterdbNode.Attributes["port"].Value = value.ToString();
            }
        }


        /// <summary>
        /// The database name lives in the element text beside the server and port attributes;
        /// assigning InnerText replaces only the child text and leaves the attributes untouched.
        /// </summary>
        public string MasterDB
        {
            get
            {
                // check out existing information
                XmlNode masterdbNode = m_node_workflow.SelectSingleNode("masterdb");
                if (masterdbNode == null)
                    return null;
                return masterdbNode.InnerText;
            }
            set
            {
                // check out existing node
                XmlNode masterdbNode = m_node_workflow.SelectSingleNode("masterdb");

                // create new node if necessary
                if (masterdbNode == null)
                {
                    masterdbNode = m_doc.CreateElement("masterdb");
                    masterdbNode.Attributes.Append(m_doc.CreateAttribute("server"));
                    masterdbNode.Attributes.Append(m_doc.CreateAttribute("port"));
                    m_node_workflow.AppendChild(masterdbNode);
                }

                // set values
                masterdbNode.InnerText = value;
            }
        }
        /// <summary>
        /// Same layout as MasterServer but on the translationdb element: the server attribute here,
        /// the port in TranslationPort, the inner text in TranslationDB.
        /// </summary>
        public string TranslationServer
        {
            get
            {
                // check out existing information
                XmlNode translationdbNode = m_node_workflow.SelectSingleNode("translationdb");
                if (translationdbNode == null)
                    return null;
                return translationdbNode.Attributes["server"].Value;
            }
            set
            {
                // check out existing node
                XmlNode translationdbNode = m_node_workflow.SelectSingleNode("translationdb");

                // create new node if necessary
                if (translationdbNode == null)
                {
                    translationdbNode = m_doc.CreateElement("translationdb");
                    translationdbNode.Attributes.Append(m_doc.CreateAttribute("server"));
                    translationdbNode.Attributes.Append(m_doc.CreateAttribute("port"));
                    m_node_workflow.AppendChild(translationdbNode);
                }

                // set values
                translationdbNode.Attributes["server"].Value = value;
            }
        }

        /// <summary>
        /// Returns -1 when translationdb is missing; the same empty-port case as MasterPort applies
        /// when another setter created the element.
        /// </summary>
        public int TranslationPort
        {
            get
            {
                // check out existing information
                XmlNode translationdbNode = m_node_workflow.SelectSingleNode("translationdb");
                if (translationdbNode == null)
                    return -1;
                return Convert.ToInt32(translationdbNode.Attributes["port"].Value);
            }
            set
            {
                // check out existing node
                XmlNode translationdbNode = m_node_workflow.SelectSingleNode("translationdb");

                // create new node if necessary
                if (translationdbNode == null)
                {
                    translationdbNode = m_doc.CreateElement("translationdb");
                    translationdbNode.Attributes.Append(m_doc.CreateAttribute("server"));
                    translationdbNode.Attributes.Append(m_doc.CreateAttribute("port"));
                    m_node_workflow.AppendChild(translationdbNode);
                }

                // set values
                translationdbNode.Attributes["port"].Value = value.ToString();
            }
        }

        /// <summary>
        /// Inner text of translationdb; null when the element is missing, and setting it creates
        /// the element with empty server and port attributes.
        /// </summary>
        public string TranslationDB
        {
            get
            {
                // check out existing information
                XmlNode translationdbNode = m_node_workflow.SelectSingleNode("translationdb");
                if (translationdbNode == null)
                    return null;
                return translationdbNode.InnerText;
            }
            set
            {
                // check out existing node
                XmlNode translationdbNode = m_node_workflow.SelectSingleNode("translationdb");

                // create new node if necessary
                if (translationdbNode == null)
                {
                    translationdbNode = m_doc.CreateElement("translationdb");
                    translationdbNode.Attributes.Append(m_doc.CreateAttribute("server"));
                    translationdbNode.Attributes.Append(m_doc.CreateAttribute("port"));
                    m_node_workflow.AppendChild(translationdbNode);
                }

                // set values
                translationdbNode.InnerText = value;
            }
        }

        /// <summary>
        /// Builds a FontCalc per fonts/font element, keyed by its id attribute. Only elements whose
        /// type, compared case-insensitively, is csv produce a value; ttf and bdf entries are
        /// skipped by continue and other types fall through the switch without effect, so a ttf
        /// font written by the setter is not returned here.
        /// </summary>
        public Dictionary<string, FontCalc> FontInfo
        {
            get
            {
                Dictionary<string, FontCalc> retval = new Dictionary<string, FontCalc>();
                foreach (XmlNode xmlnode in m_node_dcctranslationfile.SelectNodes("fonts/font"))
                {

                    string id = xmlnode.Attributes["id"].Value;
                    switch (xmlnode.Attributes["type"].Value.ToLower())
                    {
                        case "ttf":
                            continue;
                        case "bdf":
                            continue;
                        case "csv":
                            Dictionary<char, Size> chrinfo = new Dictionary<char, Size>();
                            // The text holds one character per line as "code,width,height"; for
                            // example the line "65,7,12" adds char 65 with a Size of width 7 and
                            // height 12. Lines with fewer than three fields, such as the empty
                            // piece after the final newline, are ignored.
                            string[] linesofarray = xmlnode.InnerText.Split('\n');
                            foreach (string s in linesofarray)
                            {
                                string[] char_info = s.Split(',');
                                if (char_info.Length >= 3)
                                {

                                    int c;
                                    int w;
                                    int h;
                                    // A line is kept only if all three fields parse as int; when a
                                    // char code repeats, the first line wins and later ones are
                                    // dropped instead of throwing.
                                    if (int.TryParse(char_info[0], out c) && int.TryParse(char_info[1], out w) && int.TryParse(char_info[2], out h) && !chrinfo.ContainsKey((char)c))
                                        chrinfo.Add((char)c, new System.Drawing.Size(w, h));
                                }
                            }
                            FontCalcCSV calccsv = new FontCalcCSV(id, chrinfo);
                            // A second csv font with an id already in the dictionary makes
                            // Dictionary.Add throw ArgumentException.
                            retval.Add(id, calccsv);
                            break;
                    }
                }
                return retval;
            }
            // Replaces all fonts: the fonts element is created if missing, then RemoveAll drops
            // its children and attributes, so assigning null leaves an empty fonts element. Each
            // entry becomes a font element with id and type attributes.
            set
            {
                // check fonts node
                XmlNode fontnode = m_node_dcctranslationfile.SelectSingleNode("fonts");
                if (fontnode == null)
                {
                    fontnode = m_doc.CreateElement("fonts");
                    m_node_dcctranslationfile.AppendChild(fontnode);
                }
                fontnode.RemoveAll();
                if (value != null)
                {
                    foreach (KeyValuePair<string, FontCalc> fc in value)
                    {
                        XmlNode fcnode = fontnode.AppendChild(m_doc.CreateElement("font"));
                        fcnode.Attributes.Append(m_doc.CreateAttribute("id")).Value = fc.Key;
                        if (fc.Value is FontCalcCSV)
                        {
                            fcnode.Attributes.Append(m_doc.CreateAttribute("type")).Value = "csv";
                            StringBuilder sb = new StringBuilder();
                            foreach (KeyValuePair<char, Size> s in ((FontCalcCSV)fc.Value).Chars)
                            {
                                // Writes the format the getter parses, one "code,width,height"
                                // line per char ending in a newline, so csv fonts survive a set
                                // followed by a get.
                                sb.Append(string.Format("{0},{1},{2}\n", (int)(s.Key), s.Value.Width, s.Value.Height));
                            }
                            fcnode.InnerText = sb.ToString();
                        }
                        else if (fc.Value is FontCalcTTF)
                        {
                            fcnode.Attributes.Append(m_doc.CreateAttribute("type")).Value = "ttf";
                            // A ttf font is stored as "family,size" text, which the getter skips;
                            // FontCalc values of any other type get a font element carrying only
                            // its id.
                            fcnode.InnerText = string.Format("{0},{1}", ((FontCalcTTF)fc.Value).Font.FontFamily.Name, ((FontCalcTTF)fc.Value).Font.Size);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds one LengthInfo per lengths/len element, keyed by id. The font attribute is
        /// resolved through FontInfo, so it can only link to csv fonts; an unknown or non-csv font
        /// id leaves Font unset. Children width, height, lines and chars set the matching limit
        /// when their text parses as int; other children and unparseable text are ignored. A
        /// duplicate len id makes Add throw.
        /// </summary>
        public Dictionary<string, LengthInfo> LenghtInfo
        {
            get
            {
                Dictionary<string, FontCalc> fci = FontInfo;
                Dictionary<string, LengthInfo> retval = new Dictionary<string, LengthInfo>();
                foreach (XmlNode xmlnode in m_node_dcctranslationfile.SelectNodes("lengths/len"))
                {
                    string id = xmlnode.Attributes["id"].Value;
                    LengthInfo li = new LengthInfo();
                    li.ID = id;
                    retval.Add(id, li);
                    if (xmlnode.Attributes["font"] != null)
                    {
                        if (fci.ContainsKey(xmlnode.Attributes["font"].Value))
                            li.Font = fci[xmlnode.Attributes["font"].Value];
                    }
                    foreach (XmlNode child in xmlnode.ChildNodes)
                    {
                        switch (child.Name)
                        {
                            case "width":
                                int w = 0;
                                if (!int.TryParse(child.InnerText, out w))
                                    continue;
                                li.MaxWidth = w;
                                break;
                            case "height":
                                int h = 0;
                                if (!int.TryParse(child.InnerText, out h))
                                    continue;
                                li.MaxHeight = h;
                                break;
                            case "lines":
                                int l = 0;
                                if (!int.TryParse(child.InnerText, out l))
                                    continue;
                                li.MaxLines = l;
                                break;
                            case "chars":
                                int ch = 0;
                                if (int.TryParse(child.InnerText, out ch))
                                    li.MaxChars = ch;
                                break;
                        }
                    }
                }
                return retval;
            }
            // Rebuilds the lengths element from scratch like the FontInfo setter. Only limits
            // above zero are written, so a limit of 0 or below is dropped and reads back as
            // whatever LengthInfo starts with. A font is stored by its ID, and the getter links it
            // again only if FontInfo holds a csv font with that id.
            set
            {
                XmlNode lengthnode = m_node_dcctranslationfile.SelectSingleNode("lengths");
                if (lengthnode == null)
                {
                    lengthnode = m_doc.CreateElement("lengths");
                    m_node_dcctranslationfile.AppendChild(lengthnode);
                }
                lengthnode.RemoveAll();
                if (value != null)
                {
                    foreach (KeyValuePair<string, LengthInfo> li in value)
                    {
                        XmlNode linode = lengthnode.AppendChild(m_doc.CreateElement("len"));
                        linode.Attributes.Append(m_doc.CreateAttribute("id")).Value = li.Key;
                        if (li.Value.Font != null)
                            linode.Attributes.Append(m_doc.CreateAttribute("font")).Value = li.Value.Font.ID;
                        if (li.Value.MaxWidth > 0)
                            linode.AppendChild(m_doc.CreateElement("width")).InnerText = li.Value.MaxWidth.ToString();
                        if (li.Value.MaxHeight > 0)
                            linode.AppendChild(m_doc.CreateElement("height")).InnerText = li.Value.MaxHeight.ToString();
                        if (li.Value.MaxChars > 0)
                            linode.AppendChild(m_doc.CreateElement("chars")).InnerText = li.Value.MaxChars.ToString();
                        if (li.Value.MaxLines > 0)
                            linode.AppendChild(m_doc.CreateElement("lines")).InnerText = li.Value.MaxLines.ToString();
                    }
                }
            }
        }

        /// <summary>
        /// Returns null unless the root has a tmx child; otherwise a new TMXDocument is loaded from
        /// the whole XmlDocument on every read, so each call gives a separate object.
        /// </summary>
        public TMXDocument TranslationMemory
        {
            get
            {
                if (ContainsTranslationMemory)
                {
                    TMXDocument doc = new TMXDocument();
                    doc.Load(m_doc);
                    return doc;
                }
                return null;
            }
        }
        /// <summary>
        /// The first martif child of the root as a live node of this document, or null when
        /// ContainsTerminology is false.
        /// </summary>
        public XmlNode Terminology
        {
            get
            {
                return m_node_dcctranslationfile.SelectSingleNode("martif");
            }
        }

        /// <summary>
        /// Reads every user element under workflow into a User keyed by name. The name and all
        /// eight permission attributes must be present; their text goes through ConvertToBoolean,
        /// so "True" or "False" in any case map to true or false and anything else, such as the
        /// "null" written for an unset flag, maps to null. A repeated name makes Add throw; AddUser
        /// itself never writes duplicates.
        /// </summary>
        public Dictionary<string, User> Users
        {
            get
            {
                Dictionary<string, User> retval = new Dictionary<string, User>();
                foreach (XmlNode userNode in m_node_workflow.SelectNodes("user"))
                {
                    User user = new User();
                    user.UserName = userNode.Attributes["name"].Value;
                    user.TransR = ConvertToBoolean(userNode.Attributes["TransR"].Value);
                    user.TransW = ConvertToBoolean(userNode.Attributes["TransW"].Value);
                    user.TermR = ConvertToBoolean(userNode.Attributes["TermR"].Value);
                    user.TermW = ConvertToBoolean(userNode.Attributes["TermW"].Value);
                    user.TmR = ConvertToBoolean(userNode.Attributes["TMR"].Value);
                    user.TmW = ConvertToBoolean(userNode.Attributes["TMW"].Value);
                    user.StateR = ConvertToBoolean(userNode.Attributes["StateR"].Value);
                    user.StateW = ConvertToBoolean(userNode.Attributes["StateW"].Value);
                    retval.Add(userNode.Attributes["name"].Value, user);
                }
                return retval;
            }
        }
        /// <summary>
        /// Maps each user name to its stored password attribute, which AddUser and SetUser fill
        /// with the result of StringOps.CalculateMD5 rather than the given text.
        /// </summary>
        public Dictionary<string, string> UserPasswords
        {
            get
            {
                Dictionary<string, string> retval = new Dictionary<string, string>();
                foreach (XmlNode userNode in m_node_workflow.SelectNodes("user"))
                {
                    retval.Add(userNode.Attributes["name"].Value, userNode.Attributes["password"].Value);
                }
                return retval;
            }
        }
        /// <summary>
        /// Appends a user element unless FindUserNode already finds the name, in which case the
        /// call is ignored and the existing permissions stay. The password passes through
        /// StringOps.CalculateMD5 before it is stored, and each nullable flag is written with
        /// ConvertFromBoolean, so true becomes "True" and null becomes "null".
        /// </summary>
        public void AddUser(string username, string password, bool? transr, bool? transw, bool? termr, bool? termw, bool? tmr, bool? tmw, bool? stater, bool? statew)
        {
            XmlNode userNode = FindUserNode(username);
            if (userNode != null)     // user exists, exit
                return;
            userNode = m_doc.CreateElement("user");
            userNode.Attributes.Append(m_doc.CreateAttribute("name")).Value = username;
            userNode.Attributes.Append(m_doc.CreateAttribute("password")).Value = StringOps.CalculateMD5(password);
            userNode.Attributes.Append(m_doc.CreateAttribute("TransR")).Value = ConvertFromBoolean(transr);
            userNode.Attributes.Append(m_doc.CreateAttribute("TransW")).Value = ConvertFromBoolean(transw);
            userNode.Attributes.Append(m_doc.CreateAttribute("TermR")).Value = ConvertFromBoolean(termr);
            userNode.Attributes.Append(m_doc.CreateAttribute("TermW")).Value = ConvertFromBoolean(termw);
            userNode.Attributes.Append(m_doc.CreateAttribute("TMR")).Value = ConvertFromBoolean(tmr);
            userNode.Attributes.Append(m_doc.CreateAttribute("TMW")).Value = ConvertFromBoolean(tmw);
            userNode.Attributes.Append(m_doc.CreateAttribute("StateR")).Value = ConvertFromBoolean(stater);
            userNode.Attributes.Append(m_doc.CreateAttribute("StateW")).Value = ConvertFromBoolean(statew);
            m_node_workflow.AppendChild(userNode);
        }
        /// <summary>
        /// Overwrites every attribute of an existing user, password included, so callers must pass
        /// all values again, not only the changed ones; an unknown name is ignored. Expects the
        /// node to carry all nine attributes, as AddUser creates them.
        /// </summary>
        public void SetUser(string username, string password, bool? transr, bool? transw, bool? termr, bool? termw, bool? tmr, bool? tmw, bool? stater, bool? statew)
        {
            XmlNode userNode = FindUserNode(username);
            if (userNode == null)
                return;

            userNode.Attributes["name"].Value = username;
            userNode.Attributes["password"].Value = StringOps.CalculateMD5(password);
            userNode.Attributes["TransR"].Value = ConvertFromBoolean(transr);
            userNode.Attributes["TransW"].Value = ConvertFromBoolean(transw);
            userNode.Attributes["TermR"].Value = ConvertFromBoolean(termr);
            userNode.Attributes["TermW"].Value = ConvertFromBoolean(termw);
            userNode.Attributes["TMR"].Value = ConvertFromBoolean(tmr);
            userNode.Attributes["TMW"].Value = ConvertFromBoolean(tmw);
            userNode.Attributes["StateR"].Value = ConvertFromBoolean(stater);
            userNode.Attributes["StateW"].Value = ConvertFromBoolean(statew);

        }

        /// <summary>
        /// Returns the user node with the given name, null if not found
        /// </summary>
        private XmlNode FindUserNode(string username)
        {
            // A null name is searched as the empty string, and user elements lacking a name
            // attribute are skipped rather than causing an error.
            string name = username ?? "";
            foreach (XmlNode node in m_node_workflow.SelectNodes("user"))
            {
                XmlAttribute nameAttribute = node.Attributes["name"];
                if (nameAttribute != null && nameAttribute.Value == name)
                    return node;
            }
            return null;
        }

        /// <summary>
        /// Inverse of ConvertToBoolean: bool.ToString gives "True" or "False", and a missing value
        /// is stored as the text "null" so the attribute always exists.
        /// </summary>
        private string ConvertFromBoolean(bool? b)
        {
            if (!b.HasValue)
                return "null";
            return b.ToString();
        }
        /// <summary>
        /// Case-insensitive, so both "True" from ConvertFromBoolean and a hand-written "true" are
        /// read; every other value, "null" included, yields null.
        /// </summary>
        private bool? ConvertToBoolean(string b)
        {
            if (b.ToLowerInvariant() == "true")
                return true;
            if (b.ToLowerInvariant() == "false")
                return false;
            return null;
        }
        /// <summary>
        /// The name attribute of the root; a new document starts with "", and a loaded file is
        /// expected to carry the attribute.
        /// </summary>
        public string Name
        {
            get
            {
                return m_node_dcctranslationfile.Attributes["name"].Value;
            }
            set
            {
                m_node_dcctranslationfile.Attributes["name"].Value = value;
            }
        }

        /// <summary>
        /// Exposes the live XmlDocument; edits to it change what Save writes, and Load replaces the
        /// instance returned here.
        /// </summary>
        public XmlDocument Document
        {
            get
            {
                return m_doc;
            }
        }
        public XmlNode TranslationRoot
        {
            get
            {
                return m_node_dcctranslationfile;
            }
        }
        /// <summary>
        /// One Cul per languages/lang element, parsed from its id attribute by CulFac.FromIETF. The
        /// setter clears languages and writes one lang per culture using Cul.Name. Existing string
        /// entries are not touched; AddTranslation reads this list when it creates an entry, so
        /// cultures should be set before entries are created.
        /// </summary>
        public List<Cul> Cultures
        {
            get
            {
                List<Cul> cultures = new List<Cul>();
                foreach (XmlNode node in m_node_translation.SelectNodes("languages/lang"))
                {
                    cultures.Add(CulFac.FromIETF(node.Attributes["id"].Value, false));
                }
                return cultures;
            }
            set
            {
                // Expects the languages element, which makeDocumentStructure creates and Load does
                // not add.
                XmlNode languages = m_node_translation.SelectSingleNode("languages");
                languages.RemoveAll();
                foreach (Cul c in value)
                {
                    XmlElement cn = m_doc.CreateElement("lang");
                    cn.Attributes.Append(m_doc.CreateAttribute("id")).Value = c.Name;
                    languages.AppendChild(cn);
                }
            }
        }

        /// <summary>
        /// Stored as the sourcelang attribute of creator; a new document holds "" here until a
        /// culture is set.
        /// </summary>
        public Cul SourceCulture
        {
            get
            {
                return CulFac.FromIETF(m_node_translation.SelectSingleNode("creator").Attributes["sourcelang"].Value, false);
            }
            set
            {
                m_node_translation.SelectSingleNode("creator").Attributes["sourcelang"].Value = value.Name;
            }
        }

        /// <summary>
        /// The id attribute of creator, which makeDocumentStructure fills with the editor
        /// identifier.
        /// </summary>
        public string Creator
        {
            get
            {
                return m_node_translation.SelectSingleNode("creator").Attributes["id"].Value;
            }
            set
            {
                m_node_translation.SelectSingleNode("creator").Attributes["id"].Value = value;
            }
        }

        /// <summary>
        /// The version attribute of creator, separate from the root version attribute that Load
        /// checks against CURRENT_VERSION.
        /// </summary>
        public string Version
        {
            get
            {
                return m_node_translation.SelectSingleNode("creator").Attributes["version"].Value;
            }
            set
            {
                m_node_translation.SelectSingleNode("creator").Attributes["version"].Value = value;
            }
        }

        /// <summary>
        /// Text of a comment element under translation; makeDocumentStructure creates no such
        /// element, so it must already exist in the file before this property is used.
        /// </summary>
        public string Comment
        {
            get
            {
                return m_node_translation.SelectSingleNode("comment").InnerText;
            }
            set
            {
                m_node_translation.SelectSingleNode("comment").InnerText = value;
            }
        }

        /// <summary>
        /// Stored as the enum member name; Enum.Parse throws if the text is not a TaskState name.
        /// New documents and files loaded without workflow start with NotFinished.
        /// </summary>
        public TaskState TaskState
        {
            get
            {
                return (TaskState)Enum.Parse(typeof(TaskState), m_node_workflow.SelectSingleNode("taskstate").InnerText);
            }
            set
            {
                m_node_workflow.SelectSingleNode("taskstate").InnerText = value.ToString();
            }
        }

        /// <summary>
        /// Written with DateTime.ToString and read with DateTime.Parse, both using the current
        /// culture, so the text round-trips only under the same culture settings. A new document
        /// holds "" and DateTime.Parse throws on it until a date is set.
        /// </summary>
        public DateTime ExportDate
        {
            get
            {
                return DateTime.Parse(m_node_dcctranslationfile.Attributes["exportdate"].Value);
            }
            set
            {
                m_node_dcctranslationfile.Attributes["exportdate"].Value = value.ToString();
            }
        }
        /// <summary>
        /// Invalid text gives Guid.Empty instead of throwing; the "-1" placed by
        /// makeDocumentStructure and Load is not a Guid, so TaskId reads as Guid.Empty until a
        /// value is set.
        /// </summary>
        public Guid TaskId
        {
            get
            {
                Guid id;
                return Guid.TryParse(m_node_workflow.SelectSingleNode("taskid").InnerText, out id) ? id : Guid.Empty;
            }
            set
            {
                m_node_workflow.SelectSingleNode("taskid").InnerText = value.ToString();
            }
        }
        /// <summary>
        /// Stored as the enum member name; defaults to Project in new documents and in loaded files
        /// that lack workflow.
        /// </summary>
        public TaskType TaskType
        {
            get
            {
                return (TaskType)Enum.Parse(typeof(TaskType), m_node_workflow.SelectSingleNode("tasktype").InnerText);
            }
            set
            {
                m_node_workflow.SelectSingleNode("tasktype").InnerText = value.ToString();
            }
        }

        #endregion





        #region translation access
        /// <summary>
        /// shows the <see cref="TelviniaXMLEntry"/> at the <paramref name="id"/> position. Null if not found
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public TelviniaXMLEntry this[int id]
        {
            get
            {
                // The id goes into an XPath predicate, so id 5 gives string[@id='5'], matched
                // against the attribute text. Each call wraps the node in a new TelviniaXMLEntry,
                // and with two entries of the same id the first in document order is found.
                XmlNode te_node = m_node_translation.SelectSingleNode(string.Format("string[@id='{0}']", id));
                if (te_node == null)
                    return null;
                return new TelviniaXMLEntry(m_doc, te_node);
            }
        }

        /// <summary>
        /// Returns a list of <see cref="TelviniaXMLEntry"/>
        /// </summary>
        public List<TelviniaXMLEntry> Translations
        {
            get
            {
                List<TelviniaXMLEntry> retlist = new List<TelviniaXMLEntry>();
                // Entries come back in document order, which is creation or import order, not
                // sorted by id.
                foreach (XmlNode node in m_node_translation.SelectNodes("string"))
                {
                    TelviniaXMLEntry entry = new TelviniaXMLEntry(m_doc, node);
                    retlist.Add(entry);
                }
                return retlist;
            }
        }
        #endregion

        #region other file based translation files containment
        /// <summary>
        /// test if we have a translation memory loaded
        /// </summary>
        public bool ContainsTranslationMemory
        {
            get
            {
                // Only a tmx element directly under the root counts, which is where
                // ImportTranslationMemory places imported memories.
                return (m_node_dcctranslationfile.SelectSingleNode("tmx") != null);
            }
        }

        /// <summary>
        /// test if we have a terminology loaded
        /// </summary>
        public bool ContainsTerminology
        {
            get
            {
                // Only a martif element directly under the root counts, which is where
                // ImportTerminology appends it.
                return (m_node_dcctranslationfile.SelectSingleNode("martif") != null);
            }
        }

        #endregion
        /// <summary>
        /// Save this telvinia translation file to disc.
        /// </summary>
        /// <param name="filename"></param>
        public void Save(string filename)
        {
            // FileMode.Create overwrites an existing file. The XML is first serialized in full to
            // memory and then handed to WriteCompressedData in one block.
            using (CompressedFileStream stream = new CompressedFileStream(filename, FileMode.Create))
            {
                System.IO.MemoryStream imstream = new System.IO.MemoryStream();
                m_doc.Save(imstream);
                stream.WriteCompressedData(imstream.ToArray());
            }
        }
        /// <summary>
        /// Same serialization as Save(string), but compresses into a CompressedMemoryStream and
        /// copies it to the given stream at its current position. Only Length bytes of GetBuffer
        /// are written because the buffer can be longer than the data. The caller's stream is
        /// flushed but stays open.
        /// </summary>
        public void Save(System.IO.FileStream stream)
        {
            CompressedMemoryStream outStream = new CompressedMemoryStream();
            System.IO.MemoryStream imstream = new System.IO.MemoryStream();
            m_doc.Save(imstream);
            outStream.WriteCompressedData(imstream.ToArray());
            stream.Write(outStream.GetBuffer(), 0, (int)outStream.Length);
            stream.Flush();
        }

        /// <summary>
        /// Load a telvinia translation file from disc.
        /// </summary>
        /// <param name="filename"></param>
        public void Load(string filename)
        {
            // Parses into a new XmlDocument first, so the current document is kept if
            // decompression or XML parsing fails; Load(XmlDocument) then checks the structure.
            XmlDocument doc = new XmlDocument();
            using (CompressedFileStream stream = new CompressedFileStream(filename, FileMode.Open))
            {
                doc.Load(new MemoryStream(stream.GetUncompressedData()));
            }
            Load(doc);
        }

        public void Load(System.IO.FileStream stream)
        {
            XmlDocument doc = new XmlDocument();
            // Mirrors Save(FileStream): the data is decompressed from the given stream and parsed
            // before Load(XmlDocument) checks the structure.
            CompressedMemoryStream inStream = new CompressedMemoryStream(stream);
            doc.Load(new MemoryStream(inStream.GetUncompressedData()));
            inStream.Close();
            Load(doc);
        }


        /// <summary>
        /// Adopts doc and resets the cached nodes from it. The root must be dcctranslationfile with
        /// version equal to CURRENT_VERSION and must contain translation, otherwise
        /// DataSourceException is thrown. A missing workflow element is added with the same
        /// defaults as a new document and a missing contextinfo element is appended, so files
        /// lacking these sections gain them in memory and in the next Save.
        /// </summary>
        public void Load(XmlDocument doc)
        {
            m_doc = doc;

            m_node_dcctranslationfile = m_doc.SelectSingleNode("/dcctranslationfile");
            if (m_node_dcctranslationfile == null)
                throw new DataSourceException("TelviniaXMLDocument: wrong format");
            // A root without a version attribute and one with a different value both raise the
            // same wrong version error.
            if (m_node_dcctranslationfile.Attributes["version"] == null)
                throw new DataSourceException("TelviniaXMLDocument: wrong version");
            if (m_node_dcctranslationfile.Attributes["version"].Value != CURRENT_VERSION)
                throw new DataSourceException("TelviniaXMLDocument: wrong version");
            m_node_translation = m_node_dcctranslationfile.SelectSingleNode("translation");
            if (m_node_translation == null)
                throw new DataSourceException("TelviniaXMLDocument: wrong format");
            m_node_workflow = m_node_dcctranslationfile.SelectSingleNode("workflow");
            if (m_node_workflow == null)
            {
                m_node_workflow=m_doc.CreateElement("workflow");
                m_node_dcctranslationfile.AppendChild(m_node_workflow);
                m_node_workflow.AppendChild(m_doc.CreateElement("taskstate")).InnerText = TaskState.NotFinished.ToString();
                m_node_workflow.AppendChild(m_doc.CreateElement("tasktype")).InnerText = TaskType.Project.ToString();
                m_node_workflow.AppendChild(m_doc.CreateElement("taskid")).InnerText = "-1";
            }

            XmlNode contextNode = m_node_dcctranslationfile.SelectSingleNode("contextinfo");
            if (contextNode == null)
            {
                m_node_dcctranslationfile.AppendChild(m_doc.CreateElement("contextinfo"));
            }
        }
        /// <summary>
        /// Deletes <paramref name="entry"/> from the translation entries
        /// </summary>
        /// <param name="entry"></param>
        public void DeleteTranslation(TelviniaXMLEntry entry)
        {
            // Finds the entry by its Id, not by node identity, so the first string element in this
            // document with that id is removed, even when the entry came from another document. A
            // missing id is ignored.
            XmlNode te_node = m_node_translation.SelectSingleNode(string.Format("string[@id='{0}']", entry.Id));
            if (te_node != null && te_node.ParentNode != null)
                te_node.ParentNode.RemoveChild(te_node);
        }

        /// <summary>
        /// Creates a new empty translation entry
        /// </summary>
        /// <returns>the newly created entry</returns>
        public TelviniaXMLEntry CreateTranslation()
        {
            // Picks one more than the highest id present; starting at -1 makes an empty document
            // begin with id 0. For ids 0, 3 and 7 the new entry gets 8, so gaps are never
            // refilled.
            int id = -1;
            // determine current ids
            List<int> ids = GetTranslationIds();
            foreach (int foundid in ids)
            {
                if (foundid > id)
                    id = foundid;
            }
            XmlNode node = AddTranslation(id + 1);
            return new TelviniaXMLEntry(m_doc, node);
        }

        /// <summary>
        /// Creates a new empty translation entry at the given <paramref name="id"/>
        /// </summary>
        /// <returns>the newly created entry; throws if the id already exists</returns>
        public TelviniaXMLEntry CreateTranslation(int id)
        {
            // AddTranslation returns null when the id is taken, which is turned into an
            // ArgumentException here.
            XmlNode node = AddTranslation(id);
            if (node == null)
                throw new ArgumentException("TBXDocument: CreateTermEntry: Id " + id.ToString() + " already exists.");
            return new TelviniaXMLEntry(m_doc, node);

        }

        /// <summary>
        /// Adds a new empty translation entry at the given <paramref name="id"/>
        /// </summary>
        /// <returns>null if not successful</returns>
        private XmlNode AddTranslation(int id)
        {
            // Returns null for an id already in use so that each CreateTranslation overload can
            // decide how to react.
            XmlNode te_node = m_node_translation.SelectSingleNode(string.Format("string[@id='{0}']", id));
            if (te_node != null)
                return null;

            // New entries get contenttype unchecked_normal and an empty sourcefile, then one empty
            // text element per language in Cultures, each marked NotEdited and changed by
            // "unknown" at DateTime.MinValue in the sortable "s" pattern with the invariant
            // culture. Languages added to Cultures later get no text element in entries made
            // before.
            XmlElement transEntry = m_doc.CreateElement("string");
            transEntry.Attributes.Append(m_doc.CreateAttribute("id")).Value = id.ToString();
            transEntry.Attributes.Append(m_doc.CreateAttribute("contenttype")).Value = TEContentTypes.unchecked_normal.ToString();
            transEntry.AppendChild(m_doc.CreateElement("sourcefile")).InnerText = "";
            m_node_translation.AppendChild(transEntry);
            foreach (Cul c in Cultures)
            {
                XmlElement textelement = m_doc.CreateElement("text");
                textelement.Attributes.Append(m_doc.CreateAttribute("lang")).Value = c.Name;
                textelement.Attributes.Append(m_doc.CreateAttribute("editstate")).Value = EditState.NotEdited.ToString();
                textelement.Attributes.Append(m_doc.CreateAttribute("changeuser")).Value = "unknown";
                textelement.Attributes.Append(m_doc.CreateAttribute("changedate")).Value = ExtDateTime.ToString(DateTime.MinValue, "s", Cul.InvariantCulture);
                textelement.InnerText = "";
                transEntry.AppendChild(textelement);
            }
            return transEntry;
        }


        /// <summary>
        /// Returns all ids of the translations in here
        /// </summary>
        /// <returns></returns>
        private List<int> GetTranslationIds()
        {
            List<int> retlist = new List<int>();
            foreach (XmlNode node in m_node_translation.SelectNodes("string"))
            {
                // Every string element needs an id attribute holding an integer; int.Parse throws
                // otherwise, which also stops CreateTranslation().
                retlist.Add(int.Parse(node.Attributes["id"].Value));
            }
            return retlist;
        }

        #region doc setup
        /// <summary>
        /// Creates the empty structure of a new translation file
        /// </summary>
        private void makeDocumentStructure()
        {
            // Builds, in order, the XML declaration, a translation doctype and the
            // dcctranslationfile root with empty name and exportdate and the current version. The
            // root then gets workflow with default task nodes, translation and contextinfo, and
            // creator and languages go inside translation. This is the shape Load(XmlDocument)
            // accepts.
            m_doc = new XmlDocument();
            XmlDeclaration decl = m_doc.CreateXmlDeclaration("1.0", "UTF-8", null);
            m_doc.AppendChild(decl);
            XmlDocumentType doctype = m_doc.CreateDocumentType("translation", null, null, null);
            m_doc.AppendChild(doctype);
            m_node_dcctranslationfile = m_doc.CreateElement("dcctranslationfile");
            m_node_dcctranslationfile.Attributes.Append(m_doc.CreateAttribute("name")).Value = "";
            m_node_dcctranslationfile.Attributes.Append(m_doc.CreateAttribute("exportdate")).Value = "";
            m_node_dcctranslationfile.Attributes.Append(m_doc.CreateAttribute("version")).Value = CURRENT_VERSION;
            m_doc.AppendChild(m_node_dcctranslationfile);

            m_node_workflow = m_doc.CreateElement("workflow");
            m_node_dcctranslationfile.AppendChild(m_node_workflow);
            m_node_workflow.AppendChild(m_doc.CreateElement("taskstate")).InnerText = TaskState.NotFinished.ToString();
            m_node_workflow.AppendChild(m_doc.CreateElement("tasktype")).InnerText = TaskType.Project.ToString();
            // The "-1" task id is not a Guid, so TaskId reads Guid.Empty for a new document.
            m_node_workflow.AppendChild(m_doc.CreateElement("taskid")).InnerText = "-1";

            m_node_translation = m_doc.CreateElement("translation");
            m_node_dcctranslationfile.AppendChild(m_node_translation);
            m_node_dcctranslationfile.AppendChild(m_doc.CreateElement("contextinfo"));
            XmlElement outelem = m_doc.CreateElement("creator");
            outelem.Attributes.Append(m_doc.CreateAttribute("id")).Value = "TELVINIA Translation Editor 3";
            outelem.Attributes.Append(m_doc.CreateAttribute("version")).Value = "3.3";
            outelem.Attributes.Append(m_doc.CreateAttribute("sourcelang")).Value = "";
            m_node_translation.AppendChild(outelem);
            m_node_translation.AppendChild(m_doc.CreateElement("languages"));
        }
        #endregion


        #region import

        /// <summary>
        /// Imports a tmx document
        /// </summary>
        /// <param name="tmxdoc"></param>
        /// <param name="removetms"></param>
        public void ImportTranslationMemory(TMXDocument tmxdoc, bool removetms)
        {

            // With removetms every existing tmx child of the root is removed first; without it the
            // new memory is added beside the old ones.
            if (removetms)
            {
                foreach (XmlNode tmxnode in m_node_dcctranslationfile.SelectNodes("tmx"))
                {
                    m_node_dcctranslationfile.RemoveChild(tmxnode);
                }
            }
            // ImportNode makes a deep copy owned by this document, so the given TMXDocument keeps
            // its own nodes; the copy is appended directly under the root.
            XmlNode newnode = m_doc.ImportNode(tmxdoc.TMXRoot, true);
            m_node_dcctranslationfile.AppendChild(newnode);
        }
        /// <summary>
        /// Same pattern for terminology: optional removal of existing martif children, then a deep
        /// copy of the given node appended under the root. Terminology and ContainsTerminology look
        /// for martif there, so the node passed must be a martif element to be found by them.
        /// </summary>
        public void ImportTerminology(XmlNode node, bool removeterms)
        {

            if (removeterms)
            {
                foreach (XmlNode termnode in m_node_dcctranslationfile.SelectNodes("martif"))
                {
                    m_node_dcctranslationfile.RemoveChild(termnode);
                }
            }
            XmlNode newnode = m_doc.ImportNode(node, true);
            m_node_dcctranslationfile.AppendChild(newnode);
        }
        /// <summary>
        /// Imports the entry into this translation document
        /// </summary>
        /// <param name="entry"></param>
        /// <returns></returns>
        public TelviniaXMLEntry ImportEntry(TelviniaXMLEntry entry)
        {
            // Deep-copies the entry's node into the translation element and returns a wrapper over
            // the copy. The id and the text languages are kept as they are and not checked, so the
            // caller keeps ids unique; otherwise the indexer and DeleteTranslation act on the
            // first entry with that id.
            XmlNode newnode = m_doc.ImportNode(entry.XmlNode, true);
            m_node_translation.AppendChild(newnode);
            return new TelviniaXMLEntry(m_doc, newnode);
        }

        #endregion
        /// <summary>
        /// creates a full deep copy of this translation
        /// </summary>
        /// <returns></returns>
        public TelviniaXMLDocument Copy()
        {
            // Round-trips the XML through its text: OuterXml is parsed into a new XmlDocument, so
            // the copy shares no nodes with this one. Load validates the copy like a file, so the
            // same root, version and translation rules apply, and the structure the constructor
            // built is replaced.
            TelviniaXMLDocument documentcopy = new TelviniaXMLDocument();

            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(m_doc.OuterXml);
            documentcopy.Load(xmldoc);
            return documentcopy;
        }
    }
}
