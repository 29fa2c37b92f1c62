/*
 * The start of the editor: folders, user settings, UI texts, temporary files and the licence,
 * then the splash screen, the session and the main window on the UI thread "TEMain".
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;

using Telvinia.Data;
using Telvinia.Diagnostics;
using Telvinia.Globalization;
using Telvinia.TE.ApplicationSettings;
using Telvinia.TE.LicenseCheck;

namespace TranslationEditor3
{
	static class Program
	{
		private static frmMain s_mainform;

		[STAThread]
		static void Main(string[] args)
		{
			// JobList checks that it runs on this thread
			Thread.CurrentThread.Name = "TEMain";

			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			// under Mono all WinForms posts (async downloads, workers) go to the thread that made the first context: this one, not the splash's
			SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
			Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
			Application.ThreadException += (sender, e) => HandleUnhandledException(e.Exception);
			AppDomain.CurrentDomain.UnhandledException += (sender, e) => HandleUnhandledException(e.ExceptionObject as Exception);

			// settings, logs and user dictionaries live in the application-data folder
			Directory.CreateDirectory(Constants.APP_DATA_DIR);
			ErrorManager.OutputFolder = Constants.APP_DATA_DIR;
			string tempdir = Path.Combine(Path.GetTempPath(), "TranslationEditor3");
			Directory.CreateDirectory(tempdir);
			TempFile.Initialize(tempdir, true);

			TEUserSettings settings = new TEUserSettings("TranslationEditor3");

			// the UI texts must be there before the splash screen localizes itself
			LanguageTexts.DefaultTexts = new LanguageTexts(Path.Combine(Application.StartupPath, Constants.LOCALIZATIONFILE));
			try
			{
				LanguageTexts.DefaultTexts.SetLanguage(settings.UILanguage.Name);
			}
			catch (Exception)
			{
				LanguageTexts.DefaultTexts.SetLanguage(LanguageTexts.DEFAULT.Name);
			}

			// without a licence the program runs as its demo
			string licenseerror = ValidateLicense.Init(Path.Combine(Application.StartupPath, Constants.LICENSEFILE),
				Constants.LICENSEKEY, Constants.LICENSENO, Constants.LICENSEPROG, Constants.LICENSEVERSION);
			if (!string.IsNullOrEmpty(licenseerror))
				ErrorManager.Write("License: " + licenseerror, ErrorType.Info);
			Helpers.UpdateLicenseMessage();

			string licensee = string.IsNullOrEmpty(ValidateLicense.LicenseName) ? "DEMO" : ValidateLicense.LicenseName;
			frmSplash.ShowSplashScreen(licensee, LanguageTexts.DefaultTexts.GetText("frmSplash.Loading"));

			SessionData session = new SessionData();
			session.UserSettings = settings;
			session.TaskRights = new TEMaster.TaskRights(null, TEMaster.TaskType.Project);

			s_mainform = new frmMain(session);
			Application.Run(s_mainform);

			ValidateLicense.CloseLicense();
		}

		private static void HandleUnhandledException(Exception ex)
		{
			try
			{
				if (ex != null)
					ErrorManager.Write("Unhandled exception", ex);
				if (s_mainform != null)
					s_mainform.ExceptionalClose();
				MessageBox.Show(ex == null ? "" : ex.ToString(), "TranslationEditor3", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			catch (Exception)
			{
			}
			Environment.Exit(1);
		}
	}
}
