using System.Drawing;

namespace Telvinia.AutoCompletionImp
{
    /// <summary>
    /// Icons of the completion candidates (forbidden term, term, translation memory). The art
    /// is missing: blank 16x16 placeholders.
    /// </summary>
    internal class Icons
    {
        internal static Bitmap term_unwort_klein { get { return new Bitmap(16, 16); } }
        internal static Bitmap term { get { return new Bitmap(16, 16); } }
        internal static Bitmap tm { get { return new Bitmap(16, 16); } }
    }
}
