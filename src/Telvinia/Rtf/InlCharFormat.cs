/*
 * Inline RTF character format: each property is paired with an RTF control word through DefaultTag
 * or EnumTag and with a DefaultValue, and terminate writes nothing.
 */
using System.ComponentModel;

namespace Telvinia.Rtf
{
    internal class InlCharFormat : InlineFormat
    {
        /// <summary>
        /// Overridden to write nothing, so emitting a character format adds no terminating output
        /// of its own.
        /// </summary>
        protected internal override void terminate(System.IO.StreamWriter w)
        {
            return;
        }
        internal InlCharFormat() { }
        /// <summary>
        /// Each underline member carries its own control word through TextTag.
        /// </summary>
        public enum Underlines { [TextTag("ul")] ul, [TextTag("ul0")] ul0 };
        public enum RunDir { rtlrun = 0, ltrrun =1 };
        #region properties

        [DefaultValue(false)]
        [DefaultTag("plain")]
        internal bool usePlain { get; set; }
        [DefaultValue(false)]
        [DefaultTag("b")]
        internal bool isBold { get; set; }
        [DefaultValue(false)]
        [DefaultTag("i")]
        internal bool isItalic { get; set; }
        [DefaultValue(false)]
        [DefaultTag("caps")]
        internal bool isCaps { get; set; }
        [DefaultValue(false)]
        [DefaultTag("strike")]
        internal bool strike { get; set; }
        /// <summary>
        /// Nullable, with null as its default; the tag is taken from the enum member through
        /// EnumTag, not from a fixed DefaultTag.
        /// </summary>
        [DefaultValue(null)]
        [EnumTag]
        internal Underlines? isUnderlined { get; set; }
        [DefaultValue(null)]
        [DefaultTag("highlight")]
        internal int? HightLightColH { get; set; }
        [DefaultValue(null)]
        [DefaultTag("cf")]
        internal int? foreColH { get; set; }
        /// <summary>
        /// TranslationsRtfTextPara stores here the value returned by the font manager's
        /// registerByHandle.
        /// </summary>
        [DefaultValue(null)]
        [DefaultTag("f")]
        internal int? fontH { get; set; }
        /// <summary>
        /// Half-points, as the RTF fs control word uses: TranslationsRtfTextPara doubles the point
        /// size, so 9 pt gives 18.
        /// </summary>
        [DefaultValue(null)]
        [DefaultTag("fs")]
        internal int? fontSize { get; set; }
        [DefaultValue(null)]
        [DefaultTag("langfe")]
        internal int? langfe { get; set; }
        /// <summary>
        /// adjustRowStyle sets this to the LCID of the culture paired with the text's table column.
        /// </summary>
        [DefaultValue(null)]
        [DefaultTag("lang")]
        internal int? lang { get; set; }
        [DefaultValue(null)]
        [DefaultTag("langnp")]
        internal int? langnp { get; set; }
        [DefaultValue(null)]
        [DefaultTag("langfenp")]
        internal int? langfenp { get; set; }
        [DefaultValue(null)]
        [EnumTag]
        internal RunDir? rundir { get; set; }


        /// <summary>
        /// These three carry no tag or default attributes.
        /// </summary>
        internal int? charStyle { get; set; }
        internal int? cGrid { get; set; }
        internal int? cchs { get; set; }
        #endregion
    }
}
