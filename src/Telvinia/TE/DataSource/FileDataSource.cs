/*
 * Keeps a file's translations in a cached DataTable (m_tblCache) and routes edits through a side
 * work file. In writable mode Open copies the main file to Filename + ".tmp", or reuses a leftover
 * one and marks the source as recovered and changed, then holds a stream on each. Subclasses write
 * table data into the work file through the abstract SaveTranslations(object, List<Cul>), and the
 * public save methods then copy the work file over the target file. In read-only mode the main
 * file itself serves as the work file and nothing is copied. Term search, term counts, statistics
 * and translation import all run over the cached table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.ComponentModel;
using System.Xml;

using Telvinia;
using Telvinia.Data;
using Telvinia.Data.RalroRix;
using Telvinia.Globalization;
using Telvinia.IO.Stream;
using Telvinia.TE.Components;
using Telvinia.TE.XML;

namespace Telvinia.TE.DataSource
{
    /// <summary>
    /// Subclasses must implement SaveTranslations(object, List&lt;Cul&gt;); the save methods here
    /// call it and then copy the work file, so it must leave the work file holding the given data.
    /// </summary>
    public abstract class FileDataSource : DataSourceBase
    {
        // Protected fields
        protected FileReaderWriter m_filestream;
        /// <summary>
        /// Equals Filename in read-only mode and Filename + ".tmp" otherwise; Close sets it to null
        /// in writable mode.
        /// </summary>
        protected string m_workfilename;
        /// <summary>
        /// Stream on the work file; in read-only mode it is opened on Filename itself and is what
        /// FileStream returns.
        /// </summary>
        protected FileReaderWriter m_workfilestream;
        /// <summary>
        /// True when Open found an existing work file and kept it instead of making a fresh copy of
        /// the main file.
        /// </summary>
        protected bool m_recovered;

        #region Protected Methods
        /// <summary>
        /// Opens Filename and stores the stream in m_filestream, read-only when RO is true; returns
        /// true, or lets an exception from the constructor propagate.
        /// </summary>
        protected bool AcquireFS(bool RO)
        {
            m_filestream = new FileReaderWriter(Filename, RO);
            return true;
        }

        /// <summary>
        /// Returns false when no stream is held; otherwise closes it and clears the field, so a
        /// second call returns false.
        /// </summary>
        protected bool ReleaseFS()
        {
            if (m_filestream == null) return false;

            m_filestream.Close();
            m_filestream = null;
            return true;
        }

        /// <summary>
        /// Every call in this class passes a DataTable, either m_tblCache itself or a copy of it,
        /// together with the cultures to write.
        /// </summary>
        protected abstract void SaveTranslations(object data, List<Cul> cultures);

        public FileReaderWriter FileStream
        {
            get
            {
                // Read-only mode never opens m_filestream, so the work stream, which is opened on
                // Filename, is returned instead; in writable mode callers get the main file and
                // not the .tmp.
                return IsReadOnly ? m_workfilestream : m_filestream;
            }
        }
        #endregion

        #region Public Methods
        public override bool CanSave { get { return !IsReadOnly; } }
        public override bool CanExport { get { return false; } }
        public override bool CanImport { get { return false; } }
        public override bool RequiresAuthentication { get { return false; } }



        /// <summary>
        /// Builds a one-element list that describes this file together with its culture collection.
        /// </summary>
        public override List<ImportedFileInfo> ImportedFiles
        {
            get
            {
                List<ImportedFileInfo> l = new List<ImportedFileInfo>();
                ImportedFileInfo fileinf = new ImportedFileInfo();
                fileinf.FileName = Filename;
                fileinf.AppType = ApplicationType;
                fileinf.FileType = FileType;
                fileinf.Cultures = CulCol;
                l.Add(fileinf);
                return l;
            }
        }



        /// <summary>
        /// For Filename "a.xml" in writable mode the work file is "a.xml.tmp". If it is absent it
        /// is created as a copy of the main file. If it exists it is left as it is, since it holds
        /// the state of an earlier session that was never closed. Any failure, including one from
        /// File.Copy before the streams open, is rethrown as a DataSourceException.
        /// </summary>
        public override bool Open()
        {
            if (IsReadOnly)
            {
                m_workfilename = Filename;
                m_workfilestream = new FileReaderWriter(m_workfilename, true);
            }
            else
            {
                m_workfilename = Filename + ".tmp";
                try
                {
                    if (!File.Exists(m_workfilename))
                    {
                        File.Copy(Filename, m_workfilename);
                        m_recovered = false;
                    }
                    else
                    {
                        // The kept work file may differ from the main file, so the source is
                        // flagged as changed and a later save writes it back.
                        this.HasChanged = true;
                        m_recovered = true;
                    }

                    m_filestream = new FileReaderWriter(Filename, false);
                    m_workfilestream = new FileReaderWriter(m_workfilename, false);

                }
                catch (Exception ex)
                {
                    throw new DataSourceException("File could not be opened", ex);
                }
            }
            return true;
        }

        public virtual void Autosave(List<Cul> cultures)
        {
            if (IsReadOnly)
            {
                return;
            }

            if (m_tblCache == null)
            {
                return;
            }

            // DataTable.Copy duplicates both schema and rows, so the writer works on a snapshot
            // and cannot alter the live cache.
            DataTable tblToSave = m_tblCache.Copy();

            // Only the work file is written; the main file, HasChanged and the row flags stay as
            // they are, so if the process ends without Close, the next Open finds the .tmp and
            // reports it as recovered.
            SaveTranslations(tblToSave, cultures);
        }

        /// <summary>
        /// The steps run in order: write the cache into the work file, optionally back up the main
        /// file, close both streams, copy the work file over the main file, and clear every row's
        /// change flag. The finally block reopens both streams whether the steps succeed or fail.
        /// HasChanged is reset and the change event raised only when no exception escapes.
        /// </summary>
        public virtual void SaveTranslations(List<Cul> cultures, bool backup, BackupFileFormat backupformat)
        {
            if (IsReadOnly)
            {
                throw new InvalidOperationException("SaveTranslations: File is readonly");
            }

            try
            {

                ReportProgress(0, Telvinia.Globalization.LanguageTexts.DefaultTexts.GetText("actions.SaveData"));

                // Save data into work file
                SaveTranslations(m_tblCache, cultures);

                // Backup file
                if (backup)
                {
                    // The backup is taken before the overwrite, so it holds the previously saved
                    // version of the main file.
                    Helpers.BackupFile(Filename, backupformat);
                }

                // Close streams
                m_filestream.Close();
                // Both streams are closed before the copy so that this object holds neither file
                // while the main file is replaced.
                m_workfilestream.Close();

                // Copy work file to main file
                File.Copy(m_workfilename, Filename, true);

                // Reset the row edited flag
                foreach (DataRow row in m_tblCache.Rows)
                {
                    // Flags are cleared only after a successful copy; if any earlier step throws
                    // they stay set.
                    row["RowChanged_Internal"] = false;
                }

            }
            catch (Exception ex)
            {
                // A DataSourceException thrown by the writer passes through unchanged; any other
                // exception is wrapped.
                if (ex is DataSourceException)
                {
                    throw;
                }

                throw new DataSourceException("Saving the DataSource failed.", ex);
            }
            finally
            {

                // Runs after success and failure alike. If reopening a stream throws, that
                // exception replaces any exception already in flight from the try block.
                if (m_filestream != null)
                    m_filestream.Close();

                try
                {
                    m_filestream = new FileReaderWriter(Filename, false);

                    if (m_workfilestream != null)
                        m_workfilestream.Close();

                    m_workfilestream = new FileReaderWriter(m_workfilename, false);
                }
                catch (Exception)
                {
                    throw;
                }
            }

            this.HasChanged = false;
            OnDataSourceChanged();
        }




        /// <summary>
        /// Save-as: the cache is written into the current work file, which is then copied to both
        /// filename and filename + ".tmp". Example: from "a.xml" to "b.xml", a.xml.tmp is written
        /// and copied to b.xml and b.xml.tmp, a.xml.tmp is deleted, and streams are opened on b.xml
        /// and b.xml.tmp. Unlike the other overload, no backup is made, row flags are not cleared
        /// and no change event is raised.
        /// </summary>
        public virtual void SaveTranslations(string filename, List<Cul> cultures)
        {
            if (IsReadOnly)
            {
                throw new InvalidOperationException("SaveTranslations: File is readonly");
            }

            // Save data into work file
            SaveTranslations(m_tblCache, cultures);

            // Close 
            m_workfilestream.Close();
            try
            {
                // Copy work file to file
                File.Copy(m_workfilename, filename, true);
                // This copy becomes the new work file and follows the same ".tmp" naming rule that
                // Open uses and that is reapplied below.
                File.Copy(m_workfilename, filename + ".tmp", true);

            }
            catch (Exception ex)
            {
                // Reopen work file and return
                m_workfilestream = new FileReaderWriter(m_workfilename, false);
                // After a failed copy, Filename, m_filestream and the old work file are left
                // unchanged, so the source keeps working on the old file.
                throw new DataSourceException("File could not be saved to " + filename, ex);
            }

            // Close old files
            m_filestream.Close();

            // delete workfile
            File.Delete(m_workfilename);

            // Set new filename
            Filename = filename;

            // reopen file
            m_filestream = new FileReaderWriter(Filename, false);
            m_workfilename = Filename + ".tmp";
            m_workfilestream = new FileReaderWriter(m_workfilename, false);

            HasChanged = false;
        }

        /// <summary>
        /// The work stream is closed before the .tmp is deleted. Deleting it discards any unsaved
        /// changes, so the next Open starts from a fresh copy. Read-only mode skips deletion
        /// because there the work file is the main file. Afterwards Filename, the cache and both
        /// streams are null.
        /// </summary>
        public override void Close()
        {
            if (m_workfilestream != null)
            {
                m_workfilestream.Close();
            }

            if (!IsReadOnly)
            {
                // Delete work file
                if (File.Exists(m_workfilename))
                    File.Delete(m_workfilename);
                m_workfilename = null;
            }
            if (m_filestream != null)
                m_filestream.Close();
            Filename = null;

            if (m_tblCache != null)
            {
                m_tblCache.Clear();
            }
            m_tblCache = null;

            m_workfilestream = null;
            m_filestream = null;
        }

        /// <summary>
        /// Only the streams are closed: the work file and the cache remain, so a later Open on the
        /// same file treats the leftover .tmp as recovered data.
        /// </summary>
        public override void Dispose()
        {
            if (m_workfilestream != null)
            {
                m_workfilestream.Close();
            }

            if (m_filestream != null)
            {
                m_filestream.Close();
            }
        }

        /// <summary>
        /// Scans every cached row. The source text is passed through SubstituteXMLText with the
        /// row's content type before matching, but each hit returns the raw source. A hit is an
        /// eight-element array: empty string, 0, source culture name, raw source, target culture
        /// name, target cell value, empty string and content type text. Each hit is also sent to
        /// the worker as progress user state with percent 0. The worker may be null.
        /// </summary>
        public override System.Collections.Generic.List<object[]> GetTranslationsMatchingTerm(BackgroundWorker worker, string term, Telvinia.Globalization.Cul srccul, Telvinia.Globalization.Cul tgtcul)
        {
            List<object[]> res = new List<object[]>();
            string source;
            TEContentType contenttype;
            string sourcetext;
            foreach (DataRow row in m_tblCache.Rows)
            {
                if (worker != null)
                {
                    if (worker.CancellationPending)
                        break;
                }

                // A blank or whitespace-only term skips every row, so the result is empty.
                if (term.Trim() == "") continue;

                // Get source
                source = row[srccul.ColNameText].ToString();
                contenttype = TEContentType.ParseContentType(row["contenttype"]);
                sourcetext = StringOps.SubstituteXMLText(source, true, true, contenttype);


                if (Helpers.ContainsTerm(sourcetext, term))
                {
                    object[] retrow = new object[] { 
                            "",
                            0,
                            srccul.Name,
                            source,
                            tgtcul.Name,
                            row[tgtcul.ColNameText],
                            "", 
                            row["contenttype"].ToString()
                        };
                    res.Add(retrow);

                    if (worker != null)
                    {
                        worker.ReportProgress(0, retrow);
                    }
                }

            }

            if (worker != null)
            {
                if (worker.CancellationPending)
                {
                    // A cancelled search returns an empty list even though some hits may already
                    // have been reported through the worker.
                    res.Clear();
                    return res;
                }
            }

            return res;
        }


        public override TelviniaXMLDocument GetXML()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override TelviniaXMLDocument GetXML(List<DataRow> datarowlist)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override bool LockCell(string sourcetable, object id, string column, string culture)
        {
            // No locking, never
            return true;
        }

        public override void UnlockCell(string sourcetable, object id, string column, string culture)
        {
            // No lock => no unlock
        }

        /// <summary>
        /// For "a.xml" the settings file is "a.xml.te3.ini", opened read-only whenever the source
        /// is read-only.
        /// </summary>
        protected override IniObject GetIniObject()
        {
            return new IniObjectFile(Filename + ".te3.ini", IsReadOnly);
        }

        protected override History GetHistoryObject()
        {
            // Tracks edits to the cache keyed by its "id" column; the internal flag columns are
            // ignored, so their changes during save and import are not recorded as edits.
            History history = new History(m_tblCache, "id");
            history.IgnoredColumns = new string[] { "RowChanged_Internal", "RowNew_Internal" };

            return history;
        }

        #region Statistics
        /// <summary>
        /// The first line holds the file name and the current time formatted "G" in the UI culture,
        /// and the second underlines it with dashes of the same length. Only translatable rows are
        /// counted. The source comes from the given culture's column and the target from the
        /// effective target column, and both cells must hold strings for the casts to succeed.
        /// </summary>
        public override string[] GetStatistics(Cul culture)
        {
            List<string> stat = new List<string>();

            stat.Add(String.Format("{0}, {1}", this.Filename, ExtDateTime.ToString(DateTime.Now, "G", Globalization.LanguageTexts.DefaultTexts.CurrentCulture)));
            stat.Add( new string('-', stat[0].Length) );

            int tcountMT = 0, lines = 0, tcount = 0, needToTranslate = 0;
            foreach (DataRow row in m_tblCache.Rows)
            {

                if ((bool)row["translatable"])
                {
                    lines++;

                    string sourcetext = (string)row[culture.ColNameText];
                    string tgttext = (string)row[CulCol.Tgt.GetEffColName()];
                    TEContentType type = TEContentType.ParseContentType(row["contenttype"]);

                    sourcetext = StringOps.SubstituteXMLText(sourcetext, true, true, type);
                    tgttext = StringOps.SubstituteXMLText(tgttext, true, true, type);



                    // A translatable row with an empty source still counts as a line but adds no
                    // words.
                    if (sourcetext != "")
                    {
                        if (string.IsNullOrEmpty(tgttext))
                        {
                            // A row counts as untranslated when its target is empty after XML
                            // substitution; its source words then count as still to translate.
                            needToTranslate += StringOps.SplitWordsForStatistics(sourcetext).Count;
                        }

                        List<string> words = StringOps.SplitWordsForStatistics(sourcetext);
                        tcountMT += words.Count;
                    }
                }
            }

            stat.Add(String.Format(Globalization.LanguageTexts.DefaultTexts.GetText("info.StatisticSourcefileLines"), lines));
            stat.Add(String.Format(Globalization.LanguageTexts.DefaultTexts.GetText("info.StatisticSourcefileWords"), tcountMT));
            if (tcountMT > 0)
            {
                // Integer percentage: with 200 source words of which 50 still need translation,
                // (150 * 100) / 200 = 75. Fractions are truncated.
                stat.Add(String.Format(Globalization.LanguageTexts.DefaultTexts.GetText("info.StatisticAlreadyTranslatedWords"), (((tcountMT - needToTranslate) * 100) / tcountMT)));
            }
            else
            {
                // With no source words, 0 is shown and the division is never reached.
                stat.Add(String.Format(Globalization.LanguageTexts.DefaultTexts.GetText("info.StatisticAlreadyTranslatedWords"), 0));
            }

            

            return stat.ToArray();
            



        }
        #endregion


        #region Import Data
        /// <summary>
        /// Stores a reference to the given table rather than a copy, so later changes to tbl show
        /// up in the cache. The culture arguments are not used.
        /// </summary>
        public override void ImportData(DataTable tbl, Cul srcculture, Cul tgtculture)
        {
            // Just copy the given datatable into the cache table
            m_tblCache = tbl;

        }


        /// <summary>
        /// Both languages must match the data source's effective source and target cultures. A
        /// lookup from source text and content type to translation is built from the imported rows.
        /// Then each cache row whose target is empty after substitution, or every row when
        /// overwrite is set, takes a translation from that lookup. The number of duplicate entries
        /// skipped is returned in nwarnings.
        /// </summary>
        public override void ImportTranslations(DataTable import, Cul sourceculture, Cul targetculture, bool overwrite, bool update_tm, out int nwarnings)
        {

            if (!Telvinia.Globalization.Culture.IsSameLanguage(CulCol.Src.Eff, sourceculture) ||
                !Telvinia.Globalization.Culture.IsSameLanguage(CulCol.Tgt.Eff, targetculture))
            {
                throw new DataSourceException(Telvinia.Globalization.LanguageTexts.DefaultTexts.GetText("exception.CulturesNotMatching"));
            }

            Dictionary<string, Dictionary<TEContentTypes, string>> dictSourcesToTranslation = new Dictionary<string, Dictionary<TEContentTypes, string>>();
            nwarnings = 0;

            // Create Lookup Dictionary
            foreach (DataRow row in import.Rows)
            {
                // Lookup keys use the raw imported source text, while the cache side looks them up
                // with text passed through SubstituteXMLText.
                string sourcetext = row[sourceculture.ColNameText].ToString();
                string tgttext = row[targetculture.ColNameText].ToString();
                TEContentType contenttype = TEContentType.ParseContentType(row["contenttype"]);

                if (!dictSourcesToTranslation.ContainsKey(sourcetext))
                {
                    dictSourcesToTranslation.Add(sourcetext, new Dictionary<TEContentTypes, string>());
                }

                if (dictSourcesToTranslation[sourcetext].ContainsKey(contenttype.Value))
                {
                    // When a source text and content type pair appears twice, the first
                    // translation is kept and each later one raises a warning.
                    this.OnDataSourceWarning("warning.ImportMultipleTranslations", new object[] { sourcetext });
                    nwarnings++;
                    continue;
                }

                dictSourcesToTranslation[sourcetext].Add(contenttype.Value, tgttext);
            }


            // read entries
            try
            {
                // The memory is locked only when update_tm is false, but the finally block unlocks
                // it whenever a memory is connected.
                if (!update_tm && m_connected_translation_memory != null)
                {
                    m_connected_translation_memory.LockChanges = true;
                }

                int i = 0;
                foreach (DataRow row in m_tblCache.Rows)
                {
                    // Percent of rows done: with 4 rows this reports 25, 50, 75 and 100. An empty
                    // cache never reaches this line, so there is no division by zero.
                    ReportProgress((++i) * 100 / m_tblCache.Rows.Count);

                    TEContentType targettype = TEContentType.ParseContentType(row["contenttype"]);

                    string target = (string)row[targetculture.ColNameText];
                    // A target that is only whitespace after substitution counts as empty and can
                    // be filled even without overwrite.
                    target = StringOps.SubstituteXMLText(target, false, false, targettype);
                    if (overwrite || (target.Trim() == ""))
                    {
                        // Get source and its type
                        string source = (string)row[sourceculture.ColNameText];
                        string sourcetext = StringOps.SubstituteXMLText(source, false, true, targettype);


                        // Search for entry in imported data
                        if (dictSourcesToTranslation.ContainsKey(sourcetext))
                        {
                            Dictionary<TEContentTypes, string> dictEntry = dictSourcesToTranslation[sourcetext];
                            string translation = null;

                            // A translation of the same content type is preferred; an XML row
                            // otherwise falls back to a plain translation, and a plain row falls
                            // back to a DisplayText or ToolTip translation.
                            if (dictEntry.ContainsKey(targettype.Value))
                            {
                                // There's a translation for exactly the same content type => use it
                                translation = dictEntry[targettype.Value];

                                if (targettype.IsXMLContent)
                                {
                                    // if we got XML, the replacements must be inserted
                                    List<XmlNode> sourcereplacements = StringOps.GetTagList(source, "field");
                                    translation = StringOps.SubstituteReplacementTags(translation, sourcereplacements, targettype);
                                }
                            }
                            else if (targettype.IsXMLContent && dictEntry.ContainsKey(TEContentTypes.None))
                            {
                                // there is no equivalent content type, but a "simple" translation
                                // we try to find the right translation for the tags
                                TextParserBase parser = TextParserFactory.GetParser(targettype);

                                // Now translate the tags
                                IDocument doc = parser.ParseData(target);
                                doc.ClearText();
                                doc.Insert(0, 0, dictEntry[TEContentTypes.None]);

                                // Get the pure XML from the ttx file
                                translation = parser.GetData(doc);

                            }
                            else if (targettype.Value == TEContentTypes.None)
                            {
                                // We just have normal text, check if we have any XML content
                                // Seems to be the case with SDL Trados files, when called with the Manual translations dialog
                                if (dictEntry.ContainsKey(TEContentTypes.DisplayText))
                                {
                                    translation = dictEntry[TEContentTypes.DisplayText];
                                }
                                else if (dictEntry.ContainsKey(TEContentTypes.ToolTip))
                                {
                                    translation = dictEntry[TEContentTypes.ToolTip];
                                }

                            }


                            // An empty translation never overwrites a cell, and an identical value
                            // leaves the row unmarked.
                            if (!String.IsNullOrEmpty(translation) && row[targetculture.ColNameText].ToString() != translation)
                            {
                                row[targetculture.ColNameText] = translation;
                                row["RowChanged_Internal"] = true;
                                HasChanged = true;
                            }
                        }
                    }
                }

                // HasChanged may already have been true before this import, in which case the
                // event fires even when nothing was imported.
                if (HasChanged) OnDataSourceChanged();
            }
            catch (Exception ex)
            {
                throw new DataSourceException("Translation import failed.", ex);
            }
            finally
            {
                if (m_connected_translation_memory != null)
                {
                    m_connected_translation_memory.LockChanges = false;
                }
            }
        }




        #endregion
        #endregion

        public override ApplicationType ApplicationType
        {
            get
            {
                throw new Exception("The method or operation is not implemented.");
            }
        }

        public override FileType FileType
        {
            get
            {
                throw new Exception("The method or operation is not implemented.");
            }
        }

        public override int MaxCultures
        {
            get
            {
                throw new Exception("The method or operation is not implemented.");
            }
        }

        public override bool CanAddNewRecords
        {
            get
            {
                throw new Exception("The method or operation is not implemented.");
            }
        }

        public override bool CanChangeFonts
        {
            get
            {
                throw new Exception("The method or operation is not implemented.");
            }
        }

        public override System.Data.DataTable GetTranslationColumns()
        {
            throw new Exception("The method or operation is not implemented.");
        }

   
        public override System.Data.DataTable GetTranslations()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Counts rows whose source, read from the internal source column name, contains txt; an
        /// empty txt gives 0.
        /// </summary>
        public override int GetTermCount(string txt)
        {
            int count = 0;
            foreach (DataRow row in m_tblCache.Rows)
            {
                if (txt != "" && Helpers.ContainsTerm(row[CulCol.Src.GetIntColName()].ToString(), txt))
                    count++;
            }
            return count;
        }

        public override ValueValidationType IsValidValue(string column, object value)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override bool SupportsContextInformation
        {
            get
            {
                throw new Exception("The method or operation is not implemented.");
            }
        }



        /// <summary>
        /// Terminology and translation memory connections are not kept here: the getters return an
        /// empty collection or null, removing a terminology always reports true, and adding does
        /// nothing.
        /// </summary>
        public override TerminologyCollection GetConnectedTerminologies()
        {
            return new TerminologyCollection();
        }

        public override void AddTerminologyConnection(ITerminology terminology)
        {
        }

        public override bool RemoveTerminologyConnection(ITerminology terminology)
        {
            return true;
        }

        public override ITranslationMemory GetConnectedTranslationMemory()
        {
            return null;
        }

        public override void AddTranslationMemoryConnection(ITranslationMemory tm)
        {
        }

        public override void RemoveTranslationMemoryConnection(ITranslationMemory tm)
        {
        }
    }
}
