/*
 * Shows the content linked to the current translation row: a grid of content streams on top, and
 * below it either an image preview or a "Show Content" button. Notifications passed to Update set
 * m_cell and restart a one-shot 150 ms timer. When the timer fires, UpdateSelf passes the row's id
 * to the background worker. The worker loads the stream list under m_worklock, and the completion
 * handler binds that list to the grid. Selecting a grid row stores its stream in m_stream, which
 * the button handler later writes to a temp file and opens.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Timers;
using System.Threading;
using System.Windows.Forms;
using Telvinia.Event;
using Telvinia.Globalization;
using Telvinia.TE.Components;
using Telvinia.TE.Forms;

namespace TranslationEditor3.Windows
{
	public class WindowContextContent : Window
	{
		private Point m_curcelladdr = Point.Empty;
		private string		m_curfocused;
		private Window		m_focusedwindow;
		/// <summary>
		/// Translation grid cell whose row id drives the lookup; null means there is nothing to
		/// show and UpdateSelf empties the grid.
		/// </summary>
		private DataGridViewCell m_cell;
		/// <summary>
		/// Address of the selected row in this window's own grid; (-1,-1) means none, so the next
		/// selection always differs in Y and is processed.
		/// </summary>
		private Point 		m_localcelladdr = new Point(-1, -1);
		/// <summary>
		/// Stream of the selected content row, set by HandleGridCurrentCellChanged and read by
		/// HandleShowContentClick.
		/// </summary>
		private Stream m_stream;
		/// <summary>
		/// Written on the worker thread in HandleTransWorkerDoWork and bound to the grid on the UI
		/// thread after completion.
		/// </summary>
		private List<ContentStream> m_streams;
		private BgWorker	m_transworker;
		private System.Timers.Timer		m_timer;
		private object m_worklock = new object();

		private PictureBox pbxPicture;
		private SplitContainer m_splitview;
		private DataGridView m_datagridview;
		private Panel pnlscroll;
		private Button btnShowContent;

		#region -- konstruktor & initialisierung --

		/// <summary>
		/// Initialisiert eine neue Instanz der <see cref="WindowContextContent"/> Klasse.
		/// </summary>
		/// <param name="session">Sitzungsdaten.</param>
		public WindowContextContent (SessionData session) : base (session, "WindowContextContent")
		{
			this.SuspendLayout ();

			this.pbxPicture = new PictureBox ();

			this.m_splitview = new SplitContainer ();
			this.m_splitview.Dock = DockStyle.Fill;
			this.m_splitview.Orientation = Orientation.Horizontal;
			this.Controls.Add (this.m_splitview);

			this.m_datagridview = new CnPDataGridView ();
			this.m_datagridview.ReadOnly = true;
			this.m_datagridview.Dock = DockStyle.Fill;
			this.m_datagridview.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
			this.m_datagridview.AlternatingRowsDefaultCellStyle.BackColor = ColorTranslator.FromHtml ("#CBDCE1");
			this.m_datagridview.CurrentCellChanged += new EventHandler (HandleGridCurrentCellChanged);
			this.m_splitview.Panel1.Controls.Add (this.m_datagridview);

			this.pnlscroll = new Panel ();
			this.pnlscroll.Dock = DockStyle.Fill;
			this.pnlscroll.AutoScroll = true;
			this.pnlscroll.Controls.Add (this.pbxPicture);
			this.m_splitview.Panel2.Controls.Add (this.pnlscroll);

			// The button is not placed here; HandleGridCurrentCellChanged adds it to Panel2 only
			// for non-image content.
			this.btnShowContent = new Button ();
			this.btnShowContent.Location = new Point (12, 30);
			this.btnShowContent.Text = "Show Content";
			this.btnShowContent.Name = "btnShowContent";
			this.btnShowContent.Size = new Size (100, 23);
			this.btnShowContent.Click += new EventHandler (HandleShowContentClick);

			this.TabText = "Context Information";
			this.Text = "Context Information";

			this.ResumeLayout ();

			this.m_transworker = new BgWorker ("Translation context updates");
			this.m_transworker.WorkerSupportsCancellation = true;
			this.m_transworker.DoWork += new DoWorkEventHandler (HandleTransWorkerDoWork);
			this.m_transworker.RunWorkerCompleted += new RunWorkerCompletedEventHandler (HandleTransWorkerRunWorkerCompleted);

			// SynchronizingObject makes Elapsed run on the UI thread, and AutoReset false makes
			// each Start fire once, so a burst of cell changes within 150 ms yields one lookup.
			this.m_timer = new System.Timers.Timer ();
			this.m_timer.Interval = 150;
			this.m_timer.SynchronizingObject = this;
			this.m_timer.AutoReset = false;
			this.m_timer.Elapsed += new ElapsedEventHandler (HandleTimerElapsed);
		}

		#endregion

		#region -- properties --

		/// <summary>
		/// Ruft ab, ob das Fenster aktiviert werden kann.
		/// </summary>
		public override Boolean CanActivate
		{
			get { return false; }
		}

		/// <summary>
		/// Ruft die Kontexte ab, auf die das Fenster reagiert.
		/// </summary>
		public override ContextTypes ContextTypes
		{
			get { return ContextTypes.None; }
		}

		#endregion

		#region -- protected methods --

		protected override void UpdateLanguage ()
		{
		}

		#endregion

		#region -- EventHandler --

		private void HandleTimerElapsed (Object sender, ElapsedEventArgs e)
		{
			// RunWorkerAsync throws on a busy worker, so the timer is rearmed to retry 150 ms
			// later.
			if (this.m_transworker.IsBusy) {
				this.m_timer.Start ();
			} else {
				UpdateSelf ();
			}
		}

		private void HandleTransWorkerRunWorkerCompleted (Object sender, RunWorkerCompletedEventArgs e)
		{
			// On failure the grid and list are cleared so no stale content from an earlier row
			// remains.
			if (e.Error != null) {
				this.m_datagridview.DataSource = null;
				this.m_streams = null;
				TEMessageBox.ShowError ("error.GenericError", e.Error);
			} else {
				// Clearing the current cell hides the bottom pane, and resetting the address makes
				// the first row selected after rebinding count as a new row.
				this.m_datagridview.CurrentCell = null;
				this.m_localcelladdr = new Point (-1, -1);

				this.m_datagridview.DataSource = this.m_streams;
				// The Stream, LoadHook and Id columns are hidden; each remaining column gets a
				// localized header keyed by its lowercased name, e.g. DataType becomes
				// "ContextInformationGrid.datatype".
				this.m_datagridview.Columns["Stream"].Visible = false;
				this.m_datagridview.Columns["LoadHook"].Visible = false;
				this.m_datagridview.Columns["Id"].Visible = false;

				foreach (DataGridViewColumn col in this.m_datagridview.Columns) {
					col.HeaderText = LanguageTexts.DefaultTexts.GetText (
						String.Format ("ContextInformationGrid.{0}", col.Name.ToLowerInvariant ()));
				}
				this.m_datagridview.Invalidate ();
			}
		}

		private void HandleTransWorkerDoWork (Object sender, DoWorkEventArgs e)
		{
			lock (this.m_worklock) {
				// The argument is the boxed row id passed by UpdateSelf.
				Int32 current_ctx_id = (Int32)e.Argument;
				this.m_streams = this.Session_.DataSource.GetContextInformation ().GetReferencedContent(current_ctx_id);
			}
		}

		private void HandleShowContentClick (Object sender, EventArgs e)
		{
			String tempfile = null;
			String datatype = (String) this.m_datagridview.CurrentRow.Cells ["DataType"].Value;

			try {
				// The extension is the DataType without surrounding blanks and trailing dots, e.g.
				// " png. " becomes "png"; a null DataType gives an empty extension.
				String extension = datatype == null ? String.Empty : datatype.Trim ().TrimEnd ('.', ' ');
				// Rejecting invalid file name characters keeps the extension from changing the
				// temp file's path.
				if (extension.IndexOfAny (Path.GetInvalidFileNameChars ()) >= 0) {
					throw new ArgumentException (String.Format ("Invalid content type '{0}'.", datatype));
				}

				// The temp file is created first and then renamed with the extension, so the shell
				// picks the program associated with that extension.
				String tempfile0 = Telvinia.Data.TempFile.CreateFile ();
				tempfile = String.Format ("{0}.{1}", tempfile0, extension);
				File.Move (tempfile0, tempfile);
				// Path.GetExtension keeps only the last part, e.g. "tar.gz" gives "gz", so this is
				// checked as a third form beside datatype and extension.
				String effectivetype = Path.GetExtension (tempfile).TrimStart ('.');

				using (FileStream fileStream = new FileStream (tempfile, FileMode.Open)) {
				// The whole stream is copied from its start into the file, since an earlier
				// preview may have moved its position.
				Byte [] buff = new Byte [this.m_stream.Length];
				this.m_stream.Seek (0, SeekOrigin.Begin);
				this.m_stream.Read (buff, 0, (Int32) this.m_stream.Length);
				fileStream.Write (buff, 0, buff.Length);
				fileStream.Flush ();
				fileStream.Close ();
				}

				// The file is opened only if none of the three type forms is flagged unsafe;
				// otherwise the user is shown the temp file's path instead.
				if (!ContentStream.IsUnsafeType (datatype) && !ContentStream.IsUnsafeType (extension) && !ContentStream.IsUnsafeType (effectivetype)) {
					Process process = new Process ();
					process.StartInfo.FileName = tempfile;
					process.EnableRaisingEvents = true;
					process.Start ();
				} else {
					TEMessageBox.ShowInfo ("ContextInformation.UnsafeType", tempfile);
				}
			} catch (Exception ex) {
				TEMessageBox.ShowError ("error.GenericError", ex);
			}
		}
		#endregion

		#region -- private methods --

		private void UpdateSelf ()
		{
			if (this.m_cell == null || this.Session_.DataSource == null || !this.Session_.DataSource.SupportsContextInformation) {
				this.m_datagridview.DataSource = null;
				this.m_localcelladdr = new Point (-1, -1);
				return;
			} else {
				// The translation row's "id" cell is converted through its string form to Int32.
				Int32 id = Convert.ToInt32 (this.m_cell.OwningRow.Cells ["id"].Value.ToString ());
				this.m_transworker.RunWorkerAsync (id);
			}
		}

		private void HandleGridCurrentCellChanged (Object sender, EventArgs e)
		{
			// With no selection, both bottom-pane controls are removed.
			if (this.m_datagridview.CurrentCell == null) {
				this.m_localcelladdr = new Point (-1, -1);

				if (m_splitview.Panel2.Controls.Contains (this.btnShowContent)) {
					m_splitview.Panel2.Controls.Remove (this.btnShowContent);
				}

				if (m_splitview.Panel2.Controls.Contains (this.pnlscroll)) {
					m_splitview.Panel2.Controls.Remove (this.pnlscroll);
				}

				return;
			} else if (this.m_datagridview.CurrentCellAddress.Y == this.m_localcelladdr.Y) {
				return;
			}

			this.m_localcelladdr = this.m_datagridview.CurrentCellAddress;

			Int32 id = (Int32)this.m_datagridview.CurrentRow.Cells ["Id"].Value;
			String datatype = (String) this.m_datagridview.CurrentRow.Cells ["DataType"].Value;

			// The stream is taken from the bound ContentStream list at the current row's index.
			this.m_stream = ((List<ContentStream>)this.m_datagridview.DataSource) [this.m_datagridview.CurrentRow.Index].Stream;

			// A missing or empty stream shows the picture box's error image inside the scroll
			// panel.
			if (this.m_stream == Stream.Null || this.m_stream == null || m_stream.Length == 0) {
				this.pbxPicture.Image = this.pbxPicture.ErrorImage;
				this.pbxPicture.Size = this.pbxPicture.Image.Size;

				if (m_splitview.Panel2.Controls.Contains (this.btnShowContent)) {
					m_splitview.Panel2.Controls.Remove (this.btnShowContent);
				}

				if (!m_splitview.Panel2.Controls.Contains (this.pnlscroll)) {
					m_splitview.Panel2.Controls.Add (this.pnlscroll);
				}
			} else if (ContentStream.IsImage (datatype)) {
				try {
					Image oldimage = this.pbxPicture.Image;
					// The new image is assigned before the old one is disposed, and the shared
					// ErrorImage is never disposed.
					this.pbxPicture.Image = Image.FromStream (this.m_stream, false, false);
					if (oldimage != null && oldimage != this.pbxPicture.ErrorImage) {
						oldimage.Dispose ();
					}
					this.pbxPicture.Size = this.pbxPicture.Image.Size;
				} catch (ArgumentException) {
					this.pbxPicture.Image = this.pbxPicture.ErrorImage;
					this.pbxPicture.Size = this.pbxPicture.Image.Size;
				} finally {
					if (m_splitview.Panel2.Controls.Contains (this.btnShowContent)) {
						m_splitview.Panel2.Controls.Remove (this.btnShowContent);
					}

					if (!m_splitview.Panel2.Controls.Contains (this.pnlscroll)) {
						m_splitview.Panel2.Controls.Add (this.pnlscroll);
					}
				}
			} else {
				// Content that is not an image swaps the preview for the button.
				if (m_splitview.Panel2.Controls.Contains (this.pnlscroll)) {
					m_splitview.Panel2.Controls.Remove (this.pnlscroll);
				}

				if (!m_splitview.Panel2.Controls.Contains (this.btnShowContent)) {
					m_splitview.Panel2.Controls.Add (this.btnShowContent);
				}
			}
		}
		#endregion

		#region -- starten / stoppen --

		private void StartUpdateTimer ()
		{
			// Stopping and restarting the timer pushes the lookup back 150 ms; CancelAsync only
			// requests cancellation, so a running lookup still finishes and HandleTimerElapsed
			// waits for it.
			this.m_timer.Stop ();
			this.m_transworker.CancelAsync ();
			this.m_timer.Start ();
		}

		/// <summary>
		/// Stoppt den Timer und die Backgroundworker.
		/// </summary>
		public void StopTimer ()
		{
			this.m_timer.Stop ();
			this.m_transworker.CancelAsync ();
		}
		#endregion

		#region -- wichtige events --

		/// <summary>
		/// Wertet die eingehenden Informationen aus und löst ggf. 
		/// eine Anzeigenaktualisierung aus.
		/// </summary>
		/// <param name="name">Name des Absenders.</param>
		/// <param name="info">Mitteilungssart.</param>
		/// <param name="data">Zusatzdaten.</param>
		public override void Update (String name, WindowInfo info, params Object [] data)
		{

			switch (info) {
				case WindowInfo.SrcCultureChanged:
				case WindowInfo.FontChanged:
					if (this.Session_.DataSource != null) {
						// The grid font follows the data source's ini settings for the effective
						// source culture.
						this.m_datagridview.DefaultCellStyle.Font = Helpers.BuildIniFont (this.Session_.DataSource.IniObject, this.Session_.DataSource.EffSrcCul);
					}
					break;

				case WindowInfo.DataSourceOpened: // neue Quelle
					// Notifications from a window other than the focused one are ignored.
					if (m_curfocused != null && name != m_curfocused) {
						return;
					}

					if (name == "WindowTranslation") {
						this.StartUpdateTimer ();
					}

					break;

				case WindowInfo.FocusedWindowChanged:
					// The first data element, if it is a Window, becomes the focus; anything else
					// clears it.
					if (data != null && data [0] is Window) {
						this.m_curfocused = ((Window)data [0]).Name;
						this.m_focusedwindow = (Window)data [0];
					} else {
						this.m_curfocused = null;
						this.m_focusedwindow = null;
					}

					// A focused translation window is sent AbortRequest followed by AddRequest;
					// any other focus clears the cell, which empties the grid on the next timer
					// tick.
					if (this.m_focusedwindow is WindowTranslation) {
						Notify (WindowInfo.AbortRequest);
						Notify (WindowInfo.AddRequest);
					} else {
						this.m_cell = null;
						this.m_curcelladdr = Point.Empty;
						this.StartUpdateTimer ();
					}

					break;

				case WindowInfo.CurrentTranslationCellAddressChanged:
					// Cell changes while no translation window has focus clear the view instead of
					// loading content.
					if (!(this.m_focusedwindow is WindowTranslation)) {
						this.m_curcelladdr = Point.Empty;
						this.m_cell = null;
						this.StartUpdateTimer ();

						break;
					} else if (this.m_curfocused != null && name != m_curfocused) {
						return;
					}

					// data holds the cell address as a Point first and the DataGridViewCell
					// second.
					this.m_curcelladdr = (Point)data [0];
					DataGridViewCell cell = data [1] as DataGridViewCell;

					// neues feld im selben Grid: nix zu tun
					if (this.m_cell != null && cell != null && this.m_cell.DataGridView == cell.DataGridView && this.m_cell.RowIndex == cell.RowIndex) {
						break;
					}

					this.m_cell = data [1] as DataGridViewCell;
					this.StartUpdateTimer ();

					break;
			}
		}
		#endregion
	}
}
