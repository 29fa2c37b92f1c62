/*
 * Hosts a TermViewer that fills this docked window and keeps it pointed at the source and target
 * cells of the translation grid's selected row. Update receives session notifications. On open, on
 * data-source load or on a terminology change, it rebuilds the fonts and the term data and then
 * refreshes. Cell changes from the grid named "dgvTranslation" pick the current cell. That cell is
 * stored in m_currentcell even while the window is hidden, so OnDockStateChanged can replay it
 * once the window is shown. Callbacks from the viewer are re-sent through Notify as Terminologies
 * notifications.
 */
using System;
using System.Windows.Forms;

using WeifenLuo.WinFormsUI.Docking;

using Telvinia.Event;
using Telvinia.TE.Components;

namespace TranslationEditor3.Windows
{
    public class WindowTerminologyContext : Window
    {
        private TermViewer m_termviewer;
        /// <summary>
        /// Last cell reported by the translation grid, kept even when a refresh is skipped so later
        /// dock-state or data changes can redo it.
        /// </summary>
        private DataGridViewCell m_currentcell;

        public WindowTerminologyContext(SessionData session)
            : base(session, "WindowTerminologyContext")
        {
            DockAreas = DockAreas.DockRight | DockAreas.DockBottom | DockAreas.DockLeft | DockAreas.DockTop | DockAreas.Float;
            Icon = Resources.Properties.Resources.IconWindowTerminology;
            TabText = "WindowTerminologyContext";
            this.Text = "WindowTerminologyContext";

            m_termviewer = new TermViewer();
            m_termviewer.Dock = DockStyle.Fill;
            // Routes the viewer's own notifications to raiseTermChangeNotification.
            m_termviewer.notificationCB = new TermViewer.NotificationRaiser(this.raiseTermChangeNotification);
            this.Controls.Add(m_termviewer);
        }

        #region Inherited members
        //------------------------------------------------------------
        // Inherited members
        public override bool CanActivate
        {
            get
            {
                return false;
            }
        }

        public override ContextTypes ContextTypes
        {
            get
            {
                return ContextTypes.None;
            }
        }

        protected override void UpdateLanguage()
        {
        }
        #endregion

        private void UpdateSelf(DataGridViewCell cell)
        {
            // Stored before any early return, so a cell chosen while hidden, unloaded or without
            // read rights is still used by the next refresh.
            m_currentcell = cell;
            if (DockState == DockState.Hidden || DockState == DockState.Unknown)    // No work when we are hidden or not docked
                return;

            // A row or column index below zero, such as -1 for a header cell, means there is no
            // data row to look up.
            if (cell == null || cell.RowIndex < 0 || cell.ColumnIndex < 0 || Session_.DataSource == null)    // Not selected or nothing to work with
                return;

            // Check the right to read terminology
            if (!Session_.TaskRights.CanReadTerminology)
                return;

            // Determine Culs
            Telvinia.Globalization.Cul srcCul = Session_.DataSource.EffSrcCul;
            Telvinia.Globalization.Cul tgtCul = Session_.DataSource.EffTgtCul;

            // Update viewer
            m_termviewer.CurrentSourceCell = cell.DataGridView[srcCul.ColNameText, cell.RowIndex];
            // Both cells are found by column name in the selected cell's own grid and row, so the
            // clicked column does not matter; a missing column name makes the DataGridView indexer
            // throw.
            m_termviewer.CurrentTargetCell = cell.DataGridView[tgtCul.ColNameText, cell.RowIndex];
            m_termviewer.CurrentDragSourceCell = cell;

            // Runs only after all three cells are set, since the viewer reads them.
            m_termviewer.UpdateTerminologyContext();
        }

        /// <summary>
        /// Shown again, the window takes the string chosen while it was hidden.
        /// </summary>
        protected override void OnDockStateChanged(EventArgs e)
        {
            base.OnDockStateChanged(e);
            UpdateSelf(m_currentcell);
        }

        public override void Update(string name, WindowInfo info, params object[] data)
        {
            switch (info)
            {
                case WindowInfo.Opened:
                case WindowInfo.DataSourceLoaded:
                case WindowInfo.Terminologies:
                    // Term data is loaded only when a data source exists and at least one
                    // terminology is present; otherwise the viewer is cleared with null.
                    if (Session_.DataSource != null && Session_.Terminologies.Count > 0)
                    {
                        // When Display/SingleFont is "True", the source side also uses the target
                        // culture's font so both columns match; a missing key reads as "False".
                        if (Convert.ToBoolean(Session_.DataSource.IniObject.GetSectionValue("Display", "SingleFont", Boolean.FalseString)))
                            m_termviewer.SourceFont = Helpers.BuildIniFont(Session_.DataSource.IniObject, Session_.DataSource.EffTgtCul);
                        else
                            m_termviewer.SourceFont = Helpers.BuildIniFont(Session_.DataSource.IniObject, Session_.DataSource.EffSrcCul);
                        m_termviewer.TargetFont = Helpers.BuildIniFont(Session_.DataSource.IniObject, Session_.DataSource.EffTgtCul);
                        m_termviewer.DataSource = Session_.Terminologies.CurrentTerminology.GetTerminology(Session_.DataSource.EffSrcCul, Session_.DataSource.EffTgtCul);
                    }
                    else
                    {
                        m_termviewer.DataSource = null;
                    }
                    // Re-applies the stored cell because new fonts or term data change what the
                    // viewer shows for the same row.
                    UpdateSelf(m_currentcell);
                    break;
                case WindowInfo.Selected:
                    UpdateSelf(m_currentcell);
                    break;
                case WindowInfo.CurrentStringChanged:
                    if (data[1] != null && ((DataGridViewCell)data[1]).DataGridView.Name == "dgvTranslation")
                        UpdateSelf(data[1] as DataGridViewCell);
                    break;
                case WindowInfo.WindowActivate:
                    // The viewer stays visible only while the activated window, passed as data[0],
                    // is a WindowTranslation; any other window or no data hides it.
                    if (data != null && data.Length > 0 && data[0] is WindowTranslation)
                        m_termviewer.Visible = true;
                    else
                        m_termviewer.Visible = false;
                    break;
            }
        }

        protected void raiseTermChangeNotification(object data)
        {
            Notify(WindowInfo.Terminologies, data);
        }
    }
}
