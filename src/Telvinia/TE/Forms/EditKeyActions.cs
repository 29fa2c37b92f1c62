/*
 * Four keyboard editing actions, each a Run override that works on the TextArea of a TETextBox and
 * returns whether the key was consumed. Each first checks read-only state and, where it applies,
 * capacity or image protection. It then changes the document, moves the caret and refreshes
 * _TmpCaretPosition from the caret's new screen position. A selection is removed instead of
 * deleting a single character, or before typing over it.
 */
using System.Drawing;
using Telvinia.Data;

namespace Telvinia.TE.Forms
{
    /// <summary>
    /// Breaks the line at the caret (multi-line boxes only; else the key is left to the form).
    /// </summary>
    class EnterNewLine : AbstractKeyAction
    {
        public override bool Run(TETextBox textbox)
        {
            TextArea area = textbox.TextArea;
            // Returning false leaves the key to the form; a read-only multi-line box also passes
            // the key on, while the other actions consume it when read-only.
            if (!textbox.Multiline || area.Document.ReadOnly) return false;
            // With no capacity left, the key is consumed without inserting anything.
            if (!area._HasCapacity) return true;
            if (area.Document.HasSelected)
            {
                // When images are kept, a selection holding one blocks the whole edit instead of
                // dropping the image.
                if (area.KeepImages && area.Document.SelectionHasImage) return true;
                area.RemoveSelection();
            }
            int line = area.Caret.Line;
            area.Document.InsertNewLine(line, area.Caret.Column);
            // Point takes the column as X and the line as Y, so the caret goes to the start of the
            // new line.
            area.Caret.Position = new Point(0, line + 1);
            area._TmpCaretPosition = area.Caret.ScreenPosition;
            return true;
        }
    }

    /// <summary>
    /// Removes the selection, or the character (or image) before the caret; at a line start
    /// it joins the line to the previous one.
    /// </summary>
    class DeleteCharBack : AbstractKeyAction
    {
        public override bool Run(TETextBox textbox)
        {
            TextArea area = textbox.TextArea;
            if (area.Document.ReadOnly) return true;
            if (area.Document.HasSelected)
            {
                area.RemoveSelection();
                return true;
            }
            int line = area.Caret.Line;
            int col = area.Caret.Column;
            if (col == 0)
            {
                // At the very start of the document there is nothing to delete.
                if (line == 0) return true;
                int prevlen = area.Document.GetLineLength(line - 1);
                area.Document.Remove(PositionFactory.Create(line - 1, prevlen), PositionFactory.Create(line, 0));
                area.Caret.Position = new Point(prevlen, line - 1);
            }
            else
            {
                int prev = area._PrevColumn();
                // When no previous column is found, the step falls back to one character.
                if (prev < 0) prev = col - 1;
                if (area.KeepImages && area.Document.HasImageAt(line, prev, col - prev)) return true;
                area.Document.Remove(PositionFactory.Create(line, prev), PositionFactory.Create(line, col));
                area.Caret.Position = new Point(prev, line);
            }
            area._TmpCaretPosition = area.Caret.ScreenPosition;
            return true;
        }
    }

    /// <summary>
    /// Removes the selection, or the character (or image) behind the caret; at a line end it
    /// joins the next line to this one.
    /// </summary>
    class DeleteChar : AbstractKeyAction
    {
        public override bool Run(TETextBox textbox)
        {
            TextArea area = textbox.TextArea;
            if (area.Document.ReadOnly) return true;
            if (area.Document.HasSelected)
            {
                area.RemoveSelection();
                return true;
            }
            int line = area.Caret.Line;
            int col = area.Caret.Column;
            int len = area.Document.GetLineLength(line);
            if (col >= len)
            {
                // On the last line there is no following line break to remove.
                if (line >= area.Document.LineCount - 1) return true;
                area.Document.Remove(PositionFactory.Create(line, len), PositionFactory.Create(line + 1, 0));
            }
            else
            {
                int next = area._NextColumn();
                // Ensures that at least one character is removed when no later column is found.
                if (next <= col) next = col + 1;
                if (area.KeepImages && area.Document.HasImageAt(line, col, next - col)) return true;
                area.Document.Remove(PositionFactory.Create(line, col), PositionFactory.Create(line, next));
            }
            // The caret keeps its column, since only text after it was removed.
            area.Caret.Position = new Point(col, line);
            area._TmpCaretPosition = area.Caret.ScreenPosition;
            return true;
        }
    }

    /// <summary>
    /// Inserts a tab character at the caret (replacing the selection).
    /// </summary>
    class InsertTabCharacter : AbstractKeyAction
    {
        public override bool Run(TETextBox textbox)
        {
            TextArea area = textbox.TextArea;
            if (area.Document.ReadOnly) return true;
            if (!area._HasCapacity) return true;
            bool hadSelection = area.Document.HasSelected;
            if (hadSelection)
            {
                if (area.KeepImages && area.Document.SelectionHasImage) return true;
                area.RemoveSelection();
            }
            area.Document.Insert(PositionFactory.Create(area.Caret.Line, area.Caret.Column), "\t", hadSelection);
            // The caret moves past the inserted tab, to the column that _NextColumn reports.
            area.Caret.Column = area._NextColumn();
            area._TmpCaretPosition = area.Caret.ScreenPosition;
            return true;
        }
    }
}
