using System.Drawing;
using System.Windows.Forms;

namespace Telvinia.TE.Forms
{
  public abstract class ITextControl : Control
  {
    /// <returns>Returns the position of a char (line and column) in relation to this control (in pixel).</returns>
    public abstract Point GetPointFromLineColumn(int line, int column);
    /// <returns>Returns the dimensions of a line (in Pixel)</returns>
    public abstract Size GetLineSize(int line);
  }
}
