/*
 * Paints one revision as a filled, bordered box: a single trimmed title line and, for a revision
 * with a non-empty ID, the user and date in the small font beneath it.
 */
using System.Drawing;
using Telvinia.TE.DataSource;

namespace Telvinia.Drawing.RevisionGraph
{
    /// <summary>
    /// Box of one revision: number and text, user and date in the small font below.
    /// </summary>
    public class RevisionShape : ShapeBase
    {
        /// <summary>
        /// Shared by every shape as the default selected border, so it is not disposed per shape.
        /// </summary>
        private static readonly Pen s_selectedpen = new Pen(Color.Black, 2F);

        public RevisionShape(Revision revision, Point location)
            : base(location)
        {
            Revision = revision;
            BackgroundBrush = Brushes.White;
            BorderPen = Pens.Black;
            BorderSelectedPen = s_selectedpen;
            Font = SystemFonts.DefaultFont;
            SmallFont = SystemFonts.DefaultFont;
        }

        public Revision Revision { get; private set; }
        public Brush BackgroundBrush { get; set; }
        public Pen BorderPen { get; set; }
        public Pen BorderSelectedPen { get; set; }
        public Font Font { get; set; }
        public Font SmallFont { get; set; }

        public override void Paint(Graphics g, bool selected)
        {
            Rectangle r = Bounds;
            g.FillRectangle(BackgroundBrush, r);
            g.DrawRectangle(selected ? BorderSelectedPen : BorderPen, r);

            string title = Revision.RevisionText ?? "";
            // A revision with an empty Guid gets no number prefix and no user and date lines.
            if (Revision.ID != System.Guid.Empty)
                title = Revision.RevisionNumber + ": " + title;
            StringFormat sf = new StringFormat() { Trimming = StringTrimming.EllipsisCharacter, FormatFlags = StringFormatFlags.NoWrap };
            // The height of one line of Font, measured on a sample character; the title is clipped
            // to it and trimmed with an ellipsis.
            int titleHeight = (int)g.MeasureString("X", Font).Height;
            g.DrawString(title, Font, Brushes.Black, new RectangleF(r.Left + 3, r.Top + 3, r.Width - 6, titleHeight), sf);
            if (Revision.ID != System.Guid.Empty)
            {
                string info = (Revision.Username ?? "") + "\n" + Revision.Date.ToString("g");
                // The info text fills the rest of the box below the title, wrapping at its
                // newline.
                g.DrawString(info, SmallFont, Brushes.DimGray, new RectangleF(r.Left + 3, r.Top + 3 + titleHeight, r.Width - 6, r.Height - 6 - titleHeight));
            }
        }
    }
}
