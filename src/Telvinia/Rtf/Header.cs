/*
 * Models the RTF document header. Its children are a font table and a colour table built over the
 * same ManageSet, so both read the shared entry managers. Its nullable properties carry DefaultTag
 * names such as rtf, deff, ansicpg and the deflang group. The code page is reported only while a
 * charset is set.
 */
using System.IO;
using System.ComponentModel;

namespace Telvinia.Rtf
{
    internal class Header : BaseElement
    {


        /// <summary>
        /// Starts at 1252. The ansicpg getter returns it and the setter replaces it.
        /// </summary>
        protected int? _ansicpg = 1252;
        /// <summary>
        /// The font table precedes the colour table among the children, and both receive the same
        /// mgs.
        /// </summary>
        internal Header(ManageSet mgs)
        {
            children = new BaseElement[] { 
                
                new FontTable(mgs),
                new ColorTable(mgs),
            };

        }


        [DefaultValue(1)]
        [DefaultTag("rtf")]
        protected internal int? version { get; protected set; }
        [DefaultValue(charsets.ansi)]
        [EnumTag]
        protected internal charsets? charset { get; protected set; }
        public enum charsets { ansi = 0 }

        [DefaultValue(0)]
        [DefaultTag("deff")]
        protected internal int? defFont { get; protected set; }
        [DefaultValue(1)]
        [DefaultTag("ansicpg")]
        protected internal int? ansicpg
        {
            get
            {
                // Since charsets.ansi is 0, the mask test below holds for every value. Only a null
                // charset makes the getter return null.
                if (charset != null)
                {
                    if ((charset & charsets.ansi) == charsets.ansi)
                    {
                        return _ansicpg;
                    }
                }
                return null;
            }
            protected set
            {
                _ansicpg = value;
            }
        }
        [DefaultValue(1031), DefaultTag("deflang")]
        protected internal int? defLang { get; protected set; }

        [DefaultValue(1031), DefaultTag("deflangfe")]
        protected internal int? defLangfe { get; protected set; }

        [DefaultValue(1031), DefaultTag("deflangnp")]
        protected internal int? defLangnp { get; protected set; }

        [DefaultValue(1031), DefaultTag("deflangfenp")]
        protected internal int? defLangfenp { get; protected set; }
       

        /// <summary>
        /// Writes nothing when the header ends.
        /// </summary>
        protected internal override void terminate(StreamWriter w)
        {
            return;
        }
        protected internal override bool mustHaveChildren { get { return false; } }
    }
}
