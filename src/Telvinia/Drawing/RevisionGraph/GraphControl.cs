/*
 * Holds revision shapes and lines between their connectors, paints them and turns clicks into a
 * selected revision. Shapes live in graph coordinates, which may be negative. Origin shifts the
 * bounding rectangle to the margin and centres it horizontally, and both OnPaint and HitTest add
 * the scroll position to that offset so drawing and hit testing agree. AddShape and Clear keep
 * AutoScrollMinSize in step with the bounds. Selection goes through the SelectedRevision setter,
 * which repaints and raises SelectedRevisionChanged.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Telvinia.TE.DataSource;

namespace Telvinia.Drawing.RevisionGraph
{
    /// <summary>
    /// Scrollable control that draws the revision shapes and the lines between them; a click selects
    /// a revision.
    /// </summary>
    public class GraphControl : ScrollableControl
    {
        public delegate void SelectedRevisionChangedHandler(object sender, EventArgs e);

        public event SelectedRevisionChangedHandler SelectedRevisionChanged;

        /// <summary>
        /// A line between two connectors; its Pen is made by AddConnection and disposed by Clear.
        /// </summary>
        private class Connection
        {
            public Connector From;
            public Connector To;
            public Pen Pen;
        }

        /// <summary>
        /// Pixels of empty space kept around the graph on every side, in both the origin and the
        /// scroll size.
        /// </summary>
        private const int margin = 10;
        private const int gridSize = 20;
        private List<ShapeBase> shapes = new List<ShapeBase>();
        private List<Connection> connections = new List<Connection>();
        private Revision selectedRevision;

        public GraphControl()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
            BackColor = Color.White;
        }

        public bool ShowGrid { get; set; }

        public Revision SelectedRevision
        {
            get { return selectedRevision; }
            set
            {
                Revision found = value;
                // the graph may have been rebuilt with new revision objects: take the one of the same ID
                if (value != null)
                {
                    foreach (ShapeBase s in shapes)
                    {
                        RevisionShape rs = s as RevisionShape;
                        if (rs != null && rs.Revision.ID == value.ID)
                        {
                            found = rs.Revision;
                            break;
                        }
                    }
                }
                // Reference comparison after the ID lookup: setting the same revision again, or
                // null with nothing selected, raises no event.
                if (found == selectedRevision)
                    return;
                selectedRevision = found;
                Invalidate();
                if (SelectedRevisionChanged != null)
                    SelectedRevisionChanged(this, EventArgs.Empty);
            }
        }

        public IList<ShapeBase> Shapes { get { return shapes.AsReadOnly(); } }

        public void Clear()
        {
            // Brushes given to AddConnection stay with the caller; only the pens made from them
            // are disposed.
            foreach (Connection c in connections) c.Pen.Dispose();
            shapes.Clear();
            connections.Clear();
            // Cleared through the field, so SelectedRevisionChanged is not raised here.
            selectedRevision = null;
            UpdateScrollSize();
            Invalidate();
        }

        public ShapeBase AddShape(Revision revision, Point location)
        {
            RevisionShape shape = new RevisionShape(revision, location);
            shapes.Add(shape);
            UpdateScrollSize();
            Invalidate();
            return shape;
        }

        public void AddConnection(Connector from, Connector to, Brush brush)
        {
            // No scroll size update: connectors lie on shape borders, so lines stay inside the
            // shape bounds.
            connections.Add(new Connection() { From = from, To = to, Pen = new Pen(brush, 1F) });
            Invalidate();
        }

        /// <summary>smallest rectangle containing all shapes (graph coordinates)</summary>
        private Rectangle GraphBounds
        {
            get
            {
                if (shapes.Count == 0)
                    return Rectangle.Empty;
                // Starts from the first shape, since a union with Rectangle.Empty would pull the
                // point (0,0) into the bounds.
                Rectangle r = shapes[0].Bounds;
                foreach (ShapeBase s in shapes)
                    r = Rectangle.Union(r, s.Bounds);
                return r;
            }
        }

        /// <summary>offset from graph to client coordinates (without scrolling)</summary>
        private Point Origin
        {
            get
            {
                Rectangle b = GraphBounds;
                // centre the graph when it is narrower than the control
                int x = margin - b.Left + Math.Max(0, (ClientSize.Width - b.Width - 2 * margin) / 2);
                return new Point(x, margin - b.Top);
            }
        }

        private void UpdateScrollSize()
        {
            Rectangle b = GraphBounds;
            AutoScrollMinSize = new Size(b.Width + 2 * margin, b.Height + 2 * margin);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            if (ShowGrid)
            {
                // The grid is drawn before the transform, in client coordinates, so it stays put
                // while the graph scrolls.
                for (int x = 0; x < ClientSize.Width; x += gridSize)
                    g.DrawLine(Pens.Gainsboro, x, 0, x, ClientSize.Height);
                for (int y = 0; y < ClientSize.Height; y += gridSize)
                    g.DrawLine(Pens.Gainsboro, 0, y, ClientSize.Width, y);
            }
            Point o = Origin;
            g.TranslateTransform(o.X + AutoScrollPosition.X, o.Y + AutoScrollPosition.Y);
            // Lines are drawn before the shapes so the boxes cover their ends.
            foreach (Connection c in connections)
                g.DrawLine(c.Pen, c.From.Location, c.To.Location);
            foreach (ShapeBase s in shapes)
            {
                RevisionShape rs = s as RevisionShape;
                s.Paint(g, rs != null && rs.Revision == selectedRevision);
            }
            g.ResetTransform();
        }

        /// <summary>the shape at a client point, null if none</summary>
        public ShapeBase HitTest(Point clientPoint)
        {
            Point o = Origin;
            Point p = new Point(clientPoint.X - o.X - AutoScrollPosition.X, clientPoint.Y - o.Y - AutoScrollPosition.Y);
            // Walks backwards so that, where shapes overlap, the one painted last (on top) is hit.
            for (int i = shapes.Count - 1; i >= 0; i--)
            {
                if (shapes[i].HitTest(p))
                    return shapes[i];
            }
            return null;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            RevisionShape rs = HitTest(e.Location) as RevisionShape;
            // A click on empty space, or on a shape that is not a RevisionShape, clears the
            // selection.
            SelectedRevision = rs == null ? null : rs.Revision;
        }
    }
}
