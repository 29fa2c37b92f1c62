/*
 * Shows one grid row in an enlarged editor: source texts in tabs above an editable target box,
 * beside read-only English and German comment tabs. CreateFromLayout builds the source boxes and
 * menus and must run before UpdateCell, GetSourceTabs or ValidateInput, which rely on the tab
 * mapping it stores. UpdateCell copies a DataGridView row into the boxes and takes read-only
 * state, content type and length-limit text from that row. Edits are reported through events:
 * target and source validation, focus reports naming the column of the entered box, and
 * Ctrl+PageUp/PageDown requests for the neighbouring record.
 */
using Telvinia.Data.RalroRix;
using Telvinia.Data.SpellCheck;
using Telvinia.Globalization;
using Telvinia.TE.Components;
using Telvinia.TE.Forms.Properties;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Telvinia.TE.Forms
{
	public class ExpandedCell: ExpandControl
	{
		#region delegates

		/// <summary>
		/// Raised when any box of the cell gets focus.
		/// </summary>
		public delegate void ExpandedTextBoxFocused(TETextBox sender, string mapping);
		public delegate void MappedTextBoxValidated(TETextBox sender, String mapping);

		#endregion

		#region fields

		private SplitContainer splitMain = new SplitContainer();
		private SplitContainer splitCell = new SplitContainer();
		/// <summary>
		/// Comment text boxes keyed by the grid column names CommentEN and CommentDE, which
		/// UpdateCell looks up.
		/// </summary>
		private Dictionary<string, TextBox> dictTxtComment = new Dictionary<string, TextBox>();
		private TabControl tabComment = new TabControl();
		private TabControl tabSource = new TabControl();
		private TETextBox targetbox = new TETextBox();
		/// <summary>
		/// Source boxes keyed by the values of sourcetabs, which are also the tab page titles.
		/// </summary>
		private Dictionary<string, TETextBox> sourcetextboxes = new Dictionary<string, TETextBox>();
		private TEContentType _contenttype;
		private bool canwritesource;
		/// <summary>
		/// Maps each grid column name to the key and tab title of its source box; null until
		/// SetSourceTabs runs.
		/// </summary>
		private Dictionary<string, string> sourcetabs;
		private string targetname;
		private RecordChange nextrecord;
		private RecordChange prevrecord;
		protected IDocumentCallbacks _sessionDocumentFormat;

		#endregion

		#region events

		public event EventHandler TargetValidated;
		public event EventHandler NextRecordWanted;
		public event EventHandler PrevRecordWanted;
		public event ExpandedTextBoxFocused TextBoxFocused;
		public event MappedTextBoxValidated SourceValidated;

		/// <summary>
		/// Key action bound to Ctrl+PageUp and Ctrl+PageDown in every box; wantnext picks the
		/// direction.
		/// </summary>
		private class RecordChange: IKeyAction
		{
			#region IKeyAction Members

			public Keys[] Keys
			{
				get { return keys; }
				set { keys = value; }
			}

			public bool Run(TETextBox textbox)
			{
				// The target is validated before the move, so its edit is reported for the current
				// record first; unlike targetbox_Validated this ignores ReadOnly, and Run always
				// returns true.
				cell.OnTargetValidated(EventArgs.Empty);
				if (next)
				{
					cell.OnNextRecordWanted(EventArgs.Empty);
				}
				else
				{
					cell.OnPrevRecordWanted(EventArgs.Empty);
				}
				return true;
			}

			#endregion

			#region fields

			private Keys[] keys;
			private bool next;
			private ExpandedCell cell;

			#endregion

			public RecordChange(ExpandedCell cell, bool wantnext)
			{
				this.cell = cell;
				next = wantnext;
			}
		}

		#endregion

		public string TargetTitle
		{
			// Reads the first page of the tab control Initialize put in the lower splitCell panel,
			// so that control must stay first in Panel2.
			get { return ((TabControl)splitCell.Panel2.Controls[0]).TabPages[0].Text; }
			set { ((TabControl)splitCell.Panel2.Controls[0]).TabPages[0].Text = value; }
		}

		public string TargetName
		{
			get { return targetname; }
			set { targetname = value; }
		}

		public TEContentType ContentType
		{
			get { return _contenttype; }
			set
			{
				_contenttype = value;

				// One parser instance goes to the target and every current source box; KeepImages
				// is set on the target box only.
				TextParserBase parser = TextParserFactory.GetParser(_contenttype);

				// write images which where pasted in it text element in Target or source row
				targetbox.ContentType = _contenttype;
				targetbox.Parser = parser;
				targetbox.KeepImages = true;
				foreach (TETextBox box in sourcetextboxes.Values)
				{
					box.ContentType = _contenttype;
					box.Parser = parser;
				}
			}
		}

		public List<TETextBox> SourceBoxes
		{
			// A new list on each call; adding or removing entries does not change the cell.
			get { return new List<TETextBox>(sourcetextboxes.Values); }
		}

		public TETextBox TargetBox
		{
			get { return targetbox; }
		}

		public override bool ReadOnly
		{
			get { return targetbox.ReadOnly; }
			// Read-only boxes are painted in the control colour and editable ones white; source
			// boxes follow only when the layout allowed writing them.
			set
			{
				targetbox.ReadOnly = value;
				if (value)
				{
					targetbox.BackColor = SystemColors.Control;
				}
				else
				{
					targetbox.BackColor = Color.White;
				}
				if (canwritesource)
				{
					foreach (TETextBox box in sourcetextboxes.Values)
					{
						box.ReadOnly = value;
						if (value)
						{
							box.BackColor = SystemColors.Control;
						}
						else
						{
							box.BackColor = Color.White;
						}
					}
				}
			}
		}

		public ExpandedCell(IDocumentCallbacks sessionDocumentFormat)
		{
			_sessionDocumentFormat = sessionDocumentFormat;
			targetbox.SessionDocFormats = sessionDocumentFormat;
			nextrecord = new RecordChange(this, true);
			prevrecord = new RecordChange(this, false);
			Initialize();
		}

		private void CreateContextMenu(TETextBox textbox)
		{
			ContextMenuStrip menu = new ContextMenuStrip();
			List<ToolStripItem> valid_items = new List<ToolStripItem>();
			// The name is the key LocalizeControls uses when the menu opens.
			menu.Name = "translationMenu";

			// Cut element
			ToolStripMenuItem item = new ToolStripMenuItem("&Cut", Properties.Resources.ImageCut16x16, (sender, e) => textbox.Cut());
			item.ImageTransparentColor = Color.Magenta;
			item.Name = "Cut";
			menu.Items.Add(item);
			// Copy element
			item = new ToolStripMenuItem("&Copy", Properties.Resources.ImageCopy16x16, (sender, e) => textbox.Copy());
			item.ImageTransparentColor = Color.Magenta;
			item.Name = "Copy";
			menu.Items.Add(item);
			// Paste element
			item = new ToolStripMenuItem("&Paste", Properties.Resources.ImagePaste16x16, (sender, e) => textbox.Paste(false));
			item.ImageTransparentColor = Color.Magenta;
			item.Name = "Paste";
			menu.Items.Add(item);

			// Spellcheck entries
			menu.Opened += new EventHandler(HandleContextMenuOpened);
			// Snapshot of the three fixed items; on close the menu is reset to them, which drops
			// any spelling entries added when it opened.
			foreach (ToolStripItem elem in menu.Items)
			{
				valid_items.Add(elem);
			}
			menu.Closed += (sender, e) =>
			{
				menu.Items.Clear();
				menu.Items.AddRange(valid_items.ToArray());
			};
			menu.RightToLeft = RightToLeft.No;
			textbox.ContextMenuStrip = menu;
		}

		private void HandleContextMenuOpened(object sender, EventArgs e)
		{
			// Does the context menu come from a TETextBox?
			ContextMenuStrip menu;

			// Every box's menu arrives here, but spelling entries are added only to the target
			// box's menu and only when a SpellCheck is set.
			if ((menu = sender as ContextMenuStrip) != null)
			{
				LanguageTexts.DefaultTexts.LocalizeControls(menu, menu.Name);
				// It's a TETextBox => context menu for SpellCheck
				if ((menu == targetbox.ContextMenuStrip) && (targetbox.SpellCheck != null))
				{
					string word;
					// Returns -1 when no entries were added; otherwise the block goes in from that
					// index, e.g. 3 gives separator at 3, Ignore at 4, Add at 5 and separator at
					// 6, with word captured by both handlers.
					int index = targetbox.AddSpellCheckEntries(menu, out word);
					if (index != -1)
					{
						menu.Items.Insert(index++, new ToolStripSeparator());
						// "Ignore" can be created here.
						ToolStripMenuItem ignore = new ToolStripMenuItem(LanguageTexts.DefaultTexts.GetText("translationMenu.IgnoreSpellCheckEntry"));
						ignore.Click += (s, ea) =>
						{
							targetbox.SpellCheck.Ignore(word);
							// Re-checks the text after the word list changes.
							targetbox.CheckSpelling();
						};
						menu.Items.Insert(index++, ignore);
						ToolStripMenuItem add = new ToolStripMenuItem(LanguageTexts.DefaultTexts.GetText("translationMenu.AddSpellCheckEntry"));
						add.Click += (s, ea) =>
						{
							targetbox.SpellCheck.Add(word);
							targetbox.CheckSpelling();
						};
						menu.Items.Insert(index++, add);
						menu.Items.Insert(index, new ToolStripSeparator());
					}
				}
			}
		}

		private void Initialize()
		{
			// Tab page holding the target box; TargetTitle reads its first page text.
			TabControl t = new TabControl();
			t.Dock = DockStyle.Fill;
			t.TabPages.Add("");

			targetbox.Dock = DockStyle.Fill;
			targetbox.Enter += new EventHandler(HandleTextBoxFocus);
			targetbox.TextArea.LostFocus += new EventHandler(targetbox_Validated); // Mono raises no Validated here before the grid moves on
			targetbox.SetKeyAction(Keys.Control | Keys.Prior, prevrecord);
			targetbox.SetKeyAction(Keys.Control | Keys.Next, nextrecord);

			t.TabPages[0].Controls.Add(targetbox);

			tabSource.Dock = DockStyle.Fill;

			// splitMain puts the comment tabs on the left and splitCell on the right; splitCell
			// stacks the source tabs above the target tab.
			splitCell.Location = new Point(0, 0);
			splitCell.Orientation = Orientation.Horizontal;
			splitCell.Panel1.Controls.Add(tabSource);
			splitCell.Panel2.Controls.Add(t);
			splitCell.Dock = DockStyle.Fill;
			splitCell.SplitterDistance = 50;

			tabComment.Dock = DockStyle.Fill;
			// Tab names and dictionary keys must match the grid column names UpdateCell checks
			// for.
			tabComment.TabPages.Add("CommentEN");
			TextBox txtCommentEN = new TextBox();
			txtCommentEN.Dock = DockStyle.Fill;
			txtCommentEN.Multiline = true;
			txtCommentEN.ReadOnly = true;
			dictTxtComment.Add("CommentEN", txtCommentEN);
			tabComment.TabPages[0].Controls.Add(txtCommentEN);

			tabComment.TabPages.Add("CommentDE");
			TextBox txtCommentDE = new TextBox();
			txtCommentDE.Dock = DockStyle.Fill;
			txtCommentDE.Multiline = true;
			txtCommentDE.ReadOnly = true;
			dictTxtComment.Add("CommentDE", txtCommentDE);
			tabComment.TabPages[1].Controls.Add(txtCommentDE);

			splitMain.Orientation = Orientation.Vertical;
			splitMain.Dock = DockStyle.Fill;
			splitMain.Panel1.Controls.Add(tabComment);
			splitMain.Panel2.Controls.Add(splitCell);

			this.Controls.Add(splitMain);

			splitCell.Panel1MinSize = 50;
			splitCell.Panel2MinSize = 50;

			splitCell.Panel1.Padding = new Padding(4);
			splitCell.Panel2.Padding = new Padding(4);
		}

		private void targetbox_Validated(object sender, EventArgs e)
		{
			// Losing focus while read-only raises nothing.
			if (!targetbox.ReadOnly)
			{
				OnTargetValidated(e);
			}
		}

		private void sourcetextbox_Validated(object sender, EventArgs e)
		{
			// Two reverse lookups: first the box's dictionary key, then the sourcetabs key whose
			// value equals it; e.g. if sourcetabs maps colA to A, the box stored under A raises
			// SourceValidated with colA, and nothing is raised if either lookup fails.
			if ((sender is TETextBox) && (!((TETextBox)sender).ReadOnly))
			{
				foreach (String key in sourcetextboxes.Keys)
				{
					if (sourcetextboxes[key] == sender)
					{
						foreach (String tab in sourcetabs.Keys)
						{
							if (sourcetabs[tab] == key)
							{
								OnSourceValidated(tab);
								return;
							}
						}
					}
				}
			}
		}

		private void HandleTextBoxFocus(object sender, EventArgs e)
		{
			String mapping = null;
			TETextBox box = sender as TETextBox;
			if (box == null)
			{
				return;
			}
			// The target reports TargetName; a source box reports its sourcetabs key, or an empty
			// string when no key maps to it; a box unknown to this cell reports nothing.
			if (box == targetbox)
			{
				RaiseTextBoxFocused(box, targetname);
				return;
			}
			foreach (KeyValuePair<String, TETextBox> p in sourcetextboxes)
			{
				if (p.Value == box)
				{
					mapping = p.Key;
					break;
				}
			}
			if (mapping == null)
			{
				return;
			}
			foreach (KeyValuePair<String, String> p in sourcetabs)
			{
				if (p.Value == mapping)
				{
					RaiseTextBoxFocused(box, p.Key);
					return;
				}
			}
			RaiseTextBoxFocused(box, "");
		}

		private void RaiseTextBoxFocused(TETextBox sender, String mapping)
		{
			if (TextBoxFocused != null)
			{
				TextBoxFocused(sender, mapping);
			}
		}

		public override void UpdateCell(DataGridViewCell cell)
		{
			// Throws ArgumentNullException if no source tabs were set yet.
			Dictionary<String, String> tabs = GetSourceTabs();
			// A null cell empties all source boxes and the target.
			if (cell == null)
			{
				foreach (String tabname in tabs.Keys)
				{
					SetSourceContent(tabs[tabname], null);
				}
				TargetBox.Parse(null);
				return;
			}
			DataGridViewRow row = cell.OwningRow;

			// Read-only state and content type are set before any text is parsed, so the boxes
			// parse with the parser for this row's content type.
			if (row.Cells[TargetName] is TETextBoxCell)
				ReadOnly = ((TETextBoxCell)row.Cells[TargetName]).IsReadOnly;

			// Only a TETextBoxColumn target reads the row's contenttype column; any other column
			// type is treated as plain text.
			TETextBoxColumn column = row.Cells[TargetName].OwningColumn as TETextBoxColumn;
			if (column != null)
			{
				ContentType = TEContentType.ParseContentType(row.Cells["contenttype"].Value);
			}
			else
			{
				ContentType = TEContentType.ParseContentType(TEContentTypes.Plaintext.ToString());
			}

			String comment_de = "";
			String comment_en = "";
			// Length limits come from the column's LengthInfo entry named by the row's LengthRef;
			// each limit above zero adds one line in German and one in English, e.g. only MaxChars
			// 40 gives a single MaxChars line per language.
			if (column != null && column.LengthCheck && column.LengthInfo != null)
			{
				String lengthref = row.Cells["LengthRef"].Value as String;
				if (lengthref != null && column.LengthInfo.ContainsKey(lengthref))
				{
					//Es gibt Längeninformationen für den Inhalt:
					TargetBox.LengthInfo = column.LengthInfo[lengthref];

					if (TargetBox.LengthInfo.MaxWidth > 0)
					{
						comment_de += string.Format(LanguageTexts.DefaultTexts.GetText("ExpandedCell.MaxWidth", CulFac.FromIETF("de-DE", false)), TargetBox.LengthInfo.MaxWidth) + Environment.NewLine;
						comment_en += string.Format(LanguageTexts.DefaultTexts.GetText("ExpandedCell.MaxWidth", CulFac.FromIETF("en-GB", false)), TargetBox.LengthInfo.MaxWidth) + Environment.NewLine;												
					}
					if (TargetBox.LengthInfo.MaxChars > 0)
					{
						comment_de += string.Format(LanguageTexts.DefaultTexts.GetText("ExpandedCell.MaxChars", CulFac.FromIETF("de-DE", false)), TargetBox.LengthInfo.MaxChars) + Environment.NewLine;
						comment_en += string.Format(LanguageTexts.DefaultTexts.GetText("ExpandedCell.MaxChars", CulFac.FromIETF("en-GB", false)), TargetBox.LengthInfo.MaxChars) + Environment.NewLine;
					}
					if (TargetBox.LengthInfo.MaxLines > 0)
					{
						comment_de += string.Format(LanguageTexts.DefaultTexts.GetText("ExpandedCell.MaxLines", CulFac.FromIETF("de-DE", false)), TargetBox.LengthInfo.MaxLines) + Environment.NewLine;
						comment_en += string.Format(LanguageTexts.DefaultTexts.GetText("ExpandedCell.MaxLines", CulFac.FromIETF("en-GB", false)), TargetBox.LengthInfo.MaxLines) + Environment.NewLine;
					}
				}
			}

			if (cell.DataGridView.Columns.Contains("CommentEN"))
			{
				// Limit lines, a blank line, then the row's comment; Convert.ToString turns null
				// or DBNull into an empty string.
				dictTxtComment["CommentEN"].Text = comment_en + Environment.NewLine + Convert.ToString(row.Cells["CommentEN"].Value);
				splitMain.Panel1Collapsed = false;
			}
			if (cell.DataGridView.Columns.Contains("CommentDE"))
			{
				dictTxtComment["CommentDE"].Text = comment_de + Environment.NewLine + Convert.ToString(row.Cells["CommentDE"].Value);
				splitMain.Panel1Collapsed = false;
			}
			// The comment panel is hidden only when the grid has neither comment column.
			if (!cell.DataGridView.Columns.Contains("CommentEN") && !cell.DataGridView.Columns.Contains("CommentDE"))
			{
				splitMain.Panel1Collapsed = true;
			}

			// Each source column's formatted value goes to the box under that column's mapped key;
			// a column missing from the grid throws.
			foreach (String tabname in tabs.Keys)
			{
				SetSourceContent(tabs[tabname], row.Cells[tabname].FormattedValue.ToString());

			}
			TargetBox.Parse(row.Cells[TargetName].FormattedValue.ToString());
		}

		public override void ValidateInput()
		{
			// Raises target validation even when read-only, then source validation for every
			// source tab.
			OnTargetValidated(EventArgs.Empty);
			foreach (String tab in sourcetabs.Keys)
			{
				OnSourceValidated(tab);
			}
		}

		public void CreateFromLayout(ExpandedLayout layout)
		{
			if (layout == null)
			{
				throw new ArgumentNullException("layout");
			}
			// Old pages are copied out before Clear so they can still be disposed; their menus go
			// first, while the boxes are still reachable through sourcetextboxes.
			TabPage[] oldpages = tabSource.TabPages.Cast<TabPage>().ToArray();
			foreach (TETextBox box in sourcetextboxes.Values)
			{
				if (box.ContextMenuStrip != null)
				{
					box.ContextMenuStrip.Dispose();
				}
			}
			tabSource.TabPages.Clear();
			foreach (TabPage page in oldpages)
			{
				page.Dispose();
			}
			sourcetextboxes.Clear();
			// Source tabs must exist before fonts are applied, since SetSourceFonts looks the
			// boxes up by key.
			SetSourceTabs(layout.SourceTabs, layout.SourceRTL, !layout.SourceTabsReadOnly, layout.SelectionBackgroundColor);
			SetSourceFonts(layout.SourceFonts);
			SetTargetFont(layout.TargetFont);
			TargetTitle = layout.TargetTitle;
			TargetName = layout.TargetName;
			if (layout.TargetRTL)
			{
				TargetBox.RightToLeft = RightToLeft.Yes;
			}
			else
			{
				TargetBox.RightToLeft = RightToLeft.Inherit;
			}
			TargetBox.SpellCheck = layout.TargetSpellCheck;
			TargetBox.SelectionBackgroundColor = new SolidBrush(layout.SelectionBackgroundColor);
			// The target menu is replaced on every layout change, and the old one is disposed.
			if (targetbox.ContextMenuStrip != null)
			{
				targetbox.ContextMenuStrip.Dispose();
			}
			CreateContextMenu(targetbox);
		}

		public void SetSourceTabs(Dictionary<String, String> tabs, Dictionary<string, bool> rtl, bool canwrite, Color selectionbackground)
		{
			// CreateFromLayout disposes the old pages and empties sourcetextboxes before this
			// runs.
			tabSource.TabPages.Clear();
			canwritesource = canwrite;
			foreach (String key in tabs.Keys)
			{
				TabPage t = new TabPage(tabs[key]);
				TETextBox source = new TETextBox();
				// Textbox in Cell/Expanded cell da kein RichT f
				source.SessionDocFormats = _sessionDocumentFormat;
				source.Enter += new EventHandler(HandleTextBoxFocus);
				source.Validated += new EventHandler(sourcetextbox_Validated);
				source.SetKeyAction(Keys.Control | Keys.Prior, prevrecord);
				source.SetKeyAction(Keys.Control | Keys.Next, nextrecord);
				source.Dock = DockStyle.Fill;
				if (!canwrite)
				{
					source.BackColor = SystemColors.Control;
				}
				source.SelectionBackgroundColor = new SolidBrush(selectionbackground);
				source.ReadOnly = !canwrite;
				// rtl needs an entry for every key in tabs, or the indexer throws.
				if (rtl[key])
				{
					source.RightToLeft = RightToLeft.Yes;
				}

				source.Parser = TextParserFactory.GetParser(_contenttype);

				CreateContextMenu(source);


				// Boxes are keyed by tab title, not by column name; two keys with the same title
				// leave only the later box in the dictionary.
				sourcetextboxes[tabs[key]] = source;
				t.Controls.Add(source);
				tabSource.TabPages.Add(t);
			}
			// Stored as given, not copied, so later changes to the caller's dictionary affect
			// lookups.
			sourcetabs = tabs;
		}

		public Dictionary<String, String> GetSourceTabs()
		{
			return new Dictionary<string, string>(sourcetabs);
		}

		/// <summary>
		/// tab is a box key, that is a sourcetabs value, not a column name.
		/// </summary>
		public void SetSourceContent(String tab, String value)
		{
			sourcetextboxes[tab].Parse(value);
		}

		public object GetSourceContent(String tab)
		{
			return sourcetextboxes[tab].GetData();
		}

		public void SetSourceFonts(Dictionary<string, Font> fonts)
		{
			// Keys must be box keys; the font is set both on the box and as its parser's default.
			foreach (String mapping in fonts.Keys)
			{
				sourcetextboxes[mapping].Font = fonts[mapping];
				sourcetextboxes[mapping].Parser.DefaultFont = fonts[mapping];
			}
		}

		public void SetTargetFont(Font font)
		{
			targetbox.Font = font;
			targetbox.Parser.DefaultFont = font;
		}

		protected virtual void OnTargetValidated(EventArgs e)
		{
			if (TargetValidated != null)
			{
				TargetValidated(this, e);
			}
		}

		protected virtual void OnSourceValidated(String mapping)
		{
			if (SourceValidated != null)
			{
				// mapping is a sourcetabs key and the sender is the box mapped to it, so with a
				// handler attached an unknown key throws before the event fires.
				SourceValidated(sourcetextboxes[sourcetabs[mapping]], mapping);
			}
		}

		protected virtual void OnNextRecordWanted(EventArgs e)
		{
			if (NextRecordWanted != null)
			{
				NextRecordWanted(this, e);
			}
		}

		protected virtual void OnPrevRecordWanted(EventArgs e)
		{
            // Raised by the Ctrl+PageUp key action after target validation.
            if (PrevRecordWanted != null)
            {
                PrevRecordWanted(this, e);
            }
        }
    }
}
