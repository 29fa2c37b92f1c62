/*
 * Presents a set of Java .properties files that share a base name and differ by a culture suffix
 * (app_de.properties, app_fr.properties) as one translation table. The table has one column per
 * culture and one row per key in the opened file's culture. Open finds the sibling files, creates
 * .tmp work copies unless read-only, opens per-culture streams in fileStreamList and
 * workFileStreamList, and registers the cultures. GetTranslations parses each copy into
 * propertyFiles and builds the cached table, and edits flag rows through HandleColumnChanged.
 * SaveTranslations writes flagged rows into the work copies and copies them over the originals.
 * ShiftStreams moves the opened file's own streams between the m_ fields and the lists, and most
 * public methods call it on entry and again before returning.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Telvinia.Data;
using Telvinia.Data.RalroRix;
using Telvinia.Globalization;
using Telvinia.IO.Stream;
using Telvinia.Spreadsheet;
using Telvinia.TE.Components;
using Telvinia.TE.Forms;
using Telvinia.TE.XML;
using Kajabity.Tools.Java;

namespace Telvinia.TE.DataSource
{
	public class JavaPropertiesDataSource : FileDataSource
	{
		#region Private Fields (8) 

		/// <summary>
		/// Parsed properties keyed by culture suffix; each culture is filled once by
		/// GetTranslations and cleared by Close.
		/// </summary>
		Dictionary<string, JavaProperties> propertyFiles;

		/// <summary>
		/// Culture suffix of the opened file; its keys decide which rows the table gets.
		/// </summary>
		string sourceCulture;
		/// <summary>
		/// Culture suffix mapped to the FileReaderWriter on that culture's original file.
		/// </summary>
		Hashtable fileStreamList;
		/// <summary>
		/// Culture suffix mapped to the FileReaderWriter on that culture's .tmp work copy; this
		/// stays empty for a read-only source.
		/// </summary>
		Hashtable workFileStreamList;

		#endregion Private Fields 

		#region Constructors (1) 

		/// <summary>
		/// The filename is needed to access the other ressource files.
		/// </summary>
		public JavaPropertiesDataSource(String filename)
		{
			propertyFiles = new Dictionary<string, JavaProperties>();
			Filename = filename;

			fileStreamList = new Hashtable();
			workFileStreamList = new Hashtable();
		}

		#endregion Constructors 

		#region Public Properties (5) 

		public override bool SupportsWinCCTags
		{
			get
			{
				return false;
			}
		}

		public Hashtable FileStreamList
		{
			get { return fileStreamList; }
		}

		/// <summary>
		/// Hashtable der temporären - übersetzung in bearb.
		/// </summary>
		public Hashtable WorkFileStreamList
		{
			get { return workFileStreamList; }
		}

		public override ApplicationType ApplicationType
		{
			get
			{
				return ApplicationType.JavaProperties;
			}
		}

		public override FileType FileType
		{
			get
			{
				return FileType.PROPERTIES;
			}
		}

		#endregion Public Properties 

		#region Private Methods (10) 

		private void ShiftStreams()
		{
			// Throws only when none of the four stream holders exists.
			if (m_filestream == null && m_workfilestream == null && fileStreamList == null && workFileStreamList == null)
				throw new DataSourceException("Kein Stream geöffnet, umschalten der Filestreams fehlgeschlagen.");
			// Works as a toggle. When the own file's streams sit in the lists, they are closed,
			// removed and reopened as the m_ fields; when the fields are set, they are closed and
			// reopened under the own culture key in the lists. Callers test m_workfilestream first
			// to choose the direction.
			if (IsReadOnly)
			{
				// In read-only mode m_workfilename is the opened file itself, so only one stream
				// moves and fileStreamList holds it.
				if (m_workfilestream == null)
				{
					String[] names = GetBaseAndCulture(Filename);
					(fileStreamList[names[1]] as FileReaderWriter).Close();
					fileStreamList.Remove(names[1]);
					m_workfilestream = new FileReaderWriter(m_workfilename, true);
				}
				else if (m_workfilestream != null)
				{
					String[] names = GetBaseAndCulture(Filename);
					m_workfilestream.Close();
					m_workfilestream = null;
					fileStreamList.Add(names[1], new FileReaderWriter(m_workfilename, true));
				}
			}
			else
			{
				// If only one of the two own fields is set, neither branch runs and nothing moves.
				if (m_filestream == null && m_workfilestream == null)
				{
					String[] names = GetBaseAndCulture(Filename);
					(fileStreamList[names[1]] as FileReaderWriter).Close();
					fileStreamList.Remove(names[1]);
					m_filestream = new FileReaderWriter(Filename, false);
					(workFileStreamList[names[1]] as FileReaderWriter).Close();
					workFileStreamList.Remove(names[1]);
					m_workfilestream = new FileReaderWriter(m_workfilename, false);
				}
				else if (m_filestream != null && m_workfilestream != null)
				{
					String[] names = GetBaseAndCulture(Filename);
					m_filestream.Close();
					m_filestream = null;
					fileStreamList.Add(names[1], new FileReaderWriter(Filename, false));
					m_workfilestream.Close();
					m_workfilestream = null;
					workFileStreamList.Add(names[1], new FileReaderWriter(m_workfilename, false));
				}
			}
		}

		/// <summary>
		/// Returns the name of every culture Cul reports for CultureTypes.AllCultures. A file
		/// suffix counts as a culture only if it appears here, and the list is rebuilt on each
		/// call.
		/// </summary>
		private static List<string> CreateSupportedCulturesList()
		{
			List<string> suppCultsString = new List<string>();
			Cul[] cultArray = Cul.GetCultures(CultureTypes.AllCultures);
			foreach (Cul temp in cultArray)
			{
				suppCultsString.Add(temp.Name);
			}
			return suppCultsString;
		}

		/// <summary>
		/// Creates .tmp copies only for sibling files that lack one. Each existing work path loses
		/// its four-character ".tmp" and is dropped from the candidates. Example: given
		/// [app_de.properties.tmp], app_de.properties is skipped and app_fr.properties is copied to
		/// app_fr.properties.tmp. The same list that was passed in is returned, extended with the
		/// new copies.
		/// </summary>
		private List<string> CreateTemporaryPropertyFiles(List<string> presentTmpFiles)
		{
			List<string> allfiles = GetPropertyFilePaths(Filename);

			if (presentTmpFiles.Count > 0)
			{
				foreach (string temp in presentTmpFiles)
				{
					allfiles.Remove(temp.Remove(temp.Length - 4));
				}
			}
			foreach (string temp in allfiles)
			{
				File.Copy(temp, temp + ".tmp");
				presentTmpFiles.Add(temp + ".tmp");
			}
			return presentTmpFiles;
		}

		/// <summary>
		/// Streams are keyed by culture suffix; Hashtable.Add throws ArgumentException for a key
		/// already present, and only DataSourceException is rewrapped here.
		/// </summary>
		private void OpenAllFileStreams(List<string> files)
		{
			foreach (string fileinfo in files)
			{
				try
				{
					String[] names = GetBaseAndCulture(fileinfo);

					if (!IsReadOnly)
					{
						fileStreamList.Add(names[1], new FileReaderWriter(fileinfo, false));
						workFileStreamList.Add(names[1], new FileReaderWriter(fileinfo + ".tmp", false));
					}
					else
						fileStreamList.Add(names[1], new FileReaderWriter(fileinfo, true));
				}
				catch (DataSourceException)
				{
					throw new DataSourceException("Öffnen der Filestreams fehlgeschlagen.");
				}
			}

		}

		/// <summary>
		/// Splits a path into base name and culture suffix at the last '_'.
		/// </summary>
		private static String[] GetBaseAndCulture(String filepath)
		{
			String[] partners = new String[2];

			filepath = Path.GetFileNameWithoutExtension(filepath);
			// Names shorter than four characters, after removing the extension, are rejected
			// outright.
			if (filepath.Length < 4)
				throw new DataSourceException("Basisname und Sprache der Quelldatei konnte nicht bestimmt werden.");
			// A work path such as app_de.properties.tmp still ends in ".properties" after its
			// extension is removed, so it is not split and both entries stay null.
			if (!filepath.EndsWith(".properties"))
			{
				int ix = filepath.Length - 1;
				// Example: "app_de" finds '_' at index 3, giving base "app" and culture "de".
				// "msg_de_DE" splits at its last '_' into "msg_de" and "DE".
				for (; ix > 0; ix--)
				{
					if (filepath[ix].ToString() == "_")
					{
						break;
					}
				}
				partners[0] = filepath.Substring(0, ix);
				partners[1] = filepath.Substring(ix + 1, filepath.Length - ix - 1);
				// The scan stops at index 1, so a name with no '_' (or one only at index 0) leaves
				// ix at 0, which gives an empty base and throws.
				if (partners[0].Length == 0)
					throw new DataSourceException("Konnte Basisname der Quelldatei nicht bestimmen");
			}
			return partners;
		}

		/// <summary>
		/// Returns the *.properties files in the opened file's folder with the same base name and a
		/// known culture suffix; the opened file itself is included. Files that cannot be split are
		/// skipped.
		/// </summary>
		private static List<string> GetPropertyFilePaths(String filename)
		{

			String[] files = Directory.GetFiles(Path.GetDirectoryName(filename), "*.properties");
			List<string> knowncultures = CreateSupportedCulturesList();
			List<string> srcfiles = new List<string>();
			string basename = GetBaseAndCulture(filename)[0];

			foreach (string temp in files)
			{
				try
				{
					String[] names = GetBaseAndCulture(temp);
					if (knowncultures.Contains(names[1]) && names[0] == basename)
					{
						srcfiles.Add(temp);
					}
				}
				catch (DataSourceException)
				{
					// a file without a base name and culture (the default bundle) is no translation
				}
			}
			return srcfiles;
		}

		/// <summary>
		/// Returns the .tmp copies that already exist beside those files.
		/// </summary>
		private static List<string> GetWorkPropertyFilePaths(String filename)
		{
			List<string> files = GetPropertyFilePaths(filename);
			List<string> knowncultures = CreateSupportedCulturesList();
			List<string> worksrcfiles = new List<string>();
			foreach (string temp in files)
			{
				if (File.Exists(temp + ".tmp"))
				{
					worksrcfiles.Add(temp + ".tmp");
				}
			}
			return worksrcfiles;
		}

		/// <summary>
		/// Records the opened file's suffix as the source culture and registers every sibling's
		/// culture with CulCol, using its display name. The own streams are moved into the lists
		/// first and pulled back at the end.
		/// </summary>
		private void GetCultures()
		{
			if (null != m_workfilestream)
				ShiftStreams();
			this.sourceCulture = GetBaseAndCulture(Filename)[1];

			List<string> files = GetPropertyFilePaths(Filename);
			foreach (string temp in files)
			{
				String[] partners = GetBaseAndCulture(temp);
				string lang = partners[1];
				Cul cult = Cul.InvariantCulture;

				cult = CulFac.FromIETF(lang, false);
				CulCol.AddInternalCulture(cult, cult.DisplayName);
			}
			if (null == m_workfilestream)
				ShiftStreams();


		}

		#endregion Private Methods 

		#region Public Methods (23) 

		/// <summary>
		/// Counts keys by loading the opened file directly with shared read/write access,
		/// independent of the stream bookkeeping.
		/// </summary>
		public override int GetTextCount()
		{
			JavaProperties properties = new JavaProperties();
			// the opened file itself: its stream is moved into the lists once the texts are read,
			// and a read-only source never has one
			using (System.IO.FileStream stream = new System.IO.FileStream(Filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				properties.Load(stream);

			return properties.Count;
		}

		/// <summary>
		/// The steps run in a fixed order: own streams, then work copies, then sibling streams,
		/// then GetCultures, which also leaves the own streams in the m_ fields.
		/// </summary>
		public override bool Open()
		{
			try
			{
				List<string> templist = GetPropertyFilePaths(Filename);
				// The opened file is left out because its streams are held in the m_ fields rather
				// than in the lists.
				templist.Remove(Filename);
				if (IsReadOnly)
				{

					// Read-only: the work file is the original and no copies are made.
					m_workfilename = Filename;
					m_workfilestream = new FileReaderWriter(m_workfilename, true);
				}
				else
				{
					m_workfilename = Filename + ".tmp";
					// An existing .tmp is reused rather than overwritten; its contents are loaded
					// and the source is marked recovered and changed.
					if (!File.Exists(m_workfilename))
					{
						File.Copy(Filename, m_workfilename);
						m_recovered = false;
					}
					else
					{
						m_recovered = true;
						HasChanged = true;
					}
					m_filestream = new FileReaderWriter(Filename, false);
					m_workfilestream = new FileReaderWriter(m_workfilename, false);

					List<string> worktemplist = GetWorkPropertyFilePaths(Filename);
					// The own copy already counts as one, so more than one means sibling copies
					// were present too.
					if (worktemplist.Count > 1)
					{
						m_recovered = true;
						HasChanged = true;
					}

					CreateTemporaryPropertyFiles(worktemplist);
				}
				OpenAllFileStreams(templist);
				GetCultures();
			}
			catch (DataSourceException)
			{
				// Other exception types pass through unchanged.
				throw new DataSourceException("File could not be opened");

			}
			return true;
		}

		/// <summary>
		/// Creates Datatable with the content of the properties files
		/// </summary>
		/// <returns></returns>
		public override DataTable GetTranslations()
		{	
			if (null != m_workfilestream)
				ShiftStreams(); // because the work streams do not match source streams

			List<string> templist = GetPropertyFilePaths(Filename);
			foreach (string temp in templist)
			{
				String[] partners = GetBaseAndCulture(temp);
				string lang = partners[1];
				try
				{
					// Each culture is parsed only once per open; later calls reuse the parsed
					// properties.
					if (!propertyFiles.ContainsKey(lang))
					{
						JavaProperties tempproperties = new JavaProperties();
						tempproperties.Clear();
						// a read-only source has no work copies and reads the files themselves
						tempproperties.Load((IsReadOnly ? fileStreamList[lang] : workFileStreamList[lang]) as FileReaderWriter);
						propertyFiles.Add(lang, tempproperties);
					}
				}
				catch (DataSourceException)
				{
					throw new DataSourceException(
						"das programm konnte nicht alle \".properties\"-dateien korrekt einlesen. " +
						"ursache könnte eine fehlerhafte länderbezeichnung im dateinamen sein.");
				}
			}

			// The table is built only once and then returned from the cache.
			if (m_tblCache != null)
				return m_tblCache;

			//	Create DataTable
			m_tblCache = Helpers.CreateTranslationDataTable();
			m_tblCache.TableName = "JavaPropertiesDataSource";

			//	Add columns
			foreach (CultureEntry entry in this.CulCol.getAllCuls())
			{
				// Row values are later written to "txt|" plus the culture suffix, and the DataRow
				// indexer throws if no column has that name.
				DataColumn clm = new DataColumn(entry.GetEffColName(), typeof(string));
				clm.AllowDBNull = false;
				clm.DefaultValue = "";
				m_tblCache.Columns.Add(clm);
			}

			{
				DataColumn clm = new DataColumn("TextID", typeof(string));
				clm.AllowDBNull = false;
				clm.DefaultValue = "";
				m_tblCache.Columns.Add(clm);
			}

			//	Add rows
			{
				// Ids run from 0 in the order the source culture's properties enumerate. A key
				// missing from a culture leaves that cell at its default of "".
				int ID = 0;
				DataRow row;
				foreach (DictionaryEntry property in propertyFiles[sourceCulture])
				{
					row = m_tblCache.NewRow();
					row["id"] = ID++;
					row["TextID"] = property.Key;
					foreach (KeyValuePair<string, JavaProperties> KVPair in propertyFiles)
					{
						if (KVPair.Value.ContainsKey(property.Key))
						{
							row["txt|" + KVPair.Key] = KVPair.Value.GetProperty(property.Key.ToString());
						}
					}
					m_tblCache.Rows.Add(row);
				}
				// ColumnChanged is attached only after filling, so the initial values do not flag
				// rows; AcceptChanges marks every row Unchanged.
				m_tblCache.AcceptChanges();

				m_tblCache.ColumnChanged +=
					new System.Data.DataColumnChangeEventHandler(this.HandleColumnChanged);

				if (null == m_workfilestream)
					ShiftStreams();
				return m_tblCache;
			}
		}

		public override int MaxCultures
		{
			get { return -1; }
		}

		public override bool CanChangeFonts
		{
			get { return false; }
		}

		public override bool CanAddNewRecords
		{
			get
			{
				return false;
			}
		}

		public override bool SupportsContextInformation
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Achte auf die richtige Reihenfolge der Tabelleneinträge für columnsflags.
		/// </summary>
		public override DataTable GetTranslationColumns()
		{
			//Vorgabe werden mit den Daten aus Constants gefüllt.
			//die Culcol wird für die individuellen spaltenzeilen zugefügt.
			DataTable dt = new DataTable();
			// Rows follow in a fixed order: the fixed translation fields, one row per culture,
			// then TextID.
			foreach (Constants.FieldDef field in Constants.FIELDS_COLDEF)
			{
				dt.Columns.Add(field.name, field.type);
			}

			//set field default values:
			foreach (Constants.FieldDef coldef in Constants.FIELDS_TRANSLATION)
			{
				DataRow fieldDef = dt.NewRow();
				fieldDef["columnname"] = coldef.name;
				fieldDef["sourcetable"] = "JavaPropertiesDataSource";
				fieldDef["columntype"] = coldef.type;
				fieldDef["defaultvalue"] = coldef.defaultvalue;
				// Among the fixed fields only RowChanged_Internal is writable, and only lineno is
				// visible.
				if (coldef.name != "RowChanged_Internal")
				{
					fieldDef["readonly"] = true;
				}
				else
				{
					fieldDef["readonly"] = false;
				}
				fieldDef["displayname"] = coldef.name;
				if (coldef.name == "lineno")
					fieldDef["visible"] = true;
				else
					fieldDef["visible"] = false;
				fieldDef["xmlexportfield"] = coldef.name;
				fieldDef["isinternal"] = coldef.isinternal;
				fieldDef["isunique"] = coldef.isunique;

				dt.Rows.Add(fieldDef);
			}

			//foreach loop with all cultures.
			foreach (CultureEntry entry in CulCol.getAllCuls())
			{
				DataRow fieldDef;
				fieldDef = dt.NewRow();
				fieldDef["columnname"] = entry.GetEffColName();
				fieldDef["sourcetable"] = "JavaPropertiesDataSource";
				fieldDef["columntype"] = typeof(string);
				fieldDef["readonly"] = false;
				// The display name comes from the effective culture.
				fieldDef["displayname"] = entry.EffDispName;
				fieldDef["visible"] = true;
				fieldDef["defaultvalue"] = "";
				fieldDef["xmlexportfield"] = "";
				fieldDef["isinternal"] = false;
				fieldDef["isunique"] = false;

				dt.Rows.Add(fieldDef);
			}

			DataRow fieldDef1;
			fieldDef1 = dt.NewRow();
			fieldDef1["columnname"] = "TextID";
			fieldDef1["sourcetable"] = "JavaPropertiesDataSource";
			fieldDef1["columntype"] = typeof(string);
			// TextID is shown but is read-only.
			fieldDef1["readonly"] = true;
			fieldDef1["displayname"] = "TextID";
			fieldDef1["visible"] = true;
			fieldDef1["defaultvalue"] = "";
			fieldDef1["xmlexportfield"] = "";
			fieldDef1["isinternal"] = false;
			fieldDef1["isunique"] = false;
			dt.Rows.Add(fieldDef1);
			return dt;
		}

		public override void Close()
		{
			// The own streams are moved into the lists first, so the loops below close them and
			// delete the own .tmp as well.
			if (null != m_workfilestream)
				ShiftStreams();
			if (!IsReadOnly)
			{
				try
				{
					String filename;
					foreach (DictionaryEntry temp in workFileStreamList)
					{
						if (temp.Value != null)
						{
							filename = (temp.Value as FileReaderWriter).Name;
							(temp.Value as FileReaderWriter).Close();

							// Work copies are deleted only after their stream is closed.
							if (File.Exists(filename))
								File.Delete(filename);
							filename = "";
						}
					}
				}
				catch (DataSourceException)
				{
					throw new DataSourceException("Fehler beim schließen der temporären Dateien");
				}
			}
			foreach (DictionaryEntry temp in fileStreamList)
			{
				if (temp.Value != null)
					(temp.Value as FileReaderWriter).Close();
			}
			workFileStreamList.Clear();
			fileStreamList.Clear();
			sourceCulture = null;
			propertyFiles.Clear();
			this.m_filestream = null;
			this.m_workfilestream = null;
		}

		public override ValueValidationType IsValidValue(string column, Object value)
		{
			return ValueValidationType.Valid;
		}

		/// <summary>
		/// Writes flagged rows for the given cultures into the work copies, optionally backs up
		/// each culture's original, then copies every .tmp over its original.
		/// </summary>
		public override void SaveTranslations(List<Cul> cultures, bool backup, BackupFileFormat backupformat)
		{
			if (null != m_workfilestream)
				ShiftStreams();
			if (IsReadOnly)
				throw new InvalidOperationException("SaveTranslations: File is readonly");

			try
			{
				this.SaveTranslations(m_tblCache, cultures);

				// The protected overload leaves the own streams in the m_ fields, so they are
				// moved into the lists again before the copy loop.
				if (null != m_workfilestream)
					ShiftStreams();

				foreach (Cul lang in cultures)
				{
					if (backup)
						Helpers.BackupFile((fileStreamList[lang.Name] as FileReaderWriter).Name, backupformat);
				}

				String filename;
				// Every stream in the list is copied over its original, not just the ones named in
				// cultures.
				foreach (DictionaryEntry tempdata in fileStreamList)
				{
					filename = (tempdata.Value as FileReaderWriter).Name;
					(tempdata.Value as FileReaderWriter).Close();
					(workFileStreamList[tempdata.Key] as FileReaderWriter).Close();
					// Both streams are closed first so the original can be overwritten.
					File.Copy(filename + ".tmp", filename, true);
					filename = "";
				}

				// Mark rows as unchanged
				foreach (DataRow row in m_tblCache.Rows)
					row["RowChanged_Internal"] = false;
			}
			catch (Exception e)
			{
				// DataSourceExceptions pass through as they are; anything else is wrapped.
				if (e is DataSourceException)	//gibt die Fehlermeldung weiter wenn schon von mir
					throw;
				else
					throw new DataSourceException("Saving the DataSource failed.", e);
			}
			finally
			{
				// Whether or not saving succeeded, the lists are refilled. Copies are made only
				// for files without one, since the .tmp files survive the copy.
				fileStreamList.Clear();
				workFileStreamList.Clear();
				List<string> alltxtfiles = GetPropertyFilePaths(Filename);
				List<string> worktxtfiles = GetWorkPropertyFilePaths(Filename);
				if (!IsReadOnly)
					CreateTemporaryPropertyFiles(worktxtfiles);
				// alltxtfiles includes the opened file, so its streams land in the lists and the
				// final ShiftStreams pulls them back into the m_ fields.
				OpenAllFileStreams(alltxtfiles);
			}
			HasChanged = false;
			OnDataSourceChanged();
			if (null == m_workfilestream)
				ShiftStreams();
		}

		/// <summary>
		/// Returns false only for an extension other than .properties. A short name, an unknown
		/// culture suffix, fewer than two siblings or a file that fails to load throws instead.
		/// </summary>
		public static Boolean SupportsFormat(string filename)
		{
			if (Path.GetFileNameWithoutExtension(filename).Length < 4)
				throw new DataSourceException("Der Dateiname ist zu kurz um den Basisnamen eindeutig zu bestimmen.");
			Boolean isSupportedCulture = CreateSupportedCulturesList().Contains(GetBaseAndCulture(filename)[1]);
			if (!isSupportedCulture)
				throw new DataSourceException("Die Sprache der Quelldatei wird nicht unterstützt.");

			if (Path.GetExtension(filename) == ".properties")
			{
				List<String> filelist = GetPropertyFilePaths(filename);
				// At least two files are needed: the opened one and one more translation.
				if (filelist.Count < 2)
					throw new DataSourceException("Es sind zuwenig Java Properties Dateien, mit dem gleichen Basisnamen ,im Verzeichnis vorhanden." +
												  "Oder es sind nicht ausreichend Java Properties Dateien vorhanden, " +
												  "deren Sprache unterstützt wird.");

				foreach (string temp in filelist)
				{
					using (FileReaderWriter filest = new FileReaderWriter(temp, true))
					{
						JavaProperties properties = new JavaProperties();
						try
						{
							properties.Load(filest);
						}
						catch (Exception e)
						{
							throw new DataSourceException("Dateien konnten nicht geladen werden", e);
						}
					}
				}
				return true;
			}
			return false;
		}

		#endregion Public Methods 

		#region Protected Methods (1) 

		//Save all datarows->fields into their .properties entry with CulNameString 
		protected override void SaveTranslations(Object data, List<Cul> cultures)
		{
			if (m_workfilestream != null)
				ShiftStreams();
			if (!(data is DataTable))
				throw new DataSourceException("JavaPropertiesDataSource: SaveTranslationsTo: Wrong data format.");

			if (GetPropertyFilePaths(Filename).Count < 2)
				throw new DataSourceException("Einlesen der Daten ist fehlgeschlagen. " +
											  "Weniger als 2 Properties-Dateien im Quellordner vorhanden.");

			foreach (Cul lang in cultures)
			{
				DataTable readtable = ((DataTable)data);
				JavaProperties properties = new JavaProperties();

				(workFileStreamList[lang.Name] as FileReaderWriter).Seek(0, SeekOrigin.Begin);

				// Each culture's work copy is reread from its start, so keys saved earlier are
				// kept and flagged rows overwrite only their own keys.
				properties.Load(workFileStreamList[lang.Name] as FileReaderWriter);


				int i = 0;
				for (; i < readtable.Rows.Count; ++i)
				{
					DataRow temprow = readtable.Rows[i];
					// Only rows flagged by HandleColumnChanged are written, keyed by TextID, with
					// values taken from the culture's ColNameText column.
					if ((bool)temprow["RowChanged_Internal"])
					{
						properties[temprow["TextID"]] = temprow[lang.ColNameText];
					}
				}

				string filepath = (workFileStreamList[lang.Name] as FileReaderWriter).Name;
				(workFileStreamList[lang.Name] as FileReaderWriter).Close();
				// FileMode.Create truncates the copy, which is then rewritten with all properties
				// and reopened under the same key.
				FileStream newfilestream = new FileStream(filepath, FileMode.Create, FileAccess.Write);
				properties.Store(newfilestream, "");
				newfilestream.Close();
				workFileStreamList[lang.Name] = (new FileReaderWriter(filepath, false));
			}
			HasChanged = false;
			OnDataSourceChanged();
			if (m_workfilestream==null)
				ShiftStreams();
		}


		#endregion Protected Methods 

		/// <summary>
		/// Any edit outside the two internal flag columns sets RowChanged_Internal, which the save
		/// uses to pick rows.
		/// </summary>
		private void HandleColumnChanged(object sender, System.Data.DataColumnChangeEventArgs e)
		{
			// Rows that are being deleted are rejected.
			if (e.Row.RowState == System.Data.DataRowState.Deleted)
				throw new System.NotSupportedException("row deletion is not supported.");

			// Setting the flag below fires this handler again; this return stops the recursion.
			if (e.Column.ColumnName == "RowChanged_Internal" || e.Column.ColumnName == "RowNew_Internal")
				return;

			e.Row["RowChanged_Internal"] = true;
			HasChanged = true;
			this.OnDataSourceChanged();
		}
	}
}
