// Tests of the statistics dialog (File > Statistics) on a file and a database project, of the automatic
// translation through the translation-service stand-in (the Edit menu's operation with the service stopped,
// the auto-translation window with it started), and of the menus offered for a file project (spelling
// filter with a dictionary, no custom flags). Each runs in the main window as the program builds it.
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Telvinia.AutoTranslation;
using Telvinia.Data;
using Telvinia.Globalization;
using Telvinia.TE.DataSource;
using TranslationEditor3;
using Stubs.TranslationServices;
using Xunit;

public class StatisticsAndAutoTranslationTests : IClassFixture<PgFixture>, IDisposable
{
    private readonly PgFixture fx;
    /// <summary>
    /// A fresh GUID-named folder for each test instance, so tests never share or overwrite each
    /// other's project files.
    /// </summary>
    private readonly string dir = Path.Combine(Path.GetTempPath(), "te3-stats-" + Guid.NewGuid().ToString("N"));

    public StatisticsAndAutoTranslationTests(PgFixture fixture)
    {
        fx = fixture;
        Directory.CreateDirectory(dir);
    }

    public void Dispose()
    {
        // Deletes recursively; an IOException is swallowed so that cleanup cannot fail a test, but
        // other exceptions still propagate.
        try { Directory.Delete(dir, true); } catch (IOException) { }
    }

    /// <summary>A WinCC flexible text export of 7 source words, 5 of them in the two rows not translated.</summary>
    private string WriteProject(bool spellcheck)
    {
        // The name is fixed, so a second call in the same test overwrites the first project.
        string file = Path.Combine(dir, "texts.csv");
        // Header lines, a language line, then three rows: "Hallo Welt" with the misspelt target
        // "Wrold", and two rows with empty targets. Source words: 2 + 2 + 3 = 7, of which the 2 in
        // the first row are translated.
        File.WriteAllText(file, "\"//$_Export WinCC flexible 2005\"\r\n\"//Maximum text length: 40 characters\"\r\n\"$_Typ Text\"\r\n\"$_Languages\"\r\n" +
            "\"1031(1031) Deutsch\";\"1033(1033) English\"\r\n\"Hallo Welt\";\"Hello Wrold\"\r\n\"Motor ein\";\"\"\r\n\"Wert stoppen jetzt\";\"\"\r\n",
            Encoding.GetEncoding(1252));
        // The settings file sits beside the project, named after it with ".te3.ini", and carries
        // the languages and the spell-check switch.
        IniObjectFile ini = new IniObjectFile(file + ".te3.ini", false);
        ini.SetSectionValue("Languages", "SourceCulture", "de-DE");
        ini.SetSectionValue("Languages", "TargetCulture", "en-US");
        // bool.ToString writes "True" or "False".
        ini.SetSectionValue("Languages", "EnableSpellCheck", spellcheck.ToString());
        ini.Save(false);
        return file;
    }

    /// <summary>
    /// Runs the action while a timer answers the forms it opens: the named dialog is handed to the answer,
    /// a message box is read and closed. Returns the message box's text (null if none showed).
    /// </summary>
    private static string Answering(string dialog, Action<Form> answer, Action action)
    {
        // Written by the timer's handler through the closure; it stays null while no message box
        // is seen.
        string message = null;
        // A Windows Forms timer ticks on this thread, so it can run while the action blocks in a
        // modal dialog or message box. That is how the forms get answered.
        Timer timer = new Timer() { Interval = 50 };
        timer.Tick += delegate
        {
            // Every 50 ms the open forms are scanned, and hidden ones are passed over.
            foreach (Form form in Application.OpenForms)
            {
                if (!form.Visible)
                    continue;
                // At most one form is handled per tick: after the named dialog or a message box,
                // the return ends the scan. With a name no form has, only message boxes are
                // handled and answer is never called.
                if (form.Name == dialog)
                    answer(form);
                else if (form.GetType().Name == "MessageBoxForm")
                {
                    // The box's text is read from its non-public msgbox_text field by reflection.
                    // If several boxes show, the last one read is returned.
                    message = (string)form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
                    form.Close();
                }
                else
                    continue;
                return;
            }
        };
        // Started before the action and disposed after it, so the timer ticks only while the
        // action runs.
        timer.Start();
        action();
        timer.Dispose();
        return message;
    }

    private static string Statistics(frmMain f)
    {
        string text = null;
        // Reads the statistics text, then clicks Close so the dialog's modal loop ends and the
        // handler returns.
        Answering("frmStatistics", dlg =>
        {
            text = dlg.Controls.Find("txtStatistics", true)[0].Text;
            ((Button)dlg.Controls.Find("btnClose", true)[0]).PerformClick();
        }, () => MainTests.Call(f, "HandleClickFileStatistics", new object(), EventArgs.Empty));
        return text;
    }

    private static string Text(string key, object arg)
    {
        // Formats the program's default text for the key with one argument, so the asserts follow
        // the dialog's own wording.
        return string.Format(LanguageTexts.DefaultTexts.GetText(key), arg);
    }

    private static ToolStripItem MenuItem(frmMain f, string name)
    {
        return MenuItem(f.MainMenuStrip.Items, name);
    }

    /// <summary>
    /// Depth-first search through the drop-down items of each menu item. It returns the first item
    /// whose Name matches, or null.
    /// </summary>
    private static ToolStripItem MenuItem(ToolStripItemCollection items, string name)
    {
        foreach (ToolStripItem item in items)
        {
            // Items that are not ToolStripMenuItem have no drop-down to search, so a non-matching
            // one gives null and the loop goes on.
            ToolStripItem found = item.Name == name ? item : item is ToolStripMenuItem ? MenuItem(((ToolStripMenuItem)item).DropDownItems, name) : null;
            if (found != null)
                return found;
        }
        return null;
    }

    [Fact]
    public void StatisticsCountTheSourceWordsAndTheShareTranslated()
    {
        string file = WriteProject(false);
        MainTests.WithMainWindow((f, session) =>
        {
            Assert.True((bool)MainTests.Call(f, "OpenFile", file));
            string text = Statistics(f);
            Assert.Contains(Text("info.StatisticSourcefileWords", 7), text);
            // 2 translated of 7 words is 28.57 %, which the dialog shows as 28.
            Assert.Contains(Text("info.StatisticAlreadyTranslatedWords", 28), text); // 2 of 7 words
            // The file project is closed before the database project is opened in the same window.
            Assert.True((bool)MainTests.Call(f, "CloseFile", true));

            // a project database: "Straße" has lost its translation
            PostgreSQLDataSource ds = fx.CreateProject("stats");
            // Emptying the English text of the "Straße" row leaves one untranslated row in the
            // fixture's project.
            PgFixture.Row(ds, "Straße")[PgFixture.En.ColNameText] = "";
            // The database's own settings give the languages and switch spell-check off before it
            // is opened.
            ds.IniObject.SetSectionValue("Languages", "SourceCulture", "de-DE");
            ds.IniObject.SetSectionValue("Languages", "TargetCulture", "en-US");
            ds.IniObject.SetSectionValue("Languages", "EnableSpellCheck", "False");
            Assert.True((bool)MainTests.Call(f, "OpenDataSource", ds));
            text = Statistics(f);
            Assert.Contains(Text("info.StatisticTotalWordsNetto", 6), text);
            // 5 of 6 words is 83.33 %, shown as 83.
            Assert.Contains(Text("info.StatisticAlreadyTranslatedWords", 83), text); // 5 of 6 words
        });
    }

    [Fact]
    public void AutoTranslationWithTheServiceDownTellsTheUser()
    {
        string file = WriteProject(false);
        MainTests.WithMainWindow((f, session) =>
        {
            Assert.True((bool)MainTests.Call(f, "OpenFile", file));
            string stopped;
            // The service is disposed as soon as its address is read, so the address names a
            // service that is no longer running.
            using (TranslationServiceStandIn service = new TranslationServiceStandIn())
                stopped = service.BaseAddress;
            TranslationServiceAddresses.DeepL = stopped;
            session.UserSettings.DeeplAPIkey = "deepl-key";
            DataGridView grid = (DataGridView)f.Controls.Find("dgvTranslation", true)[0];
            // Row 1 is "Motor ein", whose target is empty.
            grid.CurrentCell = grid[session.DataSource.EffTgtCul.ColNameText, 1];

            // The dialog is confirmed with OK, and the message box that follows supplies the
            // returned text.
            string message = Answering("frmAutoTranslate", dlg => ((Button)dlg.Controls.Find("btnOK", true)[0]).PerformClick(),
                () => MenuItem(f, "mnuEditTextAutoTranslate").PerformClick());
            // The expected text is the error text of the result converted from the unknown-error
            // enum value.
            Assert.Contains(((TranslationResult)tranlateResultEnum.__unknownError__).ErrorTxt, message);
            // The failed call leaves the row's target empty.
            Assert.Equal("", MainTests.Row(session.DataSource, "Motor ein")[session.DataSource.EffTgtCul.ColNameText]);
        });
    }

    [Fact]
    public void AutoTranslationWindowTranslatesTheCurrentRowThroughTheService()
    {
        string file = WriteProject(false);
        MainTests.WithMainWindow((f, session) =>
        {
            Assert.True((bool)MainTests.Call(f, "OpenFile", file));
            session.UserSettings.DeeplAPIkey = "deepl-key";
            DataGridView grid = (DataGridView)f.Controls.Find("dgvTranslation", true)[0];
            grid.CurrentCell = grid[session.DataSource.EffTgtCul.ColNameText, 1];
            // The auto-translation context window, taken from the main window's private field.
            Control window = MainTests.Field<Control>(f, "m_wndAutoTranslationContext");
            // the main window is not shown here, so its button takes no PerformClick: the click it raises
            Button button = (Button)window.Controls.Find("btnTranslate", true)[0];
            // Invokes Button's protected OnClick by reflection, raising Click without
            // PerformClick.
            Action translate = () => typeof(Button).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(button, new object[] { EventArgs.Empty });
            TextBox result = (TextBox)window.Controls.Find("txtResult", true)[0];
            using (TranslationServiceStandIn service = new TranslationServiceStandIn())
            {
                TranslationServiceAddresses.DeepL = service.BaseAddress;
                translate();
                // With the service running, row 1's "Motor ein" comes back as "Motor on".
                Assert.Equal("Motor on", result.Text);
            }
            // the service stopped: an error message, nothing offered as a translation
            Assert.NotNull(Answering("none", null, translate));
            Assert.Equal("", result.Text);
        });
    }

    [Fact]
    public void SpellingFilterWithADictionaryLeavesTheMisspeltRows()
    {
        string file = WriteProject(true);
        MainTests.WithMainWindow((f, session) =>
        {
            // The dictionary folder is set both in the user settings and in a new
            // DictionaryManager before the project opens.
            session.UserSettings.SpellCheckDictionaryPath = "/usr/share/hunspell";
            session.DictionaryManager = new DictionaryManager("/usr/share/hunspell");
            Assert.True((bool)MainTests.Call(f, "OpenFile", file));
            MenuItem(f, "mnuViewFilterSpelling").PerformClick();
            DataGridView grid = (DataGridView)f.Controls.Find("dgvTranslation", true)[0];
            // Only the row with the misspelt "Wrold" stays; the two rows with empty targets are
            // filtered out.
            Assert.Equal(1, grid.RowCount);
            Assert.Equal("Hallo Welt", grid[session.DataSource.EffSrcCul.ColNameText, 0].Value);
        });
    }

    [Fact]
    public void CustomFlagsAndEditStatesAreNotOfferedOnAFileProject()
    {
        string file = WriteProject(false);
        MainTests.WithMainWindow((f, session) =>
        {
            Assert.True((bool)MainTests.Call(f, "OpenFile", file));
            Assert.True(MenuItem(f, "mnuEditTexts").Enabled);
            Assert.False(MenuItem(f, "mnuCustomFlags").Enabled);
            Assert.False(MenuItem(f, "mnuEditState").Enabled);
        });
    }
}
