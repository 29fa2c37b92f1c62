/*
 * Carries a fill's colours both as RGB values and as palette indices; the sheets' SetFill methods
 * read them onto cells.
 */
using System.Drawing;

namespace Telvinia.Spreadsheet
{
    public abstract class BaseFill
    {
        #region Properties
        public virtual System.Drawing.Color ForegroundColor { get; set; }

        public virtual System.Drawing.Color BackgroundColor { get; set; }

        public virtual uint ForegroundColorIndex { get; set; }

        public virtual uint BackgroundColorIndex { get; set; }
        #endregion
    }
}
