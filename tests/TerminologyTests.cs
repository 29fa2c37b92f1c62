// Tests of the terminology jobs of the main window: a .dtx with an embedded TBX opened through the program's
// path, the terminology window shown, the Expand Cell shown beside its term editor, a TBX added to an open project
// (the current row kept, a term added written to its file at close, its part of speech kept), terminologies removed
// (the next or none shown), a database terminology made through the dialog, a project database's TBX removed and
// added twice, fill terminology (file and database) with the translations, and the terminology sheet exported and
// imported back.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Telvinia.Globalization;
using Telvinia.TE.DataSource;
using Telvinia.TE.XML;
using TranslationEditor3;
using Xunit;

public class TerminologyTests : IDisposable
{
    private readonly string dir = Path.Combine(Path.GetTempPath(), "te3-term-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Shared by every test here; the rows, terms and settings below are written in these two
    /// cultures.
    /// </summary>
    private static readonly Cul De = CulFac.FromIETF("de-DE", false), En = CulFac.FromIETF("en-US", false);

    public TerminologyTests()
    {
        Directory.CreateDirectory(dir);
    }

    public void Dispose()
    {
        try { Directory.Delete(dir, true); } catch (IOException) { }
    }

    /// <summary>A .dtx of two rows (German, English) holding a TBX with the term Motor / motor (motor without the
    /// optional part-of-speech note).</summary>
    internal string WriteDtx()
    {
        var doc = new TelviniaXMLDocument();
        doc.Cultures = new List<Cul> { De, En };
        doc.SourceCulture = De;
        foreach (var pair in new[] { new[] { "Motor ein", "motor on" }, new[] { "Pumpe", "pump" } })
        {
            // Each pair becomes one row, with German as the source and English as the target.
            TelviniaXMLEntry e = doc.CreateTranslation();
            e[De].Text = pair[0];
            e[En].Text = pair[1];
        }
        var tbx = new System.Xml.XmlDocument();
        tbx.LoadXml(Tbx());
        // The TBX's root element is imported into the .dtx, so the terminology travels inside the
        // project file.
        doc.ImportTerminology(tbx.DocumentElement, true);
        // the project's settings, so the languages are not asked
        var ini = new IniObjectXML(doc.TranslationRoot.AppendChild(doc.Document.CreateElement("iniobject")));
        // The settings are stored in the document itself, as an iniobject element under the
        // translation root.
        ini.SetSectionValue("Version", "VersionNo", "1.3.0");
        ini.SetSectionValue("Languages", "SourceCulture", "de-DE");
        ini.SetSectionValue("Languages", "TargetCulture", "en-US");
        ini.SetSectionValue("Languages", "EnableSpellCheck", "False");
        foreach (string key in new[] { "ShowBlanks", "ShowLineFeed", "ShowTab", "ShowDirectional" })
            ini.SetSectionValue("Display", key, "False");
        // Saved into the XML before the document is written to disk, so the file carries them.
        ini.Save(false);
        string file = Path.Combine(dir, "terms.dtx");
        doc.Save(file);
        return file;
    }

    internal static string Tbx()
    {
        // A new GUID goes into each id on every call, so two TBX texts never share ids. Other
        // tests patch this text with Replace: the end "</tig></langSet></termEntry>" occurs only
        // after the English set, and "Motor"/"motor" are the only term texts.
        return "<martif type=\"TBX\" xml:lang=\"de-DE\"><text><body><termEntry id=\"" + Guid.NewGuid() + "\">" +
            "<langSet xml:lang=\"de-DE\"><tig><term id=\"" + Guid.NewGuid() + "\">Motor</term><termNote type=\"termType\">Term</termNote><termNote type=\"partOfSpeech\">Unspecified</termNote></tig></langSet>" +
            "<langSet xml:lang=\"en-US\"><tig><term id=\"" + Guid.NewGuid() + "\">motor</term><termNote type=\"termType\">Term</termNote></tig></langSet>" +
            "</termEntry></body></text></martif>";
    }

    private static T Member<T>(object o, string name)
    {
        // Reads a non-public instance field by reflection. A wrong name makes GetField return
        // null, and the GetValue call on it then throws NullReferenceException.
        return (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
    }

    /// <summary>Mono's WinForms context hands worker completions to the process's first UI thread, long gone
    /// in a test run: this one hands them to the test's own thread.</summary>
    private sealed class ThisThreadContext : SynchronizationContext
    {
        /// <summary>
        /// The control is created on the thread that builds the context, so its handle belongs to
        /// the test thread.
        /// </summary>
        private readonly Control control = new Control();
        public ThisThreadContext() { control.CreateControl(); }
        /// <summary>
        /// Post queues the callback with BeginInvoke onto the message loop of the test thread that
        /// owns the control.
        /// </summary>
        public override void Post(SendOrPostCallback d, object state) { control.BeginInvoke(d, state); }
    }

    /// <summary>Calls a menu handler of a dock window, as its menu item does.</summary>
    internal static void Click(object window, string handler)
    {
        // Called with a new sender object and empty event arguments, as an event would be.
        OnThisThread(() => Invoke(window, handler, new object(), EventArgs.Empty));
    }

    /// <summary>Runs the action with the workers it starts handing their completions to this thread.</summary>
    internal static void OnThisThread(Action action)
    {
        // The current context is kept so it can be restored afterwards.
        SynchronizationContext ui = SynchronizationContext.Current;
        // Switched off before ThisThreadContext creates its control; otherwise creating that
        // control could install a WindowsFormsSynchronizationContext.
        WindowsFormsSynchronizationContext.AutoInstall = false;
        SynchronizationContext.SetSynchronizationContext(new ThisThreadContext());
        try
        {
            action();
        }
        finally
        {
            // Restored in finally, so a failing action still gives back the old context and the
            // auto-install setting.
            SynchronizationContext.SetSynchronizationContext(ui);
            WindowsFormsSynchronizationContext.AutoInstall = true;
        }
    }

    internal static object Invoke(object window, string method, params object[] args)
    {
        // Finds only non-public instance methods, by name alone.
        return window.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(window, args);
    }

    /// <summary>The texts the terminology context window lists for the current row.</summary>
    private static string[] ContextTerms(frmMain f)
    {
        // Follows the context window's term viewer to the dictionary of terms it has drawn, keyed
        // by term.
        object viewer = Member<object>(MainTests.Field<object>(f, "m_wndTerminologyContext"), "m_termviewer");
        // The texts are sorted with the culture-aware default comparer, which puts "motor" before
        // "Motor".
        return Member<Dictionary<ITerm, System.Drawing.Rectangle>>(viewer, "m_positions").Keys.Select(t => t.Text).OrderBy(t => t).ToArray();
    }

    [Fact]
    public void DtxWithTbxOpensAndTheContextWindowListsTheRowsTerms()
    {
        string file = WriteDtx();
        MainTests.WithMainWindow((f, session) =>
        {
            Assert.True((bool)MainTests.Call(f, "OpenFile", file));
            // The TBX embedded in the .dtx counts as the project's single terminology.
            Assert.Equal(1, session.Terminologies.Count);
            DataGridView grid = (DataGridView)f.Controls.Find("dgvTranslation", true)[0];
            // Row 0 is "Motor ein", whose source holds the term "Motor", so both the German and
            // the English term are listed.
            grid.CurrentCell = grid[session.DataSource.EffTgtCul.ColNameText, 0];
            Assert.Equal(new[] { "motor", "Motor" }, ContextTerms(f));
        });
    }

    [Fact]
    public void ContextWindowShownAgainListsTheTermsOfTheRowChosenMeanwhile()
    {
        string file = WriteDtx();
        // Uses the overload that takes true, with the main window shown, as the view menu toggling
        // needs.
        MainTests.WithMainWindow(true, (f, session) =>
        {
            Assert.True((bool)MainTests.Call(f, "OpenFile", file));
            DataGridView grid = (DataGridView)f.Controls.Find("dgvTranslation", true)[0];
            grid.CurrentCell = grid[session.DataSource.EffTgtCul.ColNameText, 1];
            MainTests.Pump();
            ToolStripMenuItem view = MainTests.Field<ToolStripMenuItem>(f, "mnuViewTerminologyContextWindow");
            view.PerformClick();                                      // hidden
            grid.CurrentCell = grid[session.DataSource.EffTgtCul.ColNameText, 0];
            view.PerformClick();                                      // shown again
            MainTests.Pump();
            // Row 0 was chosen while the window was hidden, and its terms are listed after it
            // shows again.
            Assert.Equal(new[] { "motor", "Motor" }, ContextTerms(f));
        });
    }

    [Fact]
    public void TerminologyWindowIsShownBesideTheTranslationsOfAProjectWithATerminology()
    {
        string file = WriteDtx();
        MainTests.WithMainWindow((f, session) =>
        {
            Assert.True((bool)MainTests.Call(f, "OpenFile", file));
            var terminology = MainTests.Field<WeifenLuo.WinFormsUI.Docking.DockContent>(f, "m_wndTerminology");
            // The terminology window is docked as a document, yet the translation window stays the
            // active content of that pane.
            Assert.Equal(WeifenLuo.WinFormsUI.Docking.DockState.Document, terminology.DockState);
            Assert.Same(MainTests.Field<object>(f, "m_wndTranslation"), terminology.Pane.ActiveContent);
            // the term editor holds the project's terminology
            Assert.Equal(2, Member<TermEditor>(terminology, "m_TermEditor").DataSource.Terms.Count);
        });
    }

    [Fact]
    public void ExpandCellShownOnAProjectWithATerminologyTakesTheRow()
    {
        string file = WriteDtx();
        MainTests.WithMainWindow(true, (f, session) =>
        {
            Assert.True((bool)MainTests.Call(f, "OpenFile", file)); // the term editor chooses its first term
            DataGridView grid = (DataGridView)f.Controls.Find("dgvTranslation", true)[0];
            MainTests.Pump();
            // Control+E is the key for View > Expand Cell.
            MainTests.Keys_(grid, Keys.Control | Keys.E); // View > Expand Cell by its keys
            // The Expand Cell shows row 0's target, not the term chosen by the term editor.
            Assert.Equal("motor on", MainTests.ExpandCell(f).TargetBox.GetData());
        });
    }

    [Fact]
    public void TermAddedInTheEditorIsListedForItsRow()
    {
        string file = WriteDtx();
        MainTests.WithMainWindow((f, session) =>
        {
            Assert.True((bool)MainTests.Call(f, "OpenFile", file));
            TermEditor editor = Member<TermEditor>(MainTests.Field<object>(f, "m_wndTerminology"), "m_TermEditor");
            // The handlers are invoked directly by reflection instead of clicking.
            Invoke(editor, "HandleClick_btnNewTerm", new object(), EventArgs.Empty);
            // the term details show inside the editor, where a user can type
            Control details = editor.Controls.Find("grpTermDetail", true)[0];
            // The message shows both rectangles when the details fall outside the editor.
            Assert.True(editor.ClientRectangle.Contains(details.Bounds), details.Bounds + " outside " + editor.ClientRectangle);
            details.Controls.Find("txtTerm", true)[0].Text = "Pumpe";
            // Saves the new term "Pumpe".
            Invoke(editor, "HandleClick_btnEdit", new object(), EventArgs.Empty);
            DataGridView grid = (DataGridView)f.Controls.Find("dgvTranslation", true)[0];
            // Row 1 is "Pumpe". The new term has no translation, so it is the only text listed.
            grid.CurrentCell = grid[session.DataSource.EffTgtCul.ColNameText, 1];
            Assert.Equal(new[] { "Pumpe" }, ContextTerms(f));
        });
    }

    /// <summary>A WinCC flexible CSV of three rows (German, English) with its settings, and a TBX beside it.</summary>
    private string WriteCsv(out string tbx)
    {
        // Fixed names, so a second call in the same test overwrites both files.
        string file = Path.Combine(dir, "texts.csv");
        tbx = Path.Combine(dir, "terms.tbx");
        File.WriteAllText(tbx, Tbx());
        // Rows: "Motor ein" matches the TBX term, and "Pumpe" and "Pumpe stoppen" do not.
        File.WriteAllText(file, "\"//$_Export WinCC flexible 2005\"\r\n\"//Maximum text length: 40 characters\"\r\n\"$_Typ Text\"\r\n\"$_Languages\"\r\n\"1031(1031) Deutsch\";\"1033(1033) English\"\r\n\"Motor ein\";\"motor on\"\r\n\"Pumpe\";\"pump\"\r\n\"Pumpe stoppen\";\"stop pump\"\r\n");
        // Writes the project's settings beside the CSV with version 1.3.0.
        MainTests.WriteSettings(file, "1.3.0");
        return file;
    }

    /// <summary>Tools > Terminology > Add (its handler: the demo has no such menu): the user names the TBX file.</summary>
    internal static void AddTbx(frmMain f, string tbx)
    {
        // The answering helper is disposed after the handler returns. Meanwhile it puts the TBX
        // path into the dialog and confirms it.
        using (MainTests.Answer("frmSelectCreateTerminology", dlg =>
        {
            dlg.Controls.Find("txtFile", true)[0].Text = tbx;
            ((Button)dlg.Controls.Find("btnOK", true)[0]).PerformClick();
        }))
            Invoke(MainTests.Field<object>(f, "m_wndTerminology"), "HandleClickTerminologyAdd", new object(), EventArgs.Empty);
    }

    [Fact]
    public void TbxAddedToAnOpenProjectMarksItsTermForTheRowAndShowsItsWindow()
    {
        // tbx is filled by the out parameter of the call that gives file.
        string tbx, file = WriteCsv(out tbx);
        MainTests.WithMainWindow((f, session) =>
        {
            Assert.True((bool)MainTests.Call(f, "OpenFile", file));
            DataGridView grid = (DataGridView)f.Controls.Find("dgvTranslation", true)[0];
            grid.CurrentCell = grid[session.DataSource.EffTgtCul.ColNameText, 0];
            AddTbx(f, tbx);
            // After the TBX is added, row 0 lists both terms without being chosen again.
            Assert.Equal(new[] { "motor", "Motor" }, ContextTerms(f));
            Assert.Equal(WeifenLuo.WinFormsUI.Docking.DockState.Document, MainTests.Field<WeifenLuo.WinFormsUI.Docking.DockContent>(f, "m_wndTerminology").DockState);
        });
    }

    [Fact]
    public void FirstTerminologyAddedKeepsTheCurrentRow()
    {
        string tbx, file = WriteCsv(out tbx);
        MainTests.WithMainWindow(true, (f, session) =>
        {
            Assert.True((bool)MainTests.Call(f, "OpenFile", file));
            DataGridView grid = (DataGridView)f.Controls.Find("dgvTranslation", true)[0];
            // "Pumpe stoppen" is the third row, so keeping it shows that the add does not move to
            // the first row.
            MainTests.GoTo(grid, session.DataSource, "Pumpe stoppen");
            MainTests.Pump();
            AddTbx(f, tbx);
            MainTests.Pump();
            Assert.Equal("Pumpe stoppen", grid[session.DataSource.EffSrcCul.ColNameText, grid.CurrentCellAddress.Y].Value);
        });
    }

    /// <summary>The CSV project opened in the shown window and its TBX added (with a second English term for motor,
    /// in the same language set and with a description, if asked), the terminology's tab picked by the user: hands the project's file,
    /// the TBX and the term editor.</summary>
    private void WithTbxInTheTermEditor(Action<frmMain, SessionData, string, string, TermEditor> body, bool engine = false)
    {
        string tbx, file = WriteCsv(out tbx);
        // Inserts a second English term, "engine", with the description "drive", into the English
        // language set only.
        if (engine)
            File.WriteAllText(tbx, Tbx().Replace("</tig></langSet></termEntry>", "</tig><tig><term id=\"" + Guid.NewGuid() + "\">engine</term><termNote type=\"termType\">Term</termNote><descrip id=\"" + Guid.NewGuid() + "\">drive</descrip></tig></langSet></termEntry>"));
        MainTests.WithMainWindow(true, (f, session) =>
        {
            Assert.True((bool)MainTests.Call(f, "OpenFile", file));
            AddTbx(f, tbx);
            var terminology = MainTests.Field<WeifenLuo.WinFormsUI.Docking.DockContent>(f, "m_wndTerminology");
            // The terminology tab is activated so its term editor is shown before the body runs.
            terminology.Activate(); // the user picks its tab
            MainTests.Pump();
            body(f, session, file, tbx, Member<TermEditor>(terminology, "m_TermEditor"));
        });
    }

    [Fact]
    public void TermAddedToATbxIsInItsFileAfterClose()
    {
        WithTbxInTheTermEditor((f, session, file, tbx, editor) =>
        {
            ((Button)editor.Controls.Find("btnAddTerm", true)[0]).PerformClick();
            // The term is typed into the editor's text box and then saved with Edit.
            MainTests.Type(editor.Controls.Find("txtTerm", true)[0], "Pumpe");
            ((Button)editor.Controls.Find("btnEdit", true)[0]).PerformClick();
            // Closing through the menu writes the TBX. A null data source shows the project was
            // closed.
            MainTests.Field<ToolStripMenuItem>(f, "mnuFileClose").PerformClick();
            MainTests.Pump();
            Assert.Null(session.DataSource);
            Assert.Contains(">Pumpe</term>", File.ReadAllText(tbx));
        });
    }

    [Theory]
    [InlineData("engine", ">engine</term>")]
    [InlineData("drive", ">drive</descrip>")]     // a description of the translation
    public void TranslationDeletedInTheEditorLeavesTheOtherOfItsLanguage(string deleted, string node)
    {
        WithTbxInTheTermEditor((f, session, file, tbx, editor) =>
        {
            ListBox targets = (ListBox)editor.Controls.Find("lstTargetTerms", true)[0];
            // Selects the target entry whose text is the deleted value. FindIndex gives -1 if none
            // matches, which leaves nothing selected.
            targets.SelectedIndex = targets.Items.Cast<ListItem<ITerm>>().ToList().FindIndex(t => t.Text == deleted);
            // While the delete runs, the timer sets DialogResult.Yes on any visible message box,
            // which confirms and closes it. The using disposes the timer after the click.
            using (System.Windows.Forms.Timer yes = new System.Windows.Forms.Timer() { Interval = 50 })
            {
                yes.Tick += delegate
                {
                    Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.Visible && x.GetType().Name == "MessageBoxForm");
                    if (box != null)
                        box.DialogResult = DialogResult.Yes;
                };
                yes.Start();
                ((Button)editor.Controls.Find("btnDeleteTermTarget", true)[0]).PerformClick();
            }
            MainTests.Field<ToolStripMenuItem>(f, "mnuFileClose").PerformClick();
            MainTests.Pump();
            string saved = File.ReadAllText(tbx);
            // The deleted node is gone from the saved file, while the other English term "motor"
            // remains.
            Assert.DoesNotContain(node, saved);
            Assert.Contains(">motor</term>", saved);
        }, true);
    }

    [Fact]
    public void RemoveOfTheCurrentTerminologyShowsTheNextOrNone()
    {
        // pumps.tbx has the same entry with "Pumpe"/"pump" in place of the motor terms, and new
        // ids.
        string tbx, file = WriteCsv(out tbx), pumps = Path.Combine(dir, "pumps.tbx");
        File.WriteAllText(pumps, Tbx().Replace("Motor", "Pumpe").Replace("motor", "pump"));
        MainTests.WithMainWindow(true, (f, session) =>
        {
            Assert.True((bool)MainTests.Call(f, "OpenFile", file));
            AddTbx(f, tbx);
            AddTbx(f, pumps);
            object window = MainTests.Field<object>(f, "m_wndTerminology");
            ComboBox combo = (ComboBox)((Control)window).Controls.Find("cbxTerminology", true)[0];
            // Remove (its handler: the demo hides the button) takes the shown one off; the first is shown again
            Invoke(window, "HandleClickRemoveTerminology", new object(), EventArgs.Empty);
            // After the first remove, only the first TBX's path stays in the terminology combo
            // box.
            Assert.Equal(new object[] { tbx }, combo.Items.Cast<object>().ToArray());
            Assert.Equal(new[] { "motor", "Motor" }, ContextTerms(f));
            TermViewer viewer = Member<TermViewer>(MainTests.Field<object>(f, "m_wndTerminologyContext"), "m_termviewer");
            // The rectangle where the first listed term was drawn, kept for the double-click after
            // everything is removed.
            System.Drawing.Rectangle motor = Member<Dictionary<ITerm, System.Drawing.Rectangle>>(viewer, "m_positions").Values.First();
            Invoke(window, "HandleClickRemoveTerminology", new object(), EventArgs.Empty);
            Assert.Empty(combo.Items);
            // With no terminology left, the term viewer has no data source.
            Assert.Null(viewer.DataSource);
            // a double-click where its term stood does nothing
            typeof(Control).GetMethod("OnMouseDoubleClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(viewer, new object[] { new MouseEventArgs(MouseButtons.Left, 2, motor.X + 1, motor.Y + 1, 0) });
            // A terminology added after all were removed becomes the only one listed.
            AddTbx(f, pumps);
            Assert.Equal(new object[] { pumps }, combo.Items.Cast<object>().ToArray());
        });
    }

    [Fact]
    public void PartOfSpeechOfTbxTermsIsKeptThroughCloseAndReopen()
    {
        WithTbxInTheTermEditor((f, session, file, tbx, editor) =>
        {
            ComboBox pos = (ComboBox)editor.Controls.Find("cboPartOfSpeech", true)[0];
            Button save = (Button)editor.Controls.Find("btnEdit", true)[0];
            // Motor, the term shown, made a noun (Substantiv); Pumpe added with the editor's preset, Other (Andere)
            Assert.Equal("Motor", editor.Controls.Find("txtTerm", true)[0].Text);
            // Index 0 of the part-of-speech list is the noun, per the comment above.
            pos.SelectedIndex = 0;
            save.PerformClick();
            ((Button)editor.Controls.Find("btnAddTerm", true)[0]).PerformClick();
            MainTests.Type(editor.Controls.Find("txtTerm", true)[0], "Pumpe");
            save.PerformClick();
            MainTests.Field<ToolStripMenuItem>(f, "mnuFileClose").PerformClick();
            MainTests.Pump();
            // Reopened and the TBX added again, so the parts of speech are read back from the
            // file.
            Assert.True((bool)MainTests.Call(f, "OpenFile", file));
            AddTbx(f, tbx);
            TerminologyData data = session.Terminologies.CurrentTerminology.GetTerminology(session.DataSource.EffSrcCul, session.DataSource.EffTgtCul);
            Assert.Equal(PartOfSpeech.Noun, data.Terms.Keys.Single(t => t.Text == "Motor").PartOfSpeech);
            // "Pumpe" keeps the editor's preset, Other, as nothing chose another.
            Assert.Equal(PartOfSpeech.Other, data.Terms.Keys.Single(t => t.Text == "Pumpe").PartOfSpeech);
        });
    }

    [Fact]
    public void FillTerminologyTakesOverTheTranslations()
    {
        string file = WriteDtx();
        MainTests.WithMainWindow((f, session) =>
        {
            Assert.True((bool)MainTests.Call(f, "OpenFile", file));
            // The dialog is confirmed with its defaults.
            using (MainTests.Answer("frmGenerateTerminology", dlg => ((Button)dlg.Controls.Find("btnOK", true)[0]).PerformClick()))
                Click(MainTests.Field<object>(f, "m_wndTerminology"), "HandleClickTerminologyFill");
            TerminologyData data = session.Terminologies.CurrentTerminology.GetTerminology(session.DataSource.EffSrcCul, session.DataSource.EffTgtCul);
            // The filled terms are stored in lower case, as "pumpe" and "ein" are found.
            MainTerm pumpe = data.Terms.Keys.Single(t => t.Text == "pumpe");
            // The entry for "pumpe" holds both the source form and the row's translation "pump".
            Assert.Equal(new[] { "pump", "pumpe" }, data.Terms[pumpe].TermsRelated.Select(t => t.Text).OrderBy(t => t).ToArray());
            Assert.Single(data.Terms[data.Terms.Keys.Single(t => t.Text == "ein")].TermsRelated);
        });
    }

    [Fact]
    public void TerminologySheetEditedImportsBack()
    {
        string file = WriteDtx();
        string xlsx = Path.Combine(dir, "terms.xlsx");
        MainTests.WithMainWindow((f, session) =>
        {
            Assert.True((bool)MainTests.Call(f, "OpenFile", file));
            object window = MainTests.Field<object>(f, "m_wndTerminology");
            ITerminology terminology = session.Terminologies.CurrentTerminology;
            // The worker is never run. It is only passed to the export and import, which take it
            // as an argument.
            var bw = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
            Invoke(window, "ExportXLS", xlsx, true, true, terminology, bw);

            // a terminologist changes a target term and adds an entry below
            Telvinia.Spreadsheet.BaseSpreadsheet sheetfile = Telvinia.Spreadsheet.BaseSpreadsheet.OpenOrCreate(xlsx, false, false);
            Telvinia.Spreadsheet.BaseSheet sheet = sheetfile.Sheets[0];
            // Row 5, column 5 of the exported sheet holds the English term "motor".
            Assert.Equal("motor", sheet.GetValue(5, 5));
            sheet.SetValue(5, 5, "engine");
            // A new row 6 with "Pumpe" in the second column and "pump" in the fifth, the column
            // read above.
            sheet.SetValues(6, "", "Pumpe", "", "", "pump");
            sheetfile.Save();
            sheetfile.Close();

            // Imported into the same terminology object that was exported.
            Invoke(window, "ImportXLS", xlsx, terminology, bw);
            TerminologyData data = terminology.GetTerminology(session.DataSource.EffSrcCul, session.DataSource.EffTgtCul);
            MainTerm motor = data.Terms.Keys.Single(t => t.Text == "Motor");
            // "engine" has replaced "motor" in the motor entry.
            Assert.Equal(new[] { "engine", "Motor" }, data.Terms[motor].TermsRelated.Select(t => t.Text).OrderBy(t => t).ToArray());
            MainTerm pumpe = data.Terms.Keys.Single(t => t.Text == "Pumpe");
            // The added sheet row has become a new entry.
            Assert.Equal(new[] { "pump", "Pumpe" }, data.Terms[pumpe].TermsRelated.Select(t => t.Text).OrderBy(t => t).ToArray());
        });
    }
}

/// <summary>A terminology database on the local PostgreSQL server (tests/pg-setup.sh), made through the dialog.</summary>
public class TerminologyDbTests : IClassFixture<PgFixture>
{
    /// <summary>
    /// The shared PostgreSQL fixture, which gives project and terminology databases and runs SQL on
    /// them.
    /// </summary>
    private readonly PgFixture fx;

    public TerminologyDbTests(PgFixture fx)
    {
        this.fx = fx;
    }

    /// <summary>A project database with the fixture's texts and settings that ask nothing when it opens.</summary>
    private PostgreSQLDataSource CreateProject(string what)
    {
        // The fixture's project, given a version, languages and display switches in its settings
        // before it is opened.
        PostgreSQLDataSource ds = fx.CreateProject(what);
        foreach (string[] v in new[] { new[] { "Version", "VersionNo", "1.3.0" }, new[] { "Languages", "SourceCulture", "de-DE" }, new[] { "Languages", "TargetCulture", "en-US" } })
            ds.IniObject.SetSectionValue(v[0], v[1], v[2]);
        foreach (string key in new[] { "ShowBlanks", "ShowLineFeed", "ShowTab", "ShowDirectional" })
            ds.IniObject.SetSectionValue("Display", key, "False");
        return ds;
    }

    [Fact]
    public void DatabaseTerminologyCreatedThroughTheDialogFindsItsTermForARow()
    {
        PostgreSQLDataSource ds = CreateProject("termdlg");
        string name = fx.NewName("termdlg");
        // Recorded in the fixture's list under the "term_" name that fx.Sql uses for terminology
        // databases.
        fx.Databases.Add("term_" + name);
        MainTests.WithMainWindow((f, session) =>
        {
            // The session gets the fixture's master connection before the project is opened.
            session.TEMaster = fx.Master;
            Assert.True((bool)MainTests.Call(f, "OpenDataSource", ds));
            // Tools > Terminology > Create: a new database on the server
            using (MainTests.Answer("frmSelectCreateTerminology", dlg =>
            {
                ((RadioButton)dlg.Controls.Find("rbDatabase", true)[0]).Checked = true;
                dlg.Controls.Find("txtDatabase", true)[0].Text = name;
                ((Button)dlg.Controls.Find("btnOK", true)[0]).PerformClick();
            }))
                TerminologyTests.Invoke(MainTests.Field<object>(f, "m_wndTerminology"), "HandleClickTerminologyCreate", new object(), EventArgs.Empty);
            ITerminology created = session.Terminologies.CurrentTerminology;
            TerminologyData data = created.GetTerminology(PgFixture.De, PgFixture.En);
            MainTerm welt = created.AddTerm(TermType.Term, "Welt", PgFixture.De, "", PartOfSpeech.Noun, null);
            // "world" is added to the same entry as "Welt" by passing that term's entry as the
            // parent.
            created.AddTerm(TermType.Term, "world", PgFixture.En, "", PartOfSpeech.Noun, data.Terms[welt]);

            // the project keeps the connection; the terminology finds the term for the row
            ITerminology connected = ds.GetConnectedTerminologies().Cast<ITerminology>().Single();
            connected.Open();
            connected.GetTerminology(PgFixture.De, PgFixture.En);
            // For the row "Hallo Welt" / "Hello world", the connected terminology finds "Welt".
            Assert.Equal(new[] { "Welt" }, connected.GetTranslation("Hallo Welt", PgFixture.De, "Hello world", PgFixture.En).Keys.Select(t => t.Text).ToArray());
        });
    }

    /// <summary>A project database with a TBX file connected, opened in the main window.</summary>
    private void WithTbxProject(string what, Action<frmMain, SessionData, PostgreSQLDataSource, string> body)
    {
        PostgreSQLDataSource ds = CreateProject(what);
        string tbx = Path.Combine(fx.Dir, what + ".tbx");
        // An empty TBX, written in the fixture's folder, connected to the project before it opens.
        File.WriteAllText(tbx, "<martif type=\"TBX\" xml:lang=\"de-DE\"><text><body /></text></martif>");
        ds.AddTerminologyConnection(new TBXTerminology(tbx));
        MainTests.WithMainWindow((f, session) =>
        {
            session.TEMaster = fx.Master;
            Assert.True((bool)MainTests.Call(f, "OpenDataSource", ds));
            body(f, session, ds, tbx);
        });
    }

    [Fact]
    public void RemoveOfATbxFileTakesItOffTheProjectDatabase()
    {
        WithTbxProject("tbxremove", (f, session, ds, tbx) =>
        {
            TerminologyTests.Invoke(MainTests.Field<object>(f, "m_wndTerminology"), "HandleClickRemoveTerminology", new object(), EventArgs.Empty);
            Assert.Empty(ds.GetConnectedTerminologies());
            // Removing the TBX takes it off both the database and the session.
            Assert.Equal(0, session.Terminologies.Count);
        });
    }

    [Fact]
    public void SecondAddOfATerminologyToAProjectDatabaseIsAnsweredWithTheMessage()
    {
        WithTbxProject("tbxtwice", (f, session, ds, tbx) =>
        {
            string message = MainTests.MessageShown(() => TerminologyTests.AddTbx(f, tbx));
            // Adding the same file again only shows the message; the one connection stays.
            Assert.Contains("Terminology already exists in the collection", message);
            Assert.Single(ds.GetConnectedTerminologies());
            Assert.Equal(1, session.Terminologies.Count);
        });
    }

    [Fact]
    public void AddOfAnXmlFileThatIsNoTbxLeavesNothingInTheProjectDatabase()
    {
        WithTbxProject("notbx", (f, session, ds, tbx) =>
        {
            string xml = Path.Combine(fx.Dir, "export.xml");
            File.WriteAllText(xml, "<terminology />");
            // An XML file without a martif root is refused with its message, and nothing is added.
            Assert.Contains("no martif node", MainTests.MessageShown(() => TerminologyTests.AddTbx(f, xml)));
            Assert.Single(ds.GetConnectedTerminologies());
            Assert.Equal(1, session.Terminologies.Count);
        });
    }

    [Fact]
    public void TerminologyDatabaseOfTheTimeBeforeItsInfoTableIsUpgraded()
    {
        string name = fx.CreateDatabase("termold", Telvinia.DbFactory.TelviniaDBType.Terminology);
        // An older layout without tbl_info, where the abbreviation "M" is a column of tbl_term.
        fx.Sql("term_" + name, "create table tbl_term(id serial, termentryid integer, culture text, txt text, abbrev text); create table tbl_term_comment(id integer, txt text); " +
            "insert into tbl_term(termentryid, culture, txt, abbrev) values (1, 'de-DE', 'Motor', 'M'), (1, 'en-US', 'motor', '')");
        // The upgrade runs directly on the database, without the main window.
        new PostgresDBTerminology(fx.Master, name).UpgradeDatabase();
        Assert.Equal(PostgresDBTerminology.CURRENT_DB_VERSION, Convert.ToInt32(fx.Sql("term_" + name, "select version from tbl_info")));
        // The abbreviation now lives in tbl_subterm, linked to its term by termid.
        Assert.Equal("M", fx.Sql("term_" + name, "select s.txt from tbl_subterm s join tbl_term t on t.id = s.termid where t.txt = 'Motor'"));
    }

    [Fact]
    public void FillOfADatabaseTerminologyTakesOverTheTranslations()
    {
        PostgreSQLDataSource ds = CreateProject("termfill");
        string name = fx.CreateDatabase("termfill", Telvinia.DbFactory.TelviniaDBType.Terminology);
        // Prepared with German as the source culture before the project is connected to it.
        new PostgresDBTerminology(fx.Master, name).PrepareTerminology(PgFixture.De);
        ds.AddTerminologyConnection(new PostgresDBTerminology(fx.Master, name));
        MainTests.WithMainWindow((f, session) =>
        {
            session.TEMaster = fx.Master;
            Assert.True((bool)MainTests.Call(f, "OpenDataSource", ds));
            // Tools > Terminology > Fill, "take over the translations" ticked as the dialog offers it
            using (MainTests.Answer("frmGenerateTerminology", dlg => ((Button)dlg.Controls.Find("btnOK", true)[0]).PerformClick()))
                TerminologyTests.Click(MainTests.Field<object>(f, "m_wndTerminology"), "HandleClickTerminologyFill");
        });
        // the one-word row's target text is stored as the target term of its source term's entry
        Assert.Equal("Street", fx.Sql("term_" + name, "select t.txt from tbl_term s join tbl_termrelation rs on rs.termid = s.id " +
            "join tbl_termrelation rt on rt.id = rs.id join tbl_term t on t.id = rt.termid where s.txt = 'straße' and t.culture = 'en-US'"));
    }

    [Fact]
    public void RestoreOfADatabaseTerminologyBringsBackASubTermWithItsId()
    {
        PostgreSQLDataSource ds = CreateProject("termrestore");
        string name = fx.CreateDatabase("termrestore", Telvinia.DbFactory.TelviniaDBType.Terminology);
        new PostgresDBTerminology(fx.Master, name).PrepareTerminology(PgFixture.De);
        ds.AddTerminologyConnection(new PostgresDBTerminology(fx.Master, name));
        string backup = Path.Combine(fx.Dir, "termrestore.dtb");
        // Set inside the window's callback and checked after the window is gone.
        Guid id = Guid.Empty;
        MainTests.WithMainWindow((f, session) =>
        {
            session.TEMaster = fx.Master;
            Assert.True((bool)MainTests.Call(f, "OpenDataSource", ds));
            ITerminology terms = session.Terminologies.CurrentTerminology;
            terms.GetTerminology(PgFixture.De, PgFixture.En);
            MainTerm welt = terms.AddTerm(TermType.Term, "Welt", PgFixture.De, "", PartOfSpeech.Noun, null);
            SubTerm note = terms.AddSubTerm(welt, TermType.Description, "die Erde");
            id = note.ID;
            // backed up, the description deleted, then Database > Restore of the terminologies
            MainTests.Call(f, "BackupDatabase", backup, false, true, false);
            // The description is deleted by its object, leaving the "Welt" term in place.
            terms.DeleteTerm(note, false);
            // The restore dialog gets the backup file, has the terminologies ticked, and is
            // started.
            using (MainTests.Answer("frmRestoreDatabase", dlg =>
            {
                dlg.Controls.Find("txtFile", true)[0].Text = backup;
                ((CheckBox)dlg.Controls.Find("chkTerminology", true)[0]).Checked = true;
                ((Button)dlg.Controls.Find("btnBackup", true)[0]).PerformClick();
            }))
                MainTests.Call(f, "HandleClickDatabaseRestore", new object(), EventArgs.Empty);
        });
        // The restored sub-term keeps the ID it had before the backup.
        Assert.Equal("die Erde", fx.Sql("term_" + name, "select txt from tbl_subterm where id = '" + id + "'"));
        // read again from the database, the description keeps who changed it and when, as a backup writes them
        PostgresDBTerminology again = new PostgresDBTerminology(fx.Master, name);
        again.Open();
        SubTerm read = again.GetTerminology(PgFixture.De, PgFixture.En).SubTerms.Keys.Single(s => s.ID == id);
        Assert.Equal(PgFixture.Admin, read.ChangeUser);
        // The change date must be less than an hour old, so it was written at this run's backup.
        Assert.True(read.ChangeDate > DateTime.Now.AddHours(-1));
    }
}
