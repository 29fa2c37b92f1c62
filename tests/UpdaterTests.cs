// Tests of the update check (frmVersionCheck over UpdateCheck), the updater TEUpdater.exe and the dictionary
// install of the Help menu, against the stand-in download server stubs/DownloadServer (start.sh: needs root, it maps
// updates.example and download.example to this machine and serves on ports 80 and 443). The stand-in is found above
// the test folder, else in $TE_SOURCE_DIR.
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Telvinia.Data.SpellCheck;
using Telvinia.Globalization;
using Telvinia.TE.ApplicationSettings;
using Telvinia.TE.LicenseCheck;
using TranslationEditor3;
using Xunit;

/// <summary>
/// Tests in this collection never run alongside other tests, because each starts its own server
/// process on the same fixed ports.
/// </summary>
[CollectionDefinition("DownloadServer", DisableParallelization = true)]
public class DownloadServerCollection { }

[Collection("DownloadServer")]
public class UpdaterTests : IDisposable
{
    /// <summary>
    /// The folder of the main program assembly: TEUpdater.exe is started from here, and the search
    /// for the server script begins here and climbs upward.
    /// </summary>
    private static readonly string Bin = Path.GetDirectoryName(typeof(frmMain).Assembly.Location);
    /// <summary>
    /// The folder name contains spaces, so RunUpdater must quote it to pass it as one argument.
    /// </summary>
    private readonly string dir = Path.Combine(Path.GetTempPath(), "te3 updater " + Guid.NewGuid().ToString("N"));

    public UpdaterTests()
    {
        Directory.CreateDirectory(dir);
        MainTests.UseProgramTexts();
    }

    public void Dispose()
    {
        // An IOException while deleting is swallowed so cleanup never fails a test; any other
        // exception still propagates.
        try { Directory.Delete(dir, true); } catch (IOException) { }
    }

    /// <summary>The stand-in download server, serving stubs/DownloadServer/www until disposed.</summary>
    private sealed class DownloadServer : IDisposable
    {
        /// <summary>
        /// The bash process running start.sh; Dispose kills it if it is still alive.
        /// </summary>
        private readonly Process p;

        public DownloadServer()
        {
            // TE_SOURCE_DIR wins when set, because the loop below only runs while src is null.
            string src = Environment.GetEnvironmentVariable("TE_SOURCE_DIR");
            // Walks from Bin up to the root and stops at the first folder holding the script; if
            // none has it and the variable is unset, src stays null and Path.Combine throws
            // ArgumentNullException.
            for (DirectoryInfo d = new DirectoryInfo(Bin); d != null && src == null; d = d.Parent)
                if (File.Exists(Path.Combine(d.FullName, "stubs/DownloadServer/start.sh")))
                    src = d.FullName;
            // The script path is quoted for bash; standard output is redirected so the constructor
            // can wait on it.
            p = Process.Start(new ProcessStartInfo("bash", "\"" + Path.Combine(src, "stubs/DownloadServer/start.sh") + "\"")
            { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            string line;
            // Blocks on each output line until one starts with "serving"; a null line means the
            // script closed its output before that.
            while ((line = p.StandardOutput.ReadLine()) != null && !line.StartsWith("serving"))
            {
            }
            // Reaching end of output without the "serving" line fails the test here, before any
            // check runs.
            Assert.True(line != null, "the download server did not start");
        }

        public void Dispose()
        {
            // Kill is skipped for a process that has already exited, because it would throw;
            // WaitForExit then ensures the server is gone before the next test starts its own.
            if (!p.HasExited)
                p.Kill();
            p.WaitForExit();
        }
    }

    /// <summary>Shows the update dialog on an STA thread until it has a result; returns its available-version text and link.</summary>
    private static string[] CheckForUpdates()
    {
        string[] result = null;
        Exception failure = null;
        // WinForms needs an STA thread; any exception is kept in failure and rethrown on the test
        // thread, because an unhandled exception on a worker thread would end the process instead
        // of failing the test.
        Thread t = new Thread(() =>
        {
            try
            {
                using (frmVersionCheck f = new frmVersionCheck())
                {
                    f.Show();
                    Label available = (Label)typeof(frmVersionCheck).GetField("lblAvailable", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(f);
                    LinkLabel link = (LinkLabel)typeof(frmVersionCheck).GetField("lnkDownload", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(f);
                    string checking = LanguageTexts.DefaultTexts.GetText("frmVersionCheck.Checking");
                    // Polls at most 100 times with 50 ms sleeps, about 5 seconds, pumping messages
                    // until the label leaves the Checking text; on timeout the result still holds
                    // that text and the asserts fail.
                    for (int i = 0; i < 100 && available.Text == checking; i++)
                    {
                        Application.DoEvents();
                        Thread.Sleep(50);
                    }
                    // A hidden link yields null, which the server-stopped test expects.
                    result = new[] { available.Text, link.Visible ? link.Text : null };
                    f.Close();
                }
            }
            catch (Exception ex)
            {
                failure = ex;
            }
        });
        t.SetApartmentState(ApartmentState.STA);
        t.Start();
        Assert.True(t.Join(TimeSpan.FromSeconds(30)), "the update dialog did not finish");
        if (failure != null)
            throw new Exception("update dialog failed", failure);
        return result;
    }

    /// <summary>Starts the updater (or the dictionary installer, which is the updater) as the program does and waits for it.</summary>
    private static void RunUpdater(string folder, string setup)
    {
        // The updater gets the target folder, the setup URL and the culture en-GB; the folder and
        // URL are quoted.
        using (Process p = Process.Start(new ProcessStartInfo(Path.Combine(Bin, "TEUpdater.exe"), "\"" + folder + "\" \"" + setup + "\" en-GB") { UseShellExecute = false }))
        {
            // After 60 seconds the updater is killed so no process outlives the test, then the
            // test fails.
            if (!p.WaitForExit(60000))
            {
                p.Kill();
                Assert.True(false, "the updater did not finish (a message box left open?)");
            }
        }
    }

    [Fact]
    public void VersionCheck_ShowsNewerVersionAndItsLink()
    {
        using (new DownloadServer())
        {
            string[] shown = CheckForUpdates();
            Assert.Equal(string.Format(LanguageTexts.DefaultTexts.GetText("frmVersionCheck.Available"), "9.0.0.0"), shown[0]);
            Assert.Equal("Download and install Translation Editor 3 version 9.0", shown[1]);
            Assert.True(new Version(Application.ProductVersion) < new Version(9, 0, 0, 0));
        }
    }

    [Fact]
    public void VersionCheck_ServerStopped_SaysNotAvailable()
    {
        // No server is started here, so the dialog cannot reach one.
        string[] shown = CheckForUpdates();
        Assert.Equal(LanguageTexts.DefaultTexts.GetText("frmVersionCheck.NotAvailable"), shown[0]);
        Assert.Null(shown[1]);
    }

    [Fact]
    public void Updater_DownloadsAndRunsTheSetup_FilesLand()
    {
        // The count of downloaded setup scripts in the temp folder before the run; an equal count
        // afterwards shows the updater removed its download.
        int setups = Directory.GetFiles(Path.GetTempPath(), "TE3Setup*.sh").Length;
        using (new DownloadServer())
            RunUpdater(dir, "https://download.example/setup/TE3Setup.sh");
        Assert.StartsWith("Translation Editor 3 9.0.0.0 installed", File.ReadAllText(Path.Combine(dir, "TE3Update.txt")));
        Assert.Equal(setups, Directory.GetFiles(Path.GetTempPath(), "TE3Setup*.sh").Length);
    }

    [Fact]
    public void DictionaryInstall_PutsDictionaryWhereSpellCheckFindsIt()
    {
        Exception failure = null;
        Thread t = new Thread(() =>
        {
            try
            {
                ValidateLicense.Init(Path.Combine(Path.GetTempPath(), "no-licence.lic"), "LICENSE_KEY_PLACEHOLDER", 13912, "te3", "1.1");
                SessionData session = new SessionData();
                session.UserSettings = new TEUserSettings("UpdaterTests");
                session.UserSettings.CheckForUpdates = false;
                session.UserSettings.DockingLayout = null;
                // The install is expected to move this setting to the spellcheck folder under dir.
                session.UserSettings.SpellCheckDictionaryPath = dir;
                session.DictionaryManager = new DictionaryManager(null);
                session.TaskRights = new TEMaster.TaskRights(null, TEMaster.TaskType.Project);
                using (frmMain f = new frmMain(session))
                using (new DownloadServer())
                {
                    f.CreateControl();
                    // Help > Install Dictionaries: the version file names a newer version than the none installed
                    object[] args = { null, null };
                    Assert.False((bool)typeof(frmMain).GetMethod("IsNewestDictVersion", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(f, args));
                    Assert.Equal("https://download.example/setup/TE3Dictionaries.sh", args[0]);
                    // the installer runs the setup into the folder it is given; the program reads the install path back
                    RunUpdater(dir, (string)args[0]);
                    // A new, unstarted Process stands as sender, calling the handler as if the
                    // installer's Exited event had fired; the handler is what updates
                    // SpellCheckDictionaryPath.
                    using (Process installer = new Process())
                        typeof(frmMain).GetMethod("HandleDictInstallerExited", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(f, new object[] { installer, EventArgs.Empty });
                }
                string path = session.UserSettings.SpellCheckDictionaryPath;
                Assert.Equal(Path.Combine(dir, "spellcheck"), path);
                // Finding and loading a German dictionary, then accepting "Straße", shows the
                // installed files are usable from the stored path.
                SpellingDict dict = new DictionaryManager(path).FindMatchingDict(EXTCul.StringToCul("de-DE"));
                Assert.NotNull(dict);
                using (SpellCheck check = new SpellCheck(Path.Combine(path, dict.DictName), Path.Combine(path, dict.AffixName)))
                    Assert.True(check.Check("Straße"));
            }
            catch (Exception ex)
            {
                failure = ex;
            }
        });
        t.Name = "TEMain";
        t.SetApartmentState(ApartmentState.STA);
        t.Start();
        // Ninety seconds covers the server start plus the updater's own 60-second limit.
        Assert.True(t.Join(TimeSpan.FromSeconds(90)), "the dictionary install did not finish (a message box left open?)");
        if (failure != null)
            throw new Exception("dictionary install failed", failure);
    }
}
