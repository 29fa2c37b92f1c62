/*
 * Enumerations for where a caret image sits and for whether typing inserts or overwrites text.
 */
namespace Telvinia.TE.Forms
{
    enum CaretImagePos
    {
        Left,
        Right,
        None
    }

    public enum TextCaretMode
    {
        Insert,
        Overwrite
    }
}
