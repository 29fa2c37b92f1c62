using System;
using System.Data;

namespace Telvinia.TE.DataSource
{
    /// <summary>
    /// The translation memory rows that were added to or removed from a TM (DataChangedEx).
    /// </summary>
    public class TMDataChangedEventargs : EventArgs
    {
        public DataRow[] Data { get; private set; }
        public TMDataChangeActions Action { get; private set; }

        public TMDataChangedEventargs(DataRow[] data, TMDataChangeActions action)
        {
            Data = data;
            Action = action;
        }
    }
}
