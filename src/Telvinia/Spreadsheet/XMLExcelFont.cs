/*
 * Concrete font whose constructor sets Calibri 11 with bold, italic, underline and strike switched
 * off.
 */
namespace Telvinia.Spreadsheet
{
    public class XMLExcelFont : BaseFont
    {
        public XMLExcelFont()
            : base()
        {
            this.FontName = "Calibri";
            this.FontSize = 11;
            this.Bold = false;
            this.Italic = false;
            this.Underline = false;
            this.Strike = false;
        }
    }
}
