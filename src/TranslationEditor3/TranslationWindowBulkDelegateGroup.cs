using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace TranslationEditor3
{
    /// <summary>
    /// Menu group of bulk operations (format, edit texts, edit state, custom flags); each item is keyed by its
    /// menu item name in the block dictionary of the translation window.
    /// </summary>
    public class BulkOpMenuGroup : AbsBulkOpGroup
    {
        public BulkOpMenuGroup(EventHandler eh, string name, params IBulkDelegate[] paras)
            : base(eh, name, false, true, paras)
        { }

        /// <summary>only where the data source allows it (custom flags and edit states: database projects)</summary>
        public Func<DSSignature, bool> Allowed { get; set; }

        public override void update(DSSignature dss, TranslationEditor3.Windows.Window w)
        {
            bool enabled = w is TranslationEditor3.Windows.WindowTranslation && dss.Exists && dss.CanTransWrite && (Allowed == null || Allowed(dss));
            foreach (MenuItemEntry me in MenuEntrys)
                me.menuitem.Enabled = enabled;
            MenuItem.Enabled = enabled;
        }
    }

    /// <summary>
    /// Creates the filter and bulk operation groups of the translation window and registers their
    /// delegates under the menu item names (the Name of the clicked item is the key).
    /// </summary>
    public class TranslationWindowBulkDelegateGroup
    {
        public static readonly string[] FormatKeys = {
            "mnuFormatTextUpperCasing", "mnuFormatTextLowerCasing", "mnuFormatTextChangeCasing", "mnuFormatTextCapitalize",
            "mnuFormatTextKanaFullwidth", "mnuFormatTextKanaHalfwidth", "mnuFormatTextAsianFullToASCII",
            "mnuFormatDeleteRLE", "mnuFormatInsertRLE" };
        public static readonly string[] EditTextKeys = {
            "mnuEditTextRemoveTrailingSpaces", "mnuEditTextRemoveLeadingSpaces", "mnuEditTextCopySource1Target",
            "mnuEditTextClearTarget", "mnuEditTextUncompressTexts" };
        public static readonly string[] EditStateKeys = {
            "mnuEditStateNotEdited", "mnuEditStateEdited", "mnuEditStateQuestion", "mnuEditStateNeedsCorrection",
            "mnuEditStateTranslated", "mnuEditStateApproved" };
        public static readonly string[] CustomFlagKeys = {
            "mnuCustomFlagsImported", "mnuCustomFlagsNotImported", "mnuCustomFlagsSet1", "mnuCustomFlagsClear1",
            "mnuCustomFlagsSet2", "mnuCustomFlagsClear2", "mnuCustomFlagsSet3", "mnuCustomFlagsClear3",
            "mnuCustomFlagsSet4", "mnuCustomFlagsClear4", "mnuCustomFlagsSet5", "mnuCustomFlagsClear5",
            "mnuCustomFlagsClearAll" };

        /// <summary>quick filter buttons of the main window's tool strip → filter key</summary>
        public static readonly Dictionary<string, string> QuickFilterKeys = new Dictionary<string, string> {
            { "tsbQSDigits", "mnuViewFilterDigits" },
            { "tsbQSSign", "mnuViewFilterPunctuation" },
            { "tsbQSSSimilar", "mnuViewFilterSimTranslation" },
            { "tsbQSIdentity", "mnuViewFilterEqualTranslation" },
            { "tsbQSLength", "mnuViewFilterLength" },
            { "tsbQSFormats", "mnuViewFilterFormats" },
            { "tsbQSLineCount", "mnuViewFilterLineCount" },
            { "tsbQSTermNotUsed", "mnuViewFilterUnusedTerminology" },
            { "tsbQSTermUsed", "mnuViewFilterUsedTerminology" },
            { "tsbQSTermWithout", "mnuViewFilterNoTerminologyEntry" },
            { "tsbQSTMNotUsed", "mnuViewFilterNoTMMatch" },
            { "tsbQSTMUsed", "mnuViewFilterTMMatch" },
        };

        public TranslationWindowBulkDelegateGroup(EventHandler filterHandler, EventHandler opHandler)
        {
            QuickFilterToolStrip = new ToolStripFilterGroup(filterHandler);
            FilterQS = new FilterQSGroup(filterHandler);
            FilterText = new FilterTextGroup(filterHandler);
            FilterView = new FilterViewGroup(filterHandler);

            FormatGroup = new BulkOpMenuGroup(opHandler, "mnuFormatText", CreateOps(FormatKeys));
            List<IBulkDelegate> edit = new List<IBulkDelegate> { new BulkOpAutoTranslate(), new BulkOpDummyTranslate() };
            edit.AddRange(CreateOps(EditTextKeys));
            EditTextGroup = new BulkOpMenuGroup(opHandler, "mnuEditTexts", edit.ToArray());
            EditStateGroup = new BulkOpMenuGroup(opHandler, "mnuEditState", CreateOps(EditStateKeys)) { Allowed = dss => dss.CanEditStateWrite };
            CustomFlagsGroup = new BulkOpMenuGroup(opHandler, "mnuCustomFlags", CreateOps(CustomFlagKeys)) { Allowed = dss => dss.IsDB };
        }

        private static IBulkDelegate[] CreateOps(string[] keys)
        {
            List<IBulkDelegate> ops = new List<IBulkDelegate>();
            foreach (IBulkOpDelegate op in BulkDelegateInitFact.CreateBulkOpDelegates(keys))
                ops.Add(op);
            return ops.ToArray();
        }

        public ToolStripFilterGroup QuickFilterToolStrip { get; private set; }
        public FilterQSGroup FilterQS { get; private set; }
        public FilterTextGroup FilterText { get; private set; }
        public FilterViewGroup FilterView { get; private set; }
        public BulkOpMenuGroup FormatGroup { get; private set; }
        public BulkOpMenuGroup EditTextGroup { get; private set; }
        public BulkOpMenuGroup EditStateGroup { get; private set; }
        public BulkOpMenuGroup CustomFlagsGroup { get; private set; }

        public IEnumerable<AbsBulkOpGroup> Groups
        {
            get
            {
                return new AbsBulkOpGroup[] { QuickFilterToolStrip, FilterQS, FilterText, FilterView,
                    FormatGroup, EditTextGroup, EditStateGroup, CustomFlagsGroup };
            }
        }

        /// <summary>
        /// Registers the filters; the quick filter tool strip uses the same names as the quick filter menu,
        /// so its buttons reach the filters of that menu.
        /// </summary>
        public void RegisterFilterPlugins(Dictionary<string, IBulkDelegate> filterDict)
        {
            FilterQS.RegisterPlugins(filterDict);
            FilterText.RegisterPlugins(filterDict);
            FilterView.RegisterPlugins(filterDict);
            foreach (KeyValuePair<string, string> kv in QuickFilterKeys)
                filterDict[kv.Key] = filterDict[kv.Value];
        }

        public void RegisterBlockOpPlugins(Dictionary<string, IBulkDelegate> blockDict)
        {
            FormatGroup.RegisterPlugins(blockDict);
            EditTextGroup.RegisterPlugins(blockDict);
            EditStateGroup.RegisterPlugins(blockDict);
            CustomFlagsGroup.RegisterPlugins(blockDict);
        }

        /// <summary>
        /// Filter menu entries for frmMain.InsertMenu: the quick filter submenu and the text filters under
        /// "View", the custom flag and code page filters in "View" itself.
        /// </summary>
        public Dictionary<ToolStripItem, List<MenuItemEntry>> GetMenu()
        {
            Dictionary<ToolStripItem, List<MenuItemEntry>> ret = new Dictionary<ToolStripItem, List<MenuItemEntry>>();
            ToolStripMenuItem view = new ToolStripMenuItem() { Name = "mnuView" };
            List<MenuItemEntry> viewEntries = new List<MenuItemEntry> { FilterQS.CreateMenuItemEntry() };
            viewEntries.AddRange(FilterView.MenuEntrys);
            ret.Add(view, viewEntries);
            ret.Add(FilterText.MenuItem, new List<MenuItemEntry>(FilterText.MenuEntrys));
            return ret;
        }

        /// <summary>the quick filter tool strip ("tsQSFilter")</summary>
        public List<ToolStrip> GetToolStripMenus()
        {
            return new List<ToolStrip> { QuickFilterToolStrip.ToolStrip };
        }

        public void update(DSSignature dss, TranslationEditor3.Windows.Window w)
        {
            foreach (AbsBulkOpGroup g in Groups)
                g.update(dss, w);
        }
    }
}
