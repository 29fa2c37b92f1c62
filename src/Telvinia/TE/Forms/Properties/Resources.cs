/*
 * Builds the images of this part lazily in static fields. Each getter creates its bitmap on first
 * use and returns that same instance on every later call, so callers share one bitmap per image.
 */
using System.Drawing;

namespace Telvinia.TE.Forms.Properties
{
    /// <summary>
    /// Images of this part. The spell check mark is a red wave; the other art is missing and
    /// given as blank placeholders of the original sizes.
    /// </summary>
    internal class Resources
    {
        private static Bitmap _spell, _cut, _copy, _paste, _bold, _italic, _underline, _flashing;

        /// <summary>
        /// Square bitmap of the given side, created empty with no pixels drawn.
        /// </summary>
        private static Bitmap Blank(int size)
        {
            return new Bitmap(size, size);
        }

        internal static Bitmap ImageSpellCheck
        {
            get
            {
                if (_spell == null)
                {
                    // A strip 1024 pixels wide and 3 high with exactly one red pixel per column.
                    // The row follows x mod 4: phase 0, 1, 2, 3 gives row 2, 1, 0, 1. For example,
                    // x = 5 has phase 1 and lands on the middle row, and x = 6 lands on the top
                    // row.
                    _spell = new Bitmap(1024, 3);
                    for (int x = 0; x < _spell.Width; x++)
                    {
                        int phase = x % 4;
                        _spell.SetPixel(x, phase == 0 ? 2 : phase == 2 ? 0 : 1, Color.Red);
                    }
                }
                return _spell;
            }
        }

        internal static Bitmap ImageCut16x16 { get { return _cut ?? (_cut = Blank(16)); } }
        internal static Bitmap ImageCopy16x16 { get { return _copy ?? (_copy = Blank(16)); } }
        internal static Bitmap ImagePaste16x16 { get { return _paste ?? (_paste = Blank(16)); } }
        internal static Bitmap ImageBold24 { get { return _bold ?? (_bold = Blank(24)); } }
        internal static Bitmap ImageItalic24 { get { return _italic ?? (_italic = Blank(24)); } }
        internal static Bitmap ImageUnderline24 { get { return _underline ?? (_underline = Blank(24)); } }
        internal static Bitmap ImageFlashing24 { get { return _flashing ?? (_flashing = Blank(24)); } }
    }
}
