// Tests of what the program tells about itself: the About dialog's assembly list (the version the build gives and
// the files' dates), and the UI texts that the code looks up by a literal key (TranslationEditor3.xml).
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Telvinia.Globalization;
using TranslationEditor3;
using Xunit;

public class AppInfoTests
{
    [Fact]
    public void AboutListsTheProductVersionAndTheFileDate()
    {
        MainTests.WithMainWindow((f, session) =>
        {
            string versions = null;
            using (MainTests.Answer("frmAbout", dlg =>
            {
                versions = dlg.Controls.Find("txtVersions", true)[0].Text;
                dlg.Close();
            }))
                MainTests.Call(f, "HandleClickHelpAbout", new object(), EventArgs.Empty);
            string exe = typeof(frmMain).Assembly.Location;
            Assert.Contains("TranslationEditor3, 3.0.0.0, " + File.GetLastWriteTime(exe), versions.Split(new[] { Environment.NewLine }, StringSplitOptions.None));
        });
    }

    [Fact]
    public void EveryLiteralTextKeyIsInTheTextFile()
    {
        string bin = Path.GetDirectoryName(typeof(frmMain).Assembly.Location);
        string src = Environment.GetEnvironmentVariable("TE_SOURCE_DIR");
        for (DirectoryInfo d = new DirectoryInfo(bin); d != null && src == null; d = d.Parent)
            if (Directory.Exists(Path.Combine(d.FullName, "src", "TranslationEditor3")))
                src = d.FullName;
        LanguageTexts texts = new LanguageTexts(Path.Combine(bin, "TranslationEditor3.xml"));
        // GetText("key") (not "prefix." + name), TEMessageBox.ShowError("key", ...) / ShowYesNo("title", "key", ...), OnDataSourceWarning("key", ...)
        Regex call = new Regex(@"\bTEMessageBox\.Show(?:YesNo|Abort)\w*\(\s*""([^""]+)""\s*,\s*""([^""]+)""|\b(?:GetText|TEMessageBox\.Show\w*|OnDataSourceWarning)\s*\(\s*@?""([^""]+)""(?!\s*\+)");
        var missing = Directory.GetFiles(Path.Combine(src, "src"), "*.cs", SearchOption.AllDirectories)
            .SelectMany(file => call.Matches(File.ReadAllText(file)).Cast<Match>())
            .SelectMany(m => new[] { m.Groups[1], m.Groups[2], m.Groups[3] }.Where(g => g.Success).Select(g => g.Value))
            .Where(key => texts.GetText(key) == "").Distinct().ToList();
        Assert.Empty(missing);
    }
}
