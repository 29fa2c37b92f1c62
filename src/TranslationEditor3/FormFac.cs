/*
 * Builds the line-count filter dialog from a group box that edits the given target, plus an
 * OK/Cancel panel.
 */
using TranslationEditor3.Properties;

namespace TranslationEditor3
{
    public class FormFac
    {
        public static frmFltNumLin getDia(dataFilterLineTarget df)
        {
            return new frmFltNumLin(new gbLstFltNumLin(df), new panelOKCancel());
        }
    }
}
