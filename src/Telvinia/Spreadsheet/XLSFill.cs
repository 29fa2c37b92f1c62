/*
 * Concrete fill with no additions; its colours and indices keep their default values.
 */
namespace Telvinia.Spreadsheet
{
    public class XLSFill : BaseFill
    {
        public XLSFill()
            : base()
        {
        }
    }
}
