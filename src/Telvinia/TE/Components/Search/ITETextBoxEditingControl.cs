using Telvinia.Data.RalroRix;
using Telvinia.Data;
using System.Windows.Forms;

namespace Telvinia.TE.Components.Search
{
    public enum CellPosEnum {
        NOTSET = 0,
        None = 1,
        End = 2,
        Start = 3,
        Between = 4,
        EDIT = 5,   // the cell is in edit mode, the position is the selection
        ONLY = 6    // the cell is not in edit mode
    };

    /// <summary>
    /// Interface for editor control.
    /// </summary>
    public interface ITETextBoxEditingControl
    {
        IDocument Document { get; set; }

        /// <summary>
        /// caretposition can be undefined.
        /// use the searchengine to retrieve the row and colmun of the cell to make sure you have a valid position
        /// </summary>
        IPosition CaretPosition { get; set; }

        /// <summary>Retrieve keyboard focus for the text content</summary>
        /// <returns>Whether or not the operation succeeded.</returns>
        bool Focus();
    }

}
