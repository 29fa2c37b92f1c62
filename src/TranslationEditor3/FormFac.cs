using TranslationEditor3.Properties;

namespace TranslationEditor3
{
    public class FormFac
    {
        public static frmFltNumLin getDia(dataFilterLineTarget df)
        {
            var frm = 
				new frmFltNumLin(new gbLstFltNumLin(df), new panelOKCancel());
            return frm;
        }
    }
}
