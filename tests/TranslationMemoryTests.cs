// Tests of the translation memory in the main window: the context window's matches after a .dtx with
// its TMX opens, the translation memory window shown and searched with no column chosen, its search keeping to the
// chosen column and saying when nothing is found, no memory created or added on a file project, a translation memory
// created from the translation memory window and added to a project database, its window listing the entries
// authorized and those a Database > Restore brings back, a match taken over into the current row's target by a
// double-click's message, and the completion list the memory's texts fill in the grid's editor.
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Timer = System.Windows.Forms.Timer;
using Telvinia.Globalization;
using Telvinia.TE.Components;
using Telvinia.TE.DataSource;
using Telvinia.TE.XML;
using TranslationEditor3;
using TranslationEditor3.Windows;
using Xunit;

public class TranslationMemoryTests : IDisposable
{
    private static readonly Cul De = CulFac.FromIETF("de-DE", false);
    private static readonly Cul En = CulFac.FromIETF("en-US", false);
    private readonly string dir = Path.Combine(Path.GetTempPath(), "te3-tm-" + Guid.NewGuid().ToString("N"));

    public TranslationMemoryTests()
    {
        Directory.CreateDirectory(dir);
    }

    public void Dispose()
    {
        try { Directory.Delete(dir, true); } catch (IOException) { }
    }

    /// <summary>A .dtx (German, English) with an untranslated row and an embedded TMX that knows it (and the TBX given).</summary>
    private string WriteDtxWithTmx(string tbx = null)
    {
        TelviniaXMLDocument doc = new TelviniaXMLDocument();
        doc.Cultures = new System.Collections.Generic.List<Cul> { De, En };
        doc.SourceCulture = De;
        doc.CreateTranslation()[De].Text = "Pumpe stoppen";
        doc.CreateTranslation()[De].Text = "Ventil";
        TMXDocument tmx = new TMXDocument();
        tmx.SourceLang = De;
        TMXTUEntry tu = tmx.CreateTranslationUnit();
        tu.ContentType = TEContentType.ParseContentType("Text");
        tu.CreateTranslationUnit(De).Text = "Pumpe stoppen";
        tu.CreateTranslationUnit(En).Text = "Stop pump";
        doc.ImportTranslationMemory(tmx, true);
        if (tbx != null)
        {
            System.Xml.XmlDocument terms = new System.Xml.XmlDocument();
            terms.LoadXml(tbx);
            doc.ImportTerminology(terms.DocumentElement, true);
        }
        SetLanguages(new IniObjectXML(doc.TranslationRoot.AppendChild(doc.Document.CreateElement("iniobject"))));
        string file = Path.Combine(dir, "pump.dtx");
        using (FileStream fs = File.Create(file))
            doc.Save(fs);
        return file;
    }

    /// <summary>Project settings of the current version with German to English, so no dialog asks for them.</summary>
    private static void SetLanguages(Telvinia.Data.IniObject ini)
    {
        ini.SetSectionValue("Version", "VersionNo", "1.3.0");
        ini.SetSectionValue("Languages", "SourceCulture", "de-DE");
        ini.SetSectionValue("Languages", "TargetCulture", "en-US");
        ini.SetSectionValue("Languages", "EnableSpellCheck", "False");
        foreach (string key in new[] { "ShowBlanks", "ShowLineFeed", "ShowTab", "ShowDirectional" })
            ini.SetSectionValue("Display", key, "False");
        ini.Save(false);
    }

    /// <summary>The rows the translation memory context window shows, once its timer and worker have run.</summary>
    private static DataGridView ContextGrid(frmMain f)
    {
        DataGridView grid = (DataGridView)MainTests.Field<WindowTranslationMemoryContext>(f, "m_wndTranslationMemoryContext").Controls[0];
        DateTime end = DateTime.Now.AddSeconds(5);
        while (grid.RowCount == 0 && DateTime.Now < end)
        {
            Application.DoEvents();
            System.Threading.Thread.Sleep(20);
        }
        return grid;
    }

    [Fact]
    public void ContextWindowShowsTheRowsMatchAfterADtxOpens()
    {
        string file = WriteDtxWithTmx();
        MainTests.WithMainWindow((f, session) =>
        {
            Assert.True((bool)MainTests.Call(f, "OpenFile", file));
            DataGridView grid = ContextGrid(f);
            Assert.True(grid.RowCount > 0, "the context window shows no match");
            Assert.Equal("Stop pump", grid["txt|en-US", 0].Value);
        });
    }

    [Fact]
    public void TranslationMemoryWindowOfAProjectWithAMemoryIsShownAndSearched()
    {
        InMemorySearch((f, window, search) =>
        {
            Assert.Equal(WeifenLuo.WinFormsUI.Docking.DockState.Document, window.DockState);
            Assert.Equal(LanguageTexts.DefaultTexts.GetText("frmMain.mnuEditSearchTM"), MainTests.Field<ToolStripMenuItem>(f, "mnuEditSearchReplace").Text);
            // no column chosen: the box offers the memory's texts at once
            search.cbFind.Text = "Stop pump";
            search.FindBtn.PerformClick();
            Assert.Equal("Stop pump", ((DataGridView)window.Controls[0]).CurrentCell.Value);
        });
    }

    /// <summary>The .dtx with its memory opened in the shown window; the user chooses the memory's tab beside the
    /// translations, then Edit > Search: hands the window and the dialog's search.</summary>
    private void InMemorySearch(Action<frmMain, WindowTranslationMemory, Telvinia.TE.Components.Search.ISearchWin> body)
    {
        string file = WriteDtxWithTmx();
        MainTests.WithMainWindow(true, (f, session) =>
        {
            Assert.True((bool)MainTests.Call(f, "OpenFile", file));
            WindowTranslationMemory window = MainTests.Field<WindowTranslationMemory>(f, "m_wndTranslationMemory");
            window.Pane.ActiveContent = window;
            MainTests.Pump();
            MainTests.Field<ToolStripMenuItem>(f, "mnuEditSearchReplace").PerformClick();
            Form dlg = MainTests.Field<Form>(f, "m_dlgSearch");
            body(f, window, (Telvinia.TE.Components.Search.ISearchWin)dlg.Controls.Find("ucSearch", true)[0]);
            // the dialog goes with its window, as File > Exit closes it, so no later test finds it
            MainTests.Call(f, "CloseFile", true);
            dlg.Dispose();
        });
    }

    [Fact]
    public void TranslationMemorySearchKeepsToTheChosenColumnAndSaysWhenNothingIsFound()
    {
        InMemorySearch((f, window, search) =>
        {
            DataGridView grid = (DataGridView)window.Controls[0];
            // the English column chosen: "pump" is found in "Stop pump", not in the German "Pumpe stoppen"
            search.cboColumns.SelectedItem = grid.Columns[En.ColNameText];
            search.cbFind.Text = "pump";
            search.FindBtn.PerformClick();
            Assert.Equal(En.ColNameText, grid.CurrentCell.OwningColumn.Name);
            search.cbFind.Text = "valve";
            Assert.Equal(LanguageTexts.DefaultTexts.GetText("info.NoMoreResults"), MainTests.MessageShown(search.FindBtn.PerformClick));
        });
    }

    [Fact]
    public void TranslationMemorySearchFindsAfterTheMemoryWindowReloaded()
    {
        InMemorySearch((f, window, search) =>
        {
            // the dialog closed; Tools > Translation Memory > Authorize reloads the window's entries; Edit > Search again
            search.CloseBtn.PerformClick();
            window.HandleClickTranslationMemoryConvertTemporary(window, EventArgs.Empty);
            MainTests.Field<ToolStripMenuItem>(f, "mnuEditSearchReplace").PerformClick();
            DataGridView grid = (DataGridView)window.Controls[0];
            search.cboColumns.SelectedItem = grid.Columns[De.ColNameText];
            search.cbFind.Text = "Pumpe";
            search.FindBtn.PerformClick();
            Assert.Equal("Pumpe stoppen", grid.CurrentCell.Value);
        });
    }

    [Fact]
    public void TranslationsTabAfterATermWasChosenShowsTheRowsMatches()
    {
        string file = WriteDtxWithTmx(), tbx = Path.Combine(dir, "pump.tbx");
        File.WriteAllText(tbx, TerminologyTests.Tbx().Replace("Motor", "Pumpe").Replace("motor", "pump"));
        MainTests.WithMainWindow(true, (f, session) => TerminologyTests.OnThisThread(() =>
        {
            Assert.True((bool)MainTests.Call(f, "OpenFile", file));
            TerminologyTests.AddTbx(f, tbx);
            var terminology = MainTests.Field<WeifenLuo.WinFormsUI.Docking.DockContent>(f, "m_wndTerminology");
            terminology.Activate(); // the user picks its tab, then the term
            MainTests.Pump();
            DataGridView terms = (DataGridView)terminology.Controls.Find("dgvTerms", true)[0];
            terms.CurrentCell = terms[0, 0];
            Assert.Equal("Pumpe stoppen", ContextGrid(f)["txt|de-DE", 0].Value); // the row with the term
            MainTests.Field<WeifenLuo.WinFormsUI.Docking.DockContent>(f, "m_wndTranslation").Activate();
            MainTests.Pump();
            Assert.Equal("Stop pump", ContextGrid(f)["txt|en-US", 0].Value);
        }));
    }

    [Fact]
    public void OneClickOnTheTerminologyTabOfTheDefaultLayoutShowsTheTermsMatches()
    {
        string file = WriteDtxWithTmx(TerminologyTests.Tbx().Replace("Motor", "Pumpe").Replace("motor", "pump"));
        MainTests.WithMainWindow(true, (f, session) => TerminologyTests.OnThisThread(() =>
        {
            Assert.True((bool)MainTests.Call(f, "OpenFile", file)); // no saved layout: the default one
            Assert.Equal("Stop pump", ContextGrid(f)["txt|en-US", 0].Value);
            var terminology = MainTests.Field<WeifenLuo.WinFormsUI.Docking.DockContent>(f, "m_wndTerminology");
            for (int open = 0; open < 2; open++) // and again after the Translations tab, File > Close and a second open in this run
            {
                terminology.Pane.ActiveContent = terminology; // one click on its tab, its term chosen
                MainTests.Pump();
                DataGridView grid = ContextGrid(f);
                Assert.Equal(new object[] { "Pumpe stoppen", "" }, new[] { grid["txt|de-DE", 0].Value, grid["txt|en-US", 0].Value });
                terminology.Pane.ActiveContent = MainTests.Field<WeifenLuo.WinFormsUI.Docking.DockContent>(f, "m_wndTranslation");
                Assert.True((bool)MainTests.Call(f, "CloseFile", true));
                Assert.True((bool)MainTests.Call(f, "OpenFile", file));
            }
        }));
    }

    [Fact]
    public void TranslationMemoryCreateAndAddAreNotOfferedOnAFileProject()
    {
        string file = Path.Combine(dir, "texts.csv");
        File.WriteAllText(file, "\"//$_Export WinCC flexible 2005\"\r\n\"//Maximum text length: 40 characters\"\r\n\"$_Typ Text\"\r\n\"$_Languages\"\r\n\"1031(1031) Deutsch\";\"1033(1033) English\"\r\n\"Hallo\";\"Hello\"\r\n\"Welt\";\"World\"\r\n");
        SetLanguages(new Telvinia.Data.IniObjectFile(file + ".te3.ini", false));
        MainTests.WithMainWindow((f, session) =>
        {
            Assert.True((bool)MainTests.Call(f, "OpenFile", file));
            // Tools > Translation Memory: a memory the project can't keep is neither created nor added there
            WindowTranslationMemory window = MainTests.Field<WindowTranslationMemory>(f, "m_wndTranslationMemory");
            foreach (string item in new[] { "mnuTranslationMemoryCreate", "mnuTranslationMemoryAdd" })
                Assert.False(((ToolStripMenuItem)typeof(WindowTranslationMemory).GetField(item, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(window)).Enabled, item);
        });
    }

    [Fact]
    public void DoubleClickedMatchGoesIntoTheRowsTarget()
    {
        string file = WriteDtxWithTmx();
        MainTests.WithMainWindow((f, session) =>
        {
            Assert.True((bool)MainTests.Call(f, "OpenFile", file));
            DataGridView grid = ContextGrid(f);
            Assert.True(grid.RowCount > 0, "the context window shows no match");
            // the user double-clicks the match's target text, which the grid takes as the start of an edit
            grid.CurrentCell = grid["txt|en-US", 0];
            Assert.True(grid.BeginEdit(false));
            Cursor.Position = grid.PointToScreen(grid.GetCellDisplayRectangle(grid.Columns["txt|en-US"].Index, 0, false).Location + new System.Drawing.Size(3, 3));
            typeof(WindowTranslationMemoryContext).GetMethod("HandleDoubleClick", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Invoke(MainTests.Field<WindowTranslationMemoryContext>(f, "m_wndTranslationMemoryContext"), new object[] { grid, EventArgs.Empty });
            Assert.True(grid.EndEdit());
            DataRow row = MainTests.Row(session.DataSource, "Pumpe stoppen");
            Assert.Equal("Stop pump", row[En.ColNameText]);
            Assert.True(session.DataSource.History.CanUndo);
        });
    }

    /// <summary>Opens the target of the row in the grid with F2 and types the text, the keys going to the grid as
    /// under Mono; whether the completion list shows. Return takes the candidate and ends the edit.</summary>
    private static bool CompletionShows(frmMain f, DataSourceBase ds, string row, string typed)
    {
        DataGridView grid = (DataGridView)f.Controls.Find("dgvTranslation", true)[0];
        grid.Focus();
        MainTests.GoTo(grid, ds, row);
        MainTests.Pump();
        MainTests.Keys_(grid, Keys.F2);
        MainTests.Type(grid, typed);
        WindowTranslation window = MainTests.Field<WindowTranslation>(f, "m_wndTranslation");
        bool shown = !((Telvinia.AutoCompletion.IControlWrapper)typeof(WindowTranslation).GetField("_complWrapper",
            System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(window)).State.isHidden;
        MainTests.Keys_(grid, Keys.Return, Keys.Return);
        return shown;
    }

    [Fact]
    public void CompletionListShowsOnEveryEdit()
    {
        string file = WriteDtxWithTmx();
        MainTests.WithMainWindow(true, (f, session) =>
        {
            Assert.True((bool)MainTests.Call(f, "OpenFile", file));
            Assert.True(CompletionShows(f, session.DataSource, "Ventil", "St"), "no list on the first edit");
            Assert.True(CompletionShows(f, session.DataSource, "Pumpe stoppen", "St"), "no list on the second edit");
        });
    }

    /// <summary>Opens a new project database in the main window; the user creates a translation memory for it from
    /// the translation memory window, naming its database; the memory's database name.</summary>
    private static string OpenProjectAndCreateMemory(PgFixture fx, frmMain f, SessionData session, string what)
    {
        PostgreSQLDataSource project = fx.CreateProject(what);
        SetLanguages(project.IniObject);
        project.Close();
        string tmname = fx.NewName(what);
        fx.Databases.Add("tm_" + tmname);
        session.TEMaster = fx.Master;
        Assert.True((bool)MainTests.Call(f, "OpenDB", project.DatabaseName, false));
        WindowTranslationMemory window = MainTests.Field<WindowTranslationMemory>(f, "m_wndTranslationMemory");
        using (MainTests.Answer("frmCreateDatabase", dlg =>
        {
            dlg.Controls.Find("txtName", true)[0].Text = tmname;
            ((Button)dlg.Controls.Find("btnOK", true)[0]).PerformClick();
        }))
            window.HandleClickTranslationMemoryCreate(window, EventArgs.Empty);
        return tmname;
    }

    [Fact]
    public void TranslationMemoryCreatedAndAddedToAProjectDatabaseGivesAMatch()
    {
        using (PgFixture fx = new PgFixture())
        {
            MainTests.WithMainWindow((f, session) =>
            {
                string tmname = OpenProjectAndCreateMemory(fx, f, session, "tmwin");
                Assert.Equal(tmname + "@" + fx.Master.ServerPort, session.TranslationMemory.Name);

                // a translated row is learnt; a similar text gets it as its match
                PgFixture.Row(session.DataSource, "Hallo Welt")[En.ColNameText] = "Hello World!";
                SimilarTranslation match = session.TranslationMemory.GetSimilarTranslations(null, "Hallo Welten", TEContentType.ParseContentType("Text"), De, En, session.DataSource.Filename).First();
                Assert.Equal("Hello World!", match.TargetText);
                Assert.Equal(session.TranslationMemory.Name, session.DataSource.GetConnectedTranslationMemory().Name);

                WindowTranslationMemory window = MainTests.Field<WindowTranslationMemory>(f, "m_wndTranslationMemory");
                window.HandleClickTranslationMemoryRemove(window, EventArgs.Empty);
                Assert.Null(session.TranslationMemory);
                Assert.Null(session.DataSource.GetConnectedTranslationMemory());
            });
        }
    }

    [Fact]
    public void TranslationMemoryWindowListsTheEntriesAuthorized()
    {
        using (PgFixture fx = new PgFixture())
        {
            MainTests.WithMainWindow((f, session) =>
            {
                OpenProjectAndCreateMemory(fx, f, session, "tmauth");
                // the memory learns an edit as a temporary entry; Tools > Translation Memory > Authorize Temporary Entries
                PgFixture.Row(session.DataSource, "Hallo Welt")[En.ColNameText] = "Hello World!";
                WindowTranslationMemory window = MainTests.Field<WindowTranslationMemory>(f, "m_wndTranslationMemory");
                ((ToolStripMenuItem)typeof(WindowTranslationMemory).GetField("mnuTranslationMemoryConvertTemporary", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(window)).PerformClick();
                DataGridView grid = (DataGridView)window.Controls[0];
                Assert.Equal(1, grid.RowCount);
                Assert.Equal("Hello World!", grid[En.ColNameText, 0].Value);
            });
        }
    }

    [Fact]
    public void TranslationMemoryWindowListsTheEntriesRestored()
    {
        using (PgFixture fx = new PgFixture())
        {
            MainTests.WithMainWindow((f, session) =>
            {
                OpenProjectAndCreateMemory(fx, f, session, "tmrestore");
                WindowTranslationMemory window = MainTests.Field<WindowTranslationMemory>(f, "m_wndTranslationMemory");
                ToolStripMenuItem authorize = (ToolStripMenuItem)typeof(WindowTranslationMemory).GetField("mnuTranslationMemoryConvertTemporary", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(window);
                // a text authorized and backed up, then changed and authorized again
                PgFixture.Row(session.DataSource, "Hallo Welt")[En.ColNameText] = "Hello World!";
                authorize.PerformClick();
                string backup = Path.Combine(dir, "project.dtb");
                MainTests.Call(f, "BackupDatabase", backup, false, false, true);
                PgFixture.Row(session.DataSource, "Hallo Welt")[En.ColNameText] = "Hi World";
                authorize.PerformClick();
                // Database > Restore of the memory
                using (MainTests.Answer("frmRestoreDatabase", dlg =>
                {
                    dlg.Controls.Find("txtFile", true)[0].Text = backup;
                    ((CheckBox)dlg.Controls.Find("chkTranslationMemory", true)[0]).Checked = true;
                    ((Button)dlg.Controls.Find("btnBackup", true)[0]).PerformClick();
                }))
                    MainTests.Call(f, "HandleClickDatabaseRestore", new object(), EventArgs.Empty);
                Assert.Equal("Hello World!", ((DataGridView)window.Controls[0])[En.ColNameText, 0].Value);
            });
        }
    }

    [Fact]
    public void CompletionFollowsATranslationMemoryAddedAfterOpening()
    {
        using (PgFixture fx = new PgFixture())
        {
            MainTests.WithMainWindow(true, (f, session) =>
            {
                OpenProjectAndCreateMemory(fx, f, session, "tmcompl");
                // the new memory learns an edited text, which the list offers in the next edit
                Assert.False(CompletionShows(f, session.DataSource, "Hallo Welt", "Hi, "));
                Assert.True(CompletionShows(f, session.DataSource, "Straße", "Hi"), "no list from the added memory");
            });
        }
    }
}
