/*
 * Defines RTF body nodes whose inline children are usually one PlainText. The translation subclass
 * carries raw format information, and its createHeaderData registers that format's colors and font
 * with the ManageSet's managers. It keeps the returned handles in a fresh character format, and
 * until that call Format stays null.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Drawing;

namespace Telvinia.Rtf {
    internal class TextNode : BodyElement {
        protected internal IEnumerable<BaseElement> _children;
        protected InlCharFormat _format;

        protected internal override void emit(StreamWriter w) {
            base.emit(w);
        }

        protected internal override IEnumerable<BaseElement> children {
            get {
                return _children;
            }
            protected set {
                _children = value;
            }
        }

        #region private/complexity properties
        protected internal override bool isEnbraced {
            get {
                return true;
            }
        }

        protected internal override InlineFormat Format {
            get {
                return _format;
            }
            protected set {
                // The as cast keeps only an InlCharFormat, and any other InlineFormat leaves
                // _format null.
                _format = value as InlCharFormat;
            }
        }
        #endregion
        #region constructors
        internal TextNode() : base() { }
        internal TextNode(string text) : this() {
            children = new PlainText[] { new PlainText(text) };
        }
        internal TextNode(params BaseElement[] chlds) : this() {
            // AddRange copies the passed elements into a new list, so later changes to the params
            // array do not reach the children.
            _children = new List<BaseElement>();
            ((List<BaseElement>)_children).AddRange(chlds);
        }
        #endregion

        /// <summary>
        /// Plain text nodes register nothing in the shared tables.
        /// </summary>
        protected internal override void createHeaderData(ManageSet mgs) { return; }

        #region length and content props
        /// <summary>
        /// Only the first child is read. If it is PlainText its length is returned, otherwise 0,
        /// even when later children hold text, and an empty collection also gives 0.
        /// </summary>
        internal int TextLength {
            get {
                if (_children.FirstOrDefault() is PlainText) {
                    return (_children.FirstOrDefault() as PlainText).text.Length;
                }
                return 0;
            }
        }
        #region string conversion props
        internal string Text {
            get {
                if (_children.FirstOrDefault() is PlainText) {
                    return (_children.FirstOrDefault() as PlainText).text;
                }
                return "";
            }
        }
        #endregion
        #endregion
    }

    internal class TranslationsRtfTextNode : TextNode {
        protected Telvinia.Data.RalroRix.FormatInformation rawFormat=null;

        internal Telvinia.Data.RalroRix.FormatInformation RawFormat {
            get {
                return rawFormat;
            }
        }

        #region constructors
        /// <summary>
        /// The single Pict child means Text is empty and TextLength is 0 for image nodes.
        /// </summary>
        internal TranslationsRtfTextNode(Telvinia.Data.RalroRix.IImage img) {
            _children = new BaseElement[] { new Pict(img,Pict.PictType.wmetafileN) };
        }
        internal TranslationsRtfTextNode(string s) : base(s) { }
        internal TranslationsRtfTextNode(string s, Telvinia.Data.RalroRix.FormatInformation fi,bool trimText=true)
            : base() {
            // With trimming on and fi present, only fi.Length characters from fi.Start are kept,
            // so "Hello world" with Start 6 and Length 5 keeps "world". An out-of-range slice
            // makes Substring throw.
            _children = new BaseElement[] { new PlainText(!trimText || fi == null ? s:s.Substring(fi.Start,fi.Length)) };
            rawFormat = fi;
        }
        #endregion

        #region create methods
        protected internal override void createHeaderData(ManageSet mgs) {
            // Each call replaces the format and re-registers every entry, so calling it twice adds
            // another use to the matching table entries each time.
            var charFormat = _format = new InlCharFormat();
            if (rawFormat != null) {
                // Handles are positions in the shared tables, and equal colors or fonts share one
                // index.
                charFormat.HightLightColH = mgs.color_m.registerByHandle(new ColorTableEntry(rawFormat.BgColor));
                charFormat.foreColH  = mgs.color_m.registerByHandle(new ColorTableEntry(rawFormat.FgColor));
                charFormat.fontH     = mgs.font_m.registerByHandle(new FontTableEntry(rawFormat.Font));
                // Style flags are set only when true, and the format's defaults are left
                // otherwise.
                if (rawFormat.Font.Bold) {
                    charFormat.isBold = true;
                }
                if (rawFormat.Font.Underline) {
                    charFormat.isUnderlined = InlCharFormat.Underlines.ul;
                }
                if (rawFormat.Font.Italic) {
                    charFormat.isItalic = true;
                }
            }
        }
        #endregion
    }
}
