using System.Data;
using Telvinia.Data.RalroRix;

namespace TranslationEditor3
{
    /// <summary>
    /// Base of the row operations run by a <see cref="BulkOpGeneric"/> on each selected row.
    /// </summary>
    public abstract class AbsBareOpDelegate : IBareOpDelegate
    {
        /// <summary>text of the current row being worked on</summary>
        protected string text;
        /// <summary>parsed document of the current row</summary>
        protected IDocument doc;

        public bool ErrorOccured { get; protected set; }

        public bool Changed { get; protected set; }

        public abstract void rowDel(DataRow row, int i, IBulkDelegateCallbackSource paraCB);
    }
}
