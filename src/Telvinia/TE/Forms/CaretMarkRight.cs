/*
 * Steps the caret one position right through the base class and extends the selection between the
 * old and new positions.
 */
using System.Windows.Forms;

namespace Telvinia.TE.Forms {
    /// <summary>
    /// Move caret to right.
    /// </summary>
    class CaretMarkRight : CaretStepRight {
        public override bool Run(TETextBox textbox) {
            TextArea ta = textbox.TextArea;
            // The move is blocked only at or past the end of the last line. At the end of an
            // earlier line the base step still runs.
            if (ta.Caret.Line == ta.Document.LineCount-1 && ta.Caret.Column >= ta.Document.GetLineLength(ta.Caret.Line)) {
                return false;
            }
            Telvinia.Data.IPosition Pos = Telvinia.Data.PositionFactory.Create(ta.Caret.Line, ta.Caret.Column);
            ta._SelectionLocked = ta.Document.HasSelected;
            base.Run(textbox);
            Telvinia.Data.IPosition Pos2 = Telvinia.Data.PositionFactory.Create(ta.Caret.Line, ta.Caret.Column);
            ta.ExtendSelection(Pos, Pos2);
            ta._SelectionLocked = false;
            return true;
        }
    }
}
