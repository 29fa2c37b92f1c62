/*
 * Root of an RTF document: it owns the ManageSet whose font and colour tables are shared by every
 * element, and registers the automatic font and colour as the first entries. Emitting first lets
 * the body register and link its header data, then builds the Header from that set and passes both
 * emit methods to enBrace. The clipboard, file and DataObject outputs all go through emitToStream.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace Telvinia.Rtf
{
    public class RtfDoc : BaseElement
    {
        internal Body body;
        internal Header header;
        internal ManageSet mgs;
        protected internal override void terminate(StreamWriter w)
        {
            
            return;
        }
        protected internal override bool mustHaveChildren { get { return false; } }

        public RtfDoc()
        {
            // The automatic entries are added before any body content, so they come first in their
            // tables.
            this.mgs = new ManageSet();
            {
                //autofont and default Color

                var tmp = new AutoFontEntry();
                var tmpcol = new AutoColorTableEntry();
                mgs.font_m.registerByHandle(tmp);
                mgs.color_m.list.Add(tmpcol);
            }
        }


        protected internal virtual void toClipBoard()
        {
            MemoryStream tmp = new MemoryStream();
            this.emitToStream(tmp);
            DataObject dobj = new DataObject();
            dobj.SetData(DataFormats.Rtf, tmp);
            Clipboard.SetDataObject(dobj, true);

        }

        /// <summary>
        /// With no path the file goes to the desktop, named "testfile.rtf" or "testfile." plus the
        /// given extension, and an explicit filename there gets no extension added. With a path and
        /// a filename they are combined, adding the extension if one is given. With a path alone
        /// the path is the full file path. FileMode.Create overwrites an existing file.
        /// </summary>
        protected internal virtual void emitToFile(String path = null, string filename = null, string fileExtension = null)
        {
            string fullPath = path;
            if (path == null)
            {
                path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
                if (filename == null)
                {
                    filename = "testfile" + "." + (fileExtension ?? "rtf");
                }
                fullPath = Path.Combine(path, filename);
            }
            else if (filename != null)
            {
                fullPath = Path.Combine(path, fileExtension != null ? filename + "." + fileExtension : filename);
            }
            using (var mystream = new FileStream(fullPath, FileMode.Create))
            {
                emitToStream(mystream);
                mystream.Flush();
                mystream.Close();
            }

        }

        protected internal virtual void emitToDataObject(DataObject dataobj)
        {
            var mystream = new MemoryStream();
            emitToStream(mystream);
            // The emitted bytes are decoded as UTF-8 and stored as a string, not as a stream.
            dataobj.SetData(DataFormats.Rtf, System.Text.Encoding.UTF8.GetString(mystream.ToArray()));
        }

        protected internal virtual void emitToStream(Stream stream)
        {
            // The writer flushes on every write and is never disposed, so the caller's stream
            // stays open.
            this.emit(new StreamWriter(stream) { AutoFlush = true });
        }


        protected internal override void emit(StreamWriter w)
        {
                // Order matters: the body must register and link its fonts and colours in mgs
                // before the Header is built from mgs, or the header tables would miss them.
                body.createHeaderData(mgs);
                body.linkHeaderData(mgs);
                header = new Header(mgs);
                enBrace(w, header.emit, body.emit);
                return;

        }
    }
}
