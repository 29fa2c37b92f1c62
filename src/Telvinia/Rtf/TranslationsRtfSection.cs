/*
 * Builds an RTF section whose single child is a translations table made from a DataGridView and a
 * BackgroundWorker. Emitting defers entirely to the base Section.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Telvinia.TE.Forms;
using System.ComponentModel;

namespace Telvinia.Rtf
{
    internal class TranslationsRtfSection : Section
    {
        protected internal override void emit(System.IO.StreamWriter w)
        {
            base.emit(w);
        }

        public TranslationsRtfSection( DataGridView dgv,BackgroundWorker bw)
        {
            children = (new List<ParaGraph>(){
                new TranslationsRTfTable(dgv,bw),
                }).Cast<BaseElement>();
        }
    }
}
