/*
 * Keeps four toggle buttons and the formatting of a TETextBox document in step, in both
 * directions. Clicking a button, or setting the Bold, Italic, Underline or Flashing property,
 * builds one format from all four button states and writes it over the whole selection; flashing
 * is stored as the TextParserWinCCFlex.FLASHCOLOR background. Caret and selection changes in the
 * attached text box read the formats back and set the buttons to match. Assigning TextBox hooks
 * these events, and leaving the text box clears the buttons and unhooks them again.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using Telvinia.TE.Components;
using Telvinia.Data;
using Telvinia.Data.RalroRix;
using Telvinia.TE.Forms.Properties;

namespace Telvinia.TE.Forms
{
    public class WinCCFlexToolbar : ToolStrip
    {
        /// <summary>
        /// Text box whose document gets formatted; while it is null, button clicks and property
        /// setters do nothing.
        /// </summary>
        private TETextBox m_textbox;
        private ToolStripButton tsbtnBold = new ToolStripButton();
        private ToolStripButton tsbtnItalic = new ToolStripButton();
        private ToolStripButton tsbtnUnderline = new ToolStripButton();
        private ToolStripButton tsbtnFlash = new ToolStripButton();
        public WinCCFlexToolbar()
        {
            this.ImageScalingSize = new System.Drawing.Size(24, 24);
            this.Items.AddRange(new ToolStripItem[]{
                this.tsbtnBold,
                this.tsbtnItalic,
                this.tsbtnUnderline,
                this.tsbtnFlash
            });
            this.Size = new System.Drawing.Size(122, 31);

            // CheckOnClick flips Checked before Click is raised, so HandleFormatTextSelection
            // already sees the new state of the clicked button.
            this.tsbtnBold.CheckOnClick = true;
            this.tsbtnBold.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.tsbtnBold.Image = Properties.Resources.ImageBold24;
            this.tsbtnBold.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbtnBold.Name = "tsbtnBold";
            this.tsbtnBold.Size = new System.Drawing.Size(28, 28);
            this.tsbtnBold.Click += new EventHandler(HandleFormatTextSelection);

            this.tsbtnItalic.CheckOnClick = true;
            this.tsbtnItalic.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.tsbtnItalic.Image = Properties.Resources.ImageItalic24;
            this.tsbtnItalic.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbtnItalic.Name = "tsbtnItalic";
            this.tsbtnItalic.Size = new System.Drawing.Size(28, 28);
            this.tsbtnItalic.Click += new EventHandler(HandleFormatTextSelection);
            
            this.tsbtnUnderline.CheckOnClick = true;
            this.tsbtnUnderline.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.tsbtnUnderline.Image = Properties.Resources.ImageUnderline24;
            this.tsbtnUnderline.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbtnUnderline.Name = "tsbtnUnderline";
            this.tsbtnUnderline.Size = new System.Drawing.Size(28, 28);
            this.tsbtnUnderline.Click += new EventHandler(HandleFormatTextSelection);

            this.tsbtnFlash.CheckOnClick = true;
            this.tsbtnFlash.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.tsbtnFlash.Image = Properties.Resources.ImageFlashing24;
            this.tsbtnFlash.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbtnFlash.Name = "tsbtnFlash";
            this.tsbtnFlash.Size = new System.Drawing.Size(28, 28);
            this.tsbtnFlash.Click += new EventHandler(HandleFormatTextSelection);
        }
        public TETextBox TextBox
        {
            get { return m_textbox; }
            set {
                // Only the previously attached box loses its handlers, so a replaced box no longer
                // drives the buttons.
                if (m_textbox != null)
                {
                    m_textbox.Leave -= new EventHandler(HandleEditControlLeave);
                    m_textbox.CaretChanged -= new EventHandler(HandleEditContextChanged);
                    m_textbox.SelectionChanged -= new EventHandler(HandleEditContextChanged);
                }
                m_textbox = value;
                if (value != null)
                {
                    m_textbox.CaretChanged += new EventHandler(HandleEditContextChanged);
                    m_textbox.SelectionChanged += new EventHandler(HandleEditContextChanged);
                    m_textbox.Leave += new EventHandler(HandleEditControlLeave);
                }
            }
        }
        public bool Bold
        {
            get { return tsbtnBold.Checked; }
            set
            {
                // Setting the property does more than change the button: it immediately reformats
                // the current selection from all four button states.
                tsbtnBold.Checked = value;
                HandleFormatTextSelection(this, EventArgs.Empty);
            }
        }
        public bool Italic
        {
            get { return tsbtnItalic.Checked; }
            set
            {
                tsbtnItalic.Checked = value;
                HandleFormatTextSelection(this, EventArgs.Empty);
            }
        }
        public bool Underline
        {
            get { return tsbtnUnderline.Checked; }
            set
            {
                tsbtnUnderline.Checked = value;
                HandleFormatTextSelection(this, EventArgs.Empty);
            }
        }
        public bool Flashing
        {
            get { return tsbtnFlash.Checked; }
            set
            {
                tsbtnFlash.Checked = value;
                HandleFormatTextSelection(this, EventArgs.Empty);
            }
        }

        private void HandleFormatTextSelection(Object sender, EventArgs e)
        {
            if (m_textbox == null) return;
            IDocument doc = m_textbox.Document;
            // The background starts as the document's normal one and becomes the flash color only
            // when the flash button is checked.
            Color flash = doc.DefaultFormat.BgColor;
            FontStyle style = FontStyle.Regular;
            // changed ends up true if any button is checked; when all buttons are off, the
            // selection is only cleared, which returns it to the document's default format.
            bool changed = false;

            if (!doc.HasSelected)
                return;

            // Example: with Bold and Flash checked, the style is Bold and the background is
            // FLASHCOLOR; with Italic and Underline checked, the style is Italic | Underline and
            // the background is the default.
            if (tsbtnBold.Checked)
            {
                style |= FontStyle.Bold;
                changed = true;
            }
            if (tsbtnItalic.Checked)
            {
                style |= FontStyle.Italic;
                changed = true;
            }
            if (tsbtnUnderline.Checked)
            {
                style |= FontStyle.Underline;
                changed = true;
            }
            if (tsbtnFlash.Checked)
            {
                flash = TextParserWinCCFlex.FLASHCOLOR;
                changed = true;
            }

            IPosition selectionStart = doc.SelectionStart;
            int selectionLength = doc.SelectionLength;

            // Images in the selection are not formatted, so the length shrinks by their count. For
            // example, 10 selected positions holding 2 images leave 8; a selection made only of
            // images changes nothing.
            if (doc.SelectionHasImage)
            {
                selectionLength -= doc.GetImages(selectionStart, selectionLength).Length;
                if (selectionLength <= 0)
                    return;
            }

            // Old formatting is removed first so the new format replaces it instead of combining
            // with it, and a button that was turned off really takes its attribute away.
            doc.ClearFormat(selectionStart, selectionLength);

            if (changed)
            {
                // Font name, font size and foreground color come from the document default; only
                // the style and the background depend on the buttons.
                Font newFont = new Font(doc.DefaultFormat.Font.Name, doc.DefaultFormat.Font.Size, style);
                doc.InsertFormat(selectionStart,selectionLength, 
                    new FormatInformation(newFont, doc.DefaultFormat.FgColor, flash));
            }
        }
       
        private void HandleEditContextChanged(Object sender, EventArgs e)
        {
            // Uses the sender rather than m_textbox, so any TETextBox still wired to this handler
            // updates the buttons.
            TETextBox editbox = sender as TETextBox;
            if (editbox == null) return;

            Telvinia.Data.RalroRix.FormatInformation[] formats;
            bool bold = false;
            bool italic = false;
            bool flash = false;
            bool underline = false;
            // A selection is read across its whole range; without a selection, the format at the
            // caret is read.
            if (editbox.Document.HasSelected)
                formats = editbox.Document.GetFormats(editbox.Document.SelectionStart, editbox.Document.SelectionEnd);
            else
                formats = editbox.Document.GetFormatAt(editbox.CaretPosition);

            // Attributes are OR-ed across the formats, so a button is checked if any part of the
            // range has that attribute; for example, a half-bold selection shows Bold checked.
            foreach (var format in formats)
            {
                if (format.Font.Bold)
                    bold = true;
                if (format.Font.Underline)
                    underline = true;
                if (format.Font.Italic)
                    italic = true;
                if (format.BgColor == TextParserWinCCFlex.FLASHCOLOR)
                    flash = true;
            }
            this.tsbtnBold.Checked = bold;
            this.tsbtnFlash.Checked = flash;
            this.tsbtnItalic.Checked = italic;
            this.tsbtnUnderline.Checked = underline;
        }

        private void HandleEditControlLeave(Object sender, EventArgs e)
        {
            TETextBox editbox = sender as TETextBox;
            if (editbox == null) return;
            // Setting Checked raises no Click, so the text keeps its formatting. The handlers are
            // then removed, and the box drives the buttons again only after TextBox is assigned
            // anew.
            this.tsbtnItalic.Checked = false;
            this.tsbtnFlash.Checked = false;
            this.tsbtnBold.Checked = false;
            this.tsbtnUnderline.Checked = false;
            editbox.CaretChanged -= new EventHandler(HandleEditContextChanged);
            editbox.SelectionChanged -= new EventHandler(HandleEditContextChanged);
            editbox.Leave -= new EventHandler(HandleEditControlLeave);

        }
    }
}
