/*
 * Exposes the colour entries collected in a shared ManageSet as the children of an RTF colour
 * table. The list is read from the colour manager on each access rather than being copied in.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Telvinia.Rtf
{
    internal class ColorTable : HeaderTable
    {
        [DefaultValue(true)]
        protected internal bool addAutoColorEntry { get; set; }
        [DefaultValue(true)]
        [DefaultTag("colortbl")]
        protected internal bool colortbl { get; set; }


        protected ManageSet _mgs;
        /// <summary>
        /// Evaluated on every read, so colours registered with the colour manager after
        /// construction still appear.
        /// </summary>
        protected IEnumerable<ColorTableEntry> _children { get { return this._mgs.color_m.list; } }

        protected internal override IEnumerable<BaseElement> children { get { return _children.Cast<BaseElement>(); } protected set { throw new Exception("Translation Editor: rtf.Colortable.children may not be set"); } }
        protected internal override bool mustHaveChildren { get { return true; } }
        internal ColorTable(ManageSet mgs)
        {
            this._mgs = mgs;
        }

    }
}
