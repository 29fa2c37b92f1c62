using System;
using System.Collections.Generic;
using System.IO;

namespace Telvinia.TE.Components
{
    /// <summary>
    /// A 'reference' to a piece of content. The content is the stream, everything else is 'meta-information'.
    /// </summary>
    public class ContentStream
    {
        /// <summary>
        /// Callback for the ContentStream, that gets called when the stream-property is called, but the stream itself is null
        /// </summary>
        /// <param name="id">the id-value of the ContentStream</param>
        /// <returns>the content-stream for this ContentStream-object</returns>
        public delegate Stream ContentLoadHook(int id);

        #region Fields
        private ContentLoadHook m_loadhook;
        private string m_datatype;
        private Stream m_stream;
        private string m_title;
        private string m_description;
        private int m_id;
        #endregion Fields


        #region Constructor
        public ContentStream(string datatype, Stream stream)
            : this(datatype, stream, 0, "", "", null)
        {
        }
        public ContentStream(string datatype, Stream stream, string title)
            : this(datatype, stream, 0, title, "", null)
        {
        }
        public ContentStream(string datatype, Stream stream, string title, string description)
            : this(datatype, stream, 0, title, description, null)
        {
        }
        public ContentStream(string datatype, Stream stream, int id, string title, string description)
            : this(datatype, stream, id, title, description, null)
        {
        }

        public ContentStream(string datatype, Stream stream, int id, string title, string description, ContentLoadHook loadhook)
        {
            this.m_datatype = datatype;
            this.m_stream = stream;
            this.m_title = title;
            this.m_description = description;
            this.m_id = id;
            this.m_loadhook = loadhook;

        }
        #endregion Contructor


        #region Properties
        /// <summary>
        /// The ID (known by database) of the ContentStream
        /// </summary>
        public int Id
        {
            get { return m_id; }
            set { m_id = value; }
        }

        /// <summary>
        /// Gets/Sets the ContentStream
        /// </summary>
        public Stream Stream
        {
            get
            {
                if (m_stream == null || m_stream == Stream.Null)
                {
                    if (m_loadhook != null)
                        m_stream = m_loadhook(m_id);
                }
                return m_stream;
            }
            set { m_stream = value; }
        }
        /// <summary>
        /// Gets/Sets the datatype of the stream (for example: 'xslt', or 'jpeg')
        /// </summary>
        public string DataType
        {
            get { return m_datatype; }
            set { m_datatype = value; }
        }
        /// <summary>
        /// Gets/Sets the title of the stream (a simplified tag, to uniquely identify the ContentStream from the user)
        /// </summary>
        public string Title
        {
            get { return m_title; }
            set { m_title = value; }
        }
        /// <summary>
        /// Gets/Sets a longer descripion for the ContentStream
        /// </summary>
        public string Description
        {
            get { return m_description; }
            set { m_description = value; }
        }

        /// <summary>
        /// Gets/Sets the LoadHook-Callback-Function that gets called to retrive the Stream-Property when the Stream-object is null
        /// </summary>
        public ContentLoadHook LoadHook
        {
            get { return m_loadhook; }
            set { m_loadhook = value; }
        } 
        #endregion Properties

        #region Public Methods

        /// <summary>
        /// Checks if this content is any image-content
        /// </summary>
        public bool IsImage()
        {
            return IsImage(m_datatype);
        }

        /// <summary>
        /// Checks if the given datatype is any image-content
        /// </summary>
        public static bool IsImage(string type)
        {
            string[] imageTypes = new string[] { "jpeg", "jpg", "bmp", "png", "tiff", "tif", "gif" };
            return Array.Exists(imageTypes, s => s == type.ToLowerInvariant());
        }

        public static bool IsUnsafeType(string type)
        {
            // List based on file types leading to possible macro execution on import
            // source: http://support.microsoft.com/kb/262582
            string[] unsafeTypes = new string[] { "xnk", "wsh", "wsf", "wsc", "ws", "vsw", "vsmacros", "vbs", "vbe", "vb", "url", "tmp", "shs", "shb", "sct", "scr", "scf", "reg", "pst", "psc2", "psc1", "ps2xml", "ps2", "ps1xml", "ps1", "prg", "prf", "plg", "pif", "pcd", "ops", "mst", "msp", "msi", "msh2xml", "msh1xml", "mshxml", "msh2", "msh1", "msh", "msc", "mdz", "mdw", "mdt", "mde", "mdb", "mda", "maw", "mav", "mau", "mat", "mas", "mar", "maq", "mam", "mag", "maf", "mad", "lnk", "ksh", "jse", "js", "its", "isp", "ins", "inf", "hta", "hlp", "fxp", "exe", "der", "csh", "crt", "cpl", "com", "cmd", "chm", "cer", "bat", "bas", "asp", "app", "adp", "ade" };
            return Array.Exists(unsafeTypes, s => s == type.ToLowerInvariant());
        }

        #endregion Public Methods
    }
}
