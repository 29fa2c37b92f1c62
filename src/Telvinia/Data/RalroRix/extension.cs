/*
 * Adds a Point-to-caret extension that passes the point's Y first, then X, to
 * PositionFactory.Create.
 */
using Telvinia.Drawing.Text;

namespace Telvinia.Data.RalroRix
{
    static public class @extension
    {
        static public IPosition toCaret(this System.Drawing.Point p)
        {
            return PositionFactory.Create(p.Y, p.X);
        }
    }

}
