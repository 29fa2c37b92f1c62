/*
 * Adapts a TelviniaXMLDocument to the editor's data-source model. Open and InitOpen load the
 * document from the work stream and register its cultures. GetTranslations then builds a cached
 * DataTable with one row per entry and text, edit state, change user and change date columns for
 * each culture. After that it subscribes HandleColumnChanged, so later cell edits are written back
 * into the document, mark HasChanged and raise OnDataSourceChanged. Saving serializes the whole
 * document into the work stream and copies the work file over the target file. Embedded TMX, TBX,
 * context information and an ini object are read from nodes of the same XML document, and their
 * change events feed back into HasChanged.
 */
namespace Telvinia.TE.DataSource {
	using System;
	using Telvinia.Globalization;
	using System.Data;
	using System.Collections.Generic;
	using System.IO;
	using Telvinia.TE.XML;
	using System.Xml;
	using System.Xml.Schema;
	using Telvinia.Data;
	using System.Text;
	using Telvinia.IO.Stream;
	using Telvinia.TE.Components;
	using Telvinia.Diagnostics;
	using System.ComponentModel;
	using TEMaster;

	/// <summary>
	/// represents DataSource for the TELVINIA-XML Format
	/// </summary>
	public class TelviniaXMLDataSource : FileDataSource {
		public const string XML_DTD = "translation.dtd";
		public const string XML_XSD = "translation.xsd";
		/// <summary>
		/// Written into the document's Creator by the protected SaveTranslations on every save and
		/// autosave.
		/// </summary>
		private const string CREATOR_NAME = "TELVINIA Translation Editor";

		//DATA
		private TelviniaXMLDocument m_doc;
		/// <summary>
		/// Created lazily by GetContextInformation and reused afterwards, so its change handler is
		/// attached once per instance.
		/// </summary>
		private IContextInformation m_contextinfo;
		/// <summary>
		/// Set only by ValidateUser after a successful check; until then it is null, and edits
		/// record a null change user.
		/// </summary>
		private string m_username;

		//Method
		public TelviniaXMLDataSource(string filename)
			: base() {
			// Leaves m_doc null; Open creates an empty document, which InitOpen then loads from
			// the work stream.
			this.Filename = filename;
		}

		/// <summary>
		/// Wraps an already built document; Open keeps this instance instead of creating a new one.
		/// </summary>
		public TelviniaXMLDataSource(TelviniaXMLDocument doc)
			: base() {
			m_doc = doc;
		}

		//Accessors
		public override string Username {
			get { return m_username; }
		}

		public override bool SupportsWinCCTags {
			get {
				return true;
			}
		}

		public override Telvinia.TE.DataSource.ApplicationType ApplicationType {
			get {
				return Telvinia.TE.DataSource.ApplicationType.TELVINIA_Xml;
			}
		}

		public override Telvinia.TE.DataSource.FileType FileType {
			get { return Telvinia.TE.DataSource.FileType.XML; }
		}

		public override bool CanChangeFonts {
			get { return false; }
		}

		public override int MaxCultures {
			get { return -1; }
		}
		
		public override bool CanAddNewRecords {
			get { return false; }
		}

		public override bool SupportsContextInformation {
			get {
				return true;
			}
		}

		///<summary>
		///Gets and sets Comment from the Transation File.
		///</summary>
		public string Comment {
			get {
				return m_doc.Comment;
			}
			// Each of these document setters writes through to m_doc, marks the source dirty and
			// raises OnDataSourceChanged, so the value is written by the next save.
			set {
				m_doc.Comment = value;
				HasChanged = true;
				OnDataSourceChanged();
			}
		}

		///<summary>
		///Gets and sets Translation Task State
		///</summary>
		public TaskState TaskState {
			get { return m_doc.TaskState; }
			set {
				m_doc.TaskState = value;
				HasChanged = true;
				OnDataSourceChanged();
			}
		}

		///<summary>
		/// Gets and sets Export Date.
		/// </summary>
		public DateTime ExportDate {
			get { return m_doc.ExportDate; }
			set { m_doc.ExportDate = value; HasChanged = true; OnDataSourceChanged(); }
		}

		///<summary>
		///Gets and sets Translation Task Type.
		///</summary>
		public TaskType TaskType {
			get { return m_doc.TaskType; }
			set {
				m_doc.TaskType = value;
				HasChanged = true;
				OnDataSourceChanged();
			}
		}

		///<summary>
		///Gets and sets Task-ID of Translation Task.
		///</summary>
		public Guid TaskId {
			get { return m_doc.TaskId; }
			set { m_doc.TaskId = value; HasChanged = true; OnDataSourceChanged(); }
		}

		public override bool RequiresAuthentication {
			// True as soon as the document lists any user; ValidateUser then checks credentials
			// against that list.
			get { return m_doc.Users.Count != 0; }
		}

		//Private Methods
		/// <summary>
		/// Handles change events of the DataTableColumns and stores them into the XML.
		/// </summary>
		/// <param name="sender">The DataTable.</param>
		/// <param name="e">Event arguments (column and value).</param>
		private void HandleColumnChanged(object sender, DataColumnChangeEventArgs e) {
			// A detached row has not been added to the table and has no document entry to update,
			// so the change is ignored.
			if (e.Row.RowState == DataRowState.Detached)
				return;
			if (e.Row.RowState == DataRowState.Deleted)
				throw new NotSupportedException("row deletion is not supported.");

			// Culture columns carry the IETF name after the bar, so a column such as "txt|de-DE"
			// splits into "txt" and "de-DE", and split[1] resolves the culture.
			if ( e.Column.ColumnName.StartsWith("txt|") ) {
				// The id written by GetTranslations is the only key from a table row back to its
				// document entry.
				int id = (int) e.Row["id"];
				TelviniaXMLEntry de = m_doc[id];
				string[] split = e.Column.ColumnName.Split('|');
				Cul cult = CulFac.FromIETF(split[1], false);
				// The new cell value is taken from ProposedValue and stored with the current user
				// and the local time.
				de[cult].Text = e.ProposedValue.ToString();
				de[cult].ChangeUser = m_username;
				de[cult].ChangeDate = DateTime.Now;
				HasChanged = true;
				OnDataSourceChanged();

				// Assigning the editstate cell raises ColumnChanged again, so the editstate branch
				// below re-enters this handler and stores Edited in the document.
				if (e.Row["editstate|" + cult.Name].ToString().Equals(EditState.NotEdited.ToString())) {
					e.Row["editstate|" + cult.Name] = EditState.Edited.ToString();
				}

				// Listeners are notified for the editstate column even when its value was already
				// something other than NotEdited.
				OnDataChanged(id, "editstate|" + cult.Name);
				// Only edits to the effective target culture reach the translation memory,
				// together with that row's source text, its content type, both effective cultures
				// and the document name.
				if (m_connected_translation_memory != null && e.Column.ColumnName.Equals(CulCol.Tgt.GetEffColName())) {
					TEContentType contentType = TEContentType.ParseContentType(
								e.Row["contenttype"]);
					m_connected_translation_memory.UpdateEntry(
							e.Row[CulCol.Src.GetEffColName()].ToString(),
							e.Row[CulCol.Tgt.GetEffColName()].ToString(),
							contentType,
							CulCol.Src.Eff,
							CulCol.Tgt.Eff,
							m_doc.Name);
				}
			}
			else if ( e.Column.ColumnName.StartsWith("editstate|") ) {
				string[] split = e.Column.ColumnName.Split('|');
				Cul cult = CulFac.FromIETF(split[1], false);
				TelviniaXMLText text = m_doc[(int) e.Row["id"]][cult];
				// The state is parsed by enum name, so a value that is not an EditState name makes
				// Enum.Parse throw.
				text.EditState = (EditState) Enum.Parse(typeof(EditState), e.ProposedValue.ToString());
				text.ChangeUser = m_username;
				text.ChangeDate = DateTime.Now;
				HasChanged = true;
				OnDataSourceChanged();
			}

		}

		/// <summary>
		/// fills the TelviniaXMLData from the TranslationFile.
		/// </summary>
		/// <returns>true if succesful.</returns>
		public bool InitOpen() {
			// Loads the document, registers its cultures and rebuilds the cache table. Cultures
			// are registered first because GetTranslations creates columns from
			// CulCol.getAllCuls(). When no work stream exists, the document is used as it stands.
			try {
				// has this DataSource been opened ealier?
				if ( m_workfilestream != null )
					m_doc.Load(m_workfilestream);

				// synchronize cultures of datasource and document
				foreach ( Cul c in m_doc.Cultures )
					CulCol.AddInternalCulture(c, c.Name);

				//Fill cache table
				m_tblCache = null; // delete previous loaded translation tables
				// Nulling the cache first makes GetTranslations rebuild it instead of returning
				// the previous table.
				m_tblCache = this.GetTranslations();
				// A null result means GetTranslations saw a cancellation request.
				if ( m_tblCache == null )
					// filling was aborted
					return false;
			}
			catch ( XmlSchemaValidationException ) {
				// A schema validation failure yields false rather than an exception, with the
				// document and cache cleared.
				m_doc = null;
				m_tblCache = null;
				return false;
			}
			catch ( Exception ex ) {
				m_doc = null;
				m_tblCache = null;
				// Other failures also clear the document and cache; a DataSourceException is
				// rethrown as is, and anything else is wrapped in one.
				if ( ex is DataSourceException ) throw ex;
				else throw new DataSourceException("An error occured on parsing the file.", ex);
			}
			return true;
		}

		//Public Methods
		public override ITranslationMemory GetConnectedTranslationMemory() {
			// A memory is created only when the translation root has a "tmx" child. Each call then
			// builds a new TMXTranslationMemory and subscribes tmx_DataChanged to it. Without that
			// child, the previously stored value is returned.
			XmlNode tm = this.m_doc.TranslationRoot.SelectSingleNode("tmx");
			if ( tm != null ) {
				m_connected_translation_memory = new TMXTranslationMemory(m_doc.Document, m_username);
				m_connected_translation_memory.DataChanged += new EventHandler(tmx_DataChanged);
			}
			return m_connected_translation_memory;
		}

		public override TerminologyCollection GetConnectedTerminologies() {
			TerminologyCollection tbxcoll = new TerminologyCollection();
			// The collection holds at most one terminology, built from a "martif" child of the
			// translation root and named after Filename.
			XmlNode tbx = this.m_doc.TranslationRoot.SelectSingleNode("martif");
			if ( tbx != null ) {
				TBXTerminology terminoterm = new TBXTerminology(tbx);
				terminoterm.SetName(Filename);
				tbxcoll.Add(terminoterm);
				terminoterm.DataChanged += new EventHandler(tbxterm_DataChanged);
			}
			return tbxcoll;
		}

		public TEMaster.User GetUserWithRights(string username) {
			return m_doc.Users[username];
		}

		public override bool Open() {
			// The base Open runs before the document is created and loaded.
			base.Open();
			if ( m_doc == null )
				m_doc = new TelviniaXMLDocument();
			return this.InitOpen();
		}

		public override ValidateUserResult ValidateUser(string username, string password) {
			// The name must be a key in Users, and the password is compared with Equals against
			// the entry stored in UserPasswords.
			if ( !m_doc.Users.ContainsKey(username) )
				return ValidateUserResult.WrongUsername;
			if ( !m_doc.UserPasswords[username].Equals(password) )
				return ValidateUserResult.WrongPassword;
			// save username
			m_username = username;
			return ValidateUserResult.OK;
		}

		public override void Autosave(List<Cul> cultures) {
			if ( IsReadOnly ) return;
			if ( m_doc == null )
				return;
			// Serializing a copy keeps m_doc untouched by the Worker, Creator and Version stamping
			// done during the save. Filename and HasChanged are also left alone.
			TelviniaXMLDocument copy_doc = m_doc.Copy();
			SaveTranslations(copy_doc, cultures);
		}

		/// <summary>
		/// Writes the document into the work stream and optionally backs up Filename. It then
		/// closes the work stream, copies the work file over Filename and reopens the work stream.
		/// BackupFile is called before the work file overwrites Filename.
		/// </summary>
		public override void SaveTranslations(List<Cul> cultures, bool backup, BackupFileFormat backupformat) {
			if ( IsReadOnly )
				throw new InvalidOperationException("SaveTranslations: File is readonly");
			try {
				SaveTranslations(m_doc, cultures);
				if ( backup ) Helpers.BackupFile(Filename, backupformat);
				// save work file
				ReleaseFS();
				// The work stream is closed before File.Copy reads the work file.
				m_workfilestream.Close();
				File.Copy(m_workfilename, Filename, true);
				// reopen readonly
				AcquireFS(false);
				m_workfilestream = new FileReaderWriter(m_workfilename, false);
				// After a successful copy, every cached row's changed flag is cleared.
				foreach ( DataRow row in m_tblCache.Rows )
					row["RowChanged_Internal"] = false;
			}
			catch ( Exception ex ) {
				// save work file
				ReleaseFS();
				// On failure the work stream is reopened on the same work file so the source stays
				// usable; HasChanged stays true because the final assignment is skipped.
				m_workfilestream.Close();
				AcquireFS(false);
				m_workfilestream = new FileReaderWriter(m_workfilename, false);
				if ( ex is DataSourceException ) throw;
				else throw new DataSourceException("Saving the DataSource failed.", ex);
			}
			HasChanged = false;
		}

		/// <summary>
		/// Save As. With no file stream, an empty "&lt;filename&gt;.tmp" is created; otherwise the
		/// current file is copied there. The document is written to it and copied to the new name.
		/// Filename and the work file name then switch, so "out.xml" gets the work file
		/// "out.xml.tmp".
		/// </summary>
		public override void SaveTranslations(string filename, List<Cul> cultures) {
			if ( IsReadOnly )
				throw new InvalidOperationException("SaveTranslations: File is readonly");
			try {
				if ( m_filestream == null ) {
					FileStream fs = File.Create(filename + ".tmp");
					fs.Close();
				}
				else {
					if ( m_filestream != null ) {
						ReleaseFS();
					}
					if ( m_workfilestream != null ) m_workfilestream.Close();
					File.Copy(Filename, filename + ".tmp", true);
				}
				m_workfilestream = new FileReaderWriter(filename + ".tmp", false);
				SaveTranslations(m_doc, cultures);
				File.Copy(filename + ".tmp", filename, true);
				AcquireFS(false);
				this.Filename = filename;
				m_workfilename = filename + ".tmp";
			}
			catch ( Exception ex ) {
				// The error is logged, and the work stream is reopened on m_workfilename, which
				// still names the previous work file because the reassignment happens last.
				ErrorManager.Write(ex);
				// save work file
				ReleaseFS();
				m_workfilestream.Close();
				AcquireFS(false);
				m_workfilestream = new FileReaderWriter(m_workfilename, false);
				throw new DataSourceException("File could not be saved to " + filename, ex);
			}
			HasChanged = false;
		}

		/// <summary>
		/// Stamps the creator and the executing assembly's version, then replaces the work stream's
		/// whole content with the serialized document.
		/// </summary>
		protected override void SaveTranslations(Object data, List<Cul> cultures) {
			if ( ! ( data is TelviniaXMLDocument ) )
				throw new DataSourceException("TelviniaXmlDataSource: SaveTranslationsTo: Wrong data format.");

			// Save the XML
			TelviniaXMLDocument xmldoc = (TelviniaXMLDocument) data;
			((IWorker) xmldoc).Worker = this.Worker;
			xmldoc.Creator = CREATOR_NAME;
			xmldoc.Version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
			// move to the start of the stream
			// clear stream
			m_workfilestream.Seek(0, SeekOrigin.Begin);
			// Truncating after the seek keeps a shorter document from leaving trailing bytes of
			// the previous content.
			m_workfilestream.SetLength(0);
			xmldoc.Save(m_workfilestream);
		}

		void tbxterm_DataChanged(object sender, EventArgs e) {
			ITerminology it = sender as ITerminology;
			// The OR means a sub-object that reports no changes never clears a change that is
			// already pending.
			HasChanged |= it.HasChanged;
			OnDataSourceChanged();
		}

		void tmx_DataChanged(object sender, EventArgs e) {
			ITranslationMemory tmx = sender as ITranslationMemory;
			HasChanged |= tmx.HasChanged;
			OnDataSourceChanged();
		}

		void ctxtinfo_DataChanged(object sender, EventArgs e) {
			IContextInformation csv = sender as IContextInformation;
			HasChanged |= csv.HasChanged;
			OnDataSourceChanged();
		}

		/// <summary>
		/// Counts cached rows whose internal source text contains txt according to
		/// Helpers.ContainsTerm. An empty txt counts nothing, so it returns 0.
		/// </summary>
		public override int GetTermCount(string txt) {
			int count = 0;
			string source;
			foreach ( DataRow row in m_tblCache.Rows ) {
				source = row[CulCol.Src.GetIntColName()].ToString();
				if ( txt != "" && Helpers.ContainsTerm(source, txt) )
					count++;
			}
			return count;
		}

		protected override Telvinia.Data.IniObject GetIniObject() {
			// The node is searched anywhere under a dcctranslationfile element; when it is
			// missing, an empty iniobject element is appended to TranslationRoot.
			XmlNode node = m_doc.Document.SelectSingleNode("//dcctranslationfile/iniobject");
			if ( node == null ) {
				node = m_doc.Document.CreateElement("iniobject");
				m_doc.TranslationRoot.AppendChild(node);
			}
			IniObject obj = new IniObjectXML(node);
			// Don't forget to save the iniobject after editing a line
			obj.EntryChanged += delegate {
				HasChanged = true;
				obj.Save(false);
				OnDataSourceChanged();
			};
			return obj;
		}

		public override TelviniaXMLDocument GetXML() {
			return m_doc;
		}

		/// <summary>
		/// Returns the whole document regardless of the row list passed in.
		/// </summary>
		public override TelviniaXMLDocument GetXML(List<DataRow> datarowlist) {
			return m_doc;
		}

		public override int GetTextCount() {
			return m_doc.Translations.Count;
		}

		/// <summary>
		/// Returns the cached table when one exists. Otherwise it creates the columns, reads the
		/// font and length info, and adds one row per entry. Only then does it accept changes and
		/// attach the edit handler.
		/// </summary>
		public override DataTable GetTranslations() {
			if ( m_tblCache != null ) {
				return m_tblCache;
			}
			this.CreateTableColumns();
			m_fontinfo = m_doc.FontInfo;
			m_lengthinfo = m_doc.LenghtInfo;

			List<TelviniaXMLEntry> nodes = m_doc.Translations;
			int count = nodes.Count;
			int progress = 0;

			bool b_comment = m_doc.HasComment;
			foreach ( TelviniaXMLEntry it in nodes ) {
				if ( base.CancellationPending ) {
					return null;
				}
				// Integer percentage of rows processed: with 200 entries the 50th row reports 25.
				// With no entries the loop never runs, so there is no division by zero.
				base.ReportProgress((++progress * 100) / count);
				int id = it.Id;
				DataRow row = m_tblCache.NewRow();
				row["id"] = id; //Muss gesetzt werden - sonst kann nicht zurueckgeschrieben werden 

				row["contenttype"] = it.ContentType.Value.ToString();
				// After a recovery, every loaded row is flagged as changed; m_recovered is reset
				// at the end of a completed build.
				if ( m_recovered )
					row["RowChanged_Internal"] = true;

				// Comment cells are filled only when the document has comments, matching the
				// columns CreateTableColumns adds in that case.
				if ( b_comment ) {
					row["CommentEN"] = it.CommentEN ?? "";
					row["CommentDE"] = it.CommentDE ?? "";
				}
				foreach ( CultureEntry ce in CulCol.getAllCuls() ) {
					row[ce.Int.ColNameText] = it[ce.Int].Text;
					row["editstate|" + ce.Int.Name] = it[ce.Int].EditState.ToString();
					row["changeusr|" + ce.Int.Name] = it[ce.Int].ChangeUser;
					row["changedate|" + ce.Int.Name] = it[ce.Int].ChangeDate;
				}
				row["LengthRef"] = it.LengthRef;
				m_tblCache.Rows.Add(row);
			}
			// Accepting changes before subscribing HandleColumnChanged means the fill counts as
			// unchanged data and never reaches the handler.
			m_tblCache.AcceptChanges();

			m_tblCache.ColumnChanged += HandleColumnChanged;
			// The default is changed only after loading, so only rows added later start with
			// RowNew_Internal set to true.
			m_tblCache.Columns["RowNew_Internal"].DefaultValue = true;
			m_recovered = false;
			return m_tblCache;
		}

		/// <summary>
		/// Starts from the common translation table and adds the optional comment columns, four
		/// columns per culture named after the effective culture, and LengthRef.
		/// </summary>
		private void CreateTableColumns() {
			m_tblCache = Helpers.CreateTranslationDataTable();

			m_tblCache.TableName = "TelviniaXMLDataSource";

			DataColumn col;

			if ( m_doc.HasComment ) {
				col = new DataColumn("CommentEN", typeof(string));
				col.AllowDBNull = false;
				col.DefaultValue = "";
				m_tblCache.Columns.Add(col);

				col = new DataColumn("CommentDE", typeof(string));
				col.AllowDBNull = false;
				col.DefaultValue = "";
				m_tblCache.Columns.Add(col);
			}

			foreach ( CultureEntry cult in CulCol.getAllCuls() ) {
				col = new DataColumn(cult.Eff.ColNameText, typeof(string));
				col.AllowDBNull = false;
				col.DefaultValue = "";
				m_tblCache.Columns.Add(col);

				col = new DataColumn("editstate|" + cult.EffName, typeof(string));
				col.AllowDBNull = false;
				col.DefaultValue = EditState.NotEdited.ToString();
				m_tblCache.Columns.Add(col);

				col = new DataColumn("changeusr|" + cult.EffName, typeof(string));
				col.AllowDBNull = false;
				col.DefaultValue = "unknown";
				m_tblCache.Columns.Add(col);

				col = new DataColumn("changedate|" + cult.EffName, typeof(DateTime));
				col.AllowDBNull = false;
				col.DefaultValue = DateTime.MinValue;
				m_tblCache.Columns.Add(col);
			}

			col = new DataColumn("LengthRef", typeof(string));
			col.AllowDBNull = true;
			col.DefaultValue = 0;
			m_tblCache.Columns.Add(col);
		}

		/// <summary>
		/// Builds a metadata table with one row per column. Of the fixed fields, only
		/// RowChanged_Internal and RowNew_Internal are writable. Per culture, the text and
		/// editstate columns are writable, and editstate is the only visible one.
		/// </summary>
		public override DataTable GetTranslationColumns() {
			DataRow row;
			DataTable translations = new DataTable();

			foreach ( Constants.FieldDef fd in Constants.FIELDS_COLDEF )
				translations.Columns.Add(fd.name, fd.type);

			foreach ( Constants.FieldDef fd in Constants.FIELDS_TRANSLATION ) {
				row = translations.NewRow();
				row["columnname"] = fd.name;
				row["sourcetable"] = "TelviniaXMLDataSource";
				row["columntype"] = fd.type;
				row["defaultvalue"] = fd.defaultvalue;
				if ( fd.name != "RowChanged_Internal" && fd.name != "RowNew_Internal" )
					row["readonly"] = true;
				else
					row["readonly"] = false; 
				row["displayname"] = fd.name;
				row["visible"] = false;
				row["xmlexportfield"] = fd.name;
				row["isinternal"] = fd.isinternal;
				row["isunique"] = fd.isunique;
				translations.Rows.Add(row);
			}

			if ( m_doc.HasComment ) {
				row = translations.NewRow();
				row["columnname"] = "CommentEN";
				row["sourcetable"] = "TelviniaXMLDataSource";
				row["columntype"] = typeof(System.String);
				row["readonly"] = true;
				row["displayname"] = "Comment-EN";
				row["visible"] = false;
				row["defaultvalue"] = "";
				row["xmlexportfield"] = "comment_en";
				row["isinternal"] = false;
				row["isunique"] = false;
				translations.Rows.Add(row);

				row = translations.NewRow();
				row["columnname"] = "CommentDE";
				row["sourcetable"] = "TelviniaXMLDataSource";
				row["columntype"] = typeof(System.String);
				row["readonly"] = true;
				row["displayname"] = "Comment-DE";
				row["visible"] = false;
				row["defaultvalue"] = "";
				row["xmlexportfield"] = "comment_de";
				row["isinternal"] = false;
				row["isunique"] = false;
				translations.Rows.Add(row);
			}

			foreach ( CultureEntry cult in CulCol.getAllCuls() ) {
				row = translations.NewRow();
				row["columnname"] = cult.Eff.ColNameText;
				row["sourcetable"] = "TelviniaXMLDataSource";
				row["columntype"] = typeof(String);
				row["readonly"] = false;
				row["visible"] = false;
				row["displayname"] = cult.EffDispName;
				row["defaultvalue"] = "";
				row["xmlexportfield"] = "";
				row["isinternal"] = false;
				row["isunique"] = false;
				translations.Rows.Add(row);

				row = translations.NewRow();
				row["columnname"] = "editstate|" + cult.EffName;
				row["sourcetable"] = "TelviniaXMLDataSource";
				row["columntype"] = typeof(string);
				row["readonly"] = false;
				row["displayname"] = "";
				row["visible"] = true;
				row["defaultvalue"] = EditState.NotEdited.ToString();
				row["xmlexportfield"] = "editstate";
				row["isinternal"] = false;
				row["isunique"] = false;
				translations.Rows.Add(row);

				row = translations.NewRow();
				row["columnname"] = "changeusr|" + cult.EffName;
				row["sourcetable"] = "TelviniaXMLDataSource";
				row["columntype"] = typeof(string);
				row["readonly"] = true;
				row["displayname"] = "";
				row["visible"] = false;
				row["defaultvalue"] = "unknown";
				row["xmlexportfield"] = "changeuser";
				row["isinternal"] = false;
				row["isunique"] = false;
				translations.Rows.Add(row);

				row = translations.NewRow();
				row["columnname"] = "changedate|" + cult.EffName;
				row["sourcetable"] = "TelviniaXMLDataSource";
				row["columntype"] = typeof(DateTime);
				row["readonly"] = true;
				row["displayname"] = "";
				row["visible"] = false;
				row["defaultvalue"] = DateTime.MinValue;
				row["xmlexportfield"] = "changedate";
				row["isinternal"] = false;
				row["isunique"] = false;
				translations.Rows.Add(row);
			}

			row = translations.NewRow();
			row["columnname"] = "LengthRef";
			row["sourcetable"] = "TelviniaXMLDataSource";
			row["columntype"] = typeof(String);
			row["readonly"] = true;
			row["displayname"] = "MaxLength";
			row["visible"] = false;
			row["defaultvalue"] = 0;
			row["xmlexportfield"] = "";
			row["isinternal"] = false;
			row["isunique"] = false;
			translations.Rows.Add(row);

			return translations;
		}

		/// <summary>
		/// Loads the whole file into a throwaway document; any exception during the load means the
		/// format is not supported.
		/// </summary>
		public static bool SupportsFormat(string filename) {
			TelviniaXMLDocument doc = new TelviniaXMLDocument();
			try {
				doc.Load(filename);
			}
			catch ( Exception ) {
				return false;
			}
			return true;
		}

		public override IContextInformation GetContextInformation() {
			if ( m_contextinfo == null ) {
				m_contextinfo = new XMLContextInformation(m_doc.Document);
				m_contextinfo.DataChanged += new EventHandler(ctxtinfo_DataChanged);
			}
			return m_contextinfo;
		}

		/// <summary>
		/// A linelabel must be a non-empty string that does not start with a digit, and it is
		/// checked for duplicates. For example, "1abc" and "" are Invalid. More than one matching
		/// row counts as a duplicate, so a single row holding the value passes.
		/// </summary>
		public override ValueValidationType IsValidValue(string column, object value) {
			if ( column == "linelabel" ) {
				string str = value as string;
				if ( str == null )
					return ValueValidationType.Invalid;
				if ( str.Length == 0 || Char.IsDigit(str, 0) )
					return ValueValidationType.Invalid;
				//does the key already exist?
				if ( m_tblCache.Select(String.Format("{0} LIKE '{1}'", "linelabel", EscapeLikeValue(str))).Length > 1 )
					return ValueValidationType.InvalidConstraint;
			}
			// For columns marked Unique, a value held by more than one cached row is Invalid;
			// string columns are matched with LIKE on the escaped value.
			if ( m_tblCache.Columns[column].Unique ) {
				if ( m_tblCache.Columns[column].DataType == typeof(string) ) {
					if ( m_tblCache.Select(String.Format("{0} LIKE '{1}'", column, EscapeLikeValue(Convert.ToString(value)))).Length > 1 )
						return ValueValidationType.Invalid;
				}
				else {
					// Non-string values are formatted directly into the filter expression.
					if ( m_tblCache.Select(String.Format("{0} = {1}", column, value)).Length > 1 )
						return ValueValidationType.Invalid;
				}
			}


			return ValueValidationType.Valid;
		}

		/// <summary>
		/// Escapes a value for use inside a quoted LIKE filter expression.
		/// </summary>
		private static string EscapeLikeValue(string value) {
			// Doubles quotes and brackets the LIKE wildcards and bracket characters: "it's 50%"
			// becomes "it''s 50[%]".
			StringBuilder sb = new StringBuilder(value.Length);
			foreach ( char ch in value ) {
				switch ( ch ) {
					case '\'':
						sb.Append("''");
						break;
					case '*':
					case '%':
					case '[':
					case ']':
						sb.Append('[').Append(ch).Append(']');
						break;
					default:
						sb.Append(ch);
						break;
				}
			}
			return sb.ToString();
		}

	}
}
