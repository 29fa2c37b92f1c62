// Tests of the main window (frmMain): opening a project through the File menu's path, editing and
// undoing in the translation grid's data, the recent-files list, control files and project settings of an
// older version, the Expand Cell beside the grid. The window is built on its own thread named "TEMain", as Program.Main does.
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Telvinia.Data;
using Telvinia.Globalization;
using Telvinia.TE.ApplicationSettings;
using Telvinia.TE.DataSource;
using Telvinia.TE.LicenseCheck;
using TranslationEditor3;
using Xunit;

public class MainTests : IDisposable
{
    private readonly string dir = Path.Combine(Path.GetTempPath(), "te3-main-" + Guid.NewGuid().ToString("N"));

    public MainTests()
    {
        Directory.CreateDirectory(dir);
    }

    public void Dispose()
    {
        try { Directory.Delete(dir, true); } catch (IOException) { }
    }

    /// <summary>A WinCC flexible 2005 text export (German, English) with its project settings beside it.</summary>
    private string WriteProject(string name)
    {
        string file = Path.Combine(dir, name);
        File.WriteAllText(file, "\"//$_Export WinCC flexible 2005\"\r\n\"//Maximum text length: 40 characters\"\r\n\"$_Typ Text\"\r\n\"$_Languages\"\r\n" +
            "\"1031(1031) Deutsch\";\"1033(1033) English\"\r\n\"Hallo\";\"Hello\"\r\n\"Welt\";\"World\"\r\n" +
            "\"<text>Wert <field ref=\"\"0\"\" /></text>\";\"<text>Value <field ref=\"\"0\"\" /></text>\"\r\n", Encoding.GetEncoding(1252));
        return file;
    }

    /// <summary>The project written with its settings and opened in the main window, shown; the body gets its translations grid.</summary>
    private void WithProjectOpen(string name, Action<frmMain, SessionData, DataGridView> body)
    {
        string file = WriteProject(name);
        WriteSettings(file, "1.3.0");
        WithMainWindow(true, (f, session) =>
        {
            Assert.True((bool)Call(f, "OpenFile", file));
            body(f, session, (DataGridView)f.Controls.Find("dgvTranslation", true)[0]);
        });
    }

    internal static void WriteSettings(string file, string version)
    {
        IniObjectFile ini = new IniObjectFile(file + ".te3.ini", false);
        ini.SetSectionValue("Version", "VersionNo", version);
        ini.SetSectionValue("Languages", "SourceCulture", "de-DE");
        ini.SetSectionValue("Languages", "TargetCulture", "en-US");
        ini.SetSectionValue("Languages", "EnableSpellCheck", "False");
        if (version == "1.3.0")
            foreach (string key in new[] { "ShowBlanks", "ShowLineFeed", "ShowTab", "ShowDirectional" })
                ini.SetSectionValue("Display", key, "False");
        ini.Save(false);
    }

    /// <summary>Builds the main window on an STA thread named "TEMain" and runs the test body there.</summary>
    internal static void WithMainWindow(Action<frmMain, SessionData> body)
    {
        WithMainWindow(false, body);
    }

    /// <summary>As above; shown, the window is on the screen as a user sees it (its grid paints).</summary>
    internal static void WithMainWindow(bool shown, Action<frmMain, SessionData> body)
    {
        Exception failure = null;
        Thread t = new Thread(() =>
        {
            try
            {
                // no licence file: the demo, as Program.Main starts it
                ValidateLicense.Init(Path.Combine(Path.GetTempPath(), "no-licence.lic"), "LICENSE_KEY_PLACEHOLDER", 13912, "te3", "1.1");
                UseProgramTexts();
                SessionData session = new SessionData();
                session.UserSettings = new TEUserSettings("MainTests");
                session.UserSettings.CheckForUpdates = false;
                session.UserSettings.DockingLayout = null;
                session.DictionaryManager = new DictionaryManager(null);
                session.TaskRights = new TEMaster.TaskRights(null, TEMaster.TaskType.Project);
                using (frmMain f = new frmMain(session))
                {
                    f.CreateControl();
                    if (shown)
                    {
                        // the test opens its file itself: no command line to read when the window shows
                        f.Shown -= (EventHandler)Delegate.CreateDelegate(typeof(EventHandler), f, "HandlefrmMainShown");
                        f.Show();
                    }
                    body(f, session);
                    Call(f, "CloseFile", true);
                }
            }
            catch (Exception ex)
            {
                failure = ex;
            }
        });
        t.Name = "TEMain";
        t.SetApartmentState(ApartmentState.STA);
        t.Start();
        if (!t.Join(TimeSpan.FromSeconds(60)))
        {
            // the dialogs left open are closed, so the window is disposed and the next test can build its own
            foreach (Form open in Application.OpenForms.Cast<Form>().ToArray())
                if (open.Name != "frmMain" && open.IsHandleCreated)
                    open.BeginInvoke((Action)open.Close);
            if (!t.Join(TimeSpan.FromSeconds(10)))
                t.Abort();
            throw new TimeoutException("the main window did not finish (a message box left open?)");
        }
        if (failure != null)
            throw new Exception("main window test failed", failure);
    }

    /// <summary>The program's own UI texts for the run, as Program.Main loads them, unless a test class already did.</summary>
    internal static void UseProgramTexts()
    {
        if (LanguageTexts.DefaultTexts == null)
            LanguageTexts.DefaultTexts = new LanguageTexts(Path.Combine(Path.GetDirectoryName(typeof(frmMain).Assembly.Location), "TranslationEditor3.xml"));
    }

    /// <summary>Answers the dialog of the given name once it shows, as a user would.</summary>
    internal static System.Windows.Forms.Timer Answer(string name, Action<Form> answer)
    {
        System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer() { Interval = 50 };
        timer.Tick += delegate
        {
            Form dlg = Application.OpenForms[name];
            if (dlg == null || !dlg.Visible)
                return;
            timer.Stop();
            answer(dlg);
        };
        timer.Start();
        return timer;
    }

    /// <summary>Runs the action; the text of the message box it shows, closed as the user closes it (null if none showed).</summary>
    internal static string MessageShown(Action action)
    {
        string message = null;
        using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer() { Interval = 50 })
        {
            timer.Tick += delegate
            {
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.Visible && x.GetType().Name == "MessageBoxForm");
                if (box == null)
                    return;
                message = (string)box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(box);
                box.Close();
            };
            timer.Start();
            action();
        }
        return message;
    }

    internal static object Call(frmMain f, string method, params object[] args)
    {
        MethodInfo m = typeof(frmMain).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic, null,
            Array.ConvertAll(args, a => a.GetType()), null);
        return m.Invoke(f, args);
    }

    internal static T Field<T>(frmMain f, string name)
    {
        return (T)typeof(frmMain).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(f);
    }

    internal static DataRow Row(DataSourceBase ds, string source)
    {
        foreach (DataRow r in ds.GetTranslations().Rows)
            if ((string)r[ds.EffSrcCul.ColNameText] == source)
                return r;
        throw new Exception("no row " + source);
    }

    [Fact]
    public void OpenEditUndoRedoAndReopenFromRecentFiles()
    {
        string file = WriteProject("texts.csv");
        WriteSettings(file, "1.3.0");
        WithMainWindow((f, session) =>
        {
            Assert.True((bool)Call(f, "OpenFile", file));
            DataSourceBase ds = session.DataSource;
            Assert.Equal("en-US", ds.EffTgtCul.Name);

            // the grid shows the project's rows, the target column is editable
            DataGridView grid = (DataGridView)f.Controls.Find("dgvTranslation", true)[0];
            Assert.Equal(3, grid.RowCount);

            // the grid's editor reports its edit context to the status strip
            Telvinia.TE.Forms.SpellCheckDataGridView sgrid = (Telvinia.TE.Forms.SpellCheckDataGridView)grid;
            sgrid.editContext.CurChars = 5;
            sgrid.RaiseEditContextChanged(null, null);
            Assert.Equal("Akt5", Field<ToolStripStatusLabel>(f, "tssLabelCurLen").Text);
            DataRow row = Row(ds, "Welt");
            row[ds.EffTgtCul.ColNameText] = "Earth";
            Assert.True(ds.HasChanged);
            Assert.True(ds.History.CanUndo);
            ds.History.Undo();
            Assert.Equal("World", row[ds.EffTgtCul.ColNameText]);
            ds.History.Redo();
            Assert.Equal("Earth", row[ds.EffTgtCul.ColNameText]);

            // the demo hides the database menu
            Assert.False(Field<ToolStripMenuItem>(f, "mnuDatabase").Available);

            // closed without saving, the file is first in the recent files and opens again from there
            Assert.True((bool)Call(f, "CloseFile", true));
            Assert.Null(session.DataSource);
            ToolStripMenuItem recent = Field<ToolStripMenuItem>(f, "mnuFileRecent");
            Assert.Equal(file, recent.DropDownItems[0].Text);
            recent.DropDownItems[0].PerformClick();
            Assert.NotNull(session.DataSource);
            Assert.Equal(file, session.DataSource.Filename);
            Assert.Equal("World", Row(session.DataSource, "Welt")[session.DataSource.EffTgtCul.ColNameText]);
        });
    }

    [Fact]
    public void AutosaveWritesNoEditsInTheDemo()
    {
        string file = WriteProject("autosave.csv");
        WriteSettings(file, "1.3.0");
        WithMainWindow((f, session) =>
        {
            Assert.True((bool)Call(f, "OpenFile", file));
            DataSourceBase ds = session.DataSource;
            Row(ds, "Welt")[ds.EffTgtCul.ColNameText] = "Earth";
            Call(f, "HandleAutosaveTimerTick", new object(), EventArgs.Empty);
            Assert.DoesNotContain("Earth", File.ReadAllText(file + ".tmp", Encoding.GetEncoding(1252)));
        });
    }

    [Fact]
    public void ControlFileOpensTheFileWithItsLanguages()
    {
        string file = WriteProject("ctrl.csv");
        WriteSettings(file, "1.3.0");
        string ctrl = Path.Combine(dir, "job.ctrl");
        File.WriteAllText(ctrl, "[Control]\r\nFile=ctrl.csv\r\nSourceCulture=en-US\r\nTargetCulture=de-DE\r\n");
        WithMainWindow((f, session) =>
        {
            Assert.True((bool)Call(f, "ReadControlFile", ctrl));
            Assert.Equal(file, session.DataSource.Filename);
            Assert.Equal("en-US", session.DataSource.EffSrcCul.Name);
            Assert.Equal("de-DE", session.DataSource.EffTgtCul.Name);
        });
    }

    [Fact]
    public void SettingsOfAnOlderVersionAreBroughtUpToDate()
    {
        string file = WriteProject("old.csv");
        WriteSettings(file, "1.1.0");
        WithMainWindow((f, session) =>
        {
            Assert.True((bool)Call(f, "OpenFile", file));
            IniObject ini = session.DataSource.IniObject;
            Assert.Equal("1.3.0", ini.GetSectionValue("Version", "VersionNo"));
            Assert.Equal("Comparative", ini.GetSectionValue("Display", "HighlightMode"));
            Assert.Equal("False", ini.GetSectionValue("Display", "ShowBlanks"));
        });
    }
    [Fact]
    public void ExportToXlsxAndImportBack()
    {
        string file = WriteProject("xls.csv");
        WriteSettings(file, "1.3.0");
        string xlsx = Path.Combine(dir, "texts.xlsx");
        WithMainWindow((f, session) =>
        {
            Assert.True((bool)Call(f, "OpenFile", file));
            DataSourceBase ds = session.DataSource;
            var bw = new System.ComponentModel.BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
            Assert.True((bool)Call(f, "ExportXLS", xlsx, bw, false));

            // a translator changes a target text in the exported sheet
            Telvinia.Spreadsheet.BaseSpreadsheet sheetfile = Telvinia.Spreadsheet.BaseSpreadsheet.OpenOrCreate(xlsx, false, false);
            Telvinia.Spreadsheet.BaseSheet sheet = (Telvinia.Spreadsheet.BaseSheet)sheetfile.Sheets[0];
            Assert.Equal(new[] { "de-DE", "en-US", "ContentType" }, new[] { sheet.GetValue(3, 1), sheet.GetValue(3, 2), sheet.GetValue(3, 3) });
            for (uint r = 4; r <= sheet.RowCount; r++)
                if (sheet.GetValue(r, 1) == "Welt")
                    sheet.SetValue(r, 2, "Earth");
            sheetfile.Save();
            sheetfile.Close();

            Assert.Equal(0, (int)Call(f, "ImportTranslations", xlsx, false, bw)); // no warnings
            Assert.Equal("Earth", Row(ds, "Welt")[ds.EffTgtCul.ColNameText]);
            Assert.Equal("Hello", Row(ds, "Hallo")[ds.EffTgtCul.ColNameText]);
        });
    }
    [Fact]
    public void OptionsDialogChangesASettingTheProgramUses()
    {
        WithMainWindow((f, session) =>
        {
            Assert.False(session.UserSettings.CheckForUpdates);
            // the user ticks the update check and presses OK
            using (Answer("frmOptions", dlg =>
            {
                ((CheckBox)dlg.Controls.Find("chkUpdates", true)[0]).Checked = true;
                ((Button)dlg.Controls.Find("btnOK", true)[0]).PerformClick();
            }))
                Call(f, "HandleClickToolsOptions", new object(), EventArgs.Empty);
            Assert.True(session.UserSettings.CheckForUpdates);
        });
    }

    /// <summary>Lets the shown window handle its messages (paints); a failure there fails the test.</summary>
    internal static void Pump()
    {
        Exception error = null;
        System.Threading.ThreadExceptionEventHandler h = (o, e) => error = e.Exception;
        Application.ThreadException += h;
        for (int i = 0; i < 10; i++)
            Application.DoEvents();
        Application.ThreadException -= h;
        if (error != null)
            throw new Exception("the window failed handling its messages", error);
    }

    [Fact]
    public void FileCloseWithTheWindowShown()
    {
        WithProjectOpen("close.csv", (f, session, grid) =>
        {
            Pump();
            // the tool strips lie side by side
            Control[] strips = Field<ToolStrip>(f, "tsLayout").Parent.Controls.Cast<Control>().ToArray();
            Assert.All(strips, a => Assert.Single(strips, b => a.Bounds.IntersectsWith(b.Bounds)));
            Field<ToolStripMenuItem>(f, "mnuFileClose").PerformClick();
            Pump();
            Assert.Null(session.DataSource);
            Assert.Equal(LanguageTexts.DefaultTexts.GetText("frmMain.Title"), f.Text); // the closed file's name is gone
        });
    }

    /// <summary>Makes the target cell of the row with the given source text the grid's current cell.</summary>
    internal static void GoTo(DataGridView grid, DataSourceBase ds, string source)
    {
        grid.CurrentCell = grid[ds.EffTgtCul.ColNameText, ds.GetTranslations().Rows.IndexOf(Row(ds, source))];
    }

    internal static Telvinia.TE.Forms.ExpandedCell ExpandCell(frmMain f)
    {
        return (Telvinia.TE.Forms.ExpandedCell)Field<TranslationEditor3.Windows.WindowTranslation>(f, "m_wndTranslation").GetExpandControl();
    }

    [Fact]
    public void FileCloseWithExpandCellShown()
    {
        WithProjectOpen("expand.csv", (f, session, grid) =>
        {
            Field<ToolStripMenuItem>(f, "mnuViewExpandCell").PerformClick();
            grid.Focus();
            Keys_(grid, Keys.Down, Keys.Down); // on row 3, not the first
            Control box = ExpandCell(f).TargetBox.TextArea;
            box.Focus(); // the user clicks into its box, the pointer resting on it
            Cursor.Position = box.PointToScreen(new System.Drawing.Point(box.Width / 2, box.Height / 2));
            Pump();
            Keys_(box, Keys.Control | Keys.W); // File > Close by its keys: the box goes from under the pointer
            Pump();
            Assert.Null(session.DataSource);
        });
    }

    [Fact]
    public void FileCloseAfterTheGridEditorWasOpen()
    {
        WithProjectOpen("expedit.csv", (f, session, grid) =>
        {
            Field<ToolStripMenuItem>(f, "mnuViewExpandCell").PerformClick();
            grid.Focus();
            Keys_(grid, Keys.F2); // the grid's editor opens on row 1
            Control box = ExpandCell(f).TargetBox.TextArea;
            box.Focus(); // then the user clicks into the Expand Cell's box
            Pump();
            Field<ToolStripMenuItem>(f, "mnuFileClose").PerformClick();
            Pump();
            Assert.Null(session.DataSource);
        });
    }

    [Fact]
    public void AltFOpensTheFileMenuAfterFileClose()
    {
        WithProjectOpen("keys.csv", (f, session, grid) =>
        {
            Pump();
            Field<ToolStripMenuItem>(f, "mnuFileClose").PerformClick();
            Pump();
            Send(KeyboardFocus(), 0x0106, 'f'); // Alt+F (WM_SYSCHAR)
            Assert.True(Field<ToolStripMenuItem>(f, "mnuFile").DropDown.Visible);
            Field<ToolStripMenuItem>(f, "mnuFile").DropDown.Close();
        });
    }

    /// <summary>The control that has the keyboard focus, to which the message loop hands the keys.</summary>
    private static Control KeyboardFocus()
    {
        IntPtr focus = (IntPtr)typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUI").GetMethod("GetFocus", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
        return Control.FromHandle(focus);
    }

    [Fact]
    public void KeysReachTheMenuAfterTheOpenDialogWasCancelled()
    {
        WithMainWindow(true, (f, session) =>
        {
            Pump();
            for (int i = 0; i < 2; i++)
                using (System.Windows.Forms.Timer cancel = new System.Windows.Forms.Timer() { Interval = 50 })
                {
                    cancel.Tick += delegate
                    {
                        Form dlg = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.Visible && x.GetType().Name == "DialogForm");
                        if (dlg != null)
                            dlg.CancelButton.PerformClick();
                    };
                    cancel.Start();
                    Keys_(KeyboardFocus(), Keys.Control | Keys.O); // File > Open by its keys, then Cancel
                    Pump();
                }
            Send(KeyboardFocus(), 0x0106, 'f'); // Alt+F
            Assert.True(Field<ToolStripMenuItem>(f, "mnuFile").DropDown.Visible);
            Field<ToolStripMenuItem>(f, "mnuFile").DropDown.Close();
        });
    }

    [Fact]
    public void TerminologyTabOfAProjectOpenedAfterOneWithout()
    {
        using (TerminologyTests terms = new TerminologyTests())
        {
            string dtx = terms.WriteDtx();
            WithProjectOpen("noterms.csv", (f, session, grid) =>
            {
                Field<ToolStripMenuItem>(f, "mnuFileClose").PerformClick(); // the layout of a project without a terminology is saved
                Assert.True((bool)Call(f, "OpenFile", dtx));
                Assert.NotNull(Field<WeifenLuo.WinFormsUI.Docking.DockContent>(f, "m_wndTerminology").DockPanel);
            });
        }
    }

    [Fact]
    public void UndoInExpandCellKeepsTheOtherRows()
    {
        WithProjectOpen("undo.csv", (f, session, grid) =>
        {
            DataSourceBase ds = session.DataSource;
            grid.Focus();
            GoTo(grid, ds, "Welt");
            Keys_(grid, Keys.F2);
            Type(grid, "x");
            Keys_(grid, Keys.Return); // another row's edit, in the grid's history
            object edited = Row(ds, "Welt")[ds.EffTgtCul.ColNameText];
            GoTo(grid, ds, "Hallo");
            Field<ToolStripMenuItem>(f, "mnuViewExpandCell").PerformClick();
            Pump();
            Control box = ExpandCell(f).TargetBox.TextArea;
            box.Focus();
            Pump();
            Keys_(box, Keys.End);
            Type(box, "!");
            Field<ToolStripMenuItem>(f, "mnuEditUndo").PerformClick(); // Ctrl+Z
            Pump();
            Assert.Equal(edited, Row(ds, "Welt")[ds.EffTgtCul.ColNameText]);
            Assert.Equal("Hello", ExpandCell(f).TargetBox.GetData());
            Assert.Equal("Hallo", grid[ds.EffSrcCul.ColNameText, grid.CurrentCellAddress.Y].Value);
        });
    }

    [Fact]
    public void ExpandCellShowsTheCurrentRowAfterAFilter()
    {
        WithProjectOpen("expfilter.csv", (f, session, grid) =>
        {
            DataSourceBase ds = session.DataSource;
            Field<ToolStripMenuItem>(f, "mnuViewExpandCell").PerformClick();
            GoTo(grid, ds, "Welt");
            Pump();
            Field<ToolStripMenuItem>(f, "mnuViewApplyTextFilter").PerformClick(); // Ctrl+D
            Pump();
            Field<ToolStripMenuItem>(f, "mnuViewRemoveFilter").PerformClick();
            Pump();
            Assert.Equal(grid.CurrentCell.Value, ExpandCell(f).TargetBox.GetData());
        });
    }

    /// <summary>A key or character message as the message loop hands a user's key to the focused control.</summary>
    private static void Send(Control c, int msg, int wparam)
    {
        Message m = Message.Create(c.Handle, msg, (IntPtr)wparam, IntPtr.Zero);
        if (!c.PreProcessMessage(ref m))
            typeof(Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(c, new object[] { m });
        Pump();
    }

    internal static void Keys_(Control c, params Keys[] keys)
    {
        foreach (Keys k in keys)
            Send(c, 0x0100, (int)k);
    }

    internal static void Type(Control c, string text)
    {
        foreach (char ch in text)
            Send(c, 0x0102, ch);
    }

    [Fact]
    public void GridEditorTakesTheKeysAUserTypes()
    {
        WithProjectOpen("edit.csv", (f, session, grid) =>
        {
            DataSourceBase ds = session.DataSource;
            grid.Focus();
            GoTo(grid, ds, "Hallo");
            Pump();

            // the grid keeps the focus while its editor is open: the keys go to the grid
            Keys_(grid, Keys.F2);
            Assert.True(grid.IsCurrentCellInEditMode);
            Telvinia.TE.Forms.TETextBox editor = (Telvinia.TE.Forms.TETextBox)grid.EditingControl;
            Keys_(grid, Keys.Home);
            Type(grid, "hoP ");                        // mnemonics of the Help and Format menus and of Paste
            Assert.Equal("hoP Hello", editor.GetData());
            Keys_(grid, Keys.End, Keys.Left, Keys.Left);
            Type(grid, "x");
            Assert.Equal("hoP Helxlo", editor.GetData());

            // Edit > Undo and Redo act on the editor's text while it is open
            Field<ToolStripMenuItem>(f, "mnuEditUndo").PerformClick();
            Assert.True(grid.IsCurrentCellInEditMode);
            Assert.Equal("hoP Hello", editor.GetData());
            Field<ToolStripMenuItem>(f, "mnuEditRedo").PerformClick();
            Assert.Equal("hoP Helxlo", editor.GetData());

            // a paste with an empty clipboard leaves the text as it is
            Clipboard.Clear();
            Field<ToolStripMenuItem>(f, "mnuEditPaste").PerformClick();
            Pump();
            Assert.Equal("hoP Helxlo", editor.GetData());

            Keys_(grid, Keys.Return);
            Assert.False(grid.IsCurrentCellInEditMode);
            Assert.Equal("hoP Helxlo", Row(ds, "Hallo")[ds.EffTgtCul.ColNameText]);
        });
    }

    [Fact]
    public void FilterAfterASearchNarrowsTheRows()
    {
        WithProjectOpen("filter.csv", (f, session, grid) =>
        {
            Pump();

            // the user searches for "Value" (found in the last row), then filters on that cell
            Field<ToolStripMenuItem>(f, "mnuEditSearchReplace").PerformClick();
            Form dlg = Application.OpenForms["frmSearch"];
            Telvinia.TE.Components.Search.ISearchWin search = (Telvinia.TE.Components.Search.ISearchWin)dlg.Controls.Find("ucSearch", true)[0];
            search.cbFind.Text = "Value";
            search.FindBtn.PerformClick();
            Pump();
            Assert.Equal(2, grid.CurrentCellAddress.Y);
            Field<ToolStripMenuItem>(f, "mnuViewApplyTextFilter").PerformClick();
            Pump();
            Assert.Equal(1, grid.RowCount);
            dlg.Hide();
        });
    }
}
