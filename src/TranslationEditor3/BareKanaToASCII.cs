/*
 * Converts the fullwidth forms of printable ASCII, and the ideographic space, in a row's target
 * text to their ASCII equivalents. The row is written only when something changed.
 */
using System.Data;
using System.Text;

namespace TranslationEditor3
{
    /// <summary>
    /// Converts the full-width (East Asian) forms of the ASCII characters in the target text to ASCII.
    /// </summary>
    public class BareKanaToASCII : AbsBareOpDelegate
    {
        public override void rowDel(DataRow row, int i, IBulkDelegateCallbackSource paraCB)
        {
            row = paraCB.Callback.Cache.Rows[i];
            text = row[paraCB.Callback.TargetColumnName].ToString();

            StringBuilder sb = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                // U+FF01 to U+FF5E map one to one onto U+0021 to U+007E by subtracting 0xFEE0. For
                // example, U+FF21 becomes 0x41, the letter A. U+3000 becomes a plain space.
                if (c >= '\uFF01' && c <= '\uFF5E')
                    sb.Append((char)(c - 0xFEE0));
                else if (c == '\u3000')
                    sb.Append(' ');
                else
                    sb.Append(c);
            }
            string convStr = sb.ToString();
            // When no character was converted, the row keeps its value and Changed stays as it
            // was.
            if (text != convStr)
            {
                row[paraCB.Callback.TargetColumnName] = convStr;
                Changed = true;
            }
        }
    }
}
