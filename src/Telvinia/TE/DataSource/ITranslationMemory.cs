using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using System.ComponentModel;

using Telvinia.Globalization;
using static Telvinia.Globalization.LanguageTexts;
using Telvinia.TE.Components;
using Telvinia.TE.XML;

namespace Telvinia.TE.DataSource
{
    /// <summary>
    /// An abstract base defining the functions of a translation memory datasource.
    /// </summary>
    public abstract class ITranslationMemory: IWorker
	{
        /// <summary>
        /// A protected datatable, where a copy of the datasource can be stored, thereby limiting reads
        /// from datasource and thus making it faster to find data.
        /// </summary>
        protected DataTable m_tblCache;

        /// <summary>
        /// Occurs when a warning is raised in the datasource.
        /// </summary>
        public event DataSourceWarningHandler DataSourceWarning;

        /// <summary>
        /// Occurs when data in the translation memory is changed, with details of the change.
        /// </summary>
        public event TMDataChangedEventHandler DataChangedEx;

        /// <summary>
        /// Occurs when data in the translation memory is changed.
        /// </summary>
        public event EventHandler DataChanged;

        /// <summary>
        /// A protected field containing the sourceculture for the datasource.
        /// </summary>
        protected Telvinia.Globalization.Cul m_sourceculture;

        /// <summary>
        /// A protected field containing the targetculture for the datasource.
        /// </summary>
        protected Telvinia.Globalization.Cul m_targetculture;
        
        /// <summary>
        /// A protected boolean determining whether any changes are locked.
        /// When true changes will not affect the datasource.
        /// </summary>
        protected Boolean m_lockchanges;

        /// <summary>
        /// Determines whether changes have been set in the datasource since Commit or Open was last called.
        /// </summary>
        protected Boolean m_haschanged;
       
        /// <summary>
        /// Gets the name of the translation memory.
        /// </summary>
        /// <value>The translation memory name.</value>
        public abstract string Name { get;}
        /// <summary>
        /// Gets the type of the dictionary.
        /// </summary>
        /// <value>The type of the dictionary.</value>
        public abstract DictionaryType Type { get; }
        /// <summary>
        /// Gets the highest defined version.
        /// </summary>
        /// <value>The highest defined version.</value>
        public abstract int LatestVersion { get;}
        
        #region Database and dictionary management related functions

        /// <summary>
        /// Opens the translation memory database.
        /// </summary>
        public abstract void Open();

        /// <summary>
        /// Prepares the translation memory for a <paramref name="sourceculture"/>. 
        /// This is needed for the .dic text implementation, but is not relevant for the other implementations.
        /// </summary>
        /// <param name="sourceculture">The source culture.</param>
        public abstract void PrepareTranslationMemory(Cul sourceculture);

        #endregion

        #region Get functions ///////////////////////////////////////////////////////////////

        /// <summary>
        /// Gets the closest matches for the <paramref name="text"/> specified.
        /// </summary>
        /// <param name="worker">The BackgroundWorker which calls this function.</param>
        /// <param name="text">The text to find translations for.</param>
        /// <param name="contenttype">The contenttype of the text.</param>
        /// <param name="src">The source <see cref="Cul"/>.</param>
        /// <param name="tgt">The target <see cref="Cul"/>.</param>
        /// <param name="projectname">The name of the current project.</param>
        /// <returns>A list of <see cref="SimilarTranslation"/>s.</returns>
        public abstract List<SimilarTranslation> GetSimilarTranslations(BackgroundWorker worker, string text,
                                                              TEContentType contenttype, Cul src, Cul tgt, string projectname);

        #endregion

        #region ColumnsTable //////////////////////////////////////////////////////////////

        /// <summary>
        /// Gets a data table containing the definition of some fields. (TranslationMemory = TM).
        /// </summary>
        /// <param name="src"></param>
        /// <param name="tgt"></param>
        /// <returns></returns>
        public DataTable GetColumns(Telvinia.Globalization.Cul src, Telvinia.Globalization.Cul tgt)
        {
            DataTable myTable = new DataTable();
            // Add columns to the table
            foreach (Constants.FieldDef fd in Constants.FIELDS_COLDEF)
            {
                myTable.Columns.Add(fd.name, fd.type);
            }

            // Create the fields
            #region Create the fields

            DataRow myRow;
            /* id */
            myRow = myTable.NewRow();
            myRow["columnname"] = "id";
            myRow["sourcetable"] = "tbl_translationmemory";
            myRow["readonly"] = true;
            myRow["columntype"] = typeof(int);
            myRow["displayname"] = "Id";
            myRow["xmlexportfield"] = "";
            myRow["visible"] = false;
            myRow["defaultvalue"] = "";
            myRow["isinternal"] = false;
            myRow["isunique"] = false;
            myTable.Rows.Add(myRow);

            /* contenttype */
            myRow = myTable.NewRow();
            myRow["columnname"] = "contenttype";
            myRow["sourcetable"] = "tbl_translationmemory";
            myRow["readonly"] = true;
            myRow["columntype"] = typeof(string);
            myRow["displayname"] = "contenttype";
            myRow["xmlexportfield"] = "";
            myRow["visible"] = false;
            myRow["defaultvalue"] = "";
            myRow["isinternal"] = false;
            myRow["isunique"] = false;
            myTable.Rows.Add(myRow);

            /* Cul_source_text */
            myRow = myTable.NewRow();
            myRow["columnname"] = src.ColNameText;
            myRow["sourcetable"] = "tbl_translationmemory";
            myRow["readonly"] = false;
            myRow["columntype"] = typeof(string);
            myRow["displayname"] = src.DisplayName;
            myRow["xmlexportfield"] = "";
            myRow["visible"] = true;
            myRow["defaultvalue"] = "";
            myRow["isinternal"] = false;
            myRow["isunique"] = false;
            myTable.Rows.Add(myRow);
            
            /* Cul_target_text */
            myRow = myTable.NewRow();
            myRow["columnname"] = tgt.ColNameText;
            myRow["sourcetable"] = "tbl_translationmemory";
            myRow["readonly"] = false;
            myRow["columntype"] = typeof(string);
            myRow["displayname"] = tgt.DisplayName;
            myRow["xmlexportfield"] = "";
            myRow["visible"] = true;
            myRow["defaultvalue"] = "";
            myRow["isinternal"] = false;
            myRow["isunique"] = false;
            myTable.Rows.Add(myRow);

            /* changedate */
            myRow = myTable.NewRow();
            myRow["columnname"] = "changedate";
            myRow["sourcetable"] = "tbl_translationmemory";
            myRow["readonly"] = false;
            myRow["columntype"] = typeof(DateTime);
            myRow["displayname"] = "Changedate";
            myRow["xmlexportfield"] = "";
            myRow["visible"] = false;
            myRow["defaultvalue"] = "";
            myRow["isinternal"] = false;
            myRow["isunique"] = false;
            myTable.Rows.Add(myRow);

            /* source */
            myRow = myTable.NewRow();
            myRow["columnname"] = "source";
            myRow["sourcetable"] = "tbl_translationmemory";
            myRow["readonly"] = true;
            myRow["columntype"] = typeof(string);
            myRow["displayname"] = "Source";
            myRow["xmlexportfield"] = "";
            myRow["visible"] = true;
            myRow["defaultvalue"] = "";
            myRow["isinternal"] = false;
            myRow["isunique"] = false;
            myTable.Rows.Add(myRow);

            #endregion      
            
            return myTable;
        }

        #endregion

        #region Create and Update entries/tables ///////////////////////
        /// <summary>
        /// Creates entries for every text which haven't got a translation in the TM but which is in the xml document.
        /// </summary>
        /// <param name="doc">The xml document.</param>
        /// <param name="src">The source <see cref="Cul"/>.</param>
        /// <param name="tgt">The target <see cref="Cul"/>.</param>
        /// <returns>The number of entries created.</returns>
        public abstract int CreateEntries(TelviniaXMLDocument doc, Cul src, Cul tgt);
        /// <summary>
        /// Gets the xml document for the datasource at the moment.
        /// </summary>
        /// <returns>An xml document.</returns>
        public abstract TMXDocument GetXML();

        /// <summary>
        /// Imports the xml document into the datasource.
        /// </summary>
        /// <param name="import">The xml document.</param>
        public abstract void ImportXML(TMXDocument import);

        #endregion

        #region Get data

        /// <summary>
        /// Gets the translation memory as a <see cref="System.Data.DataTable"/>.
        /// </summary>
        /// <param name="srccul">The source <see cref="Cul"/>.</param>
        /// <param name="tgtcul">The target <see cref="Cul"/>.</param>
        /// <returns>A DataTable.</returns>
        public abstract DataTable GetTranslationMemory(Cul srccul, Cul tgtcul);
        

        #endregion
    
        #region Set data

        /// <summary>
        /// Updates the entry.
        /// </summary>
        /// <param name="src">The source text.</param>
        /// <param name="tgt">The target text.</param>
        /// <param name="contenttype">The contenttype of the text.</param>
        /// <param name="srccul">The source <see cref="Cul"/>.</param>
        /// <param name="tgtcul">The target <see cref="Cul"/>.</param>
        /// <param name="projectname">The current projectname.</param>
        public abstract void UpdateEntry(string src, string tgt, TEContentType contenttype, 
                                                      Cul srccul, Cul tgtcul, string projectname);

        /// <summary>
        /// Removes the entry.
        /// </summary>
        /// <param name="id">The id.</param>
        public abstract void RemoveEntry(Guid id);

        /// <summary>
        /// Determines whether there are any temporary entries produced by the Excel add-in.
        /// </summary>
        /// <param name="projectname">The projectname currently in use.</param>
        public abstract bool HasTemporaryEntries(string projectname);

        /// <summary>
        /// Converts the temporary entries to non-temp entries, as data from Excel should be accepted, as it was 
        /// not acceptable in TMaster at the time of the export.
        /// </summary>
        /// <param name="projectname">The projectname currently in use.</param>
        public abstract void ConvertTemporaryEntries(string projectname);
        #endregion

        #region Public utility methods

        /// <summary>
        /// Filters the translations based on the specified options and return it sorted by ID.
        /// </summary>
        /// <param name="rowstofilter">The rows to filter.</param>
        /// <param name="sourcecul">The <see cref="Cul">SourceCulture</see>.</param>
        /// <param name="targetcul">The <see cref="Cul">TargetCulture</see>.</param>
        /// <param name="projectname">The name of the currect project.</param>
        /// <param name="casesensitive">if set to <c>true</c> case sensitive matching will only be performed.</param>
        /// <param name="showmatching">if set to <c>true</c> no fuzzy matching will be performed.</param>
        /// <param name="filterspecial">if set to <c>true</c> the entries not from this project will be removed.</param>
        /// <param name="threshold">if the result has a LD coefficient below this and not has a LD of 0 it will be removed.</param>
        /// <returns>The filtered list of rows.</returns>
        public abstract List<DataRow> FilterTranslations(List<DataRow> rowstofilter,
                                                         Cul sourcecul, Cul targetcul, string projectname,
                                                         bool casesensitive, bool showmatching, bool filterspecial, double threshold);

        #endregion

        #region Properties

        /// <summary>
        /// Gets a value indicating whether this <see cref="ITranslationMemory"/> datasource is changed.
        /// </summary>
        /// <value><c>true</c> if the datasource has changed; otherwise, <c>false</c>.</value>
        public Boolean HasChanged
        {
            get { return m_haschanged; }
        }

        /// <summary>
        /// Gets the culture defined as the source.
        /// </summary>
        /// <value>The culture defined as the source.</value>
        public Telvinia.Globalization.Cul SourceCulture
        {
            get { return m_sourceculture; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether any updates to the datasource affects the stored data.
        /// </summary>
        /// <value>
        /// A boolean is set depending on the value.
        /// </value>
        public Boolean LockChanges
        {
            get { return m_lockchanges; }
            set { m_lockchanges = value; }
        }

        #endregion

        #region Protected methods for event handling

        /// <summary>
        /// Raises the <see cref="ITranslationMemory.DataChangedEx"/> event.
        /// </summary>
        /// <param name="args">The args.</param>
        protected virtual void OnDataChangedEx(TMDataChangedEventargs args)
        {
            if (this.DataChangedEx != null)
                this.DataChangedEx(this, args);
        }

        /// <summary>
        /// Raises the <see cref="ITranslationMemory.DataChanged"/> event.
        /// </summary>
        protected virtual void OnDataChanged()
        {
            if (this.DataChanged != null)
                this.DataChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raises the <see cref="ITranslationMemory.DataSourceWarning"/> event.
        /// </summary>
        /// <param name="textid">The COL_ID of the message.</param>
        /// <param name="args">The args.</param>
        protected virtual void OnDataSourceWarning(string textid, params object[] args)
        {
            if (this.DataSourceWarning != null)
                this.DataSourceWarning(string.Format(DefaultTexts.GetText(textid), args));
        }

        #endregion
    }
}
