/*
 * Shows terminology matches for the current source and target grid cells in a custom-painted,
 * vertically scrolling list. UpdateTerminologyContext looks up both cell texts and lays out each
 * matched relation's terms (source language, then target) into m_positions; OnPaint walks the same
 * sorted order to draw bars, percentages, flags and text, so both passes must stay in step. Mouse
 * and drag handlers hit-test the pointer against m_positions to show a reversible underline, add a
 * dropped string to the terminology, or send a double-clicked target-language term to the parent.
 * Both fonts must be assigned before the first layout, since the per-language fonts start out
 * null.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Text;
using TranslationEditor3.Properties;
using Telvinia.TE.Components;
using Telvinia.TE.DataSource;
using Telvinia.TE.ApplicationSettings;
using Telvinia.Event;
using Telvinia.Globalization;

namespace TranslationEditor3 {
	public class TermViewer : ScrollableControl {

		/// <summary>
		/// Optional callback invoked with null after a drop adds a term; left null, nothing is
		/// notified.
		/// </summary>
		public delegate void NotificationRaiser(object data);
		public NotificationRaiser notificationCB = null;

		/// <summary>
		/// Enables double-buffered user painting with vertical-only autoscroll, builds the flag
		/// lookup, creates drawing resources and hooks mouse and drag events.
		/// </summary>
		public TermViewer() {
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.DoubleBuffer, true);
			SetStyle(ControlStyles.UserPaint, true);
			SetStyle(ControlStyles.ResizeRedraw, true);

			this.AutoScroll = true;
			this.HScroll = false;
			this.VScroll = true;
			this.AutoScrollMinSize = new Size(0,0);
			this.Scroll += new ScrollEventHandler(TermViewer_Scroll);
			this.MouseWheel += new MouseEventHandler(TermViewer_MouseWheel);

			m_nationalflagmappings = new Dictionary<string, Image>();
			foreach (System.Collections.DictionaryEntry res in Resources.Properties.Resources.ResourceManager.GetResourceSet(System.Globalization.CultureInfo.InvariantCulture, false, false)) {
				string resname = (string)res.Key;
				// Each resource with the 10-character "ImageFlag_" prefix becomes a flag keyed by
				// the text after it, e.g. "ImageFlag_xy" under "xy"; only the first image per key
				// is kept.
				if (resname.StartsWith("ImageFlag_")) {
					Image imageres = (Image)(res.Value);
					string cultureScope = resname.Substring(10);
					if (!m_nationalflagmappings.ContainsKey(cultureScope)) {
						m_nationalflagmappings.Add(cultureScope, imageres);
					}
				}

			}
			m_fontmatch = new Font(FontFamily.GenericSansSerif, 10, FontStyle.Regular);
			m_graypen = new Pen(Color.FromArgb(150, 150, 150));
			m_linebrush = new SolidBrush(Color.White);
			m_alternatinglinebrush = new SolidBrush(ColorTranslator.FromHtml("#CBDCE1"));
			m_positions = new Dictionary<ITerm, Rectangle>();

			this.MouseMove += new MouseEventHandler(HandleMouseMove_pnlView);

			this.MouseLeave += new EventHandler(HandleMouseLeave_pnlView);

			m_linedrawn = false;

			this.DragDrop += new DragEventHandler(HandleDragDrop_pnlView);
			this.DragOver += new DragEventHandler(HandleDragOver_pnlView);
			this.DragLeave += new EventHandler(HandleDragLeave_pnlView);
			this.AllowDrop = true;

			this.MouseDoubleClick += new MouseEventHandler(HandleMouseDoubleClick_pnlView);

		}

		/// <summary>
		/// Every entry is its text height plus 2 * padd_y tall.
		/// </summary>
		private const int padd_y = 2;
		/// <summary>
		/// X positions in pixels: match bar from 0 to OFFSET_MATCH, percentage at 5, flag at 40,
		/// main term at 60, sub-term indented to 65.
		/// </summary>
		private const int OFFSET_MATCH_COLOR = 0;
		private const int OFFSET_MATCH = 5;
		private const int OFFSET_TERM = 60;
		private const int OFFSET_SUBTERM = 65;
		private const int OFFSET_FLAG = 40;
		private const int MAX_ENTRY_HEIGHT = 255;

		private TerminologyData m_datasource = null;
		/// <summary>
		/// Lookup result mapping each matched term to its relation; OnPaint draws nothing while it
		/// is null, and only its keys get a match bar.
		/// </summary>
		private Dictionary<ITerm, TermRelation> m_datacache = null;
		/// <summary>
		/// Hit-test rectangles per term in content coordinates (y without scroll); Dictionary.Add
		/// needs each term to appear once per layout.
		/// </summary>
		private Dictionary<ITerm, Rectangle> m_positions = null;
		private Dictionary<string, Image> m_nationalflagmappings = null;

		private Font m_fontmatch;
		private Font m_sourcefontitalic;
		private Font m_sourcefontnormal;
		private Font m_targetfontitalic;
		private Font m_targetfontnormal;

		/// <summary>
		/// Screen-coordinate rectangle whose top edge is the current underline; m_linedrawn records
		/// whether it is shown, because DrawReversibleLine inverts pixels and a second call at the
		/// same spot erases it.
		/// </summary>
		private Rectangle m_currentline;
		private bool m_linedrawn;
		private DataGridViewCell m_currentsourcecell;
		private DataGridViewCell m_currenttargetcell;
		private DataGridViewCell m_currentdragsourcecell;
		private SolidBrush m_linebrush;
		private SolidBrush m_alternatinglinebrush;

		/// <summary>
		/// Scroll offsets: added to mouse points to reach content coordinates and subtracted from y
		/// when drawing.
		/// </summary>
		private int scroll_x = 0;
		private int scroll_y = 0;
		Pen m_graypen = null;

		/// <summary>
		/// Disposes the previous pair and derives regular and italic fonts, italic being for Usage
		/// sub-terms; nothing is re-laid out or repainted here.
		/// </summary>
		public Font TargetFont {
			set {
				if (m_targetfontnormal != null) m_targetfontnormal.Dispose();
				if (m_targetfontitalic != null) m_targetfontitalic.Dispose();
				m_targetfontnormal = new Font(value, FontStyle.Regular);
				m_targetfontitalic = new Font(value, FontStyle.Italic);
			}
		}
		public Font SourceFont {
			set {
				if (m_sourcefontnormal != null) m_sourcefontnormal.Dispose();
				if (m_sourcefontitalic != null) m_sourcefontitalic.Dispose();
				m_sourcefontnormal = new Font(value, FontStyle.Regular);
				m_sourcefontitalic = new Font(value, FontStyle.Italic);
			}
		}

		/// <summary>
		/// Cell whose text drives the lookup; UpdateTerminologyContext also reads CurrentTargetCell
		/// and the row's "contenttype" column. Setting it does not refresh the view.
		/// </summary>
		public DataGridViewCell CurrentSourceCell {
			get {
				return m_currentsourcecell;
			}
			set {
				m_currentsourcecell = value;
			}
		}
		public DataGridViewCell CurrentTargetCell {
			get {
				return m_currenttargetcell;
			}
			set {
				m_currenttargetcell = value;
			}
		}

		/// <summary>
		/// Cell a drag started from; its column name decides whether dropped text counts as source
		/// or target language.
		/// </summary>
		public DataGridViewCell CurrentDragSourceCell {
			get {
				return m_currentdragsourcecell;
			}
			set {
				m_currentdragsourcecell = value;
			}
		}

		/// <summary>
		/// Repaint after storing the value, since painting subtracts scroll_y from every y.
		/// </summary>
		private void TermViewer_Scroll(Object sender, ScrollEventArgs e) {
			if (e.ScrollOrientation == ScrollOrientation.HorizontalScroll) {
				this.scroll_x = e.NewValue;
				this.Invalidate();
				return;
			}
			if (e.ScrollOrientation == ScrollOrientation.VerticalScroll) {
				this.scroll_y = e.NewValue;
				this.Invalidate();
				return;
			}

		}
		private void TermViewer_MouseWheel(Object sender, MouseEventArgs e) {
			// Reads the position back from VerticalScroll so scroll_y matches what autoscroll
			// applied.
			this.scroll_y = this.VerticalScroll.Value;
			this.Invalidate();
		}
		private void HandleMouseDoubleClick_pnlView(Object sender, MouseEventArgs e) {
			if (this.m_datasource == null) { // the positions of the last drawing outlive its terminology
				return;
			}
			Point p = e.Location;
			p.Offset(this.scroll_x, this.scroll_y);
			foreach (ITerm t in this.m_positions.Keys) {
				Rectangle y = this.m_positions[t];
				// Only the vertical span is tested, so a click anywhere across a row hits it. Both
				// edges count: an entry at y 3 and 20 tall has Bottom 23, equal to the next
				// entry's Top, so y 23 matches whichever enumerates first.
				if (y.Top > p.Y) {
					continue;
				}
				if (this.m_positions[t].Bottom < p.Y) {
					continue;
				}
				// Only target-language terms are sent, as their text, to the parent, which must
				// implement ISubject; a sub-term's language comes from its main term via SubTerms.
				if (t is MainTerm && Telvinia.Globalization.Culture.IsSameLanguage(((MainTerm)t).Culture, m_datasource.TargetCulture)) {
					((ISubject)this.Parent).Notify(WindowInfo.MainFormMessage, new object[] { t.Text });
					break;
				} else if (t is SubTerm && Telvinia.Globalization.Culture.IsSameLanguage(m_datasource.SubTerms[(SubTerm)t].Culture, m_datasource.TargetCulture)) {
					((ISubject)this.Parent).Notify(WindowInfo.MainFormMessage, new object[] { t.Text });
					break;
				}

			}
			
		}
		private void HandleDragLeave_pnlView(Object sender, EventArgs e) {
			if (this.m_linedrawn) {
				ControlPaint.DrawReversibleLine(new Point(this.m_currentline.X, this.m_currentline.Y), new Point(this.m_currentline.Right, this.m_currentline.Y), Color.White);
				this.m_linedrawn = false;
			}
		}
		/// <summary>
		/// Accepts only text dragged from the source or target text column, moves the underline to
		/// the entry under the pointer, and picks the effect.
		/// </summary>
		private void HandleDragOver_pnlView(Object sender, DragEventArgs e) {

			if (this.CurrentDragSourceCell == null || this.m_datasource == null) {
				return;
			}

			DataGridViewColumn col = this.CurrentDragSourceCell.DataGridView.Columns[this.CurrentDragSourceCell.ColumnIndex];
			Cul CI = null;
			if (col.Name.Equals(m_datasource.SourceCulture.ColNameText)) {
				CI = m_datasource.SourceCulture;
			} else if (col.Name.Equals(m_datasource.TargetCulture.ColNameText)) {
				CI = m_datasource.TargetCulture;
			} else {
				e.Effect = DragDropEffects.None;
				return;
			}

			// Drag coordinates are in screen space, so they go to client and then content
			// coordinates.
			Point p = this.PointToClient(new Point(e.X, e.Y));
			p.Offset(this.scroll_x, this.scroll_y);
			ITerm targettrm = null;
			foreach (ITerm t in this.m_positions.Keys) {
				Rectangle y = this.m_positions[t];
				if (y.Top > p.Y) {
					continue;
				}
				if (this.m_positions[t].Bottom < p.Y) {
					continue;
				}
				if (this.m_linedrawn) {
					ControlPaint.DrawReversibleLine(new Point(this.m_currentline.X, this.m_currentline.Y), new Point(this.m_currentline.Right, this.m_currentline.Y), Color.White);
				}
				// The underline sits at the entry's bottom edge, converted back to client y by
				// subtracting scroll_y and then to the screen coordinates DrawReversibleLine uses.
				this.m_currentline = new Rectangle(this.PointToScreen(new Point(this.m_positions[t].Left, this.m_positions[t].Bottom - this.scroll_y)), new Size(this.m_positions[t].Width, this.m_positions[t].Height));
				this.m_linedrawn = true;
				ControlPaint.DrawReversibleLine(new Point(this.m_currentline.X, this.m_currentline.Y), new Point(this.m_currentline.Right, this.m_currentline.Y), Color.White);
				targettrm = t;
				break;

			}
			if (targettrm == null) {
				if (this.m_linedrawn) {
					ControlPaint.DrawReversibleLine(new Point(this.m_currentline.X, this.m_currentline.Y), new Point(this.m_currentline.Right, this.m_currentline.Y), Color.White);
					this.m_linedrawn = false;
				}

				// Over empty space only source-language text may be dropped, since a drop there
				// creates a new source-language term.
				if (CI.Equals(m_datasource.TargetCulture)) {
					e.Effect = DragDropEffects.None;
				} else {
					e.Effect = DragDropEffects.Copy;
				}
				return;
			}

			e.Effect = DragDropEffects.Copy;
		}
		/// <summary>
		/// Adds the dropped string according to where it lands and the Ctrl key, then re-lays out
		/// and raises the notification.
		/// </summary>
		private void HandleDragDrop_pnlView(Object sender, DragEventArgs e) {
			if (this.m_datasource == null) {
				return;
			}
			if (!e.Data.GetDataPresent(typeof(string))) {
				return;
			}
			DataGridViewColumn col = this.CurrentDragSourceCell.DataGridView.Columns[this.CurrentDragSourceCell.ColumnIndex];
			// Only the target text column yields the target culture; any other column counts as
			// source.
			Cul CI = this.m_datasource.SourceCulture;
			if (col.Name.Equals(m_datasource.TargetCulture.ColNameText)) {
				CI = this.m_datasource.TargetCulture;
			}
			Point p = this.PointToClient(new Point(e.X, e.Y));
			p.Offset(this.scroll_x, this.scroll_y);
			ITerm targettrm = null;
			foreach (ITerm t in this.m_positions.Keys) {
				Rectangle y = this.m_positions[t];
				if (y.Top > p.Y) {
					continue;
				}
				if (this.m_positions[t].Bottom < p.Y) {
					continue;
				}
				targettrm = t;
				break;

			}
			if (targettrm == null) {
				// Outside every entry the text becomes a new main term in the source culture with
				// no related term, whatever column it came from.
				this.m_datasource.Terminology.AddTerm(TermType.Term, (string)e.Data.GetData(typeof(string)), this.m_datasource.SourceCulture, "", PartOfSpeech.Unspecified, null);
				this.UpdateTerminologyContext();
				raiseNotification(null);
				return;
			}

			// KeyState bit 8 is Ctrl: the text becomes a Synonym sub-term of the hit main term, or
			// of the main term owning the hit sub-term.
			if ((e.KeyState & 8) == 8) {
				if (targettrm is MainTerm) {
					this.m_datasource.Terminology.AddSubTerm((MainTerm)targettrm, TermType.Synonym, (string)e.Data.GetData(typeof(string)));
				} else {
					this.m_datasource.Terminology.AddSubTerm(m_datasource.SubTerms[(SubTerm)targettrm], TermType.Synonym, (string)e.Data.GetData(typeof(string)));
				}
				this.UpdateTerminologyContext();
				raiseNotification(null);
				return;
			}

			// Without Ctrl it becomes a term in the drag column's culture, related to the hit main
			// term's relation (for a sub-term, its main term's).
			if (targettrm is MainTerm) {
				this.m_datasource.Terminology.AddTerm(TermType.Term, (string)e.Data.GetData(typeof(string)), CI, "", PartOfSpeech.Unspecified, m_datasource.Terms[(MainTerm)targettrm]);
			} else {
				this.m_datasource.Terminology.AddTerm(TermType.Term, (string)e.Data.GetData(typeof(string)), CI, "", PartOfSpeech.Unspecified, m_datasource.Terms[m_datasource.SubTerms[(SubTerm)targettrm]]);
			}
			UpdateTerminologyContext();
			raiseNotification(null);
		}
		/// <summary>
		/// Erase the underline when the pointer leaves the control.
		/// </summary>
		private void HandleMouseLeave_pnlView(Object sender, EventArgs e) {
			if (this.m_linedrawn) {
				ControlPaint.DrawReversibleLine(new Point(this.m_currentline.X, this.m_currentline.Y), new Point(this.m_currentline.Right, this.m_currentline.Y), Color.White);
				this.m_linedrawn = false;
			}
		}
		/// <summary>
		/// Draws the hover underline one pixel below the entry under the pointer, or erases it over
		/// empty space.
		/// </summary>
		private void HandleMouseMove_pnlView(Object sender, MouseEventArgs e) {
			Point p = e.Location;
			p.Offset(this.scroll_x, this.scroll_y);
			bool foundline = false;
			// The loop does not stop at a hit, so on a shared edge the line drawn under the first
			// entry is erased and ends under the later one.
			foreach (ITerm t in this.m_positions.Keys) {
				Rectangle y = this.m_positions[t];
				if (y.Top > p.Y) {
					continue;
				}
				if (this.m_positions[t].Bottom < p.Y) {
					continue;
				}
				if (this.m_linedrawn) {
					ControlPaint.DrawReversibleLine(new Point(this.m_currentline.X, this.m_currentline.Y), new Point(this.m_currentline.Right, this.m_currentline.Y), Color.White);
				}
				this.m_currentline = new Rectangle(this.PointToScreen(new Point(this.m_positions[t].Left, this.m_positions[t].Bottom + 1 - this.scroll_y)), new Size(this.m_positions[t].Width, this.m_positions[t].Height));
				this.m_linedrawn = true;
				ControlPaint.DrawReversibleLine(new Point(this.m_currentline.X, this.m_currentline.Y), new Point(this.m_currentline.Right, this.m_currentline.Y), Color.White);
				foundline = true;
			}
			if (!foundline) {
				if (this.m_linedrawn) {
					ControlPaint.DrawReversibleLine(new Point(this.m_currentline.X, this.m_currentline.Y), new Point(this.m_currentline.Right, this.m_currentline.Y), Color.White);
					this.m_linedrawn = false;
				}
			}
		}

		/// <summary>
		/// Layout counterpart of DrawTermRelation: measures each main term in the given language
		/// and its sub-terms with the fonts and widths the painter uses, records their rectangles
		/// and advances py. Spacing or font changes must be mirrored in both, or hit tests drift
		/// from what is drawn.
		/// </summary>
		private void UpdateDisplayEntry(Graphics g, TermRelation rel, ref int py, Cul cultureInfo, bool sourcelang) {
			Font currentfont;
			if (sourcelang) {
				currentfont = m_sourcefontnormal;
			} else {
				currentfont = m_targetfontnormal;
			}
			foreach (MainTerm mt in rel.TermsRelated) {
				if (!Telvinia.Globalization.Culture.IsSameLanguage(mt.Culture, cultureInfo)) {
					continue;
				}
				SizeF stringsize = g.MeasureString(mt.Text, currentfont, new Size(this.Width - OFFSET_TERM, MAX_ENTRY_HEIGHT), StringFormat.GenericTypographic);
				this.m_positions.Add(mt, new Rectangle(OFFSET_TERM, py, (int)stringsize.Width, (int)stringsize.Height + 2 * padd_y));
				py += (int)stringsize.Height + 2 * padd_y;
				foreach (SubTerm t in mt.SubTerms.Keys) {
					Font setfont;
					if (sourcelang) {
						setfont = m_sourcefontnormal;
					} else {
						setfont = m_targetfontnormal;
					}
					if (t.Type == TermType.Usage) {
						if (sourcelang) {
							setfont = m_sourcefontitalic;
						} else {
							setfont = m_targetfontitalic;
						}
					}
					stringsize = g.MeasureString(t.Text, setfont, new Size(this.Width - OFFSET_SUBTERM, MAX_ENTRY_HEIGHT), StringFormat.GenericTypographic);
					this.m_positions.Add(t, new Rectangle(OFFSET_SUBTERM, py, (int)stringsize.Width, (int)stringsize.Height + 2 * padd_y));
					py += (int)stringsize.Height + 2 * padd_y;
				}
			}
		}
		/// <summary>
		/// Re-runs lookup and layout for the current cells, then repaints. Without a source cell or
		/// data source, or with a row index below zero, nothing is recomputed but the repaint still
		/// happens.
		/// </summary>
		public void UpdateTerminologyContext() {
			if ((this.CurrentSourceCell != null) && (m_datasource != null) && (this.CurrentSourceCell.RowIndex >= 0)) {
				// Starts at y 3, matching the two header lines and one-pixel gap OnPaint draws
				// first.
				Int32 py = 3;
				TEContentType rowContent = TEContentType.ParseContentType(this.CurrentSourceCell.DataGridView["contenttype", this.CurrentSourceCell.RowIndex].Value);
				// Both cell texts pass through SubstituteXMLText with the source row's content
				// type before the lookup.
				string value_src = StringOps.SubstituteXMLText((string)this.CurrentSourceCell.FormattedValue, true, true, rowContent);
				string value_tgt = StringOps.SubstituteXMLText((string)this.CurrentTargetCell.FormattedValue, true, true, rowContent);

				this.m_datacache = this.m_datasource.Terminology.GetTranslation(value_src, m_datasource.SourceCulture, value_tgt, m_datasource.TargetCulture);

				this.m_positions.Clear();

				if (this.m_datacache != null) {
					using (Graphics g = this.CreateGraphics()) {

						// SortedList.Add throws if TermMatchComparer rates two keys equal.
						SortedList<ITerm, TermRelation> sortedlist = new SortedList<ITerm, TermRelation>(new TermMatchComparer());
						foreach (ITerm t in this.m_datacache.Keys) {
							sortedlist.Add(t, this.m_datacache[t]);
						}

						// Dictionary used as a set: several matched terms can share one relation,
						// which is laid out once, at its first term's sorted position.
						Dictionary<TermRelation, object> lookup_hashset = new Dictionary<TermRelation, object>();
						foreach (ITerm t in sortedlist.Keys) {
							if (lookup_hashset.ContainsKey(sortedlist[t])) {
								continue;
							}

							lookup_hashset.Add(sortedlist[t], null);

							this.UpdateDisplayEntry(g, sortedlist[t], ref py, m_datasource.SourceCulture, true);
							this.UpdateDisplayEntry(g, sortedlist[t], ref py, m_datasource.TargetCulture, false);

							// One pixel per relation for the gray separator OnPaint draws.
							py++;
						}
					}
				}
				// Total height sets the scrollable range; with no matches it stays 3.
				this.AutoScrollMinSize = new Size(0, py);
			}
			this.Refresh();
			// Refresh wipes any underline, so the flag is cleared; otherwise the next reversible
			// draw would add a line instead of erasing one.
			m_linedrawn = false;
		}

		public TerminologyData DataSource {
			get {
				return m_datasource;
			}
			set {
				m_datasource = value;
				this.UpdateTerminologyContext();
			}
		}
		/// <summary>
		/// Paints nothing, not even background, until a source cell, data source and lookup result
		/// exist; then draws the same sorted, de-duplicated relations as the layout.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e) {
			if (this.CurrentSourceCell == null) {
				return;
			}

			if (this.m_datasource == null) {
				return;
			}

			if (this.m_datacache == null) {
				return;
			}

			using (SolidBrush backbrush = new SolidBrush(this.BackColor)) { e.Graphics.FillRectangle(backbrush, e.ClipRectangle); }

			
		    // Lines at y 0 and 1 plus a one-pixel gap leave py at 3, the layout's start.
		    int py = 0;
			e.Graphics.DrawLine(Pens.Black, 0, py, this.Width, py);
			py++;
			e.Graphics.DrawLine(Pens.Black, 0, py, this.Width, py);
			py += 2;

			Dictionary<TermRelation, object> lookup_hashset = new Dictionary<TermRelation, object>();

			SortedList<ITerm, TermRelation> sortedlist = new SortedList<ITerm, TermRelation>(new TermMatchComparer());
			foreach (ITerm t in this.m_datacache.Keys) {
				sortedlist.Add(t, this.m_datacache[t]);
			}
			Brush linebrush = m_linebrush;
			foreach (ITerm t in sortedlist.Keys) {
				if (lookup_hashset.ContainsKey(sortedlist[t])) {
					continue;
				}
				lookup_hashset.Add(sortedlist[t], null);

				this.DrawTermRelation(e.Graphics, sortedlist[t], ref py, m_datasource.SourceCulture, linebrush);
				this.DrawTermRelation(e.Graphics, sortedlist[t], ref py, m_datasource.TargetCulture, linebrush);
				// Background alternates per relation, so both language blocks of one relation
				// share a colour.
				if (linebrush == m_linebrush) {
					linebrush = m_alternatinglinebrush;
				} else {
					linebrush = m_linebrush;
				}

				// py is content y, so scroll_y is subtracted for the separator's screen position.
				e.Graphics.DrawLine(m_graypen, 0, py - scroll_y, this.Width, py - scroll_y);
				py++;
			}
		}

		/// <summary>
		/// Draws the relation's main terms in cultureInfo's language and their sub-terms: a
		/// full-width band, a match bar and percentage for looked-up terms, the flag, the text and
		/// an abbreviation icon. Any culture other than the source culture gets the target fonts.
		/// </summary>
		private void DrawTermRelation(Graphics g, TermRelation rel, ref int py, Cul cultureInfo, Brush brush) {

			Font setfont, usagefont;

			if (cultureInfo.Equals(m_datasource.SourceCulture)) {
				setfont = m_sourcefontnormal;
				usagefont = m_sourcefontitalic;
			} else {
				setfont = m_targetfontnormal;
				usagefont = m_targetfontitalic;
			}
			foreach (MainTerm mt in rel.TermsRelated) {
				if (!Telvinia.Globalization.Culture.IsSameLanguage(mt.Culture, cultureInfo)) {
					continue;
				}
				SizeF stringsize = g.MeasureString(mt.Text, setfont, new SizeF(this.Width - OFFSET_TERM, MAX_ENTRY_HEIGHT), StringFormat.GenericTypographic);
				g.FillRectangle(brush, 0, py - scroll_y, this.Width, (int)stringsize.Height + 2 * padd_y);

				Brush pen = Brushes.Black;

				//DRAW TEXT MATCH COLOR
				if (this.m_datacache.ContainsKey(mt)) {
					Brush transparency;
					
					// Green at 100%, otherwise red with green channel MatchPercent * 255 / 100,
					// e.g. 50% gives (255, 127, 0); Color.FromArgb takes only 0–255, so this holds
					// for 0 to 100.
					if (mt.MatchPercent == 100) {
						transparency = new SolidBrush(Color.Green);
					} else {
						transparency = new SolidBrush(Color.FromArgb(255, (mt.MatchPercent * 255 / 100), 0));
					}
					g.FillRectangle(transparency, new Rectangle(0, py - scroll_y, OFFSET_MATCH, (int)stringsize.Height + 2 * padd_y));
					transparency.Dispose();

					// A 100% match whose HasTargetMatch is false has its text drawn in dark red.
					if (mt.MatchPercent == 100 && mt.HasTargetMatch == false) {
						pen = Brushes.DarkRed;
					}

					g.DrawString(String.Format("{0}%", mt.MatchPercent), m_fontmatch, Brushes.Gray, OFFSET_MATCH, py + 2 - scroll_y, StringFormat.GenericTypographic);
				}

				//DRAW FLAG
				if (this.m_nationalflagmappings.ContainsKey(mt.Culture.FlagStr)) {
					Image flagres = this.m_nationalflagmappings[mt.Culture.FlagStr];
					
					g.DrawImageUnscaled(flagres, OFFSET_FLAG, py - scroll_y + ((int)stringsize.Height + 2 * padd_y - flagres.Height) / 2);
				}

				// DRAW TERM
				g.DrawString(mt.Text, setfont, pen, new Rectangle(OFFSET_TERM, py + 2 - scroll_y, this.Width - OFFSET_TERM, MAX_ENTRY_HEIGHT), StringFormat.GenericTypographic);
				if (mt.Type == TermType.Abbreviation) {
					
					// Abbreviations get a 16x16 icon 2 pixels right of the measured text.
					g.DrawImage(Resources.Properties.Resources.term_unwort, new Rectangle(OFFSET_TERM + (int)stringsize.Width + 2, py + 2 - scroll_y, 16, 16));
				}
				py += (int)stringsize.Height + 2 * padd_y;

				// DRAW SUBTERMS
				foreach (SubTerm t in mt.SubTerms.Keys) {
					Font currentfont = setfont;
					// Reset per sub-term so dark red does not carry over from the main term or a
					// previous sub-term.
					pen = Brushes.Black;
					if (t.Type == TermType.Usage) {
						currentfont = usagefont;
					}
					stringsize = g.MeasureString(t.Text, currentfont, new Size(this.Width - OFFSET_SUBTERM, MAX_ENTRY_HEIGHT), StringFormat.GenericTypographic);
					g.FillRectangle(brush, 0, py - scroll_y, this.Width, (int)stringsize.Height + 2 * padd_y);

					if (this.m_datacache.ContainsKey(t)) {
						Brush transparency;
						if (t.MatchPercent == 100) {
							transparency = new SolidBrush(Color.Green);
						} else {
							transparency = new SolidBrush(Color.FromArgb(255, (t.MatchPercent * 255 / 100), 0));
						}
						g.FillRectangle(transparency, new Rectangle(0, py - scroll_y, OFFSET_MATCH, (int)stringsize.Height + 2 * padd_y));
						transparency.Dispose();
						if (t.MatchPercent == 100 && t.HasTargetMatch == false) {
							pen = Brushes.DarkRed;
						}
						// Sub-term percentages are black, main-term ones gray.
						g.DrawString(String.Format("{0}%", t.MatchPercent), m_fontmatch, Brushes.Black, OFFSET_MATCH, py + 2 - scroll_y, StringFormat.GenericTypographic);
					}

					// DRAW TERM
					g.DrawString(t.Text, currentfont, pen, new Rectangle(OFFSET_SUBTERM, py + 2 - scroll_y, this.Width - OFFSET_SUBTERM, MAX_ENTRY_HEIGHT), StringFormat.GenericTypographic);
					py += (int)stringsize.Height + 2 * padd_y;
				}
			}
		}
		private void raiseNotification(object data) {
			if (notificationCB != null) {
				notificationCB(data);
			}
		}
	}	
}
