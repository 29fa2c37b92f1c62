/*
 * Holds display settings for an expanded editing layout: string-keyed source tabs with matching
 * font and right-to-left dictionaries, plus the target's font, title, name, direction, spell
 * checker and selection colour. The constructor only creates empty dictionaries and sets defaults,
 * so callers fill the public fields directly.
 */
namespace Telvinia.TE.Forms
{
    using System.Collections.Generic;

    using System.Drawing;
    using System.Windows.Forms;

    using Microsoft.Win32;

    using Telvinia;
    using Telvinia.Data.RalroRix;
    using Telvinia.Data.SpellCheck;
    using Telvinia.TE.Components;

    public class ExpandedLayout
    {
        public Dictionary<string, string> SourceTabs;
        public bool SourceTabsReadOnly;
        public Dictionary<string, Font> SourceFonts;
        public Dictionary<string, bool> SourceRTL;
        public Font TargetFont;
        public string TargetTitle;
        public string TargetName;
        public bool TargetRTL;
        public DocSpellCheck TargetSpellCheck;
        public Color SelectionBackgroundColor;

        public ExpandedLayout()
        {
            this.SourceTabs = new System.Collections.Generic.Dictionary<string,string>();
            this.SourceFonts = new System.Collections.Generic.Dictionary<string, System.Drawing.Font>();
            this.SourceRTL = new System.Collections.Generic.Dictionary<string, bool>();
            this.TargetFont = null;
            this.TargetTitle = null;
            this.TargetName = null;
            this.TargetRTL = false;
            this.TargetSpellCheck = null;
            // Source tabs start read-only and the selection colour starts black. The target font,
            // title, name and spell checker stay null until a caller sets them.
            this.SourceTabsReadOnly = true;
            this.SelectionBackgroundColor = Color.Black;
        }
    }
}
