/*
 * Shows, in a dockable panel, one row for each distinct longer word of the active translation
 * cell's source text, each with a "Google" link and, for some German language pairs, a "Leo.org"
 * link that opens a web search in the default browser. Update receives window notifications:
 * NewSession builds the font, while Update and ActiveCellChanged from the "dgvTranslation" grid
 * call UpdateSelf, which rebuilds every row. Each link stores its lowercased word in its link
 * data, and lbl_LinkClicked builds the search URL from that word and the session's effective
 * source and target cultures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Diagnostics;

using Telvinia.TE.Components;


using Telvinia;
using Telvinia.Event;
using Telvinia.Globalization;
using Telvinia.TE.Forms;

namespace TranslationEditor3.Windows
{
    public class WindowContextLinks : Window
    {
        /// <summary>
        /// Last cell given to UpdateSelf while the window was shown; WindowInfo.Update rebuilds
        /// from it.
        /// </summary>
        private DataGridViewCell m_currentcell;
        private FlowLayoutPanel m_panel;
        /// <summary>
        /// Built on NewSession; only labels created after that use it, and older rows keep their
        /// font until the next rebuild.
        /// </summary>
        private System.Drawing.Font m_font;

        public WindowContextLinks(SessionData session)
            : base(session, "WindowContextLinks")
        {
            DockAreas = WeifenLuo.WinFormsUI.Docking.DockAreas.Float | WeifenLuo.WinFormsUI.Docking.DockAreas.DockBottom | WeifenLuo.WinFormsUI.Docking.DockAreas.DockLeft | WeifenLuo.WinFormsUI.Docking.DockAreas.DockRight | WeifenLuo.WinFormsUI.Docking.DockAreas.DockTop;
            Icon = Resources.Properties.Resources.IconWindowTerminology;
            TabText = "WindowContextLinks";
            Text = "WindowContextLinks";

            // Top-down flow without wrapping stacks one word row under the next.
            m_panel = new FlowLayoutPanel();
            m_panel.Dock = DockStyle.Fill;
            m_panel.FlowDirection = FlowDirection.TopDown;
            m_panel.WrapContents = false;
            Controls.Add(m_panel);
        }

        //Just a view, but is not to become active.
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
                return TranslationEditor3.ContextTypes.None;
            }
        }

        void lbl_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            LinkLabel l = sender as LinkLabel;
            // The link text chooses the service, and LinkData holds the lowercased word;
            // EscapeDataString percent-encodes it, so "straße" is sent as "stra%C3%9Fe".
            if (l.Text == "Google")
            {
                Process.Start(string.Format("http://www.google.de/#q={0}", Uri.EscapeDataString(Convert.ToString(l.Links[0].LinkData))));
            }
            else if (l.Text == "Leo.org")
            {
                Cul src = this.Session_.DataSource.EffSrcCul;
                Cul tgt = this.Session_.DataSource.EffTgtCul;

                string path = "";

                // Pairs match in either direction by culture name prefix, e.g. source "de-DE" with
                // target "en-US" picks the ende path. For any other pair the path stays empty and
                // nothing opens. This list matches the one in UpdateSelf, which decides when the
                // Leo.org link is shown.
                if ((src.Name.StartsWith("de-") && tgt.Name.StartsWith("en-")) ||
                    (src.Name.StartsWith("en-") && tgt.Name.StartsWith("de-")))
                {
                    path = "http://dict.leo.org/ende?lp=rude&search={0}";
                }
                else if ((src.Name.StartsWith("de-") && tgt.Name.StartsWith("fr-")) ||
                    (src.Name.StartsWith("fr-") && tgt.Name.StartsWith("de-")))
                {
                    path = "http://dict.leo.org/frde?lp=rude&search={0}";
                }
                else if ((src.Name.StartsWith("de-") && tgt.Name.StartsWith("es-")) ||
                    (src.Name.StartsWith("es-") && tgt.Name.StartsWith("de-")))
                {
                    path = "http://dict.leo.org/esde?lp=rude&search={0}";
                }
                else if ((src.Name.StartsWith("de-") && tgt.Name.StartsWith("it-")) ||
                    (src.Name.StartsWith("it-") && tgt.Name.StartsWith("de-")))
                {
                    path = "http://dict.leo.org/itde?lp=rude&search={0}";
                }
                else if ((src.Name.StartsWith("de-") && tgt.Name.StartsWith("zh-")) ||
                    (src.Name.StartsWith("zh-") && tgt.Name.StartsWith("de-")))
                {
                    path = "http://dict.leo.org/chde?lp=rude&search={0}";
                }
                else if ((src.Name.StartsWith("de-") && tgt.Name.StartsWith("ru-")) ||
                    (src.Name.StartsWith("ru-") && tgt.Name.StartsWith("de-")))
                {
                    path = "http://dict.leo.org/rude?lp=rude&search={0}";
                }

                if (path != "")
                {
                    Process.Start(string.Format(path, Uri.EscapeDataString(Convert.ToString(l.Links[0].LinkData))));
                }
            }
        }

        void UpdateSelf(DataGridViewCell cell)
        {
            // While hidden or in an unknown dock state the cell is not stored, so a later
            // WindowInfo.Update rebuilds the cell seen before hiding.
            if (this.DockState == WeifenLuo.WinFormsUI.Docking.DockState.Hidden ||
                this.DockState == WeifenLuo.WinFormsUI.Docking.DockState.Unknown)
            {
                return;
            }

            // Stored before the null check, so a null cell also replaces the remembered cell and
            // later updates do nothing.
            m_currentcell = cell;

            if (cell == null)
            {
                return;
            }

            //source language stopwords
            Cul src = this.Session_.DataSource.EffSrcCul;
            Cul tgt = this.Session_.DataSource.EffTgtCul;
            List<string> _sourcestopwords;

            // Stopword lists exist only for German and English sources; other sources get an empty
            // list, so only the length filter applies.
            if (src.Name.StartsWith("de-"))
            {
                _sourcestopwords = StringOps.StopwordsDE;
            }
            else if (src.Name.StartsWith("en-"))
            {
                _sourcestopwords = StringOps.StopwordsEN;
            }
            else
            {
                _sourcestopwords = new List<string>();
            }


            // The row's "contenttype" value is passed to SubstituteXMLText along with the source
            // column's text, and its result is what gets split into words.
            TEContentType _contenttype = TEContentType.ParseContentType(cell.DataGridView["contenttype", cell.RowIndex].Value);

            DataGridViewCell dgvc = cell.DataGridView[src.ColNameText, cell.RowIndex];
            string _sourcetext = StringOps.SubstituteXMLText(dgvc.Value.ToString(), true, true, _contenttype);

            //split into words
            List<string> _words_in_cell = StringOps.SplitWords(_sourcetext, true);

            SortedDictionary<string, FlowLayoutPanel> _words = new SortedDictionary<string, FlowLayoutPanel>();

            // The old controls are copied into a list before Clear, because Clear only removes
            // them; each is then disposed so rebuilt rows don't pile up undisposed controls.
            List<Control> _oldcontrols = m_panel.Controls.Cast<Control>().ToList();
            m_panel.Controls.Clear();
            foreach (Control c in _oldcontrols)
            {
                c.Dispose();
            }

            // Words are deduplicated by lowercase key and the first spelling is shown: for "Das
            // Haus und das HAUS", "das" and "und" are too short, and "haus" appears once as
            // "Haus". The SortedDictionary orders rows alphabetically by key.
            int maxwidth = 0;
            foreach (string s in _words_in_cell)
            {
                string lower = s.ToLower();
                if (_words.ContainsKey(lower) == false &&

                    //minimum length of 4-letters words
                     lower.Length > 3 &&

                    //not a stopword (srclocale dependant)
                     _sourcestopwords.Contains(lower) == false)
                {
                    Label l = new Label();
                    l.Font = m_font;
                    l.Text = s;
                    l.AutoSize = true;

                    FlowLayoutPanel f = new FlowLayoutPanel();
                    f.FlowDirection = FlowDirection.LeftToRight;
                    f.AutoSize = true;
                    f.WrapContents = false;
                    f.Controls.Add(l);

                    _words.Add(lower, f);

                    // The widest word label is tracked so the second pass can give every label the
                    // same width.
                    if (l.Width > maxwidth)
                    {
                        maxwidth = l.Width;
                    }
                }
            }

            foreach (KeyValuePair<string, FlowLayoutPanel> de in _words)
            {
                // Turning AutoSize off and setting a common width of maxwidth + 10 lines up the
                // link columns across rows.
                de.Value.Controls[0].AutoSize = false;
                de.Value.Controls[0].Width = maxwidth + 10;

                LinkLabel l = new LinkLabel();
                l.Font = m_font;
                l.Text = "Google";
                // The lowercase key, not the displayed spelling, is what gets searched.
                l.Links[0].LinkData = de.Key;
                l.LinkClicked += new LinkLabelLinkClickedEventHandler(lbl_LinkClicked);
                l.AutoSize = true;
                de.Value.Controls.Add(l);


                // Same pair list as in lbl_LinkClicked; a Leo.org link is added only when that
                // handler has a URL for the pair.
                if ((src.Name.StartsWith("de-") && tgt.Name.StartsWith("en-")) ||
                    (src.Name.StartsWith("en-") && tgt.Name.StartsWith("de-")) ||

                    (src.Name.StartsWith("de-") && tgt.Name.StartsWith("fr-")) ||
                    (src.Name.StartsWith("fr-") && tgt.Name.StartsWith("de-")) ||

                    (src.Name.StartsWith("de-") && tgt.Name.StartsWith("es-")) ||
                    (src.Name.StartsWith("es-") && tgt.Name.StartsWith("de-")) ||

                    (src.Name.StartsWith("de-") && tgt.Name.StartsWith("it-")) ||
                    (src.Name.StartsWith("it-") && tgt.Name.StartsWith("de-")) ||

                    (src.Name.StartsWith("de-") && tgt.Name.StartsWith("zh-")) ||
                    (src.Name.StartsWith("zh-") && tgt.Name.StartsWith("de-")) ||

                    (src.Name.StartsWith("de-") && tgt.Name.StartsWith("ru-")) ||
                    (src.Name.StartsWith("ru-") && tgt.Name.StartsWith("de-")))
                {
                    l = new LinkLabel();
                    l.Font = m_font;
                    l.Text = "Leo.org";
                    l.Links[0].LinkData = de.Key;
                    l.LinkClicked += new LinkLabelLinkClickedEventHandler(lbl_LinkClicked);
                    l.AutoSize = true;
                    de.Value.Controls.Add(l);
                }


                m_panel.Controls.Add(de.Value);
            }
        }

        /// <summary>
        /// Nothing here depends on the UI language; the tab text is fixed.
        /// </summary>
        protected override void UpdateLanguage()
        {
            return;
        }

        public override void Update(string name, WindowInfo info, params object[] data)
        {
            switch (info)
            {
                case WindowInfo.NewSession:
                    // The font comes from the session's ini settings and the effective source
                    // culture.
                    m_font = Helpers.BuildIniFont(this.Session_.DataSource.IniObject, this.Session_.DataSource.EffSrcCul);
                    break;

                case WindowInfo.Update:
                    UpdateSelf(m_currentcell);
                    break;

                //when a cell of the left dgv is selected, the wordbreaks of it are recalculated.
                case WindowInfo.ActiveCellChanged:
                    // data[1] is the newly active cell; cells from other grids are ignored, and
                    // null is checked before the cast.
                    if (!(data[1] == null) && ((DataGridViewCell)data[1]).DataGridView.Name == "dgvTranslation")
                    {
                        UpdateSelf(data[1] as DataGridViewCell);
                    }
                    break;

                case WindowInfo.WindowVisible:
                    // The panel is shown only when data[0] is a WindowTranslation. Otherwise it is
                    // hidden and the method returns, leaving m_currentcell as it was.
                    if (data != null && data.Length > 0 && data[0] is WindowTranslation)
                    {
                        m_panel.Visible = true;
                    }
                    else
                    {
                        m_panel.Visible = false;
                        return;
                    }
                    break;
            }
        }
    }
}
