/*
 * Carries font settings that the sheets' SetFont methods copy onto cells; FontSize is truncated to
 * a whole number there, and neither sheet applies Outline or Shadow.
 */
using System.Drawing;

namespace Telvinia.Spreadsheet
{
    public abstract class BaseFont
    {
        #region Properties
        public virtual bool Bold { get; set; }

        public virtual System.Drawing.Color Color { get; set; }

        public virtual string FontName { get; set; }

        public virtual double FontSize { get; set; }

        public virtual bool Italic { get; set; }

        public virtual bool Outline { get; set; }

        public virtual bool Shadow { get; set; }

        public virtual bool Strike { get; set; }

        public virtual bool Underline { get; set; }
        #endregion
    }
}
