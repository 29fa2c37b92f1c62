/*
 * Paragraph nodes of the RTF tree. TextPara holds text nodes, a paragraph format and a character
 * format, which is emitted after the base format. TranslationsRtfTextPara builds a paragraph for
 * one grid cell. It cuts the cell text into unformatted and formatted runs from a document's raw
 * format list, splits those runs at image positions to put image nodes between them, and in
 * createHeaderData registers the column style's font and copies its bold, italic, underline and
 * size into the character format.
 */
using System.Linq;
using System.IO;
using System;
using System.Windows.Forms;
using System.Collections.Generic;

namespace Telvinia.Rtf {
    internal class TextPara : ParaGraph {

        #region fields
        private List<TextNode> _children;
        protected InlCharFormat _charFormat;
        protected InlTextParaFormat _paraFormat = new InlTextParaFormat();
        #endregion

        #region emit and create
        /// <summary>
        /// Base format first, then the character format, which a null reference skips.
        /// </summary>
        protected override void emitFormat(StreamWriter w) {
            base.emitFormat(w);
            if (_charFormat != null) {
                _charFormat.emit(w);
            }
        }
        #endregion

        #region properties
        /// <summary>
        /// The setter stores value as InlTextParaFormat, so a format of any other type leaves the
        /// paragraph format null.
        /// </summary>
        protected internal override InlineFormat Format {
            get {
                return _paraFormat;
            }
            protected set {
                _paraFormat = value as InlTextParaFormat;
            }
        }

        /// <summary>
        /// The setter copies into a new list and throws InvalidCastException if any element is not
        /// a TextNode.
        /// </summary>
        protected internal override IEnumerable<BaseElement> children {
            get {
                return _children.Cast<BaseElement>();
            }
            protected set {
                _children = value.Cast<TextNode>().ToList();
            }
        }
        #endregion

        #region constructors
        /// <summary>
        /// Every paragraph starts with a plain character format (usePlain), which
        /// TranslationsRtfTextPara later extends.
        /// </summary>
        internal TextPara(params TextNode[] nodes) {
            _children = new List<TextNode>(nodes);
            _charFormat = new InlCharFormat {
                usePlain = true
            };
        }

        internal TextPara(string text) : this(new TextNode[] { new TextNode(text) }) { }
        #endregion

        [System.ComponentModel.DefaultValue(true)]
        [DefaultTag("par")]
        [TermTag]
        internal bool par { get; set; }

        #region manage
        protected internal override void createHeaderData(ManageSet mgs) {
            base.createHeaderData(mgs);
        }
        #endregion

        #region function wrappers
        protected internal void setParaFormat(InlTextParaFormat itpf) {
            _paraFormat = itpf;
        }

        protected internal void setCharFormat(InlCharFormat itpf) {
            _charFormat = itpf;
        }

        protected internal InlCharFormat getCharFormat() {
            return _charFormat;
        }
        #endregion
    }

    internal class TranslationsRtfTextPara : TextPara {
        #region fields
        /// <summary>
        /// Style whose font is copied in createHeaderData; a null style or font skips that step.
        /// </summary>
        private DataGridViewCellStyle cellStyle;
        #endregion

        /// <summary>
        /// Flags are only set to true, never cleared, so bold or italic already set on the
        /// character format stays. Example: an 8.25 pt font gives 16.5, and Convert.ToInt32 rounds
        /// half to even, so fontSize becomes 16.
        /// </summary>
        protected internal override void createHeaderData(ManageSet mgs) {
            base.createHeaderData(mgs);
            if (cellStyle != null && cellStyle.Font != null) {
                if (_charFormat == null) {
                    _charFormat = new InlCharFormat();
                }
                // The handle returned by the font manager becomes the \f index of this paragraph's
                // text.
                _charFormat.fontH = mgs.font_m.registerByHandle(new FontTableEntry(cellStyle.Font));

                if (cellStyle.Font.Bold) {
                    _charFormat.isBold = true;
                }
                if (cellStyle.Font.Underline) {
                    _charFormat.isUnderlined = InlCharFormat.Underlines.ul;
                }
                if (cellStyle.Font.Italic) {
                    _charFormat.isItalic = true;
                }
                _charFormat.fontSize = Convert.ToInt32(cellStyle.Font.Size * 2);
            }
        }
        
        #region constructors
        /// <summary>
        /// base() runs the params constructor with no nodes, so the plain character format is set
        /// up before the single text node replaces the children.
        /// </summary>
        internal TranslationsRtfTextPara(DataGridViewCellStyle style, string text) : base() {
            cellStyle = style;
           children = new BaseElement[] {
                new TextNode(text)
            };
        }

        /// <summary>
        /// Builds the children in text order. Each raw run is split at the images whose position
        /// falls inside it, and images placed exactly at text.Length go last. The style comes from
        /// the column's default style, not from the cell itself.
        /// </summary>
        internal TranslationsRtfTextPara(Telvinia.Data.RalroRix.IDocument doc, DataGridViewCell dgvc, string text) 
            : base(new TextNode[0]) {
            cellStyle = dgvc.OwningColumn.DefaultCellStyle;
            
            var rawFormats = doc.GetRawFormats();

            #region throwaway stuff

            // Each image is keyed by its character position in text.
            var images =
                   doc
                   .getImageContent()
                   .ToList();
            var nodeDict = createRawTextNodes(rawFormats, text);

            children = new List<TextNode>().Cast<BaseElement>();
            // The children list is rebuilt and reassigned for each run, appending that run's
            // pieces in order.
            foreach (var kvp in nodeDict) {
                //insert images that could/should be placed within the Node's borders
                var foundPics = images.Where(i => i.Key >= kvp.Key && i.Key < kvp.Key + kvp.Value.TextLength);

                var newChildren = (children.ToList());
                newChildren.AddRange(
                    insertPics(foundPics, kvp).Cast<BaseElement>());
                children = newChildren;
            }

            //add la fin pics
            var laFinpics = images.Where(i => i.Key == text.Length);
            // An empty node at text.Length makes insertPics emit only the image nodes: each image
            // key equals the node key, and no text is left over.
            var lc = children.ToList();
            lc.AddRange(
                insertPics(
                    laFinpics
                    , new KeyValuePair<int, TranslationsRtfTextNode>(text.Length, new TranslationsRtfTextNode(""))).Cast<BaseElement>());
            children = lc;

            // Replaces any paragraph format with a fresh one.
            _paraFormat = new InlTextParaFormat();
            #endregion
        }
        #endregion

        #region createRawTextNodes
        /// <summary>
        /// Walks rawFormats in the given order, which needs them sorted by Start and not
        /// overlapping, and returns runs keyed by start position. Example: for "Hello world" with
        /// one format at Start 6, Length 5, it yields unformatted "Hello " at 0 and formatted
        /// "world" at 6, and nothing after, because 6 + 5 is not below 11. With no formats the
        /// whole text becomes one node at 0.
        /// </summary>
        protected IEnumerable<KeyValuePair<int, TranslationsRtfTextNode>> createRawTextNodes(
            IEnumerable<Telvinia.Data.RalroRix.FormatInformation> rawFormats,
            string text) {
            TranslationsRtfTextNode tmpNode;
            var InvertedTextKeyValPair = new List<KeyValuePair<int, TranslationsRtfTextNode>>();
            if (rawFormats != null && rawFormats.Count() > 0) {
                int lastEnd = 0;
                foreach (var rF in rawFormats) {
                    // Text between the previous format's end and this one's start becomes an
                    // unformatted node (third argument true).
                    if (rF.Start > lastEnd) {
                        //add unmarked text node
                        tmpNode = new TranslationsRtfTextNode(
                            text.Substring(lastEnd, rF.Start - lastEnd)
                            , null
                            , true);
                        InvertedTextKeyValPair.Add(new KeyValuePair<int, TranslationsRtfTextNode>(lastEnd, tmpNode));
                        lastEnd = rF.Start;
                    }
                    //add marked text node
                    tmpNode = new TranslationsRtfTextNode(text.Substring(rF.Start, rF.Length), rF, false);
                    InvertedTextKeyValPair.Add(new KeyValuePair<int, TranslationsRtfTextNode>(lastEnd, tmpNode));
                    lastEnd = rF.Start + rF.Length;
                }

                //last one, append unmarked
                var last = rawFormats.Last();
                // Text after the last format's end is appended as a final unformatted node.
                if (last.Start + last.Length < text.Length) {
                    tmpNode = new TranslationsRtfTextNode(
                        text.Substring(last.Start + last.Length, (text.Length) - (last.Start + last.Length))
                        , null
                        , true);
                    InvertedTextKeyValPair.Add(new KeyValuePair<int, TranslationsRtfTextNode>(lastEnd, tmpNode));
                }
            } else {
                InvertedTextKeyValPair.Add(new KeyValuePair<int, TranslationsRtfTextNode>(
                    0
                    , new TranslationsRtfTextNode(text)));
            }
            return InvertedTextKeyValPair;
        }
        #endregion
        #region insertPics + insertPic
        /// <summary>
        /// Splits one run at each picture in turn, feeding the remainder of each split into the
        /// next, so pics must ascend by position within the run. The text left after the last
        /// picture is rebuilt from the original run's text with its RawFormat. Example: run
        /// "abcdef" at 10 with one picture at 12 gives "ab", the image and "cdef". With no pictures
        /// the run is rebuilt whole, with its third argument now false, and an empty run yields
        /// nothing.
        /// </summary>
        protected IEnumerable<TranslationsRtfTextNode> insertPics(
            IEnumerable<KeyValuePair<int, Telvinia.Data.RalroRix.ImageEntry>> pics,
            KeyValuePair<int, TranslationsRtfTextNode> nodekvp) {
            var retList = new List<TranslationsRtfTextNode>();
            var mNodeKVP = nodekvp;
            foreach (var imgkvp in pics) {
                var rTpl = insertPic(imgkvp, mNodeKVP);
                retList.AddRange(rTpl.Key);
                mNodeKVP = rTpl.Value;
            }
            //append the rest as raw text node
            if (mNodeKVP.Key < nodekvp.Key + nodekvp.Value.Text.Length) {
                retList.Add(
                    new TranslationsRtfTextNode(
                        nodekvp.Value.Text.Substring(mNodeKVP.Key - nodekvp.Key, (nodekvp.Key + nodekvp.Value.Text.Length) - mNodeKVP.Key)
                        , nodekvp.Value.RawFormat
                        , false));
            }

            return retList;
        }

        /// <summary>
        /// Returns the nodes to emit for one picture and the remainder run that is still to be
        /// split. A picture at the run's start yields only the image and leaves the run unchanged,
        /// so several pictures at one position all come before its text. Otherwise the text before
        /// the picture, then the image, are returned, and the remainder is keyed at the picture's
        /// position. Example: run at 10 "abcdef" with a picture at 12 gives "ab", the image, and a
        /// remainder "cdef" at 12.
        /// </summary>
        protected KeyValuePair<IEnumerable<TranslationsRtfTextNode>, KeyValuePair<int, TranslationsRtfTextNode>> insertPic(
            KeyValuePair<int, Telvinia.Data.RalroRix.ImageEntry> imgkvp, KeyValuePair<int, TranslationsRtfTextNode> nodekvp) {
            IEnumerable<TranslationsRtfTextNode> retSeq;
            KeyValuePair<int, TranslationsRtfTextNode> nk;

            if (imgkvp.Key == nodekvp.Key) {
                retSeq = new TranslationsRtfTextNode[] {
                    new TranslationsRtfTextNode(imgkvp.Value.Image)
                };
                nk = nodekvp;
            } else {
                retSeq = new TranslationsRtfTextNode[] {
                    new TranslationsRtfTextNode(nodekvp.Value.Text.Substring(0, imgkvp.Key - nodekvp.Key)
                        ,nodekvp.Value.RawFormat
                        ,false),
                    new TranslationsRtfTextNode(imgkvp.Value.Image)
                };
                nk = new KeyValuePair<int, TranslationsRtfTextNode>(
                    imgkvp.Key
                    , new TranslationsRtfTextNode(nodekvp.Value.Text.Substring(imgkvp.Key - nodekvp.Key, nodekvp.Value.Text.Length - (imgkvp.Key - nodekvp.Key))
                        , nodekvp.Value.RawFormat
                        , false)
                    );


            }
            return new KeyValuePair<IEnumerable<TranslationsRtfTextNode>, KeyValuePair<int, TranslationsRtfTextNode>>(retSeq, nk);
        }
        #endregion
    }
}
