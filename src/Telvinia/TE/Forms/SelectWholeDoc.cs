/*
 * Selects all text by placing the caret at the end of the last line and marking from (0, 0) to
 * there.
 */
using System.Windows.Forms;
using System.Drawing;

namespace Telvinia.TE.Forms
{
    /// <summary>
    /// Select whole document.
    /// </summary>
    class SelectWholeDoc : AbstractKeyAction
    {
        public override bool Run( TETextBox textbox )
        {
            TextArea ta = textbox.TextArea;

            // caret at end of last line
            int searchline = 0;
            int searchcol = 0;
            if (ta.Multiline) {
                searchline = ta.Document.LineCount - 1;
            }
            searchcol   = ta.Document.GetLineLength(searchline);
            // Point takes the column first, so a last line of length 5 gives Point(5, 2), while
            // the positions below take (2, 5).
            ta.Caret.Position = new Point(searchcol, searchline);

            // select
            ta.ResetSelection();
            ta.ExtendSelection(Telvinia.Data.PositionFactory.Create(0, 0), Telvinia.Data.PositionFactory.Create(searchline, searchcol));
            // Stores the caret's screen coordinates after it has been moved to the end.
            ta._TmpCaretPosition = new Point( ta.Caret.ScreenPosition.X, ta.Caret.ScreenPosition.Y );
            return true;
        }
    }
}
