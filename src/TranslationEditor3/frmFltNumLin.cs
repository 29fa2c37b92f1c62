/*
 * Dialog that holds the line-count filter box. gb finds that box as the first child of the first
 * control, or returns null if that child is another type.
 */
using System.Windows.Forms;
using TranslationEditor3.Properties;

namespace TranslationEditor3
{
    public class frmFltNumLin : frm
    {
        public frmFltNumLin(params Control[] cs) : base(cs)
	    { }

        public gbLstFltNumLin gb
        {
            get
            {
                return Controls[0].Controls[0] as gbLstFltNumLin;
            }
        }
    }
}
