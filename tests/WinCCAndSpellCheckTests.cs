// Tests of the WinCC flexible texts in the main window (their parser, a casing operation, the copy as RTF) and
// of the spell check's dictionaries (the default folder, the properties dialog, a dictionary install).
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Telvinia.Data;
using Telvinia.Data.RalroRix;
using Telvinia.TE.DataSource;
using Telvinia.TE.Forms;
using TranslationEditor3;
using Xunit;

/// <summary>
/// The xUnit collection named WinForms keeps these tests from running in parallel with each other
/// or with other classes in that collection.
/// </summary>
[Collection("WinForms")]
public class WinCCAndSpellCheckTests : IDisposable
{
    /// <summary>
    /// This is the source text of the project's third data row after CSV unquoting: the doubled
    /// quotes in the written file become single ones. It is used to find both the DataRow and the
    /// grid row.
    /// </summary>
    private const string Field = "<text>Wert <field ref=\"0\" /></text>";
    /// <summary>
    /// xUnit creates a new instance for each test, so each test gets its own uniquely named
    /// temporary folder, which Dispose deletes.
    /// </summary>
    private readonly string dir = Path.Combine(Path.GetTempPath(), "te3-wincc-" + Guid.NewGuid().ToString("N"));

    public WinCCAndSpellCheckTests()
    {
        Directory.CreateDirectory(dir);
    }

    public void Dispose()
    {
        // An IOException, such as a file still held open, is swallowed so cleanup cannot fail a
        // test that passed; other exceptions still propagate.
        try { Directory.Delete(dir, true); } catch (IOException) { }
    }

    /// <summary>A WinCC flexible 2005 text export (German, English), spell check on or off.</summary>
    private string WriteProject(bool spellcheck)
    {
        // Every call writes the same file name in the test's folder, so a second call in one test
        // overwrites the project.
        string file = Path.Combine(dir, "texts.csv");
        // The file has four header lines, a language line pairing German (1031) with English
        // (1033), and three rows written in code page 1252. The English of "Welt" is "Wrold",
        // which CopiedRowsCarryRtf expects to find in the RTF. The third row's doubled quotes are
        // CSV escaping.
        File.WriteAllText(file, "\"//$_Export WinCC flexible 2005\"\r\n\"//Maximum text length: 40 characters\"\r\n\"$_Typ Text\"\r\n\"$_Languages\"\r\n" +
            "\"1031(1031) Deutsch\";\"1033(1033) English\"\r\n\"Hallo\";\"Hello\"\r\n\"Welt\";\"Wrold\"\r\n" +
            "\"<text>Wert <field ref=\"\"0\"\" /></text>\";\"<text>Value <field ref=\"\"0\"\" /></text>\"\r\n", Encoding.GetEncoding(1252));
        // The project settings sit beside the file under the name texts.csv.te3.ini. Source and
        // target cultures are fixed, and EnableSpellCheck stores bool.ToString, so it is "True" or
        // "False".
        IniObjectFile ini = new IniObjectFile(file + ".te3.ini", false);
        ini.SetSectionValue("Languages", "SourceCulture", "de-DE");
        ini.SetSectionValue("Languages", "TargetCulture", "en-US");
        ini.SetSectionValue("Languages", "EnableSpellCheck", spellcheck.ToString());
        ini.Save(false);
        return file;
    }

    /// <summary>
    /// Searches depth first through nested drop-downs and returns the first item with that Name,
    /// checking an item itself before its children. It returns null if nothing matches, so the
    /// callers' PerformClick would then throw.
    /// </summary>
    private static ToolStripItem MenuItem(ToolStripItemCollection items, string name)
    {
        foreach (ToolStripItem item in items)
        {
            ToolStripItem found = item.Name == name ? item : item is ToolStripDropDownItem ? MenuItem(((ToolStripDropDownItem)item).DropDownItems, name) : null;
            if (found != null)
                return found;
        }
        return null;
    }

    /// <summary>
    /// Find searches all nested controls. Indexing [0] throws if no control named dgvTranslation
    /// exists.
    /// </summary>
    private static SpellCheckDataGridView Grid(frmMain f)
    {
        return (SpellCheckDataGridView)f.Controls.Find("dgvTranslation", true)[0];
    }

    /// <summary>
    /// Finds the first row whose cell in the given column holds exactly the given string, scanning
    /// in display order. It throws instead of returning -1, so a missing text fails the test at
    /// once.
    /// </summary>
    private static int GridRow(DataGridView grid, string column, string source)
    {
        for (int i = 0; i < grid.RowCount; i++)
            if ((string)grid[column, i].Value == source)
                return i;
        throw new Exception("no grid row " + source);
    }

    [Fact]
    public void WinCCFlexTextShowsItsFieldAndKeepsItsMarkupThroughCasing()
    {
        string file = WriteProject(false);
        MainTests.WithMainWindow((f, session) =>
        {
            // OpenFile is called by name through MainTests.Call, and its result is unboxed as
            // bool.
            Assert.True((bool)MainTests.Call(f, "OpenFile", file));
            DataSourceBase ds = session.DataSource;
            DataRow row = MainTests.Row(ds, Field);
            // the grid's cells parse the text with the parser of the row's content type
            IDocument doc = TextParserFactory.GetParser(row["contenttype"].ToString()).ParseData(Field);
            // The field element adds no text: only "Wert " remains, and the field is counted as
            // the single image position checked next.
            Assert.Equal("Wert ", doc.GetText());
            Assert.Single(doc.GetImagePositions());

            SpellCheckDataGridView grid = Grid(f);
            // The current cell is the target cell of the row whose source is the field text.
            grid.CurrentCell = grid[ds.EffTgtCul.ColNameText, GridRow(grid, ds.EffSrcCul.ColNameText, Field)];
            // Upper casing is applied through the main menu on the current cell.
            MenuItem(f.MainMenuStrip.Items, "mnuFormatTextUpperCasing").PerformClick();
            // Only the text outside the markup changes: "Value" becomes "VALUE", while the tags
            // and the ref attribute stay as they were.
            Assert.Equal("<text>VALUE <field ref=\"0\" /></text>", row[ds.EffTgtCul.ColNameText]);
        });
    }

    [Fact]
    public void WinCCFlexToolStripMakesTheEditedXmlTextBold()
    {
        string file = WriteProject(false);
        MainTests.WithMainWindow((f, session) =>
        {
            Assert.True((bool)MainTests.Call(f, "OpenFile", file));
            DataSourceBase ds = session.DataSource;
            SpellCheckDataGridView grid = Grid(f);
            // The first item of this strip is the Bold button that the later steps press.
            ToolStrip strip = (ToolStrip)f.Controls.Find("tsWinCCFlex", true)[0];
            // beside the file strip, not under it
            Assert.False(strip.Bounds.IntersectsWith(f.Controls.Find("tsFileEdit", true)[0].Bounds));
            // a plain text: the strip stays off
            grid.CurrentCell = grid[ds.EffTgtCul.ColNameText, GridRow(grid, ds.EffSrcCul.ColNameText, "Hallo")];
            // The plain text "Hallo" opens an editor in which the strip's Bold stays disabled.
            Assert.True(grid.BeginEdit(true));
            Assert.False(strip.Items[0].Enabled);
            grid.EndEdit();
            // the XML text: select "Value" in the editor and press Bold
            grid.CurrentCell = grid[ds.EffTgtCul.ColNameText, GridRow(grid, ds.EffSrcCul.ColNameText, Field)];
            Assert.True(grid.BeginEdit(true));
            Assert.True(strip.Items[0].Enabled);
            ((TETextBox)grid.EditingControl).Select(PositionFactory.Create(0, 0), PositionFactory.Create(0, 5));
            strip.Items[0].PerformClick();
            grid.EndEdit();
            // Ending the edit disables the strip again, as it was before the edit.
            Assert.False(strip.Items[0].Enabled);
            // The row is looked up again by its source text. The bold tags wrap only the selected
            // word, and the field element is kept after the space.
            Assert.Equal("<text><b>Value</b> <field ref=\"0\" /></text>", MainTests.Row(ds, Field)[ds.EffTgtCul.ColNameText]);
        });
    }

    [Fact]
    public void UnderlinedWinCCFlexTextIsDrawnWithItsLine()
    {
        string file = Path.Combine(dir, "underlined.csv");
        // Row 1 of this file carries a target that is both bold and underlined, followed by plain
        // text.
        File.WriteAllText(file, "\"//$_Export WinCC flexible 2005\"\r\n\"//Maximum text length: 40 characters\"\r\n\"$_Typ Text\"\r\n\"$_Languages\"\r\n" +
            "\"1031(1031) Deutsch\";\"1033(1033) English\"\r\n\"Hallo\";\"Hello\"\r\n\"<text>gestoppt</text>\";\"<text><b><u>stopped</u></b> now</text>\"\r\n", Encoding.GetEncoding(1252));
        MainTests.WriteSettings(file, "1.3.0");
        MainTests.WithMainWindow(true, (f, session) =>
        {
            Assert.True((bool)MainTests.Call(f, "OpenFile", file));
            SpellCheckDataGridView grid = Grid(f);
            MainTests.Pump();
            // Grid row 1 is the second data row, the underlined one. Passing false for cutOverflow
            // gives the cell's whole rectangle.
            System.Drawing.Rectangle cell = grid.GetCellDisplayRectangle(grid.Columns[session.DataSource.EffTgtCul.ColNameText].Index, 1, false);
            using (System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(grid.Width, grid.Height))
            {
                // The whole grid is drawn at its own size, so the cell rectangle can be used
                // directly as bitmap coordinates.
                grid.DrawToBitmap(bmp, new System.Drawing.Rectangle(0, 0, grid.Width, grid.Height));
                // the longest dark stretch of a pixel row in the cell: the line under "stopped", not a letter's stroke
                int longest = 0;
                // Each pixel row of the cell is scanned except the bottom one, skipping one pixel
                // at the left and right edges.
                for (int y = cell.Top; y < cell.Bottom - 1; y++)
                    for (int x = cell.Left + 1, run = 0; x < cell.Right - 1; x++)
                        longest = Math.Max(longest, run = bmp.GetPixel(x, y).GetBrightness() < 0.5 ? run + 1 : 0);
                // An underline spans the whole word, so it yields a run longer than 30 pixels. The
                // message reports the value found.
                Assert.True(longest > 30, "longest dark stretch " + longest);
            }
        });
    }

    /// <summary>
    /// A synchronization context that only queues posted callbacks. Nothing runs until the test
    /// thread calls Run, so the posted work executes on that thread.
    /// </summary>
    private class QueueContext : SynchronizationContext
    {
        private readonly System.Collections.Generic.Queue<Action> posted = new System.Collections.Generic.Queue<Action>();

        public override void Post(SendOrPostCallback d, object state)
        {
            // Post may be called from a worker thread, so the queue is locked.
            lock (posted) posted.Enqueue(() => d(state));
        }

        public void Run()
        {
            // The lock is re-entrant, so a callback that posts from this same thread is enqueued
            // and run in the same loop. Posts from other threads wait until the queue has been
            // drained.
            lock (posted) while (posted.Count > 0) posted.Dequeue()();
        }
    }

    [Fact]
    public void CopiedRowsCarryRtf()
    {
        string file = WriteProject(false);
        MainTests.WithMainWindow((f, session) =>
        {
            Assert.True((bool)MainTests.Call(f, "OpenFile", file));
            DataSourceBase ds = session.DataSource;
            SpellCheckDataGridView grid = Grid(f);
            // Clearing the selection first ensures exactly four cells are copied: two rows times
            // the source and target columns.
            grid.ClearSelection();
            foreach (string source in new[] { "Hallo", "Welt" })
                foreach (string col in new[] { ds.EffSrcCul.ColNameText, ds.EffTgtCul.ColNameText })
                    grid[col, GridRow(grid, ds.EffSrcCul.ColNameText, source)].Selected = true;
            // Clearing the clipboard lets the polling below see only the RTF from this copy.
            Clipboard.Clear();
            // the RTF worker reports to this thread: Mono's WinForms context would post to the first UI thread of
            // the process, which this test thread need not be
            SynchronizationContext ui = SynchronizationContext.Current;
            QueueContext queue = new QueueContext();
            // Only the Copy call runs under the queue context; the previous context is restored
            // right after it.
            SynchronizationContext.SetSynchronizationContext(queue);
            Control window = grid;
            // Walks up the parent chain from the grid to the enclosing Window, which implements
            // Edit > Copy.
            while (!(window is TranslationEditor3.Windows.Window))
                window = window.Parent;
            // Edit > Copy with the grid focused
            ((TranslationEditor3.Windows.Window)window).Copy();
            SynchronizationContext.SetSynchronizationContext(ui);
            string rtf = null;
            // The loop polls up to 200 times with a 50 ms sleep, about 10 seconds in all. Each
            // pass runs the queued callbacks before checking the clipboard.
            for (int i = 0; i < 200 && rtf == null; i++)
            {
                Thread.Sleep(50);
                queue.Run();
                if (Clipboard.ContainsData(DataFormats.Rtf))
                    rtf = Clipboard.GetData(DataFormats.Rtf) as string;
            }
            Assert.NotNull(rtf);
            Assert.StartsWith("{\\rtf1", rtf);
            Assert.Contains("Hallo", rtf);
            Assert.Contains("Wrold", rtf);
            // the font's name follows its control words after a space
            Assert.Matches(@"\{\\fonttbl\{\\f0(\\[a-z]+\d*)+ [^\\;]+;\}", rtf);
            // no row's cells on black: each cell background (\clcbpatN) is a colour-table entry other than black
            string[] colours = Regex.Match(rtf, @"\\colortbl;([^}]*)").Groups[1].Value.Split(';');
            foreach (Match m in Regex.Matches(rtf, @"\\clcbpat(\d+)"))
                Assert.NotEqual("\\red0\\green0\\blue0", colours[int.Parse(m.Groups[1].Value) - 1]);
        });
    }

    [Fact]
    public void SpellCheckWithTheSettingEmptyAndAfterTheProperties()
    {
        string file = WriteProject(true);
        MainTests.WithMainWindow((f, session) =>
        {
            // a fresh settings file: the program's default dictionary folder holds en_US
            session.UserSettings.SpellCheckDictionaryPath = "";
            // session.DictionaryPath is the default folder used when the setting is empty.
            Directory.CreateDirectory(session.DictionaryPath);
            // Only the en_US files not already present are listed, so the cleanup later removes
            // just this test's copies.
            string[] added = Array.FindAll(new[] { "en_US.dic", "en_US.aff" }, n => !File.Exists(Path.Combine(session.DictionaryPath, n)));
            foreach (string name in added)
                File.Copy(Path.Combine("/usr/share/hunspell", name), Path.Combine(session.DictionaryPath, name));
            try
            {
                Assert.True((bool)MainTests.Call(f, "OpenFile", file));
                DataSourceBase ds = session.DataSource;
                SpellCheckDataGridView grid = Grid(f);
                int col = grid.Columns[ds.EffTgtCul.ColNameText].Index, welt = GridRow(grid, ds.EffSrcCul.ColNameText, "Welt");
                // The check expects the spell check entry for the "Wrold" target cell to be
                // non-empty.
                Assert.NotEmpty(grid.SpellCheck.GetEntry(welt, col)[0]);

                // edit a cell, File > Properties > OK, edit a cell again
                grid.CurrentCell = grid[col, welt];
                // An edit is left open while File > Properties runs.
                Assert.True(grid.BeginEdit(true));
                using (MainTests.Answer("frmProperties", dlg =>
                {
                    ((CheckBox)dlg.Controls.Find("chkEnableSpellCheck", true)[0]).Checked = true;
                    ((Button)dlg.Controls.Find("btnOK", true)[0]).PerformClick();
                }))
                    MenuItem(f.MainMenuStrip.Items, "mnuFileProperties").PerformClick();
                grid = Grid(f);
                grid.CurrentCell = grid[col, welt];
                Assert.True(grid.BeginEdit(true));
                // The editing control must use the grid's own spell check object, not a separate
                // one.
                Assert.Same(grid.SpellCheck, ((TETextBoxEditingControl)grid.EditingControl).SpellCheck);
                Assert.NotEmpty(grid.SpellCheck.GetEntry(welt, col)[0]);
                // Cancelling before ending the edit leaves the cell's value unchanged.
                grid.CancelEdit();
                grid.EndEdit();
            }
            finally
            {
                // The copied dictionary files are removed even when an assertion above has failed.
                foreach (string name in added)
                    File.Delete(Path.Combine(session.DictionaryPath, name));
            }
        });
    }

    [Fact]
    public void PropertiesOkKeepsSpellCheckAndDictionaries()
    {
        string file = WriteProject(true);
        MainTests.WithMainWindow((f, session) =>
        {
            // The dictionaries come from the system's hunspell folder for this test.
            session.UserSettings.SpellCheckDictionaryPath = "/usr/share/hunspell";
            Assert.True((bool)MainTests.Call(f, "OpenFile", file));
            Assert.NotNull(Grid(f).SpellCheck);
            Telvinia.Data.IniObject ini = session.DataSource.IniObject;
            // The per-language setting key is the culture followed by "#Dictionary", and its value
            // is the file name with ".dic".
            Assert.Equal("en_US.dic", ini.GetSectionValue("Languages", "en-US#Dictionary"));
            // File > Properties > OK, changing nothing
            using (MainTests.Answer("frmProperties", dlg => ((Button)dlg.Controls.Find("btnOK", true)[0]).PerformClick()))
                MenuItem(f.MainMenuStrip.Items, "mnuFileProperties").PerformClick();
            // bool.TrueString is "True", the same form that WriteProject writes.
            Assert.Equal(bool.TrueString, ini.GetSectionValue("Languages", "EnableSpellCheck"));
            Assert.Equal("en_US.dic", ini.GetSectionValue("Languages", "en-US#Dictionary"));
            Assert.NotNull(Grid(f).SpellCheck);
            session.UserSettings.SpellCheckDictionaryPath = "";
        });
    }

    [Fact]
    public void PropertiesChangesALanguagesDictionary()
    {
        object shown = null;
        // German takes de_DE
        InSpellCheckProperties(grid =>
        {
            // Row 1 is English, row 0 German. The cell shows "en_US" without the ".dic" that the
            // settings store.
            shown = grid["Dictionary", 1].FormattedValue;
            grid.CurrentCell = grid["Dictionary", 0];
            grid.BeginEdit(true);
            ComboBox box = (ComboBox)grid.EditingControl;
            // FindStringExact returns the index of "de_DE" in the combo box's list.
            box.SelectedIndex = box.FindStringExact("de_DE");
        }, ini =>
        {
            Assert.Equal("en_US", shown);
            Assert.Equal("de_DE.dic", ini.GetSectionValue("Languages", "de-DE#Dictionary"));
        });
    }

    [Fact]
    public void PropertiesKeepsADictionaryCellEnteredAndLeft()
    {
        // English's list opened with F4 and left for OK, nothing chosen
        InSpellCheckProperties(grid =>
        {
            grid.CurrentCell = grid["Dictionary", 1];
            // F4 opens the current combo box cell's list.
            MainTests.Keys_(grid, Keys.F4);
        }, ini => Assert.Equal("en_US.dic", ini.GetSectionValue("Languages", "en-US#Dictionary")));
    }

    [Fact]
    public void PropertiesLeavesAnEmptyDictionaryCellEnteredAfterAnother()
    {
        // English's list opened with F4 and left with Escape, then German's, which is empty, with Up and F4 and left for OK
        InSpellCheckProperties(grid =>
        {
            grid.CurrentCell = grid["Dictionary", 1];
            // The default "" passed to GetSectionValue makes a missing key and an empty value pass
            // alike.
            MainTests.Keys_(grid, Keys.F4, Keys.Escape, Keys.Up, Keys.F4);
        }, ini => Assert.Equal("", ini.GetSectionValue("Languages", "de-DE#Dictionary", "")));
    }

    /// <summary>The project opened with the system's dictionaries; in File > Properties > Spell Check the user does
    /// what is given in the grid, then OK; the project's settings are checked after.</summary>
    private void InSpellCheckProperties(Action<DataGridView> inGrid, Action<Telvinia.Data.IniObject> check)
    {
        string file = WriteProject(true);
        MainTests.WithMainWindow((f, session) =>
        {
            session.UserSettings.SpellCheckDictionaryPath = "/usr/share/hunspell";
            Assert.True((bool)MainTests.Call(f, "OpenFile", file));
            using (MainTests.Answer("frmProperties", dlg =>
            {
                ((TabControl)dlg.Controls.Find("tabProperties", true)[0]).SelectedTab = (TabPage)dlg.Controls.Find("tbpgSpellCheck", true)[0];
                DataGridView grid = (DataGridView)dlg.Controls.Find("dgvSpellCheck", true)[0];
                grid.Focus();
                inGrid(grid);
                Button ok = (Button)dlg.Controls.Find("btnOK", true)[0];
                // Focus moves to OK before the click, as a user's click would, so the grid leaves
                // its current cell first.
                ok.Focus();
                MainTests.Pump();
                ok.PerformClick();
            }))
                MenuItem(f.MainMenuStrip.Items, "mnuFileProperties").PerformClick();
            check(session.DataSource.IniObject);
            // The dictionary folder setting is set back to empty as the last step.
            session.UserSettings.SpellCheckDictionaryPath = "";
        });
    }

    [Fact]
    public void InstalledDictionariesAreListedWithoutARestart()
    {
        // The installed dictionaries go into a subfolder, so the top of the test folder holds
        // none.
        string installed = Path.Combine(dir, "dictionaries");
        Directory.CreateDirectory(installed);
        foreach (string name in new[] { "de_DE.dic", "de_DE.aff" })
            File.Copy(Path.Combine("/usr/share/hunspell", name), Path.Combine(installed, name));
        MainTests.WithMainWindow((f, session) =>
        {
            session.UserSettings.SpellCheckDictionaryPath = dir;
            // With the folder set to the test folder, no dictionary is found before the install.
            Assert.Empty(session.DictionaryManager.Dictionaries);
            // the installer leaves the folder it installed into for the program
            File.WriteAllText(Path.Combine(Path.GetTempPath(), "te_spellcheckinstallpath.dccte"), installed + "\n");
            // The installer's exit handler is invoked directly, with a new Process as sender.
            MainTests.Call(f, "HandleDictInstallerExited", new Process(), EventArgs.Empty);
            // The dictionaries from the folder named in the file are listed without restarting the
            // program.
            Assert.Equal("de_DE", session.DictionaryManager.Dictionaries[0].ShortName);
            // a second install into the folder now in use
            foreach (string name in new[] { "en_US.dic", "en_US.aff" })
                File.Copy(Path.Combine("/usr/share/hunspell", name), Path.Combine(installed, name));
            // The path file is written again before the second call, naming the same folder.
            File.WriteAllText(Path.Combine(Path.GetTempPath(), "te_spellcheckinstallpath.dccte"), installed + "\n");
            MainTests.Call(f, "HandleDictInstallerExited", new Process(), EventArgs.Empty);
            // Two dictionaries: de_DE and the newly copied en_US, with neither listed twice.
            Assert.Equal(2, session.DictionaryManager.Dictionaries.Count);
            session.UserSettings.SpellCheckDictionaryPath = "";
        });
    }
}
