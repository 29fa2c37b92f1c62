using System.Windows.Forms;
using Telvinia.Data;

namespace Telvinia.TE.Forms
{
    /// <summary>
    /// Wechselt die Editier-Modusd des Texteditors von <c>EditMode.Overwrite</c> 
		/// in <c>EditMode.Insert</c> und umgekehrt.
    /// </summary>
    class SwitchEditMode : AbstractKeyAction
    {
        public override bool Run(TETextBox textbox)
        {
            switch (textbox.TextArea.Caret.CaretMode)
            {
                case TextCaretMode.Overwrite:
                    textbox.TextArea.Caret.CaretMode = TextCaretMode.Insert;
                    break;

                case TextCaretMode.Insert:
                    textbox.TextArea.Caret.CaretMode = TextCaretMode.Overwrite;
                    break;
            }

            return true;
        }
    }

    /// <summary>
    /// Kopiert den selektierten Text in den Clipboard.
    /// </summary>
    class CopyToClipboard : AbstractKeyAction
    {
        public override bool Run(TETextBox textbox)
        {
            textbox.Copy();
            return true;
        }
    }

    /// <summary>
    /// Kopiert den selektierten Text in den Clipboard und entfernt den 
    ///  Text anschließend aus dem Textdokument.
    /// </summary>
    class CutToClipboard : AbstractKeyAction
    {
        public override bool Run(TETextBox textbox)
        {
            textbox.Cut();
            return true;
        }
    }

    /// <summary>
    /// Fügt den Text aus der Zwischenablage in den Texteditor ein.
    /// </summary>
    class PasteFromClipboard : AbstractKeyAction
    {
        public override bool Run(TETextBox textbox)
        {
            bool selected = false;

            if (textbox.TextArea.Document.HasSelected)
            {
                textbox.TextArea.RemoveSelection();
                selected = true;
            }

            textbox.Paste(selected);
            return true;
        }
    }

    /// <summary>
    /// Führt die letze Änderung am Text zurück, so sie zurückgenommen 
    /// werden kann.
    /// </summary>
    class Undo : AbstractKeyAction
    {
        public override bool Run(TETextBox textbox)
        {
            IPosition pos = textbox.Undo();

            if (pos != null)
            {
                textbox.TextArea.Caret.Position =
                    new System.Drawing.Point(pos.Column, pos.Line);

                textbox.TextArea._TmpCaretPosition =
                    textbox.TextArea.Caret.ScreenPosition;
            }

            return true;
        }
    }

    /// <summary>
    /// Überspielt die letzte Änderungen am Text, die durch die Aktion undo
    /// zurückgenommen werden die Änderung zwischenzeitig nicht durch eine 
    // andere Aktion aufgehoben wurde.
    /// </summary>
    class Redo : AbstractKeyAction
    {
        public override bool Run(TETextBox textbox)
        {
            IPosition pos = textbox.Redo();

            if (pos != null)
            {
                textbox.TextArea.Caret.Position =
                    new System.Drawing.Point(pos.Column, pos.Line);

                textbox.TextArea._TmpCaretPosition =
                    textbox.TextArea.Caret.ScreenPosition;
            }

            return true;
        }
    }
}
