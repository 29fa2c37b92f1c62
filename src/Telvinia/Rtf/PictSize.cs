/*
 * Describes an RTF picture's size. The constructor stores the pixel width and height as picw and
 * pich, and converts each to twips for picwgoal and pichgoal through PaperConsts. The element
 * takes no children and writes nothing on terminate.
 */
using System;
using System.IO;

namespace Telvinia.Rtf
{
    internal class PictSize : BaseElement
    {
        protected internal override void terminate(StreamWriter w)
        {
        }

        protected internal override bool mustHaveChildren { get { return false; } }

        internal PictSize(System.Drawing.Size s)
        {
            width = s.Width;
            height = s.Height;
            // The conversion goes from monitor pixels to inches, then from inches to twips, so the
            // goal size follows the on-screen pixel size.
            goalHeight = PaperConsts.INCH_TO_TWIPS(PaperConsts.MONITOR_Pixel_TO_INCH(s.Height));
            goalWidth = PaperConsts.INCH_TO_TWIPS(PaperConsts.MONITOR_Pixel_TO_INCH(s.Width));
        }

        /// <summary>
        /// Gives 0 when width is null, for example if it was set to null after construction.
        /// </summary>
        internal Int32 getWidth() { return width ?? 0; }

        [System.ComponentModel.DefaultValue(null)]
        [DefaultTag("picw")]
        protected internal Int32? width { get; set; }

        [System.ComponentModel.DefaultValue(null)]
        [DefaultTag("pich")]
        protected internal Int32? height { get; set; }

        [System.ComponentModel.DefaultValue(null)]
        [DefaultTag("picwgoal")]
        protected internal Int32? goalWidth { get; set; }

        [System.ComponentModel.DefaultValue(null)]
        [DefaultTag("pichgoal")]
        protected internal Int32? goalHeight { get; set; }
    }
}
