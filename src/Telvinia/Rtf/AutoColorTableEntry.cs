/*
 * Automatic colour table entry: it holds black but emits only through the base terminate step,
 * never its colour.
 */
using System.Drawing;
using System.IO;

namespace Telvinia.Rtf
{
    internal class AutoColorTableEntry : ColorTableEntry
    {
        internal AutoColorTableEntry() : base(Color.Black) { }
        protected internal override void emit(StreamWriter w)
        {
            base.terminate(w);
        }
    }
}
