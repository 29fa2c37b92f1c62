using System.Drawing;

namespace Telvinia.Drawing.RevisionGraph
{
    /// <summary>
    /// Point on the border of a shape where a connection line starts or ends.
    /// Index in <see cref="ShapeBase.Connectors"/>: 0 bottom, 1 right, 2 left, 3 top (centre of the side).
    /// </summary>
    public class Connector
    {
        public Connector(ShapeBase shape, int side)
        {
            Shape = shape;
            Side = side;
        }

        public ShapeBase Shape { get; private set; }
        public int Side { get; private set; }

        /// <summary>position in graph coordinates</summary>
        public Point Location
        {
            get
            {
                Rectangle r = Shape.Bounds;
                switch (Side)
                {
                    case 0: return new Point(r.Left + r.Width / 2, r.Bottom);
                    case 1: return new Point(r.Right, r.Top + r.Height / 2);
                    case 2: return new Point(r.Left, r.Top + r.Height / 2);
                    default: return new Point(r.Left + r.Width / 2, r.Top);
                }
            }
        }
    }

    /// <summary>
    /// A shape of the graph: position (graph coordinates, may be negative), size and four connectors.
    /// </summary>
    public abstract class ShapeBase
    {
        protected ShapeBase(Point location)
        {
            Location = location;
            Width = 100;
            Height = 50;
            Connectors = new Connector[] { new Connector(this, 0), new Connector(this, 1), new Connector(this, 2), new Connector(this, 3) };
        }

        public Point Location { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public Connector[] Connectors { get; private set; }

        public Rectangle Bounds
        {
            get { return new Rectangle(Location, new Size(Width, Height)); }
        }

        public virtual bool HitTest(Point p)
        {
            return Bounds.Contains(p);
        }

        /// <summary>paints the shape; the graphics are translated to graph coordinates</summary>
        public abstract void Paint(Graphics g, bool selected);
    }
}
