/*
 * Builds an RTF body whose only child is one translations section made from the grid and worker,
 * and flags that section as first.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;
using System.ComponentModel;

namespace Telvinia.Rtf
{
    internal class TranslationsRtfBody : Body
    {
        internal TranslationsRtfBody(DataGridView t, BackgroundWorker bw)
        {
            base.children = new List<Section>()
            {
                new TranslationsRtfSection(t,bw)
            }.Cast<BaseElement>();

            // The list always holds exactly one section here, so FirstOrDefault returns it and
            // never null.
            children.Cast<Section>().FirstOrDefault().isFirst = true;
        }
    }
}
