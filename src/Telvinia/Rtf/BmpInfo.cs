/*
 * Holds the bitmap header values for an RTF picture as nullable properties tagged with the
 * wbmbitspixel, wbmplanes and wbmwidthbytes control words; the element takes no children and
 * writes nothing on terminate.
 */
using System;
using System.ComponentModel;
using System.IO;
namespace Telvinia.Rtf
{
    internal class BmpInfo : BaseElement
    {
        protected internal override bool mustHaveChildren { get { return false; } }

        protected internal override void terminate(StreamWriter w)
        {
        }

        internal BmpInfo(Int32 wbmwidthbytesN)
        {
            this.wbmwidthbytesN = wbmwidthbytesN;
        }
        [System.ComponentModel.DefaultValue(24)]
        [DefaultTag("wbmbitspixel")]
        protected internal Int32? wbmbitspixelN { get; set; }

        [DefaultTag("wbmplanes")]
        protected internal Int32? wbmplanesN { get { return 1; } }

        [DefaultTag("wbmwidthbytes"), DefaultValue(24)]
        protected internal Int32? wbmwidthbytesN { get; set; }
    }
}
