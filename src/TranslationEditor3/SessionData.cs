/*
 * Holds the state of one editing session: the data source, terminologies, translation memory, task
 * rights, master database connection, current task and user settings. Username and PasswordPlain
 * are read from the master database connection if one is set, otherwise from a data source that
 * requires authentication. Spell check dictionaries are created lazily from a folder taken from
 * the settings. DatabaseLogin loops over a login dialog and returns a connection without storing
 * it in TEMaster.
 */
using System;
using System.Windows.Forms;

using Telvinia.TE.ApplicationSettings;
using Telvinia.TE.DataSource;
using Telvinia.TE.XML;
using TEMaster;

using Telvinia.TE.Forms;


namespace TranslationEditor3
{
	public class SessionData
	{
		public DataSourceBase DataSource;
		public TerminologyCollection Terminologies;
		public ITranslationMemory TranslationMemory;

		/// <summary>
		/// Rechte des Benutzers im Zusammenhang mit dem aktuellen Task
		/// </summary>
		public TaskRights TaskRights;

		public TEMasterDB TEMaster;
		public Task CurrentTask;

		private DictionaryManager m_dictionarymanager;

		/// <summary>
		/// The spell check dictionaries of the dictionary folder; read again when the folder changes.
		/// </summary>
		public DictionaryManager DictionaryManager
		{
			get
			{
				// Builds a new manager when the resolved folder differs from the loaded one, for
				// example after the folder setting changes.
				if (m_dictionarymanager == null || m_dictionarymanager.Folder != DictionaryPath)
					m_dictionarymanager = new DictionaryManager(DictionaryPath);
				return m_dictionarymanager;
			}
			set { m_dictionarymanager = value; }
		}

		/// <summary>
		/// The spell check dictionary folder: the setting, else "spellcheck" in the application data.
		/// </summary>
		public string DictionaryPath
		{
			get
			{
				string dictpath = UserSettings.SpellCheckDictionaryPath;
				return string.IsNullOrEmpty(dictpath) ? System.IO.Path.Combine(Constants.APP_DATA_DIR, "spellcheck") : dictpath;
			}
		}

		public TEUserSettings UserSettings;

		/// <summary>
		/// The master database connection takes precedence over the data source; returns null when
		/// neither applies.
		/// </summary>
		public string Username
		{
			get
			{
				if (TEMaster != null)
				{
					return TEMaster.Username;
				}
				else if ((DataSource != null) && DataSource.RequiresAuthentication)
				{
					return DataSource.Username;
				}
				else
				{
					return null;
				}
			}
		}
		public string PasswordPlain
		{
			get
			{
				if (TEMaster != null)
				{
					return TEMaster.PasswordPlain;
				}
				else if ((DataSource != null) && DataSource.RequiresAuthentication)
				{
					return DataSource.PasswordPlain;
				}
				else
				{
					return null;
				}
			}
		}

		/// <summary>
		/// Uses no fixed server, remembers the last user and does not require a superuser.
		/// </summary>
		public TEMasterDB DatabaseLogin()
		{
			return DatabaseLogin(null, true, false);
		}

		public TEMasterDB DatabaseLogin(string fixedserver)
		{
			return DatabaseLogin(fixedserver, true, false);
		}

		public TEMasterDB DatabaseLogin(string fixedserver, bool rememberlastuser, bool needssuperuser, string username = null, string password = null, bool skip = false)
		{
			// With skip true, the first pass tries the given username and password without showing
			// the dialog.
			bool firstLogin = skip;

			string ChooseUserMessage = null;
			// When this check fails, returns null without showing the dialog.
			if (Helpers.CheckFQDN(UserSettings))
			{
				if (needssuperuser)
				{
					ChooseUserMessage = Telvinia.Globalization.LanguageTexts.DefaultTexts.GetText("frmMain.LoginSuperuser");
				}
				using (frmLogin login = new frmLogin(fixedserver, UserSettings, rememberlastuser, ChooseUserMessage))
				{
				login.Username = username ?? "";
				login.PasswordPlain = password ?? "";
				// Shows the dialog again with LoginError set until a connection is returned or the
				// user cancels.
				while (true)
				{

					if (firstLogin || (login.ShowDialog() != DialogResult.Cancel))
					{
						firstLogin = false;

						string serverport = login.ServerPort;

						try
						{
							TEMasterDB tem = new TEMasterDB(login.Server, login.Port, UserSettings.Servers[serverport], login.Username, login.PasswordPlain);
							if (needssuperuser)
							{
								var u = tem.GetUserWithEffectiveRights(login.Username, Guid.Empty, Guid.Empty);
								// For superuser logins, the connection is returned only if the
								// user's effective rights allow admin.
								if (TEMasterDB.IsAllowed(u.IsAdmin))
								{
									return tem;
								}
								else
								{
									login.LoginError = Telvinia.Globalization.LanguageTexts.DefaultTexts.GetText("error.SuperUserRequired");
								}
							}
							else
							{
								return tem;
							}

						}
						catch (Exception)
						{
							// Any exception while connecting or reading rights is reported as a
							// username or password error.
							login.LoginError = Telvinia.Globalization.LanguageTexts.DefaultTexts.GetText("error.ErrorLoginUsernameOrPassword");
						}
					}
					else
					{
						return null;
					}
				}
				}
			}
			else
			{
				return null;
			}
		}

	}
}
