/*
 * Shows the context information entries of the open data source in a virtual-mode grid and lets
 * the user edit, add, remove and import them. The grid holds no data itself: cell values and row
 * heights are read from and written back to a DataRowCache. That cache is built when a
 * DataSourceOpened notification arrives and stays null otherwise, which keeps the menu and import
 * disabled. Files dropped on the grid or picked through the menu are expanded recursively into a
 * path list on a progress worker, then stored through the data source's context information
 * object, after which the grid row count is resynchronised from the cache. Dragging selected rows
 * out by their row header hands their ids to other windows under DRAG_CONTEXTINFO, and edits,
 * removals and cursor changes are reported to the other windows through Notify.
 */
using System;
using System.Collections.Generic;
using Telvinia.Event;
using Telvinia.Globalization;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using Telvinia.TE.DataSource;
using Telvinia.TE.Components;
using Telvinia.TE.Forms;
using System.IO;

namespace TranslationEditor3.Windows
{
    /// <summary>
    /// dockable window that allows the editiong of context information
    /// </summary>
    public class WindowContextInformation : Window
    {
        /// <summary>
        /// the drag and drop data identifier
        /// the data is a list with the selected context information ids
        /// </summary>
        public const string DRAG_CONTEXTINFO = "INTERNAL_CONTEXTINFO";
        /// <summary>
        /// Number of collected files above which the import asks for confirmation first: 30 files
        /// import without a question, 31 trigger the yes/no box.
        /// </summary>
        private const int MAXIMPORTFILES = 30;

        /// <summary>
        /// initializes the instance
        /// </summary>
        /// <param name="session"></param>
        public WindowContextInformation(SessionData session)
            : base(session, "WindowContextInformation")
        {
            // Layout is suspended while the grid is built and wired, and resumed once the dock
            // settings are applied further down.
            SuspendLayout();

            dgvContextInformation = new CnPDataGridView();
            dgvContextInformation.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            dgvContextInformation.RowHeadersVisible = true;
            dgvContextInformation.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
            dgvContextInformation.DefaultCellStyle.WrapMode = DataGridViewTriState.True;
            dgvContextInformation.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			dgvContextInformation.Dock = DockStyle.Fill;
            dgvContextInformation.Name = "dgvContextInformation";
            dgvContextInformation.TabIndex = 0;
            Controls.Add(dgvContextInformation);

            dgvContextInformation.AlternatingRowsDefaultCellStyle.BackColor = ColorTranslator.FromHtml("#CBDCE1");
            dgvContextInformation.AutoGenerateColumns = false;
            dgvContextInformation.AllowUserToAddRows = false;
            dgvContextInformation.AllowUserToDeleteRows = false;
            dgvContextInformation.ShowCellToolTips = false;
            // In virtual mode the grid keeps no values; every cell value and row height is
            // requested from and pushed to the handlers below, which read and write
            // m_contextcache.
            dgvContextInformation.VirtualMode = true;
            // Drops are accepted only as file drops (see HandleGridContextInfoDragEnter), which
            // feed the file import.
            dgvContextInformation.AllowDrop = true;
            dgvContextInformation.DataError += Helpers.HandleDataError;
            dgvContextInformation.CellValueNeeded += HandleGridContextInfoCellValueNeeded;
            dgvContextInformation.CellValuePushed += HandleGridContextInfoCellValuePushed;
            dgvContextInformation.RowHeightInfoNeeded += HandleGridContextInfoRowHeightInfoNeeded;
            dgvContextInformation.RowHeightInfoPushed += HandleGridContextInfoRowHeightInfoPushed;
            dgvContextInformation.CurrentCellChanged += HandleGridContextInfoCurrentCellChanged;
            dgvContextInformation.MouseDown += HandleGridContextInfoMouseDown;
            dgvContextInformation.MouseMove += HandleGridContextInfoMouseMove;
            dgvContextInformation.DragDrop += HandleGridContextInfoDragDrop;
            dgvContextInformation.DragOver += HandleGridContextInfoDragOver;
            dgvContextInformation.DragEnter += HandleGridContextInfoDragEnter;

            // The context menu is attached to the grid here; its texts are localized each time it
            // opens.
            CreateContextInfoContextMenu();
            

            DockAreas = WeifenLuo.WinFormsUI.Docking.DockAreas.Document;
            TabText = "Context Information";
            Text = "Context Information";
            ResumeLayout(false);

            // prepare the MainMenu
            mnuContextInfo = new ToolStripMenuItem("Context Information");
            mnuContextInfo.Name = "mnuContextInfo";
            mnuContextInfoImport = new ToolStripMenuItem("Import Files...");
            mnuContextInfoImport.Name = "mnuContextInfoImport";
            mnuContextInfoImport.Click += HandleContextInfoImportClick;
            mnuContextInfo.DropDownItems.AddRange(new ToolStripItem[] { mnuContextInfoImport });
            // Stays disabled until a data source supporting context information is opened (see
            // Update and UpdateMenuStates).
            mnuContextInfo.Enabled = false;
            LanguageTexts.DefaultTexts.LocalizeControls(mnuContextInfo, "WindowContextInformation");


            CloseButton = false; // disable close button in control box
        }

        /// <summary>
        /// gets whether the object can be activated (focused)
        /// </summary>
        public override bool CanActivate
        {
            get { return true; }
        }

        /// <summary>
        /// gets the context types this control offers
        /// </summary>
        public override ContextTypes ContextTypes
        {
            // This window offers no context types of its own.
            get { return ContextTypes.None; }
        }

        /// <summary>
        /// gets the number of rows in the grid
        /// </summary>
        public override int RecordCount
        {
            // Both record counts are the grid row count, which the code keeps equal to the cache
            // length.
            get { return dgvContextInformation.RowCount; }
        }

        /// <summary>
        /// gets the number of records
        /// </summary>
        public override int TotalRecords
        {
            get { return dgvContextInformation.RowCount; }
        }

        /// <summary>
        /// should re-translate UI
        /// </summary>
        protected override void UpdateLanguage()
        {
            LanguageTexts.DefaultTexts.LocalizeControls(mnuContextInfo, "WindowContextInformation");
            // Header keys are built from DataPropertyName, e.g. the title column gives
            // "ContextInformationGrid.title", the same keys CreateColumns uses when it first sets
            // the headers.
            foreach (DataGridViewColumn column in dgvContextInformation.Columns)
            {
                string txt = string.Format("ContextInformationGrid.{0}", column.DataPropertyName);
                column.HeaderText = LanguageTexts.DefaultTexts.GetText(txt);
            }
        }

        /// <summary>
        /// Runs when the cache reports a change and is also called directly at the end of
        /// ImportFiles; it resizes the virtual grid to the cache length and repaints it.
        /// </summary>
        private void HandleContextCacheChanged(object sender, EventArgs e)
        {
            dgvContextInformation.SuspendLayout();
            dgvContextInformation.RowCount = m_contextcache.Length;
            if (dgvContextInformation.RowCount != 0)
            {
                // Re-requests the height information from row 0 onward, through
                // HandleGridContextInfoRowHeightInfoNeeded; skipped on an empty grid, where row 0
                // does not exist.
                dgvContextInformation.UpdateRowHeightInfo(0, true);
            }
            dgvContextInformation.Invalidate();
            dgvContextInformation.ResumeLayout();
            // Lets other windows refresh their record count display.
            Notify(WindowInfo.RecordCountChanged);
        }

        private void HandleContextInfoImportClick(object sender, EventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = LanguageTexts.DefaultTexts.GetText("select.AllFiles") + "|*.*";
            dlg.Multiselect = true;
            dlg.RestoreDirectory = true;
            // Opens in the user's last used directory; with Multiselect, several files can be
            // imported in one go.
            dlg.InitialDirectory = Session_.UserSettings.LastDirectory;
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                ImportFiles(dlg.FileNames);
            }
        }

        private void HandleGridContextInfoDragEnter(object sender, DragEventArgs e)
        {
            // Only a file drop gets the Copy effect; every other drag format, including
            // DRAG_CONTEXTINFO from this grid itself, is refused with None.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effect = DragDropEffects.Copy;
                return;
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }
        }

        private void HandleGridContextInfoDragOver(object sender, DragEventArgs e)
        {
        }

        /// <summary>
        /// Imports the files and folders dropped onto the grid; non-file data is ignored.
        /// </summary>
        private void HandleGridContextInfoDragDrop(object sender, DragEventArgs e)
        {
            if (!e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                return;
            }

            string[] filenames = (string[]) e.Data.GetData(DataFormats.FileDrop);
            ImportFiles(filenames);        
        }

        /// <summary>
        /// Imports the given files or folders in two progress phases: first the paths are expanded
        /// into a flat file list, then the list is stored through the context information object.
        /// Nothing happens while no data source is open or no cache exists.
        /// </summary>
        private void ImportFiles(ICollection<string> files)
        {
            if (Session_.DataSource == null || m_contextcache == null)
            {
                return;
            }
            List<string> filelist = new List<string>();
            ProgressWorker wrk = new ProgressWorker(LanguageTexts.DefaultTexts.GetText("WindowContextInformation.SearchFiles"), null);
            // Phase one runs on the worker: each entry is expanded by GetAllFiles into filelist,
            // which is read again on this thread after the wait.
            wrk.DoWork += delegate(object _sender, DoWorkEventArgs _e)
            {
                BackgroundWorker worker = _sender as BackgroundWorker;
                if (!worker.CancellationPending)
                {
                    foreach (string fl in files)
                    {
                        GetAllFiles(filelist, fl, worker);
                    }
                }
            };
            wrk.DoWorkerAndWait(true);
            // A cancelled search aborts the import before anything is stored.
            if (wrk.Cancelled)
            {
                return;
            }

            // Large imports need confirmation, e.g. a folder expanding to 250 files asks once with
            // the count 250; answering No stores nothing.
            if (filelist.Count > MAXIMPORTFILES)
            {
                if (TEMessageBox.ShowYesNo("Import", "WindowContextInformation.AskImportFiles", filelist.Count) == DialogResult.No)
                 {
                     return;
                 }
            }

            IContextInformation context = Session_.DataSource.GetContextInformation();

            dgvContextInformation.SuspendLayout();
            // The cache handler is detached during the store so that no CacheChanged raised
            // meanwhile refreshes the grid mid-import; it is re-attached after the wait and one
            // refresh is done explicitly.
            m_contextcache.CacheChanged -= new EventHandler(HandleContextCacheChanged);
            // The context information object is passed to the second worker, unlike the first
            // phase, which passes null.
            wrk = new ProgressWorker(LanguageTexts.DefaultTexts.GetText("WindowContextInformation.ImportFiles"), context);
            wrk.DoWork += delegate(object _sender, DoWorkEventArgs _e)
            {
                context.StoreFiles(filelist);
            };
            wrk.DoWorkerAndWait(true);

            m_contextcache.CacheChanged += new EventHandler(HandleContextCacheChanged);
            // A single manual refresh brings the row count in line with the cache once the store
            // is done.
            HandleContextCacheChanged(null, EventArgs.Empty);
            dgvContextInformation.ResumeLayout();
        }

        /// <summary>
        /// Appends path to filelist if it is a file, or recursively every file below it if it is a
        /// folder; subfolders are walked before the folder's own files. A path that is neither is
        /// skipped.
        /// </summary>
        private void GetAllFiles(List<string> filelist, string path, BackgroundWorker bw)
        {
            if (bw.CancellationPending)
            {
                return;
            }

            if (File.Exists(path))
            {
                filelist.Add(path);
                if (bw != null)
                {
                    // The progress value wraps at 100, e.g. after 250 files it reports 50.
                    bw.ReportProgress(filelist.Count % 100);
                }
            }
            else
            {
                DirectoryInfo folder = new DirectoryInfo(path);
                if (!folder.Exists)
                {
                    return;
                }

                foreach (DirectoryInfo dr in folder.GetDirectories())
                {
                    GetAllFiles(filelist, dr.FullName, bw);
                }

                // Cancellation is checked per file here as well as on entry, so a cancelled search
                // stops partway through a large folder.
                foreach (FileInfo fl in folder.GetFiles())
                {
                    if (bw.CancellationPending)
                    {
                        break;
                    }
                    filelist.Add(fl.FullName);
                    if (bw != null)
                    {
                        bw.ReportProgress(filelist.Count % 100);
                    }
                }
            }

        }


        /// <summary>
        /// this identifier is used to control dragging (used internaly)
        /// </summary>
        private Rectangle m_dragrect = Rectangle.Empty;
        /// <summary>
        /// Starts an internal drag once the left button, pressed on a row header, moves outside the
        /// rectangle set in HandleGridContextInfoMouseDown.
        /// </summary>
        private void HandleGridContextInfoMouseMove(object sender, MouseEventArgs e)
        {
            if ((e.Button & MouseButtons.Left) != MouseButtons.Left)
            {
                return;
            }
            // An empty rectangle means the press was not on a row header, so no drag starts.
            if (m_dragrect == Rectangle.Empty)
            {
                return;
            }
            
            // Rectangle.Contains includes the left and top edges but not the right and bottom;
            // e.g. a 4x4 rectangle at (98,48) contains (101,50) but not (102,50).
            if (!m_dragrect.Contains(e.Location))
            {
                List<int> ids = new List<int>();
                foreach (DataGridViewRow row in dgvContextInformation.SelectedRows)
                {
                    // The value of the "id" column of every selected row goes into the list; the
                    // cast expects that cell to hold an int.
                    ids.Add((int) row.Cells["id"].Value);
                }

                DataObject obj = new DataObject();
                obj.SetData(DRAG_CONTEXTINFO, ids);
                // Link is the only effect offered, and this grid's own DragEnter refuses the
                // format, so the ids can only be dropped on other targets.
                dgvContextInformation.DoDragDrop(obj, DragDropEffects.Link);
            }
            
        }

        private void HandleGridContextInfoMouseDown(object sender, MouseEventArgs e)
        {
            // Only a press on a row header arms dragging; any other press clears the rectangle.
            if (dgvContextInformation.HitTest(e.X, e.Y).Type != DataGridViewHitTestType.RowHeader)
            {
                m_dragrect = Rectangle.Empty;
                return;
            }
            Size dragsize = SystemInformation.DragSize;
            // The rectangle has the system drag size centred on the press, e.g. with a 4x4 drag
            // size a press at (100,50) gives (98,48,4,4).
            m_dragrect = new Rectangle(e.X - (dragsize.Width / 2), e.Y - (dragsize.Height / 2), dragsize.Width, dragsize.Height);
        }

        /// <summary>
        /// creates the context menu
        /// </summary>
        private void CreateContextInfoContextMenu()
        {
            ContextMenuStrip mnu = new ContextMenuStrip();
            mnu.Name = "contextinfoMenu";
            ToolStripMenuItem item;

            // Cut, Copy and Paste forward to the inherited methods, packing the menu item's sender
            // and event args into an object array.
            item = new ToolStripMenuItem("&Cut", Resources.Properties.Resources.ImageCut16x16, delegate(object sender, EventArgs e)
            {
                Cut(new object[] { sender, e });
            });
            // Magenta pixels in the item images are drawn transparent.
            item.ImageTransparentColor = Color.Magenta;
            item.Name = "Cut";
            mnu.Items.Add(item);

            item = new ToolStripMenuItem("&Copy", Resources.Properties.Resources.ImageCopy16x16, delegate(object sender, EventArgs e)
            {
                Copy(new object[] { sender, e });
            });
            item.ImageTransparentColor = Color.Magenta;
            item.Name = "Copy";
            mnu.Items.Add(item);

            item = new ToolStripMenuItem("&Paste", Resources.Properties.Resources.ImagePaste16x16, delegate(object sender, EventArgs e)
            {
                Paste(new object[] { sender, e });
            });
            item.ImageTransparentColor = Color.Magenta;
            item.Name = "Paste";
            mnu.Items.Add(item);

            // add-entry contentd
            ToolStripSeparator sepRow = new ToolStripSeparator();
		    sepRow.Name = "SepAddEntry";
		    mnu.Items.Add(sepRow);
		    
		    item = new ToolStripMenuItem("Add &Entry");
		    item.Name = "AddEntry";
		    mnu.Items.Add(item);
		    item.Click += HandleAddEntryItemClick;

            item = new ToolStripMenuItem("Remove &Entry");
		    item.Name = "RemoveEntry";
		    mnu.Items.Add(item);
		    item.Click += HandleRemoveEntryItemClick;

            // Texts are localized on each opening, using the menu name as the key prefix.
            mnu.Opened += HandleGridContextInfoContextMenuOpened;
            dgvContextInformation.ContextMenuStrip = mnu;
        }

        private void HandleGridContextInfoContextMenuOpened(object sender, EventArgs e)
        {
            DataGridViewCell cell = dgvContextInformation.CurrentCell;
            ContextMenuStrip mnu = dgvContextInformation.ContextMenuStrip;
            LanguageTexts.DefaultTexts.LocalizeControls(mnu, mnu.Name);
        }

        /// <summary>
        /// Creates and stores an empty content entry, then moves the current cell to the last row,
        /// keeping the current column or using column 0 when there is none.
        /// </summary>
        private void HandleAddEntryItemClick(object sender, EventArgs e)
        {
            ContentStream cs = Session_.DataSource.GetContextInformation().CreateContent();
            Session_.DataSource.GetContextInformation().StoreContent(cs);
            // With no rows after storing there is no row to select.
            if (dgvContextInformation.RowCount == 0)
            {
                return;
            }
            // Refreshes the height information of the last row only before it becomes current.
            dgvContextInformation.UpdateRowHeightInfo(dgvContextInformation.RowCount - 1, false);
            int colindex = dgvContextInformation.CurrentCell != null ? dgvContextInformation.CurrentCell.ColumnIndex : 0;
            dgvContextInformation.CurrentCell = dgvContextInformation[colindex, dgvContextInformation.RowCount - 1];
        }

        /// <summary>
        /// removes the selected entry (requests the context information object to do so)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HandleRemoveEntryItemClick(object sender, EventArgs e)
        {
            // Without a current cell there is no row to take the id from.
            if (dgvContextInformation.CurrentCell == null)
            {
                return;
            }

            bool asked = false;
            // The entry to delete is the current row's, not the whole selection.
            int id = (int)dgvContextInformation.CurrentRow.Cells["id"].Value;
            IContextInformation context = Session_.DataSource.GetContextInformation();
            // Each key maps to a list of referenced content ids; only keys whose list contains
            // this id are touched.
            Dictionary<int, List<int>> refids = context.GetContentReferences();
            foreach (KeyValuePair<int, List<int>> kvp in refids)
            {
                if (!kvp.Value.Contains(id))
                {
                    continue;
                }
                // The question is asked once, at the first reference found; answering anything but
                // Yes returns before any reference or the entry itself is removed.
                if (!asked)
                {
                    asked = true;
                    // any references, start asking
                    if (TEMessageBox.ShowYesNo("TODO", "WindowContextInformation.AskDeleteRefs") != DialogResult.Yes)
                    {
                        return;
                    }
                }

                context.RemoveContentReference(kvp.Key, id);
                // Each removed reference is reported with the deleted id so that other windows can
                // refresh the affected entry.
                Notify(WindowInfo.ContextInfoValueModified, id, null);
            }

            // Reached when no reference exists or after all references were removed.
            context.RemoveContent(id);
        }

        /// <summary>
        /// the selected context information cell has changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HandleGridContextInfoCurrentCellChanged(object sender, EventArgs e)
        {
            // A notification goes out when a cell is current, or when none is and the grid is
            // empty, so the edit control can show the empty state; a cleared cursor on a non-empty
            // grid, as after StoreCursor, sends nothing.
            if (dgvContextInformation.CurrentCell == null)
            {
                if(dgvContextInformation.RowCount == 0)
                {
                    Notify(WindowInfo.EditControlPresentCellContent, dgvContextInformation.CurrentCellAddress, dgvContextInformation.CurrentCell);
                }
            }
            else
            {
                Notify(WindowInfo.EditControlPresentCellContent, dgvContextInformation.CurrentCellAddress, dgvContextInformation.CurrentCell);
            }
        }

        /// <summary>
        /// Rebuilds the five grid columns. Cell values are fetched with the grid column index used
        /// directly as the cached row's column index, so this order has to match the column order
        /// of the rows in the cache.
        /// </summary>
        private void CreateColumns()
        {
            if (Session_.DataSource == null)
            {
                return;
            }

            dgvContextInformation.Columns.Clear();
            DataGridViewColumn col;

            // Column ID
            col = new TETextBoxColumn("id", "ID", false, false);
            // Ids are shown only and cannot be edited.
            col.ReadOnly = true;
            col.HeaderText = LanguageTexts.DefaultTexts.GetText("ContextInformationGrid.id");
            col.DataPropertyName = "id";
            col.ValueType = typeof(int);
            dgvContextInformation.Columns.Add(col);

            // Column Type
            col = new TETextBoxColumn("datatype", "Type", false, false);
            col.DataPropertyName = "datatype";
            col.ValueType = typeof(string);
            col.HeaderText = LanguageTexts.DefaultTexts.GetText("ContextInformationGrid.datatype");
            ((TETextBoxColumn)col).Multiline = false;
            ((TETextBoxColumn)col).MaxInputLength = 255;
            dgvContextInformation.Columns.Add(col);

            // Column Title
            col = new TETextBoxColumn("title", "Title", false, false);
            col.DataPropertyName = "title";
            col.HeaderText = LanguageTexts.DefaultTexts.GetText("ContextInformationGrid.title");
            col.ValueType = typeof(string);
            ((TETextBoxColumn)col).Multiline = false;
            ((TETextBoxColumn)col).MaxInputLength = 255;
            dgvContextInformation.Columns.Add(col);

            // Column Description
            col = new TETextBoxColumn("description", "Description", false, false);
            col.DataPropertyName = "description";
            col.HeaderText = LanguageTexts.DefaultTexts.GetText("ContextInformationGrid.description");
            col.ValueType = typeof(string);
            dgvContextInformation.Columns.Add(col);

            // Column Has Content
            col = new DataGridViewCheckBoxColumn(false);
            col.Name = "_hascontent";
            col.HeaderText = LanguageTexts.DefaultTexts.GetText("ContextInformationGrid._hascontent");
            // Read-only check box showing whether the entry has content.
            col.ReadOnly = true;
            col.DataPropertyName = "_hascontent";
            col.ValueType = typeof(bool);
            dgvContextInformation.Columns.Add(col);
        }

        /// <summary>
        /// Keeps user-changed row heights in the cache; Handled tells the grid the height was taken
        /// care of here.
        /// </summary>
        private void HandleGridContextInfoRowHeightInfoPushed(object sender, DataGridViewRowHeightInfoPushedEventArgs e)
        {
            m_contextcache.SetRowHeight(m_contextcache.Rows[e.RowIndex], e.Height);
            e.Handled = true;
        }

        private void HandleGridContextInfoRowHeightInfoNeeded(object sender, DataGridViewRowHeightInfoNeededEventArgs e)
        {
            // Rows beyond the cache length keep the grid's default height.
            if (e.RowIndex >= m_contextcache.Length)
            {
                return;
            }
            e.Height = m_contextcache.GetRowHeight(m_contextcache.Rows[e.RowIndex]);
        }

        /// <summary>
        /// Writes an edited value back to the cached row and reports it with its old and new value.
        /// </summary>
        private void HandleGridContextInfoCellValuePushed(object sender, DataGridViewCellValueEventArgs e)
        {
            object oldval = m_contextcache.Rows[e.RowIndex][e.ColumnIndex];
            if (e.Value == null)
            {
                // A cleared cell takes the table column's default value instead of null.
                e.Value = m_contextcache.Rows[e.RowIndex].Table.Columns[e.ColumnIndex].DefaultValue;
            }
                        
            // An unchanged value is neither written nor reported, e.g. confirming a title without
            // changing it sends no notification.
            if (oldval.Equals(e.Value))
            {
                return;
            }

            m_contextcache.Rows[e.RowIndex][e.ColumnIndex] = e.Value;
            Notify(WindowInfo.ContextInfoValueModified, oldval, e.Value);
        }

        private void HandleGridContextInfoCellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
        {
            // Rows beyond the cache length are left without a value.
            if (e.RowIndex >= m_contextcache.Length)
            {
                return;
            }

            e.Value = m_contextcache.Rows[e.RowIndex][e.ColumnIndex];
        }

        /// <summary>
        /// should return the menu
        /// </summary>
        /// <returns></returns>
        public override Dictionary<ToolStripItem, List<MenuItemEntry>> GetMenu()
        {
            // Returns one Tools entry whose list holds the context information menu and a
            // separator, each with the position and MenuEntry flags given here.
            Dictionary<ToolStripItem, List<MenuItemEntry>> ret = new Dictionary<ToolStripItem, List<MenuItemEntry>>();
            List<MenuItemEntry> ar = new List<MenuItemEntry>();
            ToolStripItem item;

            item = new ToolStripMenuItem(LanguageTexts.DefaultTexts.GetText("frmMain.mnuTools"));
            item.Name = "mnuTools";
            ar.Add(new MenuItemEntry(0, mnuContextInfo, new MenuEntry(false, false, false, false, false)));
            ar.Add(new MenuItemEntry(-1, new ToolStripSeparator() { Name = "anyname012345" }, new MenuEntry(true, true, true, true, true)));            

            ret.Add(item, ar);
            return ret;
        }

        /// <summary>
        /// should update menustates like enabled, checked... for the given menuitem
        /// </summary>
        /// <param name="enabled"></param>
        public override void UpdateMenuStates(bool enabled)
        {
            // The state depends only on whether a data source and a cache exist, not on the passed
            // flag.
            bool isopen = Session_.DataSource != null && m_contextcache != null;
            mnuContextInfo.Enabled = isopen;
        }

        /// <summary>
        /// should return a control that can edit the current cell
        /// </summary>
        /// <returns></returns>
        public override ExpandControl GetExpandControl()
        {
            ExpandedStreamCell ctrl = new ExpandedStreamCell();
            // Context information is assigned to the control only when a data source is open and
            // supports it.
            if (Session_.DataSource != null && Session_.DataSource.SupportsContextInformation)
            {
                ctrl.ContextInformation = Session_.DataSource.GetContextInformation();
            }

            ctrl.Name = "ExpandedStreamCell";
            ctrl.Dock = DockStyle.Fill;
            LanguageTexts.DefaultTexts.LocalizeControls(ctrl, ctrl.Name);
            return ctrl;
        }

        /// <summary>
        /// gets called every time a notification is send (usually by the windows)
        /// </summary>
        /// <param name="name"></param>
        /// <param name="info"></param>
        /// <param name="data"></param>
        public override void Update(string name, WindowInfo info, params object[] data)
        {
            switch (info)
            {
                case WindowInfo.DataSourceOpened:
                    // Without a data source or without context information support, the grid is
                    // cleared and grid and menu are disabled, leaving the cache null so
                    // ImportFiles and UpdateMenuStates treat the window as closed.
                    if (Session_.DataSource == null || !Session_.DataSource.SupportsContextInformation)
                    {
                        dgvContextInformation.Rows.Clear();
                        m_contextcache = null;
                        mnuContextInfo.Enabled = false;
                        dgvContextInformation.Enabled = false;
                        return;
                    }

                    dgvContextInformation.SuspendLayout();
                    // The cell font follows the data source's ini settings and effective source
                    // culture.
                    dgvContextInformation.DefaultCellStyle.Font = Helpers.BuildIniFont(Session_.DataSource.IniObject, Session_.DataSource.EffSrcCul);
                    dgvContextInformation.Enabled = true;
                    mnuContextInfo.Enabled = true;
                    // A new cache is built from all content, keyed by the "id" column.
                    m_contextcache = new DataRowCache<int>(Session_.DataSource.GetContextInformation().GetAllContent(), "id");
                    m_contextcache.ShowUntranslatable = true;
			        // Columns are created before RowCount is set, so the value requests caused by
			        // the new row count find the columns in place.
			        CreateColumns();
                    dgvContextInformation.RowCount = m_contextcache.Length;
                    // Subscribing after RowCount is set keeps the initial fill from reaching
                    // HandleContextCacheChanged.
                    m_contextcache.CacheChanged += HandleContextCacheChanged;
                    dgvContextInformation.ResumeLayout();
                    break;
                case WindowInfo.CommitContentChanges:
                    // Commits a pending cell edit to the cache through
                    // HandleGridContextInfoCellValuePushed.
                    dgvContextInformation.EndEdit();
                    break;                
                case WindowInfo.StoreCursor:
                    // The pending edit is dropped, not committed, before the current cell is
                    // remembered and cleared.
                    dgvContextInformation.CancelEdit();
                    m_curcellpos = dgvContextInformation.CurrentCell;
                    dgvContextInformation.CurrentCell = null;
                    break;
                case WindowInfo.RestoreCursor:
                    // Any exception from reassigning, for example when the stored cell is no
                    // longer part of the grid, is discarded and the cursor stays cleared.
                    try
                    {
                        dgvContextInformation.CurrentCell = m_curcellpos;
                    }
                    catch (Exception)
                    {
                    }
                    break;                
                case WindowInfo.ContextInfoRefreshContent:
                    // Repaints so the virtual grid requests its visible values from the cache
                    // again.
                    dgvContextInformation.Invalidate();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// the datagridview
        /// </summary>
        private DataGridView dgvContextInformation;
        /// <summary>
        /// the data source
        /// </summary>
        private DataRowCache<int> m_contextcache;
        /// <summary>
        /// the old cell position
        /// </summary>
        private DataGridViewCell m_curcellpos;
        /// <summary>
        /// the context info mainmenu
        /// </summary>
        private ToolStripMenuItem mnuContextInfo;
        /// <summary>
        /// the import items menu
        /// </summary>
        private ToolStripMenuItem mnuContextInfoImport;
    }
}
