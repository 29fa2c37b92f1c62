/*
 * Declares plain data holders for menu setup: a MenuEntry with five flags, a MenuItemEntry that
 * pairs a ToolStripItem with an index and its MenuEntry, and MenuParasEx, which carries an
 * insertion index, text key, item name, image, progress key and license flags.
 */
using System.Drawing;
using Telvinia.TE.Components;
using System.Windows.Forms;
using Telvinia.TE.ApplicationSettings;
using WeifenLuo.WinFormsUI.Docking;
using System.Linq.Expressions;

namespace TranslationEditor3 {
    #region STRUCT_DEFINITIONS
    public struct MenuEntry {
        public bool te, teext, tenet, tenetext, tee;
        /// <summary>
        /// all must have at least five elements. They are read in the order te, teext, tenet,
        /// tenetext, tee, and a shorter array throws IndexOutOfRangeException.
        /// </summary>
        public MenuEntry(bool[] all)
            : this(all[0], all[1], all[2], all[3], all[4]) {
        }
        public MenuEntry(bool te, bool teext, bool tenet, bool tenetext, bool tee) {
            this.te = te;
            this.teext = teext;
            this.tenet = tenet;
            this.tenetext = tenetext;
            this.tee = tee;
        }
    }
    public struct MenuItemEntry {
        public int index;
        public ToolStripItem menuitem;
        public MenuEntry entry;
        public MenuItemEntry(int index, ToolStripItem item, MenuEntry entry) {
            this.index = index;
            this.menuitem = item;
            this.entry = entry;
        }
    }
    #endregion STRUCT_DEFINITIONS

    public class MenuParasEx{
        public int InsertionIndex { get; set; }
        public string MenuTextKey { get; set; }
        public string MenuItemName { get; set; }
        public Image MenuImage { get; set; }
        public string ProgressKey { get; set; }
        public bool[] LicenseDep { get; set; }
    }

}
