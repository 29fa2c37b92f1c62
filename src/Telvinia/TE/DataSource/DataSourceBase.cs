/*
 * Defines the abstract base that every translation data source derives from. It holds the
 * in-memory row table, the length and font dictionaries, the culture selection, and the ini and
 * history objects, which are loaded lazily; derived readers supply opening, locking, import and
 * statistics. The static CreateFileDatasource is the entry point: it rejects empty files, picks a
 * reader by lower-cased extension and each reader's SupportsFormat probe, applies the read-only
 * flag, then calls Open. Row edits go through CreateTranslation, AddTranslation and
 * RemoveTranslation, which all require CanAddNewRecords, set HasChanged and raise
 * DataSourceChanged, while warnings and field changes reach listeners through the protected On...
 * raisers.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Windows.Forms;
using System.Xml.Linq;

using Telvinia;
using Telvinia.Data;
using Telvinia.Data.RalroRix;
using Telvinia.DbFactory;
using Telvinia.Diagnostics;
using Telvinia.Globalization;
using Telvinia.IO.Stream;
using Telvinia.Spreadsheet;
using Telvinia.TE.Components;
using Telvinia.TE.Forms;
using Telvinia.TE.XML;
using Kajabity.Tools.Java;

#endregion

namespace Telvinia.TE.DataSource
{
	/// <summary>
	/// Receives the row id and the column name of a changed field; raised only through
	/// OnDataChanged.
	/// </summary>
	public delegate void DataChangedHandler(int id, string column);
	/// <summary>
	/// Receives an already localized and formatted warning text built by OnDataSourceWarning.
	/// </summary>
	public delegate void DataSourceWarningHandler(string warning);

	public abstract class DataSourceBase : IWorker, IDisposable
	{
		#region Fields
		/// <summary>
		/// Row table shared by the row-editing methods, ClearTextColumn and GetWordCount; its rows
		/// are read through the "id", "translatable" and "contenttype" columns plus each culture's
		/// ColNameText column.
		/// </summary>
		protected DataTable m_tblCache;
		/// <summary>
		/// Keyed by length reference; may stay null, which HasLengthInfo and GetLengthInfo treat
		/// the same as an empty dictionary.
		/// </summary>
		protected Dictionary<string, LengthInfo> m_lengthinfo;
		/// <summary>
		/// Keyed by reference and exposed unchanged through FontInfo; it may be null until a
		/// derived source fills it.
		/// </summary>
		protected Dictionary<string, FontCalc> m_fontinfo;
		protected ITranslationMemory m_connected_translation_memory;
		#endregion
		#region Events
		/// <summary>
		/// Raised whenever the contents of the datasource changes as the result of a Add, Remove or Update
		/// </summary>
		public event EventHandler DataSourceChanged;
		/// <summary>
		/// Raised whenever the value of a field of a row changes, indicates the ID of the row and the column that was changed
		/// </summary>
		public event DataChangedHandler DataChanged;
		public event DataSourceWarningHandler DataSourceWarning;
		#endregion
		#region Properties
		/// <summary>
		/// The base has no user, so reading this throws ArgumentException unless a derived source
		/// overrides it.
		/// </summary>
		public virtual string Username
		{
			get
			{
				throw new ArgumentException("Datasource has no local user");
			}
		}
		/// <summary>
		/// Throws like Username unless overridden, so callers must not read it on sources without a
		/// local user.
		/// </summary>
		public virtual string PasswordPlain
		{
			get
			{
				throw new ArgumentException("Datasource has no local user");
			}
		}
		/// <summary>
		/// Provides the Cultures for the file
		/// </summary>
		public CultureCollection CulCol { get; private set; }

		/// <summary>
		/// Provides the effective Source-Culture
		/// </summary>
		public Cul EffSrcCul
		{
			get
			{
				// No source culture chosen yet yields null instead of a NullReferenceException;
				// CulCol itself is never null because the constructor creates it.
				if (CulCol.Src == null)
				{
					return null;
				}//if

				return CulCol.Src.Eff;
			} //get
		}//EffSrcCul

		/// <summary>
		/// Provides the effective Target-Culture
		/// </summary>
		public Cul EffTgtCul
		{
			get
			{
				// Same null rule as EffSrcCul, applied to the target culture.
				if (CulCol.Tgt == null)
				{
					return null;
				}//if

				return CulCol.Tgt.Eff;
			} //get
		}//EffTgtCul
		/// <summary>
		/// Returns the IniObject for the datasource, this gets the data from the Datasource only on the first access, each later access 
		/// receives the cached object.
		/// </summary>
		public IniObject IniObject
		{
			get
			{
				// The cache is keyed only on null, so a source whose GetIniObject returns null
				// calls it again on every access.
				if (m_iniobject == null)
				{
					m_iniobject = GetIniObject();
				}
				return m_iniobject;
			}
		}
		private IniObject m_iniobject;

		/// <summary>
		/// Returns the History of the opened datasource or the <see cref="History"/> object.
		/// This is an empty History, if the DataSouce was <c>not</c> opened
		/// otherwise it returns the previous saved History Element.
		/// </summary>
		public History History
		{
			get
			{
				// Loaded once through the derived GetHistoryObject; later reads return the same
				// instance, so changes made to it persist for the session.
				if (m_history == null)
				{
					m_history = GetHistoryObject();
				}
				return m_history;
			}
		}
		private History m_history;
		/// <summary>
		/// Gets/sets True if the datasource cannot be changed
		/// </summary>
		public bool IsReadOnly
		{
			get
			{
				// Set by CreateFileDatasource before Open runs, so a derived Open can already
				// honour it.
				return m_isreadonly;
			}
			protected set
			{
				m_isreadonly = value;
			}
		}
		private bool m_isreadonly;

		/// <summary>
		/// This flag determines inside a code block, if the <see cref="DataSourceChanged"/> event
		/// should be raised. Raise the events at some critical points in code might be a 
		/// performance break.<para/>
		/// Set the flag to true so that it wont be raised.<para/>
		/// Don't forget to set it to <c>False</c> after the critical code section.
		/// </summary>
		public bool SuspendColumnChanged
		{
			get
			{
				return m_suspendcolumnchanged;
			}
			set
			{
				m_suspendcolumnchanged = value;
			}
		}
		private bool m_suspendcolumnchanged;

		/// <summary>
		/// Flag with read only - is true to notify, that the DataSource was changed as compared to 
		/// the originally opened file.
		/// </summary>
		public bool HasChanged
		{
			get
			{
				// Set by AddTranslation and RemoveTranslation and by derived sources; the base
				// never clears it.
				return m_haschanged;
			}
			protected set
			{
				m_haschanged = value;
			}
		}
		private bool m_haschanged;

		/// <summary>
		/// Gets the loaded file if <see cref="Open"/> was called, else an empty string
		/// </summary>
		public string Filename
		{
			get
			{
				return m_filename;
			}
			protected set
			{
				m_filename = value;
			}
		}
		private string m_filename;

		/// <summary>
		/// Returns true if datasource supports the function SaveAs
		/// </summary>
		public virtual bool CanSaveAs
		{
			get
			{
				return true;
			}
		}
		#endregion
		#region Public Functions

		/// <summary>
		/// Prepare a new empty row
		/// It will be created, but won not be automatically added to the DataSource.
		/// Use <see cref="AddTranslation"/> to add it.
		/// </summary>
		/// <returns></returns>
		public DataRow CreateTranslation()
		{
			// Same guard as AddTranslation and RemoveTranslation: all three refuse when the source
			// cannot take new records, before touching the table.
			if (CanAddNewRecords == false)
			{
				throw new NotSupportedException(LanguageTexts.DefaultTexts.GetText("session.CreateNotAllowedError"));
			}
			return Helpers.NewRow(m_tblCache); //will not createan entry in the DataSource until AddTranslation is called 
		}

		/// <summary>
		/// Adds a new translation, or modified translation
		/// Does not automatically call save, so when quitting the application a question might pop up
		/// asking you to save your changes
		/// 
		/// </summary>
		/// <param name="row"></param>
		public void AddTranslation(DataRow row)
		{
			if (CanAddNewRecords == false)
			{
				throw new NotSupportedException(LanguageTexts.DefaultTexts.GetText("session.CreateNotAllowedError"));
			}
			// Adding a row that already belongs to the table would throw, so an attached row that
			// was only edited is skipped here but still marks the source changed and raises the
			// event.
			if (m_tblCache.Rows.IndexOf(row) == -1)
			{
				m_tblCache.Rows.Add(row);
			}
			// Set whether or not a row was appended, because an edited existing row is also a
			// change.
			m_haschanged = true;
			OnDataSourceChanged();
		}//AddTranslation

		/// <summary>
		/// Removes the translation with the specified id, if the translation exists in the datasource
		/// </summary>
		/// <param name="id"></param>
		public void RemoveTranslation(object id)
		{
			if (CanAddNewRecords == false)
			{
				throw new NotSupportedException(LanguageTexts.DefaultTexts.GetText("session.CreateNotAllowedError"));
			}
			// The id is compared with Equals on the boxed column value, so the types must match:
			// an int 5 does not equal a long 5 and ends in the ArgumentException below.
			foreach (DataRow row in m_tblCache.Rows)
			{
				if (row["id"].Equals(id))
				{
					// The return right after Remove matters because changing the collection ends
					// the foreach enumeration; only the first row with the id is removed.
					m_tblCache.Rows.Remove(row);
					m_haschanged = true;
					OnDataSourceChanged();
					return;
				}
			}
			// Reached only when no row matched, so a missing id fails loudly instead of passing
			// silently.
			throw new ArgumentException("row does not exist");
		}
		#endregion

		/// <summary>
		/// Clears the text of one culture in the given rows, row by row, keeping the structure its
		/// content-type parser returns; it can stop early on cancellation, leaving the earlier rows
		/// already cleared.
		/// </summary>
		public virtual void ClearTextColumn(List<DataRow> rows, Cul culture)
		{
			int i = 0;
			foreach (DataRow row in rows)
			{
				if (CancellationPending)
				{ return; }
				string differencetextsingle = row[culture.ColNameText].ToString();

				// The parser is chosen per row from its content type, so rows of different content
				// types in one call are each parsed and rebuilt in their own format.
				TextParserBase etp = TextParserFactory.GetParser(row["contenttype"].ToString());
				IDocument doc = etp.ParseData(differencetextsingle);
				doc.ClearText();
				row[culture.ColNameText] = etp.GetData(doc);
				// Progress is taken before the counter increments, so four rows report 0, 25, 50
				// and 75; an empty list never runs the loop and never divides by zero.
				ReportProgress((i++ * 100) / rows.Count);
			}
		}

		#region Misc Functions
		/// <summary>
		/// Clears all entries in the internal structures.
		/// </summary>
		public abstract void Close();

		/// <summary>
		/// Abstract function to retrieve text references to global strings.
		/// </summary>
		/// <returns><see cref="IniObject"/> with global strings.
		/// This function will return null, if reference lists are not supported by source.
		/// </returns>
		protected abstract IniObject GetIniObject();
		#endregion
		#region Data Retrieval Funcs

		/// <summary>
		/// If this Datasource contains LengthInfo, this flag will return True.
		/// This is then used in the layout engine for retrieving the length info.
		/// </summary>
		public bool HasLengthInfo
		{ get { return (m_lengthinfo != null && m_lengthinfo.Count > 0); } }
		/// <summary>
		/// Will return the length info for the specified length reference - if exists.
		/// If not, it will return null;
		/// </summary>
		/// <param name="lengthref"></param>
		/// <returns></returns>
		public LengthInfo GetLengthInfo(string lengthref)
		{
			// A missing or unknown reference returns null instead of throwing
			// KeyNotFoundException.
			if (m_lengthinfo != null && m_lengthinfo.ContainsKey(lengthref)) { return m_lengthinfo[lengthref]; }
			return null;
		}

		/// <summary>
		/// Returns the Length Info dictionary for a datasource.
		/// </summary>
		public Dictionary<string, LengthInfo> LengthInfo
		{ get { return m_lengthinfo; } }

		/// <summary>
		/// Returns the font information for each reference as defined in  the translation data.
		/// </summary>
		public Dictionary<string, FontCalc> FontInfo
		{ get { return m_fontinfo; } }

		#endregion
		#region ABSTRACT FUNCTIONS

		/// <summary>
		/// Will unlock a particular cell in the sourcetable.
		/// </summary>
		/// <param name="sourcetable"></param>
		/// <param name="id"></param>
		/// <param name="column"></param>
		/// <param name="culture"></param>
		public abstract void UnlockCell(string sourcetable, object id, string column, string culture);

		/// <summary>
		/// Will lock the specified cell in the sourcetable.
		/// </summary>
		/// <param name="sourcetable"></param>
		/// <param name="id"></param>
		/// <param name="column"></param>
		/// <param name="culture"></param>
		/// <returns></returns>
		public abstract bool LockCell(string sourcetable, object id, string column, string culture);
		#endregion
		#region MAIN FUNCTIONS

		/// <summary>
		/// Retrieves the complete data from the specified Datasource and stores it in the IDatasource's internal data structure.
		/// </summary>
		public abstract bool Open();

		/// <summary>
		/// Returns a data table with all columns currently selected as source and target for translation operations.
		/// Every call will disconnect and reconnect the data relations so all users normally can be used with the new data.
		/// </summary>
		/// <returns></returns>
		public abstract DataTable GetTranslationColumns();

		#endregion MAIN FUNCTIONS
	
		#region Common SourceControl FUNCTIONS
		/// <summary>
		/// Returns the connected translation memories.
		/// Notice that this function will create a new instance of all translation memories found
		/// in the edit session xml file.
		/// The returned connections are NOT connected to the datasource and have to be connected through TranslationMemory.AddConnectedMemory
		/// </summary>
		public abstract ITranslationMemory GetConnectedTranslationMemory();
		/// <summary>
		/// Will connect the given translation memory to the datasource.
		/// </summary>
		/// <param name="tm"></param>
		public abstract void AddTranslationMemoryConnection(ITranslationMemory tm);
		/// <summary>
		/// Removes the connection of a translation memory if it exists.
		/// </summary>
		/// <param name="tm"></param>
		public abstract void RemoveTranslationMemoryConnection(ITranslationMemory tm);

		/// <summary>
		/// Will return all connected terminologies as TerminologyCollection;
		/// Notice that this function will create a new instance of all terminologies found
		/// in the edit session xml file - most likely this has to be added to the terminology engine through AddConnectedTerminology
		/// </summary>
		/// <returns></returns>
		public abstract TerminologyCollection GetConnectedTerminologies();
		/// <summary>
		/// Will add a terminology connection
		/// </summary>
		/// <param name="terminology"></param>
		public abstract void AddTerminologyConnection(ITerminology terminology);
		/// <summary>
		/// Will remove a connected terminology from the source
		/// </summary>
		/// <param name="terminology"></param>
		/// <returns></returns>
		public abstract bool RemoveTerminologyConnection(ITerminology terminology);
		/// <summary>
		/// Will return the underlying supported ApplicationType
		/// </summary>
		public abstract ApplicationType ApplicationType
		{
			get;
		}

		/// <summary>
		/// Will return true if the source supports WinCC-Tags, false otherwise
		/// </summary>
		public abstract bool SupportsWinCCTags
		{
			get;
		}

		/// <summary>
		/// Will return the type of file (gets stored in the session __for now__)
		/// </summary>
		public abstract FileType FileType
		{
			get;
		}

		/// <summary>
		/// Returns the maximum number of target cultures allowed for this datasource
		/// </summary>
		public abstract int MaxCultures
		{
			get;
		}
		/// <summary>
		/// Returns if the datasource supports save
		/// </summary>
		public abstract bool CanSave
		{
			get;
		}
		/// <summary>
		/// Returns true of the datasource allows adding new records
		/// </summary>
		public abstract bool CanAddNewRecords
		{
			get;
		}
		/// <summary>
		/// Returns if the datasource supports enhanced fonts
		/// </summary>
		public abstract bool CanChangeFonts
		{
			get;
		}
		/// <summary>
		/// Returns if the datasource supports export
		/// </summary>
		public abstract bool CanExport
		{
			get;
		}
		/// <summary>
		/// Returns if the datasource supports import
		/// </summary>
		public abstract bool CanImport
		{
			get;
		}
		/// <summary>
		/// Returns true if the datasource supports context information
		/// </summary>
		public abstract bool SupportsContextInformation
		{
			get;
		}

		/// <summary>
		/// Gets context information for a data source (if possible)
		/// returns null if context information is not available
		/// </summary>
		/// <returns></returns>
		public virtual IContextInformation GetContextInformation()
		{
			throw new NotImplementedException("The method or operation is not supported.");
		}

		/// <summary>
		/// All files that were included during the import process
		/// </summary>
		public abstract List<ImportedFileInfo> ImportedFiles
		{
			get;
		}
		/// <summary>
		/// Returns true if the datasource requires logon - this means a username and
		/// password is used to open the datasource
		/// </summary>
		public abstract bool RequiresAuthentication
		{
			get;
		}

		#endregion

		/// <summary>
		/// Opens a file as a data source; it throws DataSourceException for an empty file, an
		/// unknown extension or a file no candidate reader accepts, and returns an opened source
		/// otherwise.
		/// </summary>
		public static DataSourceBase CreateFileDatasource(string filename, bool isreadonly)
		{
			// Lower-casing makes ".CSV" and ".csv" pick the same branch.
			string ext = Path.GetExtension(filename).ToLowerInvariant();
			DataSourceBase ds = null;
			// The reader is disposed at the end of this block, so the file is no longer held by it
			// when the chosen data source opens it.
			using (FileReaderWriter frw = new FileReaderWriter(filename, isreadonly))
			{
				if (frw.IsEmpty)
				{ throw new DataSourceException(LanguageTexts.DefaultTexts.GetText("session.FileEmpty")); }
			}
			switch (ext)
			{
				case ".txt": if (WinCC7DataSource.SupportsFormat(filename)) { ds = new WinCC7DataSource(filename); } else { throw new DataSourceException(LanguageTexts.DefaultTexts.GetText("session.FileTypeError")); } break;
				// Several readers share this extension, so the order of probes decides: the first
				// SupportsFormat that accepts the content wins and the later ones are never asked.
				case ".csv":
					if (WinCC7DataSource.SupportsFormat(filename))
					{
						ds = new WinCC7DataSource(filename);
					}
					else if (IntouchDataSource.SupportsFormat(filename))
					{
						ds = new IntouchDataSource(filename);
					}
					else if (WinCCTLDataSource.SupportsFormat(filename))
					{
						ds = new WinCCTLDataSource(filename);
					}
					else if (WinCCVFDataSource.SupportsFormat(filename))
					{
						ds = new WinCCVFDataSource(filename);
					}
					else if (WinCCFlex2004DataSource.SupportsFormat(filename))
					{
						ds = new WinCCFlex2004DataSource(filename);
					}
					// ProTool's probe is the stricter one: it accepts no file that Flex 2005 would
					// leave, so it is asked before it.
					else if (ProtoolDataSource.SupportsFormat(filename))
					{
						ds = new ProtoolDataSource(filename);
					}
					else if (WinCCFlex2005CSVDataSource.SupportsFormat(filename))
					{
						ds = new WinCCFlex2005CSVDataSource(filename);
					}
					else
					{ throw new DataSourceException(LanguageTexts.DefaultTexts.GetText("session.FileTypeError")); }
					break;
				case ".dtx": if (TelviniaXMLDataSource.SupportsFormat(filename)) { ds = new TelviniaXMLDataSource(filename); } else { throw new DataSourceException(LanguageTexts.DefaultTexts.GetText("session.FileTypeError")); } break;
				case ".xml":
					if (LanguageTextDataSource.SupportsFormat(filename))
					{ ds = new LanguageTextDataSource(filename); }
					else { throw new DataSourceException(LanguageTexts.DefaultTexts.GetText("session.FileTypeError")); }
					break;
				// This extension is rejected outright with the same file-type error as an unknown
				// one.
				case ".tokens": throw new DataSourceException(LanguageTexts.DefaultTexts.GetText("session.FileTypeError"));
				case ".xls":
					// The workbook must pass this check before any content probe runs; otherwise a
					// distinct XLS error is thrown.
					if (!Helpers.CheckCanOpenXLS(filename))
					{ throw new DataSourceException(LanguageTexts.DefaultTexts.GetText("session.FileOpenXLSError")); }
					else
					{
						if (WinCCFlex2005XLSDataSource.SupportsFormat(filename))
						{ ds = new WinCCFlex2005XLSDataSource(filename); }
						else if (SimpleXLSDataSource.SupportsFormat(filename))
						{ ds = new SimpleXLSDataSource(filename); }
						else { throw new DataSourceException(LanguageTexts.DefaultTexts.GetText("session.FileTypeError")); }
					}
					break;
				case ".xlsx":
					// As for .csv, the first probe that accepts the content wins, with the simple
					// spreadsheet reader as the fallback.
					if (TIAV11DataSource.SupportsFormat(filename))
					{ ds = new TIAV11DataSource(filename); }
					else if (SimpleXLSDataSource.SupportsFormat(filename))
					{ ds = new SimpleXLSDataSource(filename); }
					else { throw new DataSourceException(LanguageTexts.DefaultTexts.GetText("session.FileTypeError")); }
					break;
				case ".tf_":
					if (EPlan5DataSource.SupportsFormat(filename))
					{ ds = new EPlan5DataSource(filename); }
					else { throw new DataSourceException(LanguageTexts.DefaultTexts.GetText("session.FileTypeError")); }
					break;
				case ".mdb":
					if (AccessDataSource.SupportsFormat(filename))
					{ ds = new AccessDataSource(filename); }
					else { throw new DataSourceException(LanguageTexts.DefaultTexts.GetText("session.FileTypeError")); }
					break;
				case ".properties":
					if (JavaPropertiesDataSource.SupportsFormat(filename))
					{ ds = new JavaPropertiesDataSource(filename); }
					else { throw new DataSourceException(LanguageTexts.DefaultTexts.GetText("session.FileTypeError")); }
					break;
				default: throw new DataSourceException(LanguageTexts.DefaultTexts.GetText("session.FileTypeError"));
			}
			try
			{
				// Set on the field before Open so the reader opens with the right mode.
				ds.m_isreadonly = isreadonly;
				ds.Open();
			}
			catch (DataSourceException)
			{
				// Only a DataSourceException closes the half-opened source before it is rethrown;
				// other exceptions leave this catch and propagate unchanged.
				if (ds != null)
				{
					ds.Close();
					ds = null;
				}
				throw;
			}
			return ds;
		}//CreateFileDatasource

		public virtual ValidateUserResult ValidateUser(string username, string password)
		{
			// The base accepts any user and password; derived sources may override this.
			return ValidateUserResult.OK;
		}
		/// <summary>
		/// Sums words of one culture over translatable rows only, after StringOps.SubstituteXMLText
		/// has processed the text by the row's content type; rows left empty add nothing.
		/// </summary>
		public int GetWordCount(Cul culture)
		{
			int wordlen = 0;
			foreach (DataRow dr in m_tblCache.Rows)
			{
				if ((bool)dr["translatable"])
				{
					string text = (string)dr[culture.ColNameText];
					var parsedcontenttype = TEContentType.ParseContentType(dr["contenttype"]);
					text = StringOps.SubstituteXMLText(text,
									 false,
									 true, parsedcontenttype);
					// Empty text after substitution is skipped so it never reaches the splitter; a
					// row that splits into two words and an empty row together give 2.
					if (text != "")
					{
						List<string> wordlist = StringOps.SplitWordsForStatistics(text);
						wordlen += wordlist.Count;						
					}//if
				}//if
			}//foreach
			return wordlen;
		}

		/// <summary>
		/// The base implementation throws, so font changes work only where a derived source
		/// overrides this; CanChangeFonts reports that support.
		/// </summary>
		public virtual void ChangeFonts(Dictionary<CultureEntry, string> fonts, bool backup, BackupFileFormat backupformat)
		{
			throw new NotImplementedException("The method or operation is not supported.");
		}

		/// <summary>
		/// The text id is looked up and formatted only when someone listens, so args must match the
		/// placeholders of the localized text.
		/// </summary>
		protected virtual void OnDataSourceWarning(string textid, params object[] args)
		{
			if (DataSourceWarning != null)
			{
				DataSourceWarning(String.Format(LanguageTexts.DefaultTexts.GetText(textid), args));
			}
		}
		/// <summary>
		/// Raises the DataSourceChanged Event
		/// </summary>
		protected virtual void OnDataSourceChanged()
		{
			// Raised unconditionally by AddTranslation and RemoveTranslation after each change.
			if (DataSourceChanged != null)
			{
				DataSourceChanged(this, EventArgs.Empty);
			}
		}
		/// <summary>
		/// Raises the DataChanged Event
		/// </summary>
		protected virtual void OnDataChanged(int id, string column)
		{
			if (DataChanged != null)
			{
				DataChanged(id, column);
			}
		}

		/// <summary>
		/// Derived sources decide per column whether a value is acceptable; the base has no rule of
		/// its own.
		/// </summary>
		public abstract ValueValidationType IsValidValue(string column, object value);

		public abstract void ImportData(DataTable tbl, Cul src, Cul tgt);

		/// <summary>
		/// nwarnings returns how many warnings the import produced, as counted by the derived
		/// source.
		/// </summary>
		public abstract void ImportTranslations(DataTable import, Cul src, Cul tgt, bool overwrite, bool update_tm, out int nwarnings);

		public abstract int GetTextCount();

		public abstract string[] GetStatistics(Cul culture);

		/// <summary>
		/// Supplies the value cached by the History property on first read.
		/// </summary>
		protected abstract History GetHistoryObject();

		public abstract int GetTermCount(string txt);

		public abstract List<object[]> GetTranslationsMatchingTerm(BackgroundWorker worker, string term, Cul srccul, Cul tgtcul);

		public abstract DataTable GetTranslations();


		/// <summary>
		/// Creates the culture collection before any derived constructor runs, so EffSrcCul and
		/// EffTgtCul can always reach CulCol.
		/// </summary>
		public DataSourceBase()
		{
			CulCol = new CultureCollection();
		}

		public abstract TelviniaXMLDocument GetXML();

		public abstract TelviniaXMLDocument GetXML(List<DataRow> datarowlist);

		/// <summary>
		/// The base implementation always throws NotImplementedException; only overriding sources
		/// support XML import.
		/// </summary>
		public virtual int ImportXML(TelviniaXMLDocument import, ImportModes importmode)
		{
			throw new NotImplementedException();
		}

		public abstract void Dispose();
	}

}
