/*
 * Builds groups of filter commands for the Windows Forms UI, either as one drop-down menu item or
 * as a tool strip of image buttons, from an ordered list of IBulkDelegate operations in which each
 * null entry becomes a separator. The abstract base creates one MenuItemEntry per operation, in
 * the same order, so MenuEntrys[i] always matches Operations[i]. Each item's Click goes to one
 * shared handler. The derived groups pick the operations and then reach items by fixed position:
 * the constructor sets visibility from the program style, and update sets Enabled from a
 * DSSignature and the active window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using TranslationEditor3.Windows;
using static Telvinia.Globalization.LanguageTexts;
using TranslationEditor3;
using Telvinia.TE.LicenseCheck;

namespace TranslationEditor3
{
    /// <summary>
    /// Derived classes must call update after construction to set Enabled, because items start with
    /// the default state and no member here recomputes it.
    /// </summary>
    public abstract class AbsBulkOpGroup
    {
        /// <summary>
        /// Defaults to -1 through the shorter constructor. It is only read by CreateMenuItemEntry.
        /// </summary>
        protected int menuIndex;
        /// <summary>
        /// One handler is attached to every generated item, so it has to tell the items apart by
        /// the sender, for example by its Name.
        /// </summary>
        protected EventHandler BulkOpClickHandler;



        /// <summary>
        /// Maps each named item to the operation at the same position, using the index kept
        /// alongside the loop. Separators get no Name in the constructor, so they are skipped,
        /// while the index still advances past them.
        /// </summary>
        public virtual void RegisterPlugins(Dictionary<string, IBulkDelegate> blockDict)
        {
            int ind = 0;

            foreach (var me in MenuEntrys)
            {
                if (!String.IsNullOrEmpty(me.menuitem.Name))
                {
                    // Dictionary.Add throws if the key already exists, so item names must be
                    // unique across every group registered into the same dictionary.
                    blockDict.Add(me.menuitem.Name, Operations[ind]);
                }
                ind++;
            }

        }

        public AbsBulkOpGroup(EventHandler eh, string name, bool createToolStrip, bool addToDropdown, params IBulkDelegate[] paras)
            : this(-1, eh, name, createToolStrip, addToDropdown, paras)
            { }


        /// <summary>
        /// In tool-strip mode, addToDropdown is ignored and MenuItem stays null. In menu mode,
        /// ToolStrip stays null.
        /// </summary>
        public AbsBulkOpGroup(int menuIndex, EventHandler eh, string name, bool createToolStrip, bool addToDropdown, params IBulkDelegate[] paras)
        {
            this.menuIndex = menuIndex;
            this.BulkOpClickHandler = eh;
            this.isToolStrip = createToolStrip;
            this.editItemName = name;



            // Order matters here: derived classes index MenuEntrys by these positions, so
            // inserting or removing an argument shifts every index they use.
            Operations = paras.ToList();

            MenuEntrys = new List<MenuItemEntry>();
            if (!this.isToolStrip)
            {
                // only create the Toplevel Dropdown Entry (not Used for FilterGroup)
                MenuItem = new ToolStripMenuItem()
                {
                    Name = editItemName,
                    Text = Telvinia.Globalization.LanguageTexts.DefaultTexts.GetText("frmMain." + editItemName)
                };

                // Every element, including null, adds exactly one entry. For example, the list (A,
                // B, null, C) gives entries 0 to 3, with a separator at 2.
                foreach (IBulkDelegate pi in Operations)
                {
                    if (pi == null)
                    {
                        // no PlugIn Interface: Spacer Item
                        MenuEntrys.Add(
                            new MenuItemEntry(-1, new ToolStripSeparator(),
                                new MenuEntry(true, true, true, true, true)));
                    }
                    else
                    {
                        // simple menu entry
                        MenuEntrys.Add(new MenuItemEntry(pi.InsertionIndex, createSingleMenuItem(pi),
                            new MenuEntry(pi.LicenseDep)));
                    }
                    // When addToDropdown is false, the items are still created and stored in
                    // MenuEntrys but are not attached to MenuItem.
                    if (addToDropdown)
                        this.MenuItem.DropDownItems.Add(MenuEntrys.Last().menuitem);
                }
            }
            else
            {
                try
                {
                    // here we need the Buttons instead (Not for DD_SRC)
                    this.ToolStrip = new ToolStrip()
                        {
                            Name = editItemName,
                            Text = Telvinia.Globalization.LanguageTexts.DefaultTexts.GetText("frmMain." + editItemName)
                        };

                    foreach (IBulkDelegate pi in Operations)
                    {
                        if (pi == null)
                        {
                            MenuEntrys.Add(
                                new MenuItemEntry(-1, new ToolStripSeparator(),
                                    new MenuEntry(true, true, true, true, true)));
                        }
                        else
                        {
                            MenuEntrys.Add(new MenuItemEntry(pi.InsertionIndex, createSingleToolStripButton(pi),
                                new MenuEntry(pi.LicenseDep)));
                        }
                        // Unlike the menu branch, the buttons are always added to the tool strip.
                        ToolStrip.Items.Add(MenuEntrys.Last().menuitem);

                    }
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Used for MenuItems, that are defined in the .cs files and not at PlugIns
        /// </summary>
        /// <returns>MenuItemEntry</returns>
        public MenuItemEntry CreateMenuItemEntry()
        {
            // Wraps the top-level drop-down item with the group's menuIndex. In tool-strip mode
            // MenuItem is null, so the entry carries null.
            return new MenuItemEntry(menuIndex, MenuItem, new MenuEntry(true, true, true, true, true));
        }

     
        /// <summary>
        /// Sets Enabled on items by their fixed positions in MenuEntrys. Separators are not
        /// touched.
        /// </summary>
        public abstract void update(DSSignature dss, TranslationEditor3.Windows.Window w);

        public ToolStripMenuItem MenuItem { get; protected set; }
        public ToolStrip ToolStrip { get; protected set; }
        /// <summary>
        /// Has the same order and length as Operations. Separator entries use insertion index -1.
        /// </summary>
        public List<MenuItemEntry> MenuEntrys { get; protected set; }

        protected ToolStripButton createSingleToolStripButton(IBulkDelegate pi)
        {
            ToolStripButton tsb = new ToolStripButton()
                {
                    DisplayStyle = ToolStripItemDisplayStyle.Image,
                    Image = pi.MenuImage,
                    ImageScaling = ToolStripItemImageScaling.None,
                    ImageTransparentColor = System.Drawing.Color.Magenta,
                    Name = pi.MenuItemName,
                    Size = new System.Drawing.Size(28, 28),
                    Text = DefaultTexts.GetText(pi.MenuTextKey)
                };

            // Both item kinds share BulkOpClickHandler, so RegisterPlugins' name-to-operation
            // dictionary is what links a click back to its operation.
            tsb.Click += BulkOpClickHandler;

            return tsb;

        }

        protected ToolStripMenuItem createSingleMenuItem(IBulkDelegate pi)
        {
            ToolStripMenuItem tmi = new ToolStripMenuItem()
            {
                Image = pi.MenuImage,
                ImageScaling = ToolStripItemImageScaling.None,
                Name = pi.MenuItemName,
                Text = DefaultTexts.GetText(pi.MenuTextKey)
            };

            tmi.Click += BulkOpClickHandler;

            return tmi;

        }

        public bool isToolStrip { get; protected set; }
        public string editItemName { get; protected set; }
        public List<IBulkDelegate> Operations { get; protected set; }
    }

    /// <summary>
    /// Holds 14 entries: 0 to 6 are text filters, 7 is a separator, 8 to 10 are term filters, 11 is
    /// a separator, and 12 to 13 are TM filters.
    /// </summary>
    public class ToolStripFilterGroup : AbsBulkOpGroup
    {
        public ToolStripFilterGroup(EventHandler eh)
            : base(eh, "tsQSFilter", true, true,
                new BulkFilterDigits(),
                new BulkFilterPunkt(),
                new BulkFilterSimilTrans(),
                new BulkFilterEqualTrans(),
                new BulkFilterLength(),
                new BulkFilterFormats(),
                new BulkFilterLineCount(),
                null, // Trennzeichen: Terme
                new BulkFilterUnusedTerm(),
                new BulkFilterUsedTerm(),
                new BulkFilterNoTerm(),
                null, // Trennzeichen: TM
                new NewFilterNoTM(),
                new NewFilterTM()
                )
        {
            bool isLIC = (ValidateLicense.ProgramStyle == LicDte.PrgStyle.TeExt);
            // Everything from the first separator (7) to the last entry (13) is shown only for the
            // TeExt program style, so term and TM entries, and both separators, are hidden
            // otherwise.
            this.MenuEntrys[7].menuitem.Visible = this.MenuEntrys[8].menuitem.Visible =
                this.MenuEntrys[9].menuitem.Visible = this.MenuEntrys[10].menuitem.Visible =
                    this.MenuEntrys[11].menuitem.Visible = this.MenuEntrys[12].menuitem.Visible =
                        this.MenuEntrys[13].menuitem.Visible = isLIC;
        }

        /// <summary>
        /// Every filter needs an existing signature, translation read rights and a
        /// WindowTranslation. Formats also needs CanWCCTag, term filters need HasTerm and
        /// CanTermRead, and TM filters need HasTM and CanTMRead.
        /// </summary>
        public override void update(DSSignature dss, TranslationEditor3.Windows.Window w)
        {
            bool isTranslation = w is WindowTranslation;
            MenuEntrys[0].menuitem.Enabled = dss.Exists && dss.CanTransRead && isTranslation;   // Digits
            MenuEntrys[1].menuitem.Enabled = dss.Exists && dss.CanTransRead && isTranslation;   // Punctuation
            MenuEntrys[2].menuitem.Enabled = dss.Exists && dss.CanTransRead && isTranslation;   // Similar Trans
            MenuEntrys[3].menuitem.Enabled = dss.Exists && dss.CanTransRead && isTranslation;   // Identical Trans
            MenuEntrys[4].menuitem.Enabled = dss.Exists && dss.CanTransRead && isTranslation;   // Length
            MenuEntrys[5].menuitem.Enabled = dss.Exists && dss.CanTransRead && isTranslation && dss.CanWCCTag;   // Formats
            MenuEntrys[6].menuitem.Enabled = dss.Exists && dss.CanTransRead && isTranslation;   // Line Count
            MenuEntrys[8].menuitem.Enabled = dss.Exists && dss.CanTransRead && isTranslation && dss.HasTerm && dss.CanTermRead;   // TermNotUsed
            MenuEntrys[9].menuitem.Enabled = dss.Exists && dss.CanTransRead && isTranslation && dss.HasTerm && dss.CanTermRead;   // TermFound
            MenuEntrys[10].menuitem.Enabled = dss.Exists && dss.CanTransRead && isTranslation && dss.HasTerm && dss.CanTermRead;  // TermNotFound
            MenuEntrys[12].menuitem.Enabled = dss.Exists && dss.CanTransRead && isTranslation && dss.HasTM && dss.CanTMRead;   // NoTM
            MenuEntrys[13].menuitem.Enabled = dss.Exists && dss.CanTransRead && isTranslation && dss.HasTM && dss.CanTMRead;   // TM

            // The whole strip is disabled when the signature does not exist, whatever the
            // individual items say.
            this.ToolStrip.Enabled = dss.Exists;
        }
    }

    /// <summary>
    /// Holds five menu entries. update sets entries 0 to 3 only, so entry 4 keeps whatever Enabled
    /// state it already has.
    /// </summary>
    public class FilterTextGroup : AbsBulkOpGroup
    {
        public FilterTextGroup(EventHandler eh)
            : base(eh, "mnuViewTextFilter", false, true,
                new BulkFilterSpelling(),
                new BulkFilterUpper(),
                new BulkFilterAmbComp(),
                new BulkFilterLastRev(),
                new BulkFilterLineCountSingle()
                )
        { }

        public override void update(DSSignature dss, TranslationEditor3.Windows.Window w)
        {
            bool isTranslation = w is WindowTranslation;
            bool isTranslationMemory = w is WindowTranslationMemory;

            this.MenuEntrys[0].menuitem.Enabled = isTranslation && dss.CanTransRead && dss.HasSpellcheck;
            this.MenuEntrys[1].menuitem.Enabled = isTranslation && dss.CanTransRead;
            this.MenuEntrys[2].menuitem.Enabled = isTranslation && dss.CanTransRead && dss.CanTransWrite && dss.IsDB;
            this.MenuEntrys[3].menuitem.Enabled = isTranslation && dss.CanTransRead && dss.IsDB;

            // The top-level item also stays available for WindowTranslationMemory, even though all
            // sub-items except entry 4 require a WindowTranslation.
            this.MenuItem.Enabled = (isTranslation || isTranslationMemory) && dss.Exists && dss.CanTransRead;
        }
    }


    public class FilterViewGroup : AbsBulkOpGroup
    {
        public FilterViewGroup(EventHandler eh)
            : base(eh, "mnuView", false, true,
                new BulkFilterFlags(),
                new BulkFilterCodePage()
                )
        {
            // for DD_TE Flags and CodePage are visible only
            bool isLIC = (ValidateLicense.ProgramStyle == LicDte.PrgStyle.TeExt);
            // Both entries are hidden unless the program style is TeExt.
            this.MenuEntrys[0].menuitem.Visible = this.MenuEntrys[1].menuitem.Visible =
                    isLIC;

        }

        public override void update(DSSignature dss, TranslationEditor3.Windows.Window w)
        {
            bool isTranslation = w is WindowTranslation;
            // Both entries need a database signature, translation read rights, a WindowTranslation
            // and the task right to read text state.
            this.MenuEntrys[0].menuitem.Enabled = this.MenuEntrys[1].menuitem.Enabled = dss.Exists && dss.IsDB
                && dss.CanTransRead && isTranslation && dss.TaskRights.CanReadTextState;
            // The top-level item uses a different test from its entries: IsPGSQL_or_IsDCCXML
            // instead of Exists and IsDB, with no CanTransRead check.
            this.MenuItem.Enabled = dss.IsPGSQL_or_IsDCCXML
                && isTranslation && dss.TaskRights.CanReadTextState  ;
        }
    }

    /// <summary>
    /// Uses the same layout as ToolStripFilterGroup plus BulkFilterTMMultiMatches at 14, so there
    /// are 15 entries. It passes menuIndex 1 for CreateMenuItemEntry.
    /// </summary>
    public class FilterQSGroup : AbsBulkOpGroup
    {
        public FilterQSGroup(EventHandler eh)
            : base(1, eh, "mnuViewFilters", false, true,
                new BulkFilterDigits(),
                new BulkFilterPunkt(),
                new BulkFilterSimilTrans(),
                new BulkFilterEqualTrans(),
                new BulkFilterLength(),
                new BulkFilterFormats(),
                new BulkFilterLineCount(),
                null, // Trennzeichen: Terme
                new BulkFilterUnusedTerm(),
                new BulkFilterUsedTerm(),
                new BulkFilterNoTerm(),
                null, // Trennzeichen: TM
                new NewFilterNoTM(),
                new NewFilterTM(),
                new BulkFilterTMMultiMatches()
                )
        {
            // Runs from 7 to 14 (7 + 8 = 15, the entry count), hiding the first separator and
            // everything after it unless the program style is TeExt.
            for (int i = 7; i < 7 + 8; i++)
            {
                this.MenuEntrys[i].menuitem.Visible = ValidateLicense.ProgramStyle == LicDte.PrgStyle.TeExt;
            }
        }

        /// <summary>
        /// Entry 14 (TMMultiMatches) is not set here, so its Enabled state is never changed by
        /// update.
        /// </summary>
        public override void update(DSSignature dss, TranslationEditor3.Windows.Window w)
        {
            bool isTranslation = w is WindowTranslation;
            this.MenuEntrys[0].menuitem.Enabled = this.MenuEntrys[1].menuitem.Enabled =
                this.MenuEntrys[2].menuitem.Enabled = this.MenuEntrys[3].menuitem.Enabled =
                this.MenuEntrys[4].menuitem.Enabled = this.MenuEntrys[5].menuitem.Enabled =
                this.MenuEntrys[6].menuitem.Enabled = isTranslation && dss.CanTransRead; 
            this.MenuEntrys[8].menuitem.Enabled = isTranslation && dss.CanTransRead && dss.HasTerm && dss.CanTermRead;   // TermNotUsed
            this.MenuEntrys[9].menuitem.Enabled = isTranslation && dss.CanTransRead && dss.HasTerm && dss.CanTermRead;   // TermFound
            this.MenuEntrys[10].menuitem.Enabled = isTranslation && dss.CanTransRead && dss.HasTerm && dss.CanTermRead;  // TermNotFound
            this.MenuEntrys[12].menuitem.Enabled = isTranslation && dss.CanTransRead && dss.HasTM && dss.CanTMRead;   // NoTM
            this.MenuEntrys[13].menuitem.Enabled = isTranslation && dss.CanTransRead && dss.HasTM && dss.CanTMRead;   // TM
            // Unlike ToolStripFilterGroup, no Exists check is made here; only the window type and
            // translation read rights gate the menu.
            this.MenuItem.Enabled = isTranslation && dss.CanTransRead;

        }
    }


    
}
