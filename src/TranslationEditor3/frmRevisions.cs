/*
 * Shows a project's revision history as a graph and lets the user create, switch to and delete
 * revisions. CreateRevisionTree draws the graph. It puts the chain from the root to the current
 * revision in one column and spreads every other branch sideways, using CreateShapeAndConnect and
 * the recursive AddChildrenNodes. Each button handler changes the data source, mostly through a
 * ProgressWorker it waits on, and then redraws the whole graph from scratch. The selection handler
 * enables only the buttons that fit the selected shape, and NeedsReload reports whether the
 * working copy was switched.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Telvinia.Globalization;
using Telvinia.TE.DataSource;
using System.Drawing;
using Telvinia.Drawing.RevisionGraph;
using System.Data;

namespace TranslationEditor3
{
	public partial class frmRevisions : Form
	{
        /// <summary>
        /// Layout grid: one column step is 120 + 30 = 150 pixels and one row step is 57 + 30 = 87
        /// pixels.
        /// </summary>
        private const int rev_width = 120;
        private const int rev_height = 57;
        private const int rev_dist_hori = 30;
        private const int rev_dist_vert = 30;

		/// <summary>
		/// Null when the session's data source is not an IDbDataSource; CreateRevisionTree then
		/// leaves the graph empty.
		/// </summary>
		private IDbDataSource _datasource;
		private SessionData _session;

		private Dictionary<Revision, RevisionShape> shapes = new Dictionary<Revision, RevisionShape>();

		/// <summary>
		/// The same font instances are handed to every RevisionShape by CreateShapeAndConnect.
		/// </summary>
		private Font font_reg = new Font(FontFamily.GenericSansSerif, 10F);
		private Font font_bold = new Font(FontFamily.GenericSansSerif, 10F, FontStyle.Bold);
		private Font font_small = new Font(FontFamily.GenericSansSerif, 8F);

		/// <summary>
		/// Pens are shared between shapes and redraws, one per border brush.
		/// </summary>
		private Dictionary<Brush, Pen> border_pens = new Dictionary<Brush, Pen>();

		public frmRevisions(SessionData data)
		{
			InitializeComponent();
			LanguageTexts.DefaultTexts.LocalizeControls(this, Name);

			graphRevisions.SelectedRevisionChanged += new Telvinia.Drawing.RevisionGraph.GraphControl.SelectedRevisionChangedHandler(graphRevisions_SelectedRevisionChanged);
			graphRevisions.ShowGrid = false;


			_datasource = data.DataSource as IDbDataSource;
			_session = data;

            CreateRevisionTree();

            btnCompareRevisions.Visible = false;

            this.NeedsReload = false;

            // Runs the selection handler once so the button states match the freshly drawn graph
            // before the user clicks anything.
            graphRevisions_SelectedRevisionChanged(this, EventArgs.Empty);
		}

        /// <summary>
        /// Set true only after a successful switch, so the owner can tell after the dialog closes
        /// whether the working copy changed.
        /// </summary>
        public bool NeedsReload { get; private set; }

        #region grafical revision tree

        private void CreateRevisionTree ()
        {
            graphRevisions.Clear();

            if (_datasource == null)
                return;

            RevisionTree tree = _datasource.Revisions;

            // rev_path becomes the chain from root to current revision plus the working-copy node.
            // rev_right[k] and rev_left[k] hold the nodes already placed in row k+1 on the
            // positive and negative x side, so later nodes in that row go further out.
            var rev_path = new List<Revision>();
            var rev_right = new List<List<Revision>>();
            var rev_left = new List<List<Revision>>();

            // The ID Guid.Empty marks the working-copy node, which the selection handler keeps
            // from being switched to or deleted. Its empty Children list lets the child loop below
            // run on the last level.
            Revision fake_rev = new Revision();
            fake_rev.ID = Guid.Empty;

            if (_datasource.ChangedFromCurrentRevision)
                fake_rev.RevisionText = LanguageTexts.DefaultTexts.GetText("frmRevisions.LabelWorkingCopyChanges");
            else
                fake_rev.RevisionText = LanguageTexts.DefaultTexts.GetText("frmRevisions.LabelWorkingCopyNoChanges");
            fake_rev.Children = new List<Revision>();
            rev_path.Add(fake_rev);

            // Walking up through Parent and inserting at the front leaves the root at index 0 and
            // the working copy last, so a revision's index is its row.
            var current = tree.CurrentRevision;
            while (current != null)
            {
                rev_path.Insert(0, current);
                current = current.Parent;
            }

            ShapeBase parentShape = null;

            for (int level = 0; level < rev_path.Count; level++)
            {
                var rev = rev_path[level];

                // Path revisions sit at x = 0, y = level * 87, with a black border, each joined to
                // the one above.
                ShapeBase revisionShape = CreateShapeAndConnect(
                    rev,
                    0,
                    level * (rev_height + rev_dist_vert),
                    parentShape,
                    Brushes.White,
                    Brushes.Black);

                // Makes sure rev_right[level] and rev_left[level] exist. AddChildrenNodes may
                // already have created that row's list, and then its earlier nodes still count
                // here.
                rev_right.Add(new List<Revision>());
                rev_left.Add(new List<Revision>());

                foreach (var inner_rev in rev_path[level].Children)
                {
                    // Skips the child that continues the path, because the next level draws that
                    // child in the centre column.
                    if (rev_path.Count <= level + 1 || inner_rev != rev_path[level + 1])
                    {
                        // Picks a side by row occupancy. With empty rows the first branch lands at
                        // x = 150, the second at x = -150 and the third at x = 300. Descendants
                        // that earlier recursive calls placed in this row count too, so a deep
                        // branch pushes later branches outward.
                        if (rev_left[level].Count < rev_right[level].Count)
                        {
                            rev_left[level].Add(inner_rev);
                            ShapeBase rootShape = CreateShapeAndConnect(
                                inner_rev,
                                -1 * rev_left[level].Count * (rev_width + rev_dist_hori),
                                (level + 1) * (rev_height + rev_dist_vert),
                                revisionShape,
                                Brushes.White,
                                Brushes.Gray);

                            // Branches in rev_left are drawn at negative x, so their descendants
                            // are placed with left = true, which also negates x.
                            if (inner_rev.Children.Count > 0)
                                AddChildrenNodes(inner_rev.Children, rev_left, level + 1, 0, rootShape, true);
                        }
                        else
                        {
                            rev_right[level].Add(inner_rev);
                            ShapeBase rootShape = CreateShapeAndConnect(
                                inner_rev,
                                rev_right[level].Count * (rev_width + rev_dist_hori),
                                (level + 1) * (rev_height + rev_dist_vert),
                                revisionShape,
                                Brushes.White,
                                Brushes.Gray);

                            if (inner_rev.Children.Count > 0)
                                AddChildrenNodes(inner_rev.Children, rev_right, level + 1, 0, rootShape, false);
                        }
                    }
                }
                parentShape = revisionShape;
            }
        }

        /// <summary>
        /// Styles the new shape and, when there is a parent, links the parent's connector 0 to the
        /// child's connector 3 in the border colour, so path links are black and branch links grey.
        /// </summary>
        private ShapeBase CreateShapeAndConnect(Revision rev, int x, int y, ShapeBase parent_shape, Brush background, Brush border)
        {
            RevisionShape rShape = graphRevisions.AddShape(rev, new Point(x, y)) as RevisionShape;

            rShape.Width = rev_width;
            rShape.Height = rev_height;
            rShape.BackgroundBrush = background;
            Pen borderPen;
            if (!border_pens.TryGetValue(border, out borderPen))
            {
                borderPen = new Pen(border, 1F);
                border_pens.Add(border, borderPen);
            }
            rShape.BorderPen = borderPen;
            rShape.Font = font_reg;
            rShape.SmallFont = font_small;


            if (parent_shape != null)
            {
                graphRevisions.AddConnection(parent_shape.Connectors[0], rShape.Connectors[3], border);
            }
			return rShape;
        }

        /// <summary>
        /// Places a branch's descendants row by row. tree[level] counts the nodes already in row
        /// level+1 on this side, so each node lands at x = ±(count + offset) * 150, y = (level + 1)
        /// * 87. Example: into an empty row, the first child goes to x = 150, y = 174. The second
        /// sibling recurses with offset 1, so its own first child in an empty next row lands at (1
        /// + 1) * 150 = 300.
        /// </summary>
        private void AddChildrenNodes (List<Revision> list, List<List<Revision>> tree, int level, int offset, ShapeBase parent_shape, bool left)
        {
            // Adding at most one list is enough, because every caller passes a level no greater
            // than tree.Count.
            if (level >= tree.Count)
                tree.Add(new List<Revision>());

            for (int i = 0; i < list.Count; i++)
            {
                Revision rev = list[i];
                tree[level].Add(rev);

                ShapeBase revisionShape;

                if (left == true)
                {
                    revisionShape = CreateShapeAndConnect(
                        rev,
                        -(tree[level].Count + offset) * (rev_width + rev_dist_hori),
                        (level + 1) * (rev_height + rev_dist_vert),
                        parent_shape,
                        Brushes.White,
                        Brushes.Gray);
                }
                else
                {
                    revisionShape = CreateShapeAndConnect(
                        rev,
                        (tree[level].Count + offset) * (rev_width + rev_dist_hori),
                        (level + 1) * (rev_height + rev_dist_vert),
                        parent_shape,
                        Brushes.White,
                        Brushes.Gray);
                }

                if (rev.Children.Count > 0)
                    AddChildrenNodes(rev.Children, tree, level + 1, offset + i, revisionShape, left);
            }
        }
        #endregion

		/// <summary>
		/// A real revision can be switched to, and it can be deleted unless it is the root. The
		/// working-copy node allows neither action, and comparing always stays disabled.
		/// </summary>
		private void graphRevisions_SelectedRevisionChanged(object sender, EventArgs e)
		{
			bool isRev = (graphRevisions.SelectedRevision != null);

            if (isRev)
            {
                Revision rev = graphRevisions.SelectedRevision;
                Revision rev_work = _datasource.Revisions.CurrentRevision;
            }

			bool isFake = isRev && (graphRevisions.SelectedRevision.ID == Guid.Empty);
			bool isRoot = isRev && (graphRevisions.SelectedRevision == _datasource.Revisions.RootRevision);

			btnCompareRevisions.Enabled = false;
			btnSwitchToRevision.Enabled = (isRev && !isFake);
			btnDeleteRevision.Enabled = (isRev && !isRoot && !isFake);
		}

		/// <summary>
		/// Asks for the revision text, creates the revision through a ProgressWorker and then
		/// redraws the graph whether or not creation failed. A failure is reported from the
		/// exception's InnerException.
		/// </summary>
		private void btnCreateRevision_Click(object sender, EventArgs e)
		{
			frmRevisionText dlg = new frmRevisionText();
			if (dlg.ShowDialog() == DialogResult.Cancel) return;

			ProgressWorker worker = new ProgressWorker(LanguageTexts.DefaultTexts.GetText("progress.CreateNewRevision"),_datasource);
			worker.DoWork += delegate(object _sender, System.ComponentModel.DoWorkEventArgs _e)
				{
					_datasource.CreateNewRevision(dlg.txtRevisionText.Text,false);
				};

			worker.WorkCompleted += delegate(object _sender, System.ComponentModel.RunWorkerCompletedEventArgs _e)
				{
					if (_e.Error != null)
						TEMessageBox.ShowError("frmRevisions.CreateError", _e.Error.InnerException.Message);
				};
			worker.DoWorkerAndWait(false);

            CreateRevisionTree();
		}

		private void btnCompareRevisions_Click(object sender, EventArgs e)
		{

		}

		/// <summary>
		/// Stops early when a connected client blocks revision changes. If the working copy has
		/// changes, Cancel aborts, Yes first saves them as a new revision, and No goes straight to
		/// the switch.
		/// </summary>
		private void btnSwitchToRevision_Click(object sender, EventArgs e)
		{
			if (!isRevisionAllowed())
				return;

			Revision revision = graphRevisions.SelectedRevision;
			if (revision == null)
				return;

            // A worker's completion handler clears this flag, and it is read after DoWorkerAndWait
            // returns. A failed save then stops the switch, and a failed switch leaves NeedsReload
            // and the graph as they were.
            bool success = true;

			if (_datasource.ChangedFromCurrentRevision)
			{
				DialogResult result = TEMessageBox.ShowYesNoCancel("","frmRevisions.SaveBeforeSwitch");
				if (result == DialogResult.Cancel)
					return;

				if (result == DialogResult.Yes)
				{
					frmRevisionText dlg = new frmRevisionText();
					if (dlg.ShowDialog() == DialogResult.Cancel) return;

					bool allowed = true;
					ProgressWorker worker = new ProgressWorker(LanguageTexts.DefaultTexts.GetText("frmRevisions.ProgressCreateNewRevision"), _datasource);
					worker.DoWork += delegate(object _sender, System.ComponentModel.DoWorkEventArgs _e)
					{
						if (!_datasource.RevisionChangeAllowed())
						{
							allowed = false;
							return;
						}

						_datasource.CreateNewRevision(dlg.txtRevisionText.Text,false);
					};

					worker.WorkCompleted += delegate(object _sender, System.ComponentModel.RunWorkerCompletedEventArgs _e)
					{
						if (_e.Error != null)
						{
							TEMessageBox.ShowError("frmRevisions.CreateError", _e.Error.InnerException.Message);
							success = false;
						}
					};

					worker.DoWorkerAndWait(false);
					if (!allowed)
					{
						isRevisionAllowed();
						return;
					}
					if (!success)
						return;
				}
			}

            // Reset so that only the switch's own outcome decides whether the graph is rebuilt.
            success = true;
            ProgressWorker worker2 = new ProgressWorker(LanguageTexts.DefaultTexts.GetText("frmRevisions.ProgressSwitchToRevision"), _datasource);
			worker2.DoWork += delegate(object _sender, System.ComponentModel.DoWorkEventArgs _e)
			{
                _datasource.SwitchToRevision(revision,false);
			};
			worker2.WorkCompleted += delegate(object _sender, System.ComponentModel.RunWorkerCompletedEventArgs _e)
			{
				if (_e.Error != null)
				{
					TEMessageBox.ShowError("frmRevisions.SwitchError", _e.Error.InnerException.Message);
					success = false;
				}
			};
			worker2.DoWorkerAndWait(false);

			if (success)
			{
				NeedsReload = true;
				CreateRevisionTree();
				graphRevisions.SelectedRevision = revision;
			}
			
		}

		private void btnDeleteRevision_Click(object sender, EventArgs e)
		{
			// The selection handler enables this button only for a revision that is neither the
			// root nor the working copy, so the revision's Parent can be selected after the
			// redraw.
			Revision revision = graphRevisions.SelectedRevision;

			if (TEMessageBox.ShowYesNo("","frmRevisions.DeleteRevision",revision.RevisionNumber) == DialogResult.No)
				return;

			_datasource.DeleteRevision(revision);
            CreateRevisionTree();
            graphRevisions.SelectedRevision = revision.Parent;
		}

		/// <summary>
		/// Returns true when the data source allows revision changes. Otherwise it names one
		/// connected client in a warning: the first client whose username differs from the
		/// session's, or the first client in the table if there is no other. It then refreshes the
		/// buttons and returns false.
		/// </summary>
		private bool isRevisionAllowed()
		{
			if (!_datasource.RevisionChangeAllowed())
			{
				DataTable clientTable = _datasource.GetConnectedClients();

				List<String> users = new List<string>();
				// Builds a DataTable.Select filter. Doubling single quotes keeps a name containing
				// ' from ending the string literal, and a null username is treated as empty.
				String ex_user = "username not like '" + (_session.Username ?? "").Replace("'", "''") + "'";
				DataRow[] rows = clientTable.Select(ex_user);
				string autor = clientTable.Rows[0]["username"] as string;

				if (rows.Length > 0)
					autor = rows[0]["username"] as string;

				for (int i = 0; i < clientTable.Rows.Count; i++)
				{
					string user = clientTable.Rows[i]["username"] as string;
					if (!users.Contains(user) && !string.Equals(autor, user))
						users.Add(user);
				}

                TEMessageBox.ShowWarning("frmRevisions.Disallowed", autor ?? " - ");

				graphRevisions_SelectedRevisionChanged(this, EventArgs.Empty); 
				
				return false;
			}
			return true;
		}
    }
}
