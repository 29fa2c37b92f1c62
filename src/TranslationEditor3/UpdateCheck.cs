using System;
using System.Diagnostics;
using System.IO;
using System.Xml;
using Telvinia.Diagnostics;
using Telvinia.Globalization;
using FileDownload;

namespace TranslationEditor3
{
	/// <summary>
	/// Klasse zur Prüfung auf Vorhandensein einer neuen Version.
	/// </summary>
	public class UpdateCheck
	{
		XmlDocument m_versiondoc;
		Boolean m_internal;

		/// <summary>
		/// Ereignis, das auftritt, wenn die Updateinformationen abrufbar sind.
		/// </summary>
		public event EventHandler UpdateInfoAvailable;

		/// <summary>
		/// Ruft einen Wert ab, der anzeigt, ob ein Abruf der Updateinformationen erfolgreich ausgeführt wurde.
		/// </summary>
		public Boolean CheckAvailable
		{
			get { return this.m_versiondoc != null; }
		}

		/// <summary>
		/// Ruft die Version der verfügbaren Aktualisierung ab.
		/// Wertet nur aus, wenn die Updatinformationen verfügbar sind.
		/// </summary>
		public Version ServerVersion
		{
			get {
				if (m_versiondoc != null) {
					String s = m_versiondoc.SelectNodes ("version/lastversion")[0].InnerText;

					return new Version (s);
				} else {
					return null;
				}
			}
		}

		/// <summary>
		/// Ruft den Hyperlinktext der Updatewebsite ab.
		/// Wertet nur aus, wenn die Updatinformationen verfügbar sind.
		/// </summary>
		public String LinkText
		{
			get { 
				return this.m_versiondoc != null 
					? this.m_versiondoc.SelectNodes ("version/downloadtext")[0].InnerText 
					: null;
			}
		}

		/// <summary>
		/// Ruft die Url der Updatewebsite ab.
		/// Wertet nur aus, wenn die Updatinformationen verfügbar sind.
		/// </summary>
		public String LinkUrl
		{
			get {
				return this.m_versiondoc != null 
					? this.m_versiondoc.SelectNodes ("version/downloadurl")[0].InnerText 
					: null;
			}
		}

		/// <summary>
		/// Ruft die Mitteilung des Servers ab.
		/// Wertet nur aus, wenn die Updatinformationen verfügbar sind.
		/// </summary>
		public String ServerMessage
		{
			get {
				if (this.m_versiondoc == null) {
					return null;
				} else {
					String s;
					if (LanguageTexts.DefaultTexts.CurrentCulture.Name == "de-DE") {
						s = m_versiondoc.SelectNodes ("version/de_DE")[0].InnerText;
					} else {
						s = m_versiondoc.SelectNodes ("version/en_GB")[0].InnerText;
					}

					return s.Trim (Environment.NewLine.ToCharArray ());
				}
			}
		}

		#region -- Suchen --

		/// <summary>
		///Bereitet die Suchklasse vor.
		/// </summary>
		public UpdateCheck ()
		{
		}

		/// <summary>
		/// Startet die Suche nach verfügbarer Software und Updatemitteilungen.
		/// </summary>
		/// <param name="async">Gibt an, ob die Suche asynchron ausgeführt werden soll.</param>
		public void Start (Boolean async)
		{
			this.m_internal = true;

			String destfile = Helpers.GetVersionFile (true);
			FileDownloader downloader = new FileDownloader ();
			downloader.Overwrite = true;
			downloader.DownloadCompleted += new EventHandler<FileDownloadCompletedEventArgs> (this.downloader_DownloadCompleted);

			Trace.WriteLine (String.Format ("starte versioncheck ({0})", destfile));

			if (async) {
				downloader.DownloadAsync (destfile, Path.GetTempPath ());
			} else {
				downloader.Download (destfile, Path.GetTempPath ());
			}
		}

		private void downloader_DownloadCompleted (Object sender, FileDownloadCompletedEventArgs e)
		{
			if (e.Error != null) {
				Trace.WriteLine (String.Format ("versioncheck error ({0})", e.Error.Message));

				this.m_versiondoc = null;

				if (this.m_internal) {
					this.m_internal = false;

					String destfile = Helpers.GetVersionFile (false);
					FileDownloader downloader = new FileDownloader ();
					downloader.Overwrite = true;
					downloader.DownloadCompleted += new EventHandler<FileDownloadCompletedEventArgs> (this.downloader_DownloadCompleted);

					Trace.WriteLine (String.Format ("starte 2. versioncheck ({0})", destfile));

					downloader.DownloadAsync (destfile, Path.GetTempPath ());
				}
			} else {
				Trace.WriteLine (String.Format ("versioncheck ok ({0})", e.Result));

				try {
					this.m_versiondoc = new XmlDocument ();
					this.m_versiondoc.XmlResolver = null;
					this.m_versiondoc.Load (e.Result);
				} catch (Exception ex) {
					ErrorManager.Write ("Could not retrieve version file", ex);
					this.m_versiondoc = null;
				}

				if (System.IO.File.Exists (e.Result)) {
					System.IO.File.Delete (e.Result);
				}

				if (this.UpdateInfoAvailable != null) {
					this.UpdateInfoAvailable (this, EventArgs.Empty);
				}
			}
		}
		#endregion
	}
}
