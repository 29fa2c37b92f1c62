/*
 * Moves the caret one line up and extends the selection from the old caret position to the new
 * one.
 */
using System.Windows.Forms;

namespace Telvinia.TE.Forms {
    /// <summary>
    /// Move caret up.
    /// </summary>
    class CaretMarkUp : CaretStepUp {
        public override bool Run(TETextBox textbox) {
            TextArea ta = textbox.TextArea;
            if (ta.Caret.Line == 0) {
                return false;
            }
            Telvinia.Data.IPosition Pos = Telvinia.Data.PositionFactory.Create(ta.Caret.Line, ta.Caret.Column);
            // The lock flag is set from HasSelected for the span of the base move and reset to
            // false after the selection is extended.
            ta._SelectionLocked = ta.Document.HasSelected;
            base.Run(textbox);
            Telvinia.Data.IPosition Pos2 = Telvinia.Data.PositionFactory.Create(ta.Caret.Line, ta.Caret.Column);
            ta.ExtendSelection(Pos, Pos2);
            ta._SelectionLocked = false;
            return true;
        }
    }
}
