// Tests of the bulk operations and filters of the translation window on a file data source:
// each operation runs through the delegates BulkDelegateInitFact / TranslationWindowBulkDelegateGroup
// register, each filter through its Start() as the menu click does (dialogs are answered by a timer).
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Telvinia.Data;
using Telvinia.Globalization;
using Telvinia.TE.ApplicationSettings;
using Telvinia.TE.DataSource;
using TranslationEditor3;
using Xunit;

// Runs alone: it points the translation services' static addresses at its own stand-in and may set the UI texts.
[CollectionDefinition("dialogs-serial", DisableParallelization = true)]
public class DialogsSerialCollection { }

/// <summary>
/// xUnit builds a new instance for every test method, so the constructor and Dispose bracket each
/// test. Each test therefore gets its own directory and data source.
/// </summary>
[Collection("dialogs-serial")]
public class DialogsTests : IDisposable
{
    /// <summary>
    /// A GUID in "N" format (32 hex digits, no hyphens) makes the temporary directory unique to
    /// this test instance.
    /// </summary>
    private readonly string dir = Path.Combine(Path.GetTempPath(), "te3-dialogs-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Open sets this field. The main-window test opens its file through the window instead, so the
    /// field stays null there, and Dispose checks for that.
    /// </summary>
    private DataSourceBase ds;

    /// <summary>
    /// The operations and filters reach the session, the rows and the column names only through
    /// Callback, after a test assigns this object to their WinTrans.
    /// </summary>
    private class Host : IBulkDelegateCallbackSource
    {
        public BulkDelegateCallBacks Callback { get; set; }
    }

    public DialogsTests()
    {
        // Created before any test body runs, since Open and the terminology and memory tests write
        // their files into it.
        Directory.CreateDirectory(dir);
        // the program's UI texts (the length filter maps its comparison back through them)
        MainTests.UseProgramTexts();
    }

    public void Dispose()
    {
        if (ds != null)
            ds.Close();
        // An IOException from the recursive delete is swallowed, so a directory still in use does
        // not turn a finished test into a failure.
        try { Directory.Delete(dir, true); } catch (IOException) { }
    }

    /// <summary>Opens a WinCC text library (German → English) with the given source and target texts.</summary>
    private Host Open(params string[] pairs)
    {
        // Each call rewrites the same file name, so a second Open in one test would replace the
        // first texts.
        string file = Path.Combine(dir, "texts.csv");
        // Four header lines come first; the last one names the Text-ID column and the German and
        // English columns.
        StringBuilder sb = new StringBuilder("TEXT LIBRARY;;\r\nVersion;1;\r\n;;\r\nText-ID;German (Germany);English (United States)\r\n");
        // The arguments alternate source and target, and i steps by two. Pair k becomes data line
        // k+1. For example, Open("Hallo", "hello", "Welt", "world") writes "1;Hallo;x" and
        // "2;Welt;x". The count must be even, or pairs[i + 1] below throws.
        for (int i = 0; i < pairs.Length; i += 2)
            sb.Append((i / 2 + 1) + ";" + pairs[i] + ";x\r\n");
        File.WriteAllText(file, sb.ToString(), Encoding.GetEncoding(1252));
        ds = DataSourceBase.CreateFileDatasource(file, false);
        // The cultures are set before GetTranslations, so EffSrcCul and EffTgtCul name the German
        // and English columns read below.
        ds.CulCol.SetSrc(CulFac.FromIETF("de-DE", false));
        ds.CulCol.SetTgt(CulFac.FromIETF("en-US", false));
        DataTable table = ds.GetTranslations();
        Assert.NotNull(ds.History); // records the changes from here on
        // DefaultValue is assigned only after Add has filled the existing rows, so those rows hold
        // DBNull until the loop writes 0L. The flag operations then work on a long value.
        table.Columns.Add("customflags|" + ds.EffTgtCul, typeof(long)).DefaultValue = 0L;
        // There is no default, so each row's edit state stays DBNull until an edit-state operation
        // writes it.
        table.Columns.Add("editstate|" + ds.EffTgtCul, typeof(string));
        for (int i = 0; i < pairs.Length; i += 2)
        {
            table.Rows[i / 2]["customflags|" + ds.EffTgtCul] = 0L;
            // The file only holds "x" as target. The real target texts are written into the table
            // here, after History exists.
            table.Rows[i / 2][ds.EffTgtCul.ColNameText] = pairs[i + 1];
        }
        SessionData session = new SessionData();
        session.DataSource = ds;
        session.UserSettings = new TEUserSettings("DialogsTests");
        session.UserSettings.AutoRevision = "1";
        // The cache wraps the table, keyed on its "id" column. The display names are the column
        // captions the dialogs show, and EditStateColname matches the column added above.
        return new Host()
        {
            Callback = new BulkDelegateCallBacks()
            {
                Session = session,
                Cache = new DataRowCache<int>(table, "id"),
                SourceColumnName = ds.EffSrcCul.ColNameText,
                TargetColumnName = ds.EffTgtCul.ColNameText,
                SourceColumnDisp = "Deutsch",
                TargetColumnDisp = "English",
                EditStateColname = "editstate|" + ds.EffTgtCul
            }
        };
    }

    private static string Target(Host h, int row)
    {
        // The row index is into Cache.Rows, which Filter also returns. After a filter it therefore
        // counts only the rows left.
        return h.Callback.Cache.Rows[row][h.Callback.TargetColumnName].ToString();
    }

    private static AbsBulkOpDelegate Op(Host h, string key)
    {
        // The key is the menu item name the operation is registered under. The cast holds for
        // every key used here.
        AbsBulkOpDelegate op = (AbsBulkOpDelegate)BulkDelegateInitFact.CreateBulkOpDelegate(key);
        // WinTrans must be set before Execute, whose int array holds indices into the cache rows.
        op.WinTrans = h;
        return op;
    }

    /// <summary>Runs the filter of the quick filter menu registered under key; returns the source texts of the rows left.</summary>
    private static string[] Filter(Host h, string key, Action<Form> answerDialog = null)
    {
        // The group is built only to collect the filters it registers, keyed by menu item name.
        TranslationWindowBulkDelegateGroup group = new TranslationWindowBulkDelegateGroup(null, null);
        Dictionary<string, IBulkDelegate> filters = new Dictionary<string, IBulkDelegate>();
        group.RegisterFilterPlugins(filters);
        IBulkFilterDelegate filter = (IBulkFilterDelegate)filters[key];
        filter.WinTrans = h;
        // Earlier filters are cleared first, so results do not stack. In QuickFilters, each of the
        // six filters sees all six rows.
        h.Callback.Cache.ClearFilters();
        if (answerDialog == null)
        {
            // This path is for filters that the tests run without a dialog to answer.
            filter.Start();
        }
        else
        {
            // answers the modal dialog once it is shown
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer() { Interval = 50 };
            // A Windows Forms timer ticks on this thread's message loop, which the modal dialog's
            // loop keeps pumping. The handler therefore runs while Start is still blocked.
            timer.Tick += delegate
            {
                Form dlg = filter.Dialog;
                // Until the filter has created and shown its dialog, the tick does nothing and
                // waits for the next 50 ms.
                if (dlg == null || !dlg.Visible)
                    return;
                // The timer is stopped before answering, so the answer runs once even if the
                // dialog stays open for another tick.
                timer.Stop();
                // Setting DialogResult on a modal form closes it, which lets Start continue with
                // the answer.
                answerDialog(dlg);
            };
            timer.Start();
            filter.Start();
            timer.Dispose();
        }
        // The source texts of the rows left are returned in cache order, so assertions can compare
        // arrays directly.
        return h.Callback.Cache.Rows.Select(r => r[h.Callback.SourceColumnName].ToString()).ToArray();
    }

    private static T FindControl<T>(Control parent) where T : Control
    {
        // The search is depth-first: a child and its whole subtree are searched before the next
        // sibling. The first match is returned, or null if there is none.
        foreach (Control c in parent.Controls)
        {
            // If c is not a T, the search goes on inside c's children.
            T found = c as T ?? FindControl<T>(c);
            if (found != null)
                return found;
        }
        return null;
    }

    private static void Run(Action body)
    {
        Exception failure = null;
        // An exception on another thread would not reach xUnit, so it is captured here. It is then
        // rethrown wrapped, with the original as InnerException.
        Thread t = new Thread(() => { try { body(); } catch (Exception ex) { failure = ex; } });
        t.Name = "TEMain";
        // Windows Forms controls and dialogs need a single-threaded apartment, which the test
        // runner's thread is not guaranteed to have.
        t.SetApartmentState(ApartmentState.STA);
        t.Start();
        // Join blocks until the body ends, so the test cannot finish before its assertions have
        // run.
        t.Join();
        if (failure != null)
            throw new Exception("test body failed", failure);
    }

    [Fact]
    public void CasingOperationsChangeOnlyTheGivenRowsAndUndo()
    {
        Host h = Open("Hallo Welt", "hello big world", "Motor", "Motor on");
        // Only row 0 is passed, so row 1 keeps "Motor on".
        Op(h, "mnuFormatTextUpperCasing").Execute(new[] { 0 });
        Assert.Equal("HELLO BIG WORLD", Target(h, 0));
        Assert.Equal("Motor on", Target(h, 1));
        Op(h, "mnuFormatTextLowerCasing").Execute(new[] { 1 });
        Assert.Equal("motor on", Target(h, 1));
        Op(h, "mnuFormatTextCapitalize").Execute(new[] { 1 });
        Assert.Equal("Motor On", Target(h, 1));
        // Changing the casing inverts each letter, so "Motor On" becomes "mOTOR oN".
        Op(h, "mnuFormatTextChangeCasing").Execute(new[] { 1 });
        Assert.Equal("mOTOR oN", Target(h, 1));
        // Undo reverts only the last operation, so the text goes back to "Motor On", not to "motor
        // on".
        ds.History.Undo();
        Assert.Equal("Motor On", Target(h, 1));
    }

    [Fact]
    public void AsianFullwidthAndKanaOperations()
    {
        Host h = Open("Motor", "ＭＯＴＯＲ　１２", "Ein", "ｶﾞｲﾄﾞ");
        Op(h, "mnuFormatTextAsianFullToASCII").Execute(new[] { 0 });
        Assert.Equal("MOTOR 12", Target(h, 0));
        // The halfwidth voiced marks merge with their kana, so five halfwidth characters become
        // the three of "ガイド". The halfwidth operation splits them again.
        Op(h, "mnuFormatTextKanaFullwidth").Execute(new[] { 1 });
        Assert.Equal("ガイド", Target(h, 1));
        Op(h, "mnuFormatTextKanaHalfwidth").Execute(new[] { 1 });
        Assert.Equal("ｶﾞｲﾄﾞ", Target(h, 1));
    }

    [Fact]
    public void WhiteSpaceAndRleOperations()
    {
        Run(() =>
        {
            Host h = Open("Hallo", "  hello  ", "Welt", "world\r\nwide");
            using (Telvinia.TE.Forms.SpellCheckDataGridView dgv = new Telvinia.TE.Forms.SpellCheckDataGridView())
            {
                // The two space operations run with a grid assigned. That is also why the body
                // runs on the STA thread.
                h.Callback.dgv = dgv;
                Op(h, "mnuEditTextRemoveLeadingSpaces").Execute(new[] { 0 });
                Assert.Equal("hello  ", Target(h, 0));
                Op(h, "mnuEditTextRemoveTrailingSpaces").Execute(new[] { 0 });
                Assert.Equal("hello", Target(h, 0));
            }
            // U+202B (right-to-left embedding) is inserted at the start of each line, so two lines
            // get two marks. The delete operation removes both again.
            Op(h, "mnuFormatInsertRLE").Execute(new[] { 1 });
            Assert.Equal("\u202Bworld\r\n\u202Bwide", Target(h, 1));
            Op(h, "mnuFormatDeleteRLE").Execute(new[] { 1 });
            Assert.Equal("world\r\nwide", Target(h, 1));
        });
    }

    [Fact]
    public void CopyClearEditStateAndFlagOperations()
    {
        Host h = Open("Hallo", "hello", "Welt", "world");
        // The source "Hallo" replaces the target "hello".
        Op(h, "mnuEditTextCopySource1Target").Execute(new[] { 0 });
        Assert.Equal("Hallo", Target(h, 0));
        Op(h, "mnuEditTextClearTarget").Execute(new[] { 1 });
        Assert.Equal("", Target(h, 1));
        // Both rows get the state text "Approved" in the column EditStateColname names.
        Op(h, "mnuEditStateApproved").Execute(new[] { 0, 1 });
        Assert.Equal("Approved", h.Callback.Cache.Rows[1][h.Callback.EditStateColname]);
        string flags = "customflags|" + ds.EffTgtCul;
        // Bit 3 is set on both rows, giving 8.
        Op(h, "mnuCustomFlagsSet3").Execute(new[] { 0, 1 });
        // 'i' is 105, and 105 % 5 is 0, so the imported flag is bit 0. Row 1 then holds 8 | 1 = 9,
        // while clearing bit 3 leaves row 0 at 0.
        Op(h, "mnuCustomFlagsImported").Execute(new[] { 1 });
        Op(h, "mnuCustomFlagsClear3").Execute(new[] { 0 });
        Assert.Equal(0L, h.Callback.Cache.Rows[0][flags]);
        Assert.Equal((1L << 3) | (1L << ('i' % 5)), h.Callback.Cache.Rows[1][flags]);
        // Clearing all flags removes bit 3 but keeps the imported bit 0, so row 1 becomes 1.
        Op(h, "mnuCustomFlagsClearAll").Execute(new[] { 1 });
        Assert.Equal(1L << ('i' % 5), h.Callback.Cache.Rows[1][flags]);
    }

    [Fact]
    public void DummyTranslationFillsEmptyTargetsOnly()
    {
        Run(() =>
        {
            Host h = Open("Hallo Welt und mehr", "", "Welt", "world");
            BulkOpDummyTranslate op = new BulkOpDummyTranslate() { WinTrans = h };
            // PrepareDialog is called before Execute. No dialog is shown or answered here.
            op.PrepareDialog();
            // Both rows are passed, but only row 0 has an empty target. Row 1 keeps "world".
            op.Execute(new[] { 0, 1 });
            Assert.StartsWith("Lorem ipsum", Target(h, 0));
            Assert.Equal("world", Target(h, 1));
        });
    }

    [Fact]
    public void QuickFilters()
    {
        Run(() =>
        {
            // Six rows. "Start" appears twice as source, once with an equal target. One row has
            // digits and %d, one target has two lines, and one source ends in "!".
            Host h = Open("Start", "Start", "Start", "Begin", "Wert 12 %d", "Value 13", "Zeile", "line\r\nline", "Hallo", "hello", "Achtung!", "Attention");
            // Only "Wert 12 %d" / "Value 13" contains digits.
            Assert.Equal(new[] { "Wert 12 %d" }, Filter(h, "mnuViewFilterDigits"));
            // The two rows with the identical source "Start" are left.
            Assert.Equal(new[] { "Start", "Start" }, Filter(h, "tsbQSSSimilar"));
            // Only the first "Start" row has a target equal to its source; the other has "Begin".
            Assert.Equal(new[] { "Start" }, Filter(h, "mnuViewFilterEqualTranslation"));
            // Only "Wert 12 %d" holds the %d placeholder.
            Assert.Equal(new[] { "Wert 12 %d" }, Filter(h, "mnuViewFilterFormats"));
            // Only "line\r\nline" has two lines against a one-line source.
            Assert.Equal(new[] { "Zeile" }, Filter(h, "mnuViewFilterLineCount"));
            string saveAsDefault = null;
            Assert.Equal(new[] { "Achtung!" }, Filter(h, "mnuViewFilterPunctuation", f =>
            {
                // The button caption is read so the assertion below can check the program texts
                // the constructor loaded.
                saveAsDefault = f.Controls.Find("btnSaveAsStandard", true)[0].Text;
                ((CheckBox)f.Controls.Find("chkExclamationMark", true)[0]).Checked = true;
                f.DialogResult = DialogResult.OK;
            }));
            Assert.Equal("Save as Default", saveAsDefault);
        });
    }

    [Fact]
    public void FiltersWithDialog()
    {
        Run(() =>
        {
            // The targets are HELLO, World, "motor ÄÖ" and a two-line "one\r\ntwo"; their lengths
            // are 5, 5, 8 and 8.
            Host h = Open("Hallo", "HELLO", "Welt", "World", "Motor", "motor ÄÖ", "Zeilen", "one\r\ntwo");
            // Row 1 ("Welt") gets bit 1, value 2, which the flag filter below selects.
            h.Callback.Cache.Rows[1]["customflags|" + ds.EffTgtCul] = 2L;
            using (DataGridView dgv = new Telvinia.TE.Forms.SpellCheckDataGridView())
            {
                // The uppercase filter runs with a grid that holds a column named like the target
                // column.
                dgv.Columns.Add(h.Callback.TargetColumnName, "English");
                h.Callback.dgv = (Telvinia.TE.Forms.SpellCheckDataGridView)dgv;
                // Only HELLO is entirely uppercase; "World" is not.
                Assert.Equal(new[] { "Hallo" }, Filter(h, "mnuViewFilterUppercase", f => f.DialogResult = DialogResult.OK));
            }
            // flag 1 selected: rows with bit 1 set
            Assert.Equal(new[] { "Welt" }, Filter(h, "mnuViewFilterCustomFlags", f =>
            {
                ((frmFilterFlags)f).Flags[1].setValue(0, 2);
                // Welt is the only row whose flag value, 2, has bit 1 set.
                f.DialogResult = DialogResult.OK;
            }));
            // absolute length greater than 5 characters
            Assert.Equal(new[] { "Motor", "Zeilen" }, Filter(h, "mnuViewFilterLength", f =>
            {
                ((NumericUpDown)f.Controls.Find("udLength", true)[0]).Value = 5;
                // HELLO and World have exactly 5 characters and are excluded; the two 8-character
                // targets stay.
                f.DialogResult = DialogResult.OK;
            }));
            // lines of the target equal to 1; cancelled: no filter
            Assert.Equal(new[] { "Hallo", "Welt", "Motor" }, Filter(h, "mnuViewFilterLineTarget", f => f.DialogResult = DialogResult.OK));
            // A cancelled dialog applies no filter, so all four rows remain and FilterCount is
            // zero.
            Assert.Equal(4, Filter(h, "mnuViewFilterCustomFlags", f => f.DialogResult = DialogResult.Cancel).Length);
            Assert.Equal(0, h.Callback.Cache.FilterCount);
            // a code page with Latin letters but no umlauts, inverted: rows with characters of the code page only
            Assert.Equal(new[] { "Hallo", "Welt", "Zeilen" }, Filter(h, "mnuViewFilterCodePage", f =>
            {
                ucCodePage cp = ((frmFilterCodepage)f).CodePageControl;
                ListBox left = (ListBox)cp.Controls.Find("lbLeft", true)[0];
                int i = 0;
                // This takes the first listed code page that contains 'W' and a space but not
                // U+00C4 (Ä). If none qualifies, indexing past the list throws.
                while (!(((CodePage)left.Items[i]).searchme.ContainsKey('W') && ((CodePage)left.Items[i]).searchme.ContainsKey(' ') && !((CodePage)left.Items[i]).searchme.ContainsKey('\u00C4')))
                    i++;
                // The chosen page is moved to the right-hand list. With the selection inverted,
                // "motor ÄÖ" is the only row excluded.
                left.SelectedIndex = i;
                ((Button)cp.Controls.Find("btnLeftToRight", true)[0]).PerformClick();
                ((frmFilterCodepage)f).invertSelected = true;
                f.DialogResult = DialogResult.OK;
            }));
        });
    }

    [Fact]
    public void TermAddedInTheTermEditorIsShownByTheTermViewer()
    {
        Run(() =>
        {
            Host h = Open("Motor ein", "motor on", "Pumpe", "pump");
            frmSelectCreateTerminology create = new frmSelectCreateTerminology(true, h.Callback.Session) { FileName = Path.Combine(dir, "terms.tbx") };
            // The file name set above is where the terminology is created. Its data for the
            // German/English pair is what the editor and viewer share below.
            ITerminology terminology = create.CreateOrOpen();
            TerminologyData data = terminology.GetTerminology(ds.EffSrcCul, ds.EffTgtCul);

            // the terminology window hosts the term editor (a dock window, made without referencing the docking library)
            using (Form w = (Form)Activator.CreateInstance(typeof(TermEditor).Assembly.GetType("TranslationEditor3.Windows.WindowTerminology"), h.Callback.Session))
            using (Form f = new Form())
            using (TermViewer viewer = new TermViewer() { Size = new System.Drawing.Size(300, 200) })
            using (DataGridView grid = new DataGridView())
            {
                // The term editor lives somewhere inside the window's controls, so a recursive
                // search finds it.
                TermEditor editor = FindControl<TermEditor>(w);
                f.Controls.AddRange(new Control[] { viewer, grid });
                // Both forms are shown so their controls have handles before buttons are clicked
                // and layout is measured.
                f.Show();
                w.Show();
                editor.DataSource = data;
                ((Button)editor.Controls.Find("btnAddTerm", true)[0]).PerformClick();
                // The button press above starts a new term. The term text is then entered and
                // committed with the edit button, all in the data the viewer reads too.
                editor.Controls.Find("txtTerm", true)[0].Text = "Motor";
                ((Button)editor.Controls.Find("btnEdit", true)[0]).PerformClick();

                // The grid's columns carry the data source column names, presumably the names the
                // viewer reads the current cells by.
                grid.Columns.Add("contenttype", "contenttype");
                grid.Columns.Add(ds.EffSrcCul.ColNameText, "Deutsch");
                grid.Columns.Add(ds.EffTgtCul.ColNameText, "English");
                grid.Rows.Add("", "Motor ein", "motor on");
                viewer.SourceFont = viewer.TargetFont = System.Drawing.SystemFonts.DefaultFont;
                viewer.DataSource = data;
                viewer.CurrentSourceCell = grid[1, 0];
                viewer.CurrentTargetCell = grid[2, 0];
                // The viewer's scroll size grows with the entries it shows. Its height with "Motor
                // ein" as source is recorded.
                viewer.UpdateTerminologyContext();
                int shown = viewer.AutoScrollMinSize.Height;
                grid[1, 0].Value = "Pumpe";
                viewer.UpdateTerminologyContext();
                // Once the source is "Pumpe", which holds no added term, the viewer needs less
                // height than before.
                Assert.True(shown > viewer.AutoScrollMinSize.Height);
            }
        });
    }

    [Fact]
    public void TranslationMemoryMatchFilters()
    {
        Run(() =>
        {
            // The three sources differ only in case for the first two. All targets are "x".
            Host h = Open("Motor einschalten", "x", "motor einschalten", "x", "Ventil", "x");
            string tmx = Path.Combine(dir, "memory.tmx");
            // The memory has one unit, "Motor einschalten" → "Switch on motor", with German as
            // source language.
            File.WriteAllText(tmx, "<dcctranslationfile><tmx version=\"1.4\"><header srclang=\"de-DE\" creationdate=\"20200101T000000Z\" creationid=\"a\" changedate=\"20200101T000000Z\" changeid=\"a\"></header><body>" +
                "<tu tuid=\"" + Guid.NewGuid() + "\"><prop type=\"x-contenttype\">Text</prop><prop type=\"x-projectname\">P</prop>" +
                "<tuv lang=\"de-DE\" creationdate=\"20200101T000000Z\" creationid=\"a\" changedate=\"20200101T000000Z\" changeid=\"a\"><seg>Motor einschalten</seg></tuv>" +
                "<tuv lang=\"en-US\" creationdate=\"20200101T000000Z\" creationid=\"a\" changedate=\"20200101T000000Z\" changeid=\"a\"><seg>Switch on motor</seg></tuv></tu>" +
                "</body></tmx></dcctranslationfile>", Encoding.UTF8);
            TMXTranslationMemory tm = new TMXTranslationMemory(tmx, "tester");
            tm.Open();
            h.Callback.Session.TranslationMemory = tm;
            // 100 % matches, case sensitive: only the row written as in the memory
            Assert.Equal(new[] { "Motor einschalten" }, Filter(h, "mnuViewFilterTMMatch", f =>
            {
                ((CheckBox)f.Controls.Find("chkCaseSensitive", true)[0]).Checked = true;
                f.DialogResult = DialogResult.OK;
            }));
            // With default options, the lowercase row also counts as matched, so only "Ventil" has
            // no memory match.
            Assert.Equal(new[] { "Ventil" }, Filter(h, "tsbQSTMNotUsed", f => f.DialogResult = DialogResult.OK));
        });
    }

    [Fact]
    public void SearchDialogHandsTheRegexSearchOfTheChosenColumnToTheWindow()
    {
        Run(() =>
        {
            List<Telvinia.TE.Components.Search.SearchEventArgs> raised = new List<Telvinia.TE.Components.Search.SearchEventArgs>();
            using (DataGridView grid = new DataGridView())
            using (frmSearch dlg = new frmSearch((sender, e) => raised.Add(e)))
            {
                grid.Columns.Add("txt|en-US", "English");
                grid.Rows.Add("Hello World");
                dlg.Grid = grid;
                dlg.Show();
                ucReplace find = FindControl<ucReplace>(dlg);
                ((RadioButton)find.Controls.Find("rbSearchModeRegex", true)[0]).Checked = true;
                // "W.rld" is a regular expression, since regex mode was selected above.
                dlg.SetSearchText("W.rld");
                ((Button)find.Controls.Find("btnFind", true)[0]).PerformClick();

                Assert.Single(raised);
                // The grid's only column, index 0, is the column searched.
                Assert.Equal(new[] { 0 }, raised[0].ColIndices);
                var hit = raised[0].Engine.StringFind("Hello World", 0, raised[0]);
                // "W" starts at index 6 of "Hello World".
                Assert.Equal(6, hit.StartIndex);
            }
        });
    }

    [Fact]
    public void AutoTranslationThroughTheStandInKeepsExistingTargets()
    {
        Run(() =>
        {
            using (var service = new Stubs.TranslationServices.TranslationServiceStandIn())
            using (Telvinia.TE.Forms.SpellCheckDataGridView dgv = new Telvinia.TE.Forms.SpellCheckDataGridView())
            {
                // This static address is set before the operation runs, so translation requests go
                // to the local service object.
                Telvinia.AutoTranslation.TranslationServiceAddresses.DeepL = service.BaseAddress;
                // Row 0 has an empty target; row 1 already has "engine on".
                Host h = Open("Hallo Welt", "", "Motor ein", "engine on");
                h.Callback.dgv = dgv;
                h.Callback.Session.UserSettings.DeeplAPIkey = "deepl-key";
                BulkOpAutoTranslate op = new BulkOpAutoTranslate() { WinTrans = h };
                // the dialog the menu shows (its caller needs the translation window for the character count)
                frmAutoTranslate dlg = new frmAutoTranslate(h.Callback.Session, 0, null) { SelectedService = Telvinia.AutoTranslation.TranslationServices.DeepL };
                // The operation's private dlg field is filled by reflection, so Execute uses this
                // dialog and its chosen service instead of one shown from the menu.
                typeof(BulkOpAutoTranslate).GetField("dlg", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(op, dlg);
                // Both rows are passed, but only the empty target is filled with the service's
                // answer; "engine on" stays.
                op.Execute(new[] { 0, 1 });
                Assert.Equal("Hello World", Target(h, 0));
                Assert.Equal("engine on", Target(h, 1));
            }
        });
    }

    private static ToolStripItem MenuItem(ToolStripItemCollection items, string name)
    {
        // Items are matched by Name and searched depth-first through drop-down submenus. The
        // result is null if no item matches.
        foreach (ToolStripItem item in items)
        {
            if (item.Name == name)
                return item;
            ToolStripDropDownItem dd = item as ToolStripDropDownItem;
            ToolStripItem found = dd == null ? null : MenuItem(dd.DropDownItems, name);
            if (found != null)
                return found;
        }
        return null;
    }

    [Fact]
    public void MenusOfTheMainWindowRunOperationsAndFilters()
    {
        string file = Path.Combine(dir, "texts.csv");
        // The file has an export header, a languages line with the two locale numbers, and three
        // rows. Welt/World and Start/Start matter below.
        File.WriteAllText(file, "\"//$_Export WinCC flexible 2005\"\r\n\"//Maximum text length: 40 characters\"\r\n\"$_Typ Text\"\r\n\"$_Languages\"\r\n" +
            "\"1031(1031) Deutsch\";\"1033(1033) English\"\r\n\"Hallo\";\"Hello\"\r\n\"Welt\";\"World\"\r\n\"Start\";\"Start\"\r\n", Encoding.GetEncoding(1252));
        // The settings file beside the text file gives the cultures and turns off spell checking.
        // It is saved before the window opens the file.
        IniObjectFile ini = new IniObjectFile(file + ".te3.ini", false);
        ini.SetSectionValue("Languages", "SourceCulture", "de-DE");
        ini.SetSectionValue("Languages", "TargetCulture", "en-US");
        ini.SetSectionValue("Languages", "EnableSpellCheck", "False");
        ini.Save(false);
        Run(() =>
        {
            // The license state is initialised before the main window is built.
            Telvinia.TE.LicenseCheck.ValidateLicense.Init(Path.Combine(Path.GetTempPath(), "no-licence.lic"), "LICENSE_KEY_PLACEHOLDER", 13912, "te3", "1.1");
            SessionData session = new SessionData();
            session.UserSettings = new TEUserSettings("DialogsTests");
            session.UserSettings.CheckForUpdates = false;
            session.UserSettings.DockingLayout = null;
            session.UserSettings.AutoRevision = "1";
            session.DictionaryManager = new DictionaryManager(null);
            session.TaskRights = new TEMaster.TaskRights(null, TEMaster.TaskType.Project);
            using (frmMain f = new frmMain(session))
            {
                // This creates the window's handles without showing it, so menu clicks can run.
                f.CreateControl();
                // OpenFile is private and selected by its single string parameter. It reports
                // success as a bool.
                Assert.True((bool)typeof(frmMain).GetMethod("OpenFile", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, new[] { typeof(string) }, null).Invoke(f, new object[] { file }));
                DataGridView grid = (DataGridView)f.Controls.Find("dgvTranslation", true)[0];
                string src = session.DataSource.EffSrcCul.ColNameText, tgt = session.DataSource.EffTgtCul.ColNameText;
                // Rows are looked up in the data source's table by source text. Single throws
                // unless exactly one row matches.
                Func<string, DataRow> row = text => session.DataSource.GetTranslations().Rows.Cast<DataRow>().Single(r => (string)r[src] == text);
                int welt = Enumerable.Range(0, grid.RowCount).Single(i => (string)grid[grid.Columns[src].Index, i].Value == "Welt");
                // The current cell is set on Welt's target, so the menu operation applies to that
                // row only.
                grid.CurrentCell = grid[grid.Columns[tgt].Index, welt];

                MenuItem(f.MainMenuStrip.Items, "mnuFormatTextUpperCasing").PerformClick();
                // Welt's target is now uppercase, while Start keeps "Start".
                Assert.Equal("WORLD", row("Welt")[tgt]);
                Assert.Equal("Start", row("Start")[tgt]);

                MenuItem(f.MainMenuStrip.Items, "mnuViewFilterEqualTranslation").PerformClick();
                // After the uppercase change, only Start/Start has a target equal to its source,
                // so one grid row remains.
                Assert.Equal(1, grid.RowCount);
            }
        });
    }

    [Fact]
    public void TerminologyFilters()
    {
        Run(() =>
        {
            // The three rows cover a term with its translation ("motor"), the term without it
            // ("engine"), and no term at all.
            Host h = Open("Motor ein", "motor on", "Motor aus", "engine off", "Pumpe", "pump");
            string tbx = Path.Combine(dir, "terms.tbx");
            File.WriteAllText(tbx, "<martif type=\"TBX\" xml:lang=\"de-DE\"><text><body><termEntry id=\"" + Guid.NewGuid() + "\">" +
                "<langSet xml:lang=\"de-DE\"><tig><term id=\"" + Guid.NewGuid() + "\">Motor</term><termNote type=\"termType\">Term</termNote></tig></langSet>" +
                "<langSet xml:lang=\"en-US\"><tig><term id=\"" + Guid.NewGuid() + "\">motor</term><termNote type=\"termType\">Term</termNote></tig></langSet>" +
                "</termEntry></body></text></martif>", Encoding.UTF8);
            TBXTerminology tb = new TBXTerminology(tbx);
            tb.Open();
            tb.GetTerminology(ds.EffSrcCul, ds.EffTgtCul); // loaded as the terminology window does
            // The filters find the terminology through the session.
            h.Callback.Session.Terminologies = new TerminologyCollection() { tb };
            // term and its translation used / no term in the source / term without its translation in the target
            Assert.Equal(new[] { "Motor ein" }, Filter(h, "mnuViewFilterUsedTerminology"));
            Assert.Equal(new[] { "Pumpe" }, Filter(h, "mnuViewFilterNoTerminologyEntry"));
            // "Motor aus" contains the term, but its target lacks "motor".
            Assert.Equal(new[] { "Motor aus" }, Filter(h, "mnuViewFilterUnusedTerminology", f => f.DialogResult = DialogResult.OK));
        });
    }

    [Fact]
    public void GenerateTerminologyAlignsTheWordsThatOccurTogether()
    {
        GenerateTerminology auto = new GenerateTerminology();
        string[][] pairs = { new[] { "Motor ein", "motor on" }, new[] { "Motor aus", "motor off" }, new[] { "Pumpe ein", "pump on" }, new[] { "Ventil", "valve" } };
        // The order of steps is kept as written: word lists for all pairs first, then
        // fillAllocation, then fuelleZuordnung for all pairs.
        foreach (string[] p in pairs)
            auto.fuelleWoerterlisten(p[0], p[1]);
        auto.fillAllocation();
        foreach (string[] p in pairs)
            auto.fuelleZuordnung(p[0], p[1]);
        // "Ventil" and "valve" form a one-word pair, so that assignment is recorded as certain.
        Assert.Equal("valve", auto.SichereZuordnungen["Ventil"]);
        int motor = auto.Quellwoerter.IndexOf("Motor");
        // Zuordnung is indexed [target word, source word]. This picks the target word with the
        // highest value for "Motor", which occurs with "motor" twice and with on/off once each.
        int best = Enumerable.Range(0, auto.Zielwoerter.Count).OrderByDescending(j => auto.Zuordnung[j, motor]).First();
        Assert.Equal("motor", auto.Zielwoerter[best]);
        // The test expects -1 at target word 0 for the source word "Ventil".
        Assert.Equal(-1, auto.Zuordnung[0, auto.Quellwoerter.IndexOf("Ventil")]);
    }

    [Fact]
    public void TerminologyExportAsMultiTermXml()
    {
        // Open fills ds, so the terminology below can be loaded for the same culture pair.
        Host h = Open("Motor", "motor", "Pumpe", "pump");
        string tbx = Path.Combine(dir, "terms.tbx");
        File.WriteAllText(tbx, "<martif type=\"TBX\" xml:lang=\"de-DE\"><text><body><termEntry id=\"" + Guid.NewGuid() + "\">" +
            "<langSet xml:lang=\"de-DE\"><tig><term id=\"" + Guid.NewGuid() + "\">Motor</term><termNote type=\"termType\">Term</termNote></tig></langSet>" +
            "<langSet xml:lang=\"en-US\"><tig><term id=\"" + Guid.NewGuid() + "\">motor</term><termNote type=\"termType\">Term</termNote></tig></langSet>" +
            "</termEntry></body></text></martif>", Encoding.UTF8);
        TBXTerminology tb = new TBXTerminology(tbx);
        tb.Open();
        tb.GetTerminology(ds.EffSrcCul, ds.EffTgtCul);
        string xml = Path.Combine(dir, "terms.xml");
        // Export writes the loaded terminology to the XML file and reports success as true.
        Assert.True(new Trados2005Converter(new TerminologyCollection() { tb }, xml, null).Export());
        System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
        doc.Load(xml);
        // The single term entry yields a single conceptGrp, and its en-US term is "motor".
        Assert.Equal(1, doc.SelectNodes("/mtf/conceptGrp").Count);
        Assert.Equal("motor", doc.SelectSingleNode("/mtf/conceptGrp/languageGrp[language/@type='en-US']/termGrp/term").InnerText);
    }
}
