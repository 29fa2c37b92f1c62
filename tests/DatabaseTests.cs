// Tests of the main window's Database menu and the Import/Export files dialog against the local PostgreSQL server
// (PgFixture): the handlers run as the menus call them (the menu itself is behind the licence), their dialogs
// filled by a timer as a user fills them.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Telvinia.Data;
using Telvinia.DbFactory;
using Telvinia.TE.Components;
using Telvinia.TE.DataSource;
using TranslationEditor3;
using Xunit;

/// <summary>
/// The class fixture shares one PgFixture, with its master connection, folder and list of
/// databases, among the tests of this class.
/// </summary>
public class DatabaseTests : IClassFixture<PgFixture>
{
    private readonly PgFixture fx;

    public DatabaseTests(PgFixture fixture)
    {
        fx = fixture;
    }

    /// <summary>
    /// Runs a handler while a timer answers its dialogs in turn: each step is given the top dialog until it
    /// takes it (returns true); a message box after the last step is answered with its first button. Returns how
    /// many steps were taken.
    /// </summary>
    private static int WithDialogs(Action handler, params Func<Form, bool>[] steps)
    {
        // next is the index of the step to try. Only the timer's tick changes it.
        int next = 0;
        // This is a Windows Forms timer, so it ticks on the UI thread. Its ticks also come while a
        // modal dialog opened by the handler runs its own message loop.
        Timer timer = new Timer() { Interval = 50 };
        timer.Tick += delegate
        {
            // The topmost dialog is the last visible open form that is not the main window.
            Form top = Application.OpenForms.Cast<Form>().LastOrDefault(x => x.Visible && x.Name != "frmMain");
            // A step that returns false leaves next where it is, so it is tried again on the next
            // tick. ChooseFile relies on this while the file dialog is not yet shown. Steps check
            // the form's name, so a dialog that is still closing is not taken by the following
            // step.
            if (top != null && next < steps.Length && steps[next](top))
                next++;
            else if (top != null && next == steps.Length && IsMessageBox(top))
                Click(top, b => true); // an unlooked-for message: answered, the assertions judge
        };
        // The timer runs only while the handler runs. Once the handler returns, the count of steps
        // taken tells the test how many dialogs came.
        timer.Start();
        handler();
        timer.Dispose();
        return next;
    }

    /// <summary>Clicks a dialog's button later, from the message loop, so the timer is free for the next dialog.</summary>
    private static bool Click(Form dlg, Func<Button, bool> which)
    {
        // First throws if no button matches.
        Button button = AllControls(dlg).OfType<Button>().First(which);
        // The step returns before the click happens. A click that opens another modal dialog would
        // otherwise hold up the tick handler.
        dlg.BeginInvoke((Action)(() => button.PerformClick()));
        return true;
    }

    private static IEnumerable<Control> AllControls(Control c)
    {
        // Depth first, each parent before its children.
        foreach (Control child in c.Controls)
        {
            yield return child;
            foreach (Control grandchild in AllControls(child))
                yield return grandchild;
        }
    }

    private static bool IsMessageBox(Form dlg)
    {
        // The form is matched by its runtime type name.
        return dlg.GetType().Name == "MessageBoxForm";
    }

    /// <summary>The text a message box shows.</summary>
    private static string MessageText(Form dlg)
    {
        // This reads the private field msgbox_text by reflection. It is called only on a form that
        // IsMessageBox accepted.
        return (string)dlg.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(dlg);
    }

    /// <summary>A project database with the fixture's texts and the user's languages, opened as Database > Open does.</summary>
    private PostgreSQLDataSource OpenProject(frmMain f, SessionData session, string what)
    {
        // The languages are written to the project's ini and saved, and the source is closed.
        // OpenDB then opens it afresh, as a user would.
        PostgreSQLDataSource ds = fx.CreateProject(what);
        ds.IniObject.SetSectionValue("Languages", "SourceCulture", "de-DE");
        ds.IniObject.SetSectionValue("Languages", "TargetCulture", "en-US");
        ds.IniObject.Save(false);
        ds.Close();
        session.TEMaster = fx.Master;
        // The test returns the source the window opened, which is not ds.
        Assert.True((bool)MainTests.Call(f, "OpenDB", ds.DatabaseName, false));
        return (PostgreSQLDataSource)session.DataSource;
    }

    [Fact]
    public void CreateTakesTheOpenFileIntoTheNewProject()
    {
        // The .te3.ini next to the file gives OpenFile its languages and display settings.
        string file = fx.WriteSourceFile(fx.NewName("createfile"));
        IniObjectFile ini = new IniObjectFile(file + ".te3.ini", false);
        ini.SetSectionValue("Version", "VersionNo", "1.3.0");
        ini.SetSectionValue("Languages", "SourceCulture", "de-DE");
        ini.SetSectionValue("Languages", "TargetCulture", "en-US");
        foreach (string key in new[] { "ShowBlanks", "ShowLineFeed", "ShowTab", "ShowDirectional" })
            ini.SetSectionValue("Display", key, "False");
        ini.Save(false);
        string name = fx.NewName("created");
        // The server database carries the trans_ prefix, while DatabaseName, checked below, is the
        // bare name.
        fx.Databases.Add("trans_" + name);
        string message = null;
        MainTests.WithMainWindow((f, session) =>
        {
            session.TEMaster = fx.Master;
            Assert.True((bool)MainTests.Call(f, "OpenFile", file));
            // The bad name must bring a message and leave the dialog open. The good name then
            // creates the project.
            int steps = WithDialogs(() => MainTests.Call(f, "HandleClickDatabaseCreate", new object(), EventArgs.Empty),
                dlg => dlg.Name == "frmCreateDatabase" && Type(dlg, "1 bad name!") && Click(dlg, b => b.Name == "btnOK"),
                dlg => IsMessageBox(dlg) && (message = MessageText(dlg)) != null && Click(dlg, b => true),
                // the dialog stayed open: the user types a good name
                dlg => dlg.Name == "frmCreateDatabase" && Type(dlg, name) && Click(dlg, b => b.Name == "btnOK"),
                // closing the file may ask to lose its changes (the expanded cell writes its empty box back)
                dlg => IsMessageBox(dlg) && Click(dlg, b => b.Text == "Yes"));
            // At least 3, because the fourth step, the box about losing changes, may not come.
            Assert.True(steps >= 3);
            Assert.True(message.Contains("1 bad name!"), message);

            PostgreSQLDataSource ds = Assert.IsType<PostgreSQLDataSource>(session.DataSource);
            Assert.Equal(name, ds.DatabaseName);
            Assert.Equal("de-DE", ds.EffSrcCul.Name);
            Assert.Equal("en-US", ds.EffTgtCul.Name);
            // Row finds the row by its German text. "Street" comes from the file that was open.
            Assert.Equal("Street", MainTests.Row(ds, "Straße")[ds.EffTgtCul.ColNameText]);
            DataGridView grid = (DataGridView)f.Controls.Find("dgvTranslation", true)[0];
            // The grid shows every row of the new project.
            Assert.Equal(ds.GetTranslations().Rows.Count, grid.RowCount);
            Assert.True(grid.RowCount >= 3);
        });
    }

    [Fact]
    public void CreateWithNoFileOpenOpensTheEmptyProject()
    {
        string name = fx.NewName("empty");
        fx.Databases.Add("trans_" + name);
        MainTests.WithMainWindow((f, session) =>
        {
            session.TEMaster = fx.Master;
            // With no file open, the only dialog is the create dialog.
            Assert.Equal(1, WithDialogs(() => MainTests.Call(f, "HandleClickDatabaseCreate", new object(), EventArgs.Empty),
                dlg => dlg.Name == "frmCreateDatabase" && Type(dlg, name) && Click(dlg, b => b.Name == "btnOK")));
            PostgreSQLDataSource ds = Assert.IsType<PostgreSQLDataSource>(session.DataSource);
            Assert.Equal(name, ds.DatabaseName);
            Assert.Empty(ds.GetTranslations().Rows);
            // a file imported into it brings its texts and languages (the first two, as the languages dialog offers them)
            session.UserSettings.LastDirectory = fx.Dir;
            // Four steps: Import, the file dialog, Close, then the properties dialog confirmed
            // with OK.
            Assert.Equal(4, WithDialogs(() => MainTests.Call(f, "HandleClickFileImportExportFiles", new object(), EventArgs.Empty),
                dlg => dlg.Name == "frmImportExportFiles" && Click(dlg, b => b.Name == "btnImport"),
                dlg => ChooseFile(dlg, fx.WriteSourceFile(name)),
                dlg => dlg.Name == "frmImportExportFiles" && Click(dlg, b => b.Name == "btnClose"),
                dlg => dlg.Name == "frmProperties" && Click(dlg, b => b.Name == "btnOK")));
            Assert.Equal("de-DE", ds.EffSrcCul.Name);
            Assert.Equal("Street", MainTests.Row(ds, "Straße")[ds.EffTgtCul.ColNameText]);
        });
    }

    [Fact]
    public void ImportWithCompressionShowsItsAmbiguousRowInTheFilter()
    {
        string file = Path.Combine(fx.Dir, "tanks.csv");
        // The CSV is Windows-1252 and semicolon-separated. It holds two German/English rows of the
        // same wording that differ only in their numbers, with a number repeated in each.
        File.WriteAllText(file, "TEXT LIBRARY;;\r\nVersion;1;\r\n;;\r\nText-ID;German (Germany);English (United States)\r\n" +
            "1;Tank 1 bis 1 oder 2;Tank 1 to 1 or 2\r\n2;Tank 3 bis 4 oder 4;Tank 3 to 4 or 4\r\n", System.Text.Encoding.GetEncoding(1252));
        MainTests.WithMainWindow((f, session) =>
        {
            PostgreSQLDataSource ds = OpenProject(f, session, "ambiguous");
            session.UserSettings.LastDirectory = fx.Dir;
            // Compression is turned on before Import is clicked.
            Assert.Equal(3, WithDialogs(() => MainTests.Call(f, "HandleClickFileImportExportFiles", new object(), EventArgs.Empty),
                dlg => dlg.Name == "frmImportExportFiles" && Check(dlg, "chkCompress") && Click(dlg, b => b.Name == "btnImport"),
                dlg => ChooseFile(dlg, file),
                dlg => dlg.Name == "frmImportExportFiles" && Click(dlg, b => b.Name == "btnClose")));
            // Clicking the filter item runs the filter as the user's menu click would.
            MainTests.Field<ToolStripMenuItem>(f, "mnuViewTextFilter").DropDownItems["mnuViewFilterAmbiguousCompression"].PerformClick();
            DataGridView grid = (DataGridView)f.Controls.Find("dgvTranslation", true)[0];
            Assert.Equal(1, grid.RowCount);
            // The one row left shows a German text of the Tank pattern.
            Assert.StartsWith("Tank ", grid.Rows[0].Cells[PgFixture.De.ColNameText].Value.ToString());
        });
    }

    private static bool Check(Form dlg, string box)
    {
        ((CheckBox)dlg.Controls.Find(box, true)[0]).Checked = true;
        return true;
    }

    private static bool Type(Form dlg, string text)
    {
        dlg.Controls.Find("txtName", true)[0].Text = text;
        return true;
    }

    [Fact]
    public void DeleteClosesAndRemovesTheOpenProject()
    {
        MainTests.WithMainWindow((f, session) =>
        {
            PostgreSQLDataSource ds = OpenProject(f, session, "delete");
            fx.Databases.Add("del_trans_" + ds.DatabaseName);
            // Delete goes through the open-database dialog, and its confirmation is answered Yes.
            Assert.Equal(2, WithDialogs(() => MainTests.Call(f, "HandleClickDatabaseDelete", new object(), EventArgs.Empty),
                dlg => dlg.Name == "frmOpenDatabase" && Select(dlg, ds.DatabaseName) && Click(dlg, b => b.Name == "btnDelete"),
                dlg => IsMessageBox(dlg) && Click(dlg, b => b.Text == "Yes")));
            // The open project is closed, and the database no longer exists on the server.
            Assert.Null(session.DataSource);
            Assert.False(fx.Master.TranslationDatabaseExists(ds.DatabaseName));
        });
    }

    private static bool Select(Form dlg, string item)
    {
        ((ListBox)dlg.Controls.Find("lstDatabases", true)[0]).SelectedItem = item;
        return true;
    }

    [Fact]
    public void BackupRestoresTranslationsTerminologyAndMemory()
    {
        // The terminology gets "Welt" with the abbreviation "W.", the not-term "Erdball", and
        // "world" on the English side, all in one relation.
        string termname = fx.CreateDatabase("bterm", TelviniaDBType.Terminology);
        PostgresDBTerminology term = new PostgresDBTerminology(fx.Master, termname);
        term.PrepareTerminology(PgFixture.De);
        term.Open();
        term.GetTerminology(PgFixture.De, PgFixture.En);
        TermRelation entry = new TermRelation { TermRelationID = Guid.NewGuid(), TermsRelated = new List<MainTerm>() };
        term.AddSubTerm(term.AddTerm(TermType.Term, "Welt", PgFixture.De, "", PartOfSpeech.Noun, entry), TermType.Abbreviation, "W.");
        term.AddTerm(TermType.NotTerm, "Erdball", PgFixture.De, "", PartOfSpeech.Other, entry);
        term.AddTerm(TermType.Term, "world", PgFixture.En, "", PartOfSpeech.Noun, entry);
        // The translation memory starts with no entries.
        string tmname = fx.CreateDatabase("btm", TelviniaDBType.TranslationMemory);
        PostgresDBTranslationMemory tm = new PostgresDBTranslationMemory(fx.Master, tmname);
        tm.PrepareTranslationMemory(PgFixture.De);
        tm.Open();
        tm.GetTranslationMemory(PgFixture.De, PgFixture.En);
        string backup = Path.Combine(fx.Dir, "project.dtb");
        MainTests.WithMainWindow(true, (f, session) =>
        {
            PostgreSQLDataSource ds = OpenProject(f, session, "backup");
            // Tools > Terminology > Add of the database
            Assert.Equal(1, WithDialogs(() => TerminologyTests.Invoke(MainTests.Field<object>(f, "m_wndTerminology"), "HandleClickTerminologyAdd", new object(), EventArgs.Empty),
                dlg => dlg.Name == "frmSelectCreateTerminology" && (((RadioButton)dlg.Controls.Find("rbDatabase", true)[0]).Checked = true) && SetText(dlg, "txtDatabase", termname) && Click(dlg, b => b.Name == "btnOK")));
            // The memory is connected and the text edited. After ConvertTemporaryEntries the
            // memory holds the "Road" entry that the last assertion reads.
            ds.AddTranslationMemoryConnection(tm);
            session.TranslationMemory = tm;
            MainTests.Row(ds, "Straße")[PgFixture.En.ColNameText] = "Road";
            tm.ConvertTemporaryEntries(ds.Filename);
            // The backup dialog gets its file and Backup is clicked; the message that follows is
            // answered.
            Assert.Equal(2, WithDialogs(() => MainTests.Call(f, "HandleClickDatabaseBackup", new object(), EventArgs.Empty),
                dlg => dlg.Name == "frmDumpDatabase" && SetText(dlg, "txtFile", backup) && Click(dlg, b => b.Name == "btnBackup"),
                dlg => IsMessageBox(dlg) && Click(dlg, b => true)));

            // the project is emptied: a text changed, the terms deleted in the term editor, the memory entry removed
            MainTests.Row(ds, "Straße")[PgFixture.En.ColNameText] = "";
            Control window = MainTests.Field<Control>(f, "m_wndTerminology");
            DataGridView listed = (DataGridView)window.Controls.Find("dgvTerms", true)[0];
            ((WeifenLuo.WinFormsUI.Docking.DockContent)window).Activate(); // the user picks its tab
            listed.SelectAll();
            // With no steps, any confirmation the delete button shows is answered with its first
            // button.
            WithDialogs(((Button)window.Controls.Find("btnDeleteTerm", true)[0]).PerformClick);
            Assert.Equal(0, listed.RowCount);
            // A second connection lists the memory's entries, and each one is removed through tm.
            PostgresDBTranslationMemory entries = new PostgresDBTranslationMemory(fx.Master, tmname);
            entries.Open();
            foreach (DataRow r in entries.GetTranslationMemory(PgFixture.De, PgFixture.En).Rows)
                tm.RemoveEntry((Guid)r["id"]);

            // the file dialog starts where backups were last chosen (the backup's file button, skipped here, stores it)
            session.UserSettings.LastBackupDirectory = fx.Dir;
            // Restore: the file button, the file dialog, then the restore dialog's button.
            Assert.Equal(3, WithDialogs(() => MainTests.Call(f, "HandleClickDatabaseRestore", new object(), EventArgs.Empty),
                dlg => dlg.Name == "frmRestoreDatabase" && Click(dlg, b => b.Name == "btnFile"),
                dlg => ChooseFile(dlg, backup),
                dlg => dlg.Name == "frmRestoreDatabase" && Click(dlg, b => b.Name == "btnBackup")));
            Assert.Equal("Road", MainTests.Row(ds, "Straße")[PgFixture.En.ColNameText]);
            // The term list shows the German side, including the abbreviation, but not "world".
            Assert.Equal(new[] { "Erdball", "W.", "Welt" }, Enumerable.Range(0, listed.RowCount).Select(i => (string)listed[0, i].Value).OrderBy(t => t));
            // the restored entry lists its translation
            listed.CurrentCell = listed[0, Enumerable.Range(0, listed.RowCount).First(i => (string)listed[0, i].Value == "Welt")];
            ListBox translations = (ListBox)window.Controls.Find("lstTargetTerms", true)[0];
            Assert.Equal(new[] { "world" }, translations.Items.Cast<ListItem<ITerm>>().Select(t => t.Text));
        });
        // After the window has closed, new connections read what the restore left on the server.
        PostgresDBTerminology terms = new PostgresDBTerminology(fx.Master, termname);
        terms.Open();
        Dictionary<string, MainTerm> restored = terms.GetTerminology(PgFixture.De, PgFixture.En).Terms.Keys.ToDictionary(t => t.Text);
        Assert.Equal(new[] { "Erdball", "Welt", "world" }, restored.Keys.OrderBy(t => t));
        Assert.Equal(PartOfSpeech.Noun, restored["Welt"].PartOfSpeech);
        Assert.Equal(TermType.NotTerm, restored["Erdball"].Type);
        Assert.Equal(PartOfSpeech.Other, restored["Erdball"].PartOfSpeech);
        // The abbreviation is restored as Welt's sub-term.
        Assert.Equal("W.", restored["Welt"].SubTerms.Keys.Single().Text);
        PostgresDBTranslationMemory memory = new PostgresDBTranslationMemory(fx.Master, tmname);
        memory.Open();
        Assert.Equal("Road", memory.GetTranslationMemory(PgFixture.De, PgFixture.En).Rows.Cast<DataRow>().Single()[PgFixture.En.ColNameText]);
    }

    private static bool SetText(Form dlg, string box, string text)
    {
        dlg.Controls.Find(box, true)[0].Text = text;
        return true;
    }

    /// <summary>The file dialog: the file name typed, then Open.</summary>
    private static bool ChooseFile(Form dlg, string file)
    {
        // Other forms return false, so the step waits until the file dialog is on top.
        if (dlg.GetType().Name != "DialogForm")
            return false;
        // the file name box (the file type box beside it, a drop-down list, may still be empty while the dialog shows)
        AllControls(dlg).OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = file;
        return Click(dlg, b => b.Text == "Open");
    }

    [Fact]
    public void ExportWritesTheProjectsCurrentTranslations()
    {
        string folder = Path.Combine(fx.Dir, "export");
        Directory.CreateDirectory(folder);
        MainTests.WithMainWindow((f, session) =>
        {
            PostgreSQLDataSource ds = OpenProject(f, session, "export");
            MainTests.Row(ds, "Straße")[PgFixture.En.ColNameText] = "Road";
            session.UserSettings.LastDirectory = folder;
            // Four steps: Export, an OK dialog, the message after writing, and Close.
            Assert.Equal(4, WithDialogs(() => MainTests.Call(f, "HandleClickFileImportExportFiles", new object(), EventArgs.Empty),
                // the first imported file selected, then Export (its button is behind the licence: its handler)
                dlg => dlg.Name == "frmImportExportFiles" && Export(dlg),
                dlg => dlg.GetType().Name == "DialogForm" && Click(dlg, b => b.Text == "OK"),
                dlg => IsMessageBox(dlg) && Click(dlg, b => true),
                dlg => dlg.Name == "frmImportExportFiles" && Click(dlg, b => b.Name == "btnClose")));
        });
        // The export folder holds exactly one file, read as Windows-1252.
        string text = File.ReadAllText(Directory.GetFiles(folder).Single(), System.Text.Encoding.GetEncoding(1252));
        Assert.Contains("Straße;Road", text);
        Assert.Contains("Hallo Welt;Hello world", text);
    }

    private static bool Export(Form dlg)
    {
        ((ListView)dlg.Controls.Find("lvFiles", true)[0]).Items[0].Selected = true;
        // After the first file is selected, HandleExportClick is posted by reflection with the
        // dialog as sender. The step returns at once, so the timer can answer the dialogs that
        // export opens.
        dlg.BeginInvoke((Action)(() => typeof(frmImportExportFiles).GetMethod("HandleExportClick", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
            .Invoke(dlg, new object[] { dlg, EventArgs.Empty })));
        return true;
    }
}
