/*
 * Moves translations between the open data source and Excel workbooks, and also handles
 * recent-file entries, closing the session, checking ini versions and showing worker progress.
 * Export and import each start with a click handler that picks a file and creates an auto
 * revision. The handler then hands the work to a ProgressWorker, whose delegate calls ExportXLS or
 * ImportTranslations with the BackgroundWorker so the work can report progress and notice
 * cancellation. Both directions share one sheet layout: row 3 holds headers (culture names,
 * "ContentType", optionally "MaxChars") and data begins at row 4. Import depends on that layout to
 * find its columns. ExportStats instead fills a workbook built from an embedded template with
 * database statistics.
 */
using System;
using System.IO;
using System.Text;
using System.Timers;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Collections.Generic;
using System.Data;

using TEMaster;
using Resources.Properties;

using Telvinia.IO.Stream;
using Telvinia.Data;
using Telvinia.Drawing;
using Telvinia.Event;
using Telvinia.Diagnostics;
using Telvinia.TE.XML;
using Telvinia.Globalization;
using static Telvinia.Globalization.LanguageTexts;
using Telvinia.Spreadsheet;
using Telvinia.AutoTranslation;
using Telvinia.TE.Components;
using Telvinia.TE.DataSource;
using Telvinia.TE.Forms;
using Telvinia.TE.LicenseCheck;
using Telvinia.TE.ApplicationSettings;

using TranslationEditor3.Windows;
using WeifenLuo.WinFormsUI.Docking;

                   
namespace TranslationEditor3
{
	/// <summary>
	/// Main window.
	/// </summary>
	public partial class frmMain : Form, ISubject, IObserver
	{
        #region Event Handler

        /// <summary>
        /// Exports session data into an Excel file.
        /// </summary> 
        private void HandleClickFileExportXLS(object sender, EventArgs e)
        {
            bool useFilter = false;

            // The revision context is created first, but its revision is taken only after a file
            // is chosen, so cancelling a dialog leaves no revision.
            AutoRevisionContext av = new AutoRevisionContext(session_);

            // The filter question appears only when the translation view has at least one filter;
            // otherwise useFilter stays false and all rows are exported.
            if (m_wndTranslation.FilterCount > 0)
            {
                // No is the default button. Yes limits the export to the rows cached by the
                // filtered view, and Cancel ends the handler before the save dialog opens.
                DialogResult choice = TEMessageBox.ShowYesNoCancelNoAsDefault("info.UseFilterTitle", "info.UseFilter");

                switch (choice)
                {
                    case DialogResult.Yes: useFilter = true; break;
                    case DialogResult.No: useFilter = false; break;
                    case DialogResult.Cancel: return;
                }
            }
            
            SaveFileDialog sfd = new SaveFileDialog();

            // The filter string alternates description and pattern, giving two choices: .xlsx
            // first, then .xls.
            sfd.Filter = DefaultTexts.GetText("select.XLSXFiles") + "|*.xlsx|" + DefaultTexts.GetText("select.XLSFiles") + "|*.xls";  
            
            sfd.RestoreDirectory = true;
            sfd.InitialDirectory = session_.UserSettings.LastDirectory;

            if (sfd.ShowDialog() == DialogResult.Cancel) { return; }

            // Remembers the chosen folder so later open and save dialogs start there.
            session_.UserSettings.LastDirectory = Path.GetDirectoryName(sfd.FileName);

            ProgressWorker worker = new ProgressWorker(
                string.Format(DefaultTexts.GetText("progress.ExportXLS"), Path.GetFileName(sfd.FileName)),
                session_.DataSource);

            worker.DoWork =
                delegate(object _sender, DoWorkEventArgs _e)
                {
                    // Runs on the worker thread. The worker is passed on so ExportXLS can poll
                    // CancellationPending and report progress, and its result is false when
                    // cancelled.
                    _e.Result = ExportXLS(sfd.FileName, _sender as BackgroundWorker, useFilter);
                };

            worker.WorkCompleted =
                delegate(object _sender, RunWorkerCompletedEventArgs _e)
                {
                    // An exception thrown inside ExportXLS arrives here as _e.Error; it is logged
                    // and the full path is shown to the user.
                    if (_e.Error != null)
                    {
                        ErrorManager.Write("Export to XLS failed", _e.Error);
                        TEMessageBox.ShowError("error.XLSExportError", sfd.FileName);
                    }
                    else
                    {
                        // A false result means the export was cancelled, so no message is shown.
                        if ((bool)_e.Result)
                        {
                            TEMessageBox.ShowInfo("info.XMLExportSuccess", Path.GetFileName(sfd.FileName));
                        }
                    }
                };

            
            // The revision is created before the worker starts, so it exists even if the export
            // then fails or is cancelled.
            av.CreateRevision("info.AutoRevXLSExportDesc", false, false);
            worker.DoWorkerAndWait(true);
        }

        private bool ExportStats(string filename, BackgroundWorker bw)
        {
            // Statistics exist only for a PostgreSQL data source; for any other source the method
            // returns false without touching the file.
            if (!(session_.DataSource is PostgreSQLDataSource)) { return false; }
            var db = (session_.DataSource as PostgreSQLDataSource);

            StatisticsNetto _Statistics = db.getStats(true);

            var xlsxs = new FileInfo(filename);
            // FileMode.Create overwrites an existing file with the embedded template bytes. The
            // stream is closed before the spreadsheet library reopens the same path.
            using (System.IO.FileStream fs = new FileStream(filename, FileMode.Create))
            {
                byte[] data = Resources.Properties.Resources.ExportVorlage;
                fs.Write(data, 0, data.Length);
            }
            // write translation statistics to the Excel-sheet
            {

                // These row and column numbers are fixed cell positions in the template. Project
                // data goes to rows 3–6 of column 2, and statistics lists start at row 4.
                int stat_startZeile = 4;

                int Spalte_Projektdaten = 2;
                int RowProjektnummer = 3;
                int RowOrganisationseinheit = 4;
                int RowProjektierung = 5;
                int RowTranslang = 6;

                int Spalte_Text =8;
                int Spalte_Word = 9;
                int Spalte_TBrutto = 11;
                int Spalte_WBrutto = 12;

                int Spalte_gesamtText = 14;
                int Spalte_gesamtWord = 15;

                int Spalte_kompText = 17;
                int Spalte_kompWord = 18;

                BaseSpreadsheet xlsout = BaseSpreadsheet.OpenOrCreate(filename, false, false);

                BaseSheet Ausgabesheet = xlsout.Sheets[0];

                KomprKlasse[] Komprstats = _Statistics.KompStatss.getResultsText();
                var DBProperties = (db as IDbDataSource).GetDBProperties();

                // Each compression result gets its own row starting at row 4, so entry 0 lands in
                // row 4 and entry 2 in row 6, in columns 17 and 18.
                for (int i = 0; i < Komprstats.Length; i++)
                {
                    Ausgabesheet.SetValue(stat_startZeile+i, Spalte_kompText, Komprstats[i].Text);
                    Ausgabesheet.SetValue(stat_startZeile+i, Spalte_kompWord, Komprstats[i].wordSum);
                }

               
                Ausgabesheet.SetValue(RowProjektnummer, Spalte_Projektdaten, DBProperties.ProjektNummer);
                Ausgabesheet.SetValue(RowOrganisationseinheit, Spalte_Projektdaten, DBProperties.OrgName);
                Ausgabesheet.SetValue(RowProjektierung, Spalte_Projektdaten, DBProperties.Projektierung);
                Ausgabesheet.SetValue(RowTranslang, Spalte_Projektdaten, DBProperties.Sprachen);

                // The totals occupy only the first statistics row, row 4.
                Ausgabesheet.SetValue(stat_startZeile, Spalte_gesamtText, _Statistics.pWordTransl);
                Ausgabesheet.SetValue(stat_startZeile, Spalte_gesamtWord, _Statistics.pWordKompr);

                Ausgabesheet.SetValue(stat_startZeile, Spalte_Text, _Statistics.WordNetto);
                Ausgabesheet.SetValue(stat_startZeile, Spalte_Word, _Statistics.WordBrutto);

                // Writes one row per file statistic from row 4 on. Each entry is cast to
                // StatisticsBrutto, and the cast throws if an entry is of another type.
                for (int i = 0; i < _Statistics.FileStats.Count; i++)
                {
                    Ausgabesheet.SetValue(stat_startZeile + i, Spalte_TBrutto, ((StatisticsBrutto)_Statistics.FileStats[i]).TextBrutto);
                    Ausgabesheet.SetValue(stat_startZeile + i, Spalte_WBrutto, ((StatisticsBrutto)_Statistics.FileStats[i]).WordBrutto);
                }
                // Save writes the filled template, and Close releases the workbook.
                xlsout.Save();
                xlsout.Close();

                return true;
            }



        }


    private bool ExportXLS(string filename, BackgroundWorker bw, bool useFilter)
    {
        // Highlight settings are read once before the loop. Highlighting defaults to enabled when
        // the ini key is missing, and the mode defaults to an empty string, which matches none of
        // the three modes.
        Color highlightColor = session_.UserSettings.HighlightColor;

        bool highlightTranslationText = Convert.ToBoolean(session_.DataSource.IniObject.GetSectionValue("Display", "EnableTargetHighlight", bool.TrueString));
        string highlightMode = session_.DataSource.IniObject.GetSectionValue("Display", "HighlightMode", "");
        // HighlightPercent is read even when comparative mode is off; it is only written into the
        // header area, not used for the checks.
        int highlightPercent = Convert.ToInt32(session_.DataSource.IniObject.GetSectionValue("Display", "HighlightPercent"));

        DataTable transl = session_.DataSource.GetTranslations();
        List<DataRow> translations;

        // With the filter on, the rows held by the filtered view's cache are exported. Otherwise
        // every row of the data source table is copied into a list, so both cases feed the same
        // loop.
        if (useFilter)
        {
            translations = m_wndTranslation.Translationcache.Rows;
        }
        else
        {
            translations = new List<DataRow>(transl.Rows.Count);

            foreach (DataRow row in transl.Rows)
            {
                translations.Add(row);
            }
        }

        BaseSpreadsheet xlsout = BaseSpreadsheet.OpenOrCreate(filename, true, false);
        {

            BaseSheet Ausgabesheet = xlsout.Sheets[0];

            // Sizes the sheet for the number of source rows and three columns before any values
            // are written.
            Ausgabesheet.PrepareSheet((uint)translations.Count, 3);
            Ausgabesheet.SetColumnWidth(1, 80);
            Ausgabesheet.SetColumnWidth(2, 80);
            Ausgabesheet.SetColumnWidth(3, 20);

            BaseFont headerFont = Ausgabesheet.CreateFont();
            headerFont.Bold = true;

            // The header rows depend on the mode. Comparative mode writes "MaxLength%" and the
            // percent into row 1. Any other mode, including an empty one, writes "Max" in row 1
            // and adds a fourth "MaxChars" header, which ImportTranslations skips.
            if (highlightTranslationText)
            {
                if (highlightMode.Equals(HighlightMode.Comparative.ToString()))
                {
                    Ausgabesheet.SetValues(1, new string[] { "MaxLength%", "", Convert.ToString(highlightPercent) });
                    // Row 3 names the source and target cultures. ImportTranslations later parses
                    // these names as IETF tags to find its columns.
                    Ausgabesheet.SetValues(3, new string[] { session_.DataSource.EffSrcCul.Name, session_.DataSource.EffTgtCul.Name, "ContentType" });
                }
                else
                {
                    Ausgabesheet.SetValues(1, new string[] { "Max" });
                    Ausgabesheet.SetValues(3, new string[] { session_.DataSource.EffSrcCul.Name, session_.DataSource.EffTgtCul.Name, "ContentType", "MaxChars" });
                }
            }
            else
            {
                Ausgabesheet.SetValues(3, new string[] { session_.DataSource.EffSrcCul.Name, session_.DataSource.EffTgtCul.Name, "ContentType" });
            }

            // Bold font and gray fill apply to header row 3 only.
            Ausgabesheet.SetFont(3, headerFont);

            // Data rows start right below the header row.
            uint iRow = 4;

            // Progress counts every row, including non-translatable ones: 50 of 200 rows reports
            // 25. With zero rows the loop never runs, so nothing divides by zero.
            int iTranslator = translations.Count;
            int iCurrTranslator = 0;

            TEContentType ctype;

            string translation;

            BaseFill headerFill = Ausgabesheet.CreateFill();
            headerFill.BackgroundColor = Color.LightGray;
            Ausgabesheet.SetFill(3, headerFill);

            try
            {
                foreach (DataRow row in translations)
                {
                    // On cancellation the method returns false before Save; the finally block
                    // still closes the workbook.
                    if (bw.CancellationPending)
                    {
                        return false;
                    }
                    else
                    {
                        bw.ReportProgress(++iCurrTranslator * 100 / iTranslator);
                    }

                    // Rows whose translatable flag is false are skipped without using a sheet row.
                    // iRow advances only for written rows, so the sheet has no gaps.
                    if ((bool)row["translatable"])
                    {
                        // The content type is parsed once per row, used when substituting both
                        // texts, and written to column 3 so a later import can read it back.
                        ctype = TEContentType.ParseContentType(row["contenttype"]);

                        translation = (string)row[session_.DataSource.EffSrcCul.ColNameText];
                        translation = translation.SubstituteXMLText(false, false, ctype);
                    
                        Ausgabesheet.SetValue(iRow, 1, translation);

                        translation = (string)row[session_.DataSource.EffTgtCul.ColNameText];
                        translation = translation.SubstituteXMLText(false, false, ctype);
                        
                        Ausgabesheet.SetValue(iRow, 2, translation);

                        Ausgabesheet.SetValue(iRow, 3, ctype.ToString());

                        if (highlightTranslationText)
                        {
                            // Absolute mode applies one fixed limit from the ini HighlightAbsolute
                            // key to every target cell. When the key yields null, no check is
                            // added.
                            if (highlightMode == HighlightMode.Absolute.ToString())
                            {

                                object val = session_.DataSource.IniObject.GetSectionValue("Display", "HighlightAbsolute");

                                if(val!=null)
                                {
                                    int maxChars = Convert.ToInt32(val);
                                    Ausgabesheet.SetLengthCheck(iRow, 2, (uint)maxChars, highlightColor);
                                }
                            }
                            else if (highlightMode == HighlightMode.LengthInfo.ToString())
                            {
                                // LengthInfo mode reads a per-row limit from a LengthRef value of
                                // the form "maxchars" plus a number, so "maxchars40" gives 40. A
                                // missing column, an empty value or another prefix adds no check.
                                // A non-numeric suffix throws, which ends the export.
                                if (row.Table.Columns.Contains("LengthRef") &&
                                    !string.IsNullOrEmpty(row["LengthRef"].ToString()) &&
                                    row["LengthRef"].ToString().StartsWith("maxchars"))
                                {
                                    uint maxChars = Convert.ToUInt32(row["LengthRef"].ToString().Substring("maxchars".Length));
                                    Ausgabesheet.SetLengthCheck(iRow, 2, maxChars, highlightColor);
                                }
                            }
                            else if (highlightMode == HighlightMode.Comparative.ToString())
                            {
                                // Comparative mode checks the target cell in column 2 against the
                                // source cell in column 1 of the same row.
                                Ausgabesheet.SetLengthCheck(iRow, 2, iRow, 1, highlightColor);
                            }
                        }

                        iRow++;
                    }
                }

                // Save runs only after the whole loop has finished; Close runs in finally whether
                // the loop ended normally, returned early or threw.
                xlsout.Save();
            }
            finally
            {
                xlsout.Close();
            }

            return true;
        }
    }

        private int GetMaxWidth(string txt, Font fnt, Graphics g)
        {
            // Only Environment.NewLine separates lines here, so text using a different line-break
            // sequence is measured as one line.
            string[] array = txt.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);

            int width = 0;

            foreach (string s in array)
            {
                // Each line's width is measured with the given Graphics and font and truncated to
                // int. The widest one is kept, so "ab" and "abcd" on two lines return the width of
                // "abcd".
                int sw = (int)g.MeasureString(s, fnt).Width;
                
                if (width < sw)
                {
                    width = sw;
                }
            }

            return width;
        }

        /// <summary>
        /// Imports translations from an Excel file.
        /// </summary>
        private void HandleClickFileImportXLS(object sender, EventArgs e)
        {
            // One context serves two revisions: one before the import and one after it completes
            // without an error.
            AutoRevisionContext av = new AutoRevisionContext(session_);

            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = DefaultTexts.GetText("select.XLSXFiles") + "|*.xlsx|" + DefaultTexts.GetText("select.XLSFiles") + "|*.xls";

            ofd.RestoreDirectory = true;
            ofd.InitialDirectory = session_.UserSettings.LastDirectory;

            if (ofd.ShowDialog() == DialogResult.Cancel) { return; }

            session_.UserSettings.LastDirectory = Path.GetDirectoryName(ofd.FileName);

            string usage = null;
            // The file must be openable exclusively; otherwise the error shows the usage text
            // returned by CheckExclusive and nothing is imported.
            if (!Helpers.CheckExclusive(ofd.FileName, out usage))
            {
                TEMessageBox.ShowError("error.OpenFile", ofd.FileName, usage);
                return;
            }

            // Any cell edit in progress is cancelled and auto translation stopped before the
            // import changes the data.
            Notify(WindowInfo.CancelEdit);
            Notify(WindowInfo.StopAutoTranslation);

            bool update_tm = false;

            // The translation memory question is asked only when a memory is loaded; otherwise
            // update_tm stays false.
            if (session_.TranslationMemory != null)
            {
                update_tm = TEMessageBox.ShowYesNo("frmMainFile.ImportXLSUpdateTMTitle", "frmMainFile.ImportXLSUpdateTM") == DialogResult.Yes;
            }

            // The wait cursor stays on until the worker has finished (see the end of this
            // handler).
            Cursor = Cursors.WaitCursor;

            ProgressWorker worker = new ProgressWorker(string.Format(DefaultTexts.GetText("actions.ImportTranslations"), Path.GetFileName(ofd.FileName)), session_.DataSource);

            worker.DoWork =
                delegate(object _sender, DoWorkEventArgs _e)
                {
                    // The result is the imported count, or -1 when the user cancelled.
                    _e.Result = ImportTranslations(ofd.FileName, update_tm, _sender as BackgroundWorker);
                };

            worker.WorkCompleted =
                delegate(object _sender, RunWorkerCompletedEventArgs _e)
                {
                    // On an error, such as the DataSourceExceptions for missing language or
                    // ContentType columns, no after-revision is created.
                    if (_e.Error != null)
                    {
                        ErrorManager.Write("ImportXLS: import failed.", _e.Error);
                        TEMessageBox.ShowError("frmMain.ImportTranslationError", ofd.FileName, _e.Error.Message);
                    }
                    else
                    {
                        // The after-revision is created before the count is checked, so it is made
                        // even when the import was cancelled.
                        av.CreateRevision("info.AutoRevXLSImportDescAfter", false, false);

                        int cnt = (int)_e.Result;

                        // -1 marks cancellation: there is no success message and no DataChanged
                        // notification.
                        if (cnt != -1)
                        {
                            TEMessageBox.ShowInfo("frmMain.ImportTranslationFinished", Path.GetFileName(ofd.FileName), cnt);
                            Notify(WindowInfo.DataChanged);
                        }
                    }
                };

            // The before-revision is taken while history is still active; history is then
            // suspended for the whole import and resumed once the worker returns.
            av.CreateRevision("info.AutoRevXLSImportDescBefore", false, false);

            session_.DataSource.History.Suspend();
            worker.DoWorkerAndWait(true);
            session_.DataSource.History.Resume();

            Notify(WindowInfo.None);
            Cursor = Cursors.Default;
        }


        /// <summary>
        /// Imports translations from an Excel file into the database.
        /// </summary>
        private int ImportTranslations(string filename, bool update_tm, BackgroundWorker bw)
        {
            // The workbook is closed in the finally block on every path, including the exceptions
            // thrown below and cancellation.
            BaseSpreadsheet xlsin = BaseSpreadsheet.OpenOrCreate(filename, false, true);
            try
            {
                BaseSheet Eingabesheet = xlsin.Sheets[0];

                Cul c1 = null;
                int iCol1 = -1;

                Cul c2 = null;
                int iCol2 = -1;

                int iColContentType = -1;

                // Maps each culture found in the header row to the first column where it appears;
                // a repeated culture keeps its leftmost column.
                Dictionary<Cul, uint> hlp = new Dictionary<Cul, uint>();

                // Scans columns 1 to 200 of header row 3, the row ExportXLS writes; headers beyond
                // column 200 are ignored.
                for(uint j=1;j<=200;j++)
                {
                    string s = Eingabesheet.GetValue(3, j);
                    
                    if(!string.IsNullOrEmpty(s))
                    {
                        if (s == "ContentType")
                        {
                            // If "ContentType" appears more than once, the rightmost occurrence
                            // wins, because every match overwrites the index.
                            iColContentType = (int)j;
                        }
                        else if (s == "MaxChars")
                        {
                        }
                        else
                        {
                            // Any other non-empty header is tried as an IETF tag. A header that
                            // fails to parse is skipped, so extra labelled columns do not stop the
                            // import.
                            Cul c;

                            try
                            {
                                c = CulFac.FromIETF(s, false);
                            }
                            catch (Exception) 
                            {
                                continue;
                            }

                            if (!hlp.ContainsKey(c))
                            {
                                hlp.Add(c, j);
                            }
                        }
                    }
                }

                // Each header culture is compared by language with both session cultures. When
                // several match one of them, the one visited last wins, and a single column can
                // match both if the two cultures share a language.
                foreach (KeyValuePair<Cul, uint> kvp in hlp)
                {
                    if (Culture.IsSameLanguage(kvp.Key, session_.DataSource.EffSrcCul))
                    {
                        c1 = kvp.Key;
                        iCol1 = (int)kvp.Value;
                    }

                    if (Culture.IsSameLanguage(kvp.Key, session_.DataSource.EffTgtCul))
                    {
                        c2 = kvp.Key;
                        iCol2 = (int)kvp.Value;
                    }
                }

                // Both a source-language and a target-language column are required; the exception
                // reaches the handler as _e.Error.
                if (iCol1 == -1 || iCol2 == -1)
                {
                    throw new DataSourceException(DefaultTexts.GetText("frmMainFile.ImportXLSWrongLanguages"));
                }

                if (iColContentType == -1)
                {
                    throw new DataSourceException(DefaultTexts.GetText("frmMainFile.ImportXLSMissingContentType"));
                }


                // The table uses the session's column names for the two texts, so the data source
                // can match them. The lengthref column gets no value here.
                DataTable transl = new DataTable();
                DataColumn column;

                column = new DataColumn(session_.DataSource.EffSrcCul.ColNameText, typeof(string));
                transl.Columns.Add(column);

                column = new DataColumn(session_.DataSource.EffTgtCul.ColNameText, typeof(string));
                transl.Columns.Add(column);

                column = new DataColumn("contenttype", typeof(string));
                transl.Columns.Add(column);

                column = new DataColumn("lengthref", typeof(int));
                transl.Columns.Add(column);

                uint iLast = Eingabesheet.RowCount;

                // Data rows run from 4 through RowCount inclusive.
                for (uint i = 4; i <= iLast; i++)
                {
                    if (bw.CancellationPending)
                    {
                        return -1;
                    }
                    else
                    {
                        // Progress is row index over last row: row 50 of 200 reports 25.
                        bw.ReportProgress((int)(i * 100 / iLast));
                    }

                    string trans = Eingabesheet.GetValue(i, (uint)iCol1);

                    // Rows with an empty source cell are skipped; the target text may be empty.
                    if (!string.IsNullOrEmpty(trans))
                    {
                        // Line breaks are normalised by removing every CR and turning each LF into
                        // CRLF, so "a\nb" and "a\r\nb" both become "a\r\nb".
                        trans = trans.Replace("\r", "").Replace("\n", "\r\n");

                        string work = Eingabesheet.GetValue(i, (uint)iCol2);

                        work = work.Replace("\r", "").Replace("\n", "\r\n");

                        DataRow row = transl.NewRow();

                        row[session_.DataSource.EffSrcCul.ColNameText] = trans;
                        row[session_.DataSource.EffTgtCul.ColNameText] = work;
                        // The content type is stored as the raw cell text, without being parsed.
                        row["contenttype"] = Eingabesheet.GetValue(i, (uint)iColContentType);

                        transl.Rows.Add(row);
                    }
                }

                // AcceptChanges marks all new rows as Unchanged before the table is passed on.
                transl.AcceptChanges();

                int total = 0;
                // The cultures found in the sheet, not the session's, are passed as c1 and c2. The
                // count comes back through the out parameter and is shown by the handler.
                session_.DataSource.ImportTranslations(transl, c1, c2, true, update_tm, out total);
                return total;
            }
            finally
            {
                xlsin.Close();
            }
        }

        private string GetFilterString()
        {
            List<string> exts = Helpers.GetLicensedFilters();

            // Builds a dialog filter of two entries: licensed project extensions joined by commas
            // in the label and semicolons in the pattern, then all files as *.*.
            return string.Format("{0} ({1})|{2}|{3}|*.*", DefaultTexts.GetText("select.ProjectFiles"), string.Join(",", exts.ToArray()), string.Join(";", exts.ToArray()), DefaultTexts.GetText("select.AllFiles"));
        }


        /// <summary>
        /// The click on the files list.
        /// </summary>
        private void HandleClickMRUItem(object sender, EventArgs e)
        {
            if (sender is ToolStripMenuItem)
            {
                // The menu item text is the entry itself: a file path, or a database label.
                string filename = ((ToolStripMenuItem)sender).Text;

                // Entries containing "(PostgreSQL)" are databases; any other entry is a file path.
                if (filename.Contains("(PostgreSQL)"))
                {
                    string hostname = null;
                    string dbname = null;
                    int port;

                    // Turns a label such as "proj on srv:5432 (PostgreSQL)" into "proj@srv:5432"
                    // before it is split into database, host and port.
                    string tmp_filename = filename.Replace(" on ", "@");
                    tmp_filename = tmp_filename.Replace(" (PostgreSQL)", "");

                    StringOps.GetDBHostPort(tmp_filename, out dbname, out hostname, out port);

                    string serverport = string.Format("{0}:{1}", hostname, port);

                    // Connected to a different server: DatabaseLogout is called only then, and if
                    // it returns false the click is abandoned.
                    if (session_.TEMaster != null && session_.TEMaster.ServerPort != serverport && !DatabaseLogout())
                    {
                        return;
                    }

                    // Without a master connection, logs in to the entry's server; a null result
                    // aborts. Rights for project tasks are then loaded for the current user with
                    // empty GUIDs.
                    if (session_.TEMaster == null)
                    {
                        session_.TEMaster = session_.DatabaseLogin(serverport);

                        if (session_.TEMaster == null)
                        {
                            return;
                        }

                        session_.TaskRights =
                            new TaskRights(
                                session_.TEMaster.GetUserWithEffectiveRights(session_.Username, Guid.Empty, Guid.Empty),
                                TEMaster.TaskType.Project);
                    }

                    // Opens the database only if it exists on the server; otherwise the
                    // "db@host:port" text is shown in an info message.
                    if (session_.TEMaster.TranslationDatabaseExists(dbname))
                    {
                        OpenDB(dbname, false);
                    }
                    else
                    {
                        TEMessageBox.ShowInfo("error.DBNotFound", tmp_filename);
                    }
                }
                else
                {
                    // A file entry first closes the current session with the usual save prompt; if
                    // the user cancels, the file is not opened.
                    if (!CloseFile(false)) { return; }

                    OpenFile(filename);
                }
            }
        }

        #endregion

        /// <summary>
        /// Passes DataSourceWarning to the message window.
        /// </summary>
        private void HandleDataSourceWarning(string text)
        {
            // Warnings are only appended to the message window, without interrupting the user.
            m_wndMessages.AddMessage(text);
        }

        #region Methods

        /// <summary>
        /// Checks the ini file for compatibility
        /// </summary>
        private bool CheckIniCompatibility(IniObject ini)
        {
            // A missing version value falls through to the error and returns false.
            string iniVersion = ini.GetSectionValue("Version", "VersionNo");

            if (iniVersion != null)
            {
                // The ini version is compared part by part with the fixed string "1.3.0".
                string appInfo = "1.3.0";
                string[] appVersion = appInfo.Split(new char[] { '.' });

                string[] currentVersion = iniVersion.Split(new char[] { '.' });

                // Exactly three parts with a matching major version are required. For "1.2.5" both
                // minor and patch differ, so UpdateSessionIni runs twice; "1.3.0" needs no update;
                // "2.0.0" or "1.3" are rejected.
                if (currentVersion.Length == 3 && currentVersion[0] == appVersion[0])
                {
                    if (currentVersion[1] != appVersion[1])
                    {
                        UpdateSessionIni(ini);
                    }

                    if (currentVersion[2] != appVersion[2])
                    {
                        UpdateSessionIni(ini);
                    }

                    // Returns true even when updates were applied.
                    return true;
                }
            }

            TEMessageBox.ShowError("error.IncompatibleIniError");
            return false;
        }

        /// <summary>
        /// Closes the file and saves changes if needed.
        /// </summary>
        private bool CloseFile(bool forceclose)
        {
            // An edit in progress is cancelled even when no data source is open.
            Notify(WindowInfo.CancelEdit);

            // With no data source there is nothing to close, so this counts as success.
            if (session_.DataSource == null) { return true; }

            // The autosave timer is disabled and released so it cannot fire during closing.
            if (m_autosavetimer != null)
            {
                m_autosavetimer.Enabled = false;
                m_autosavetimer = null;
            }

            // Pending input is validated and timers stopped before the ini is saved and before
            // HasChanged is read, so the last edit counts as a change.
            m_wndExpanded.ValidateInput();
            m_wndTranslationMemoryContext.StopTimer();
            m_wndContextContent.StopTimer();
            session_.DataSource.IniObject.Save(false);

            // A prompt appears only when closing is not forced, there are changes and a target
            // culture is set.
            if (!forceclose && session_.DataSource.HasChanged && session_.DataSource.EffTgtCul != null)
            {
                // An unlicensed source cannot be saved. Yes continues and discards the changes; No
                // keeps the file open.
                if (!Helpers.IsDataSourceLicensed(session_.DataSource))
                {
                    DialogResult result = TEMessageBox.ShowYesNo("info.UnsavedSession", "info.InfoUnsavedChanges");

                    if (result == DialogResult.No)
                    {
                        return false;
                    }
                }
                else if (Helpers.IsDataSourceLicensed(session_.DataSource) && session_.DataSource.CanSave)
                {
                    // A licensed, saveable source offers Yes to save, No to discard and Cancel to
                    // keep it open. A licensed source that cannot save gets no prompt.
                    DialogResult result = TEMessageBox.ShowYesNoCancel("info.UnsavedSession", "info.AskUnsavedChanges");

                    switch (result)
                    {
                        case DialogResult.Cancel: return false;
                        // The save result is not checked; closing continues after the save handler
                        // returns.
                        case DialogResult.Yes: HandleClickFileSave(this, EventArgs.Empty); break;
                    }
                }
            }

            // convert temporary translation memory entries to authorized if the TM can be edited
            if (!forceclose && session_.TranslationMemory != null && session_.TaskRights.CanWriteTranslationMemory 
                && session_.TranslationMemory.HasTemporaryEntries(session_.DataSource.Filename))
            {
                 // Temporary memory entries are converted only when closing is not forced and the
                 // user may write to the memory.
                 m_wndTranslationMemory.HandleClickTranslationMemoryConvertTemporary(this, EventArgs.Empty);
            }

            // The memory reference is dropped, and each terminology is closed before the list is
            // cleared.
            session_.TranslationMemory = null;
            if (session_.Terminologies != null)
                foreach (ITerminology terminology in session_.Terminologies)
                    terminology.Close();
            session_.Terminologies = null;
            m_wndExpanded.Reset();
            StopTELVINIAIme();

            // The dock panel is hidden and the windows notified that the source closed before the
            // layout is captured.
            m_dockPanelMain.Visible = false;
            Notify(WindowInfo.DataSourceClosed, null);

            if (m_dockPanelMain.Contents.Count > 0)
            {
                // The docking layout is stored in user settings only when the panel still has
                // content, so an empty panel keeps the earlier layout.
                MemoryStream dockingLayout = new MemoryStream();
                m_dockPanelMain.SaveAsXml(dockingLayout, Encoding.UTF8, true);
                session_.UserSettings.DockingLayout = dockingLayout;
            }

            m_wndExpanded.Reset();
            ClearDockWindows();
            // Dock windows are cleared before the data source is closed and the session field set
            // to null.
            session_.DataSource.Close();
            session_.DataSource = null;
            Text = LanguageTexts.DefaultTexts.GetText("frmMain.Title");

            // Cursor, menus and status strip are refreshed for the state with no document open.
            Notify(WindowInfo.EditorCursor);
            UpdateMenus(null);
            UpdateStatusStrip();
            Activate();
            Focus(); // under Mono Activate leaves the keyboard on the dock window ClearDockWindows took out (the Messages')

            return true;
        }

        /// <summary>
        /// Updates the process info text and progress bar value.
        /// </summary>
        private void HandleWorkerProgressChanged(object sender, ProgressChangedEventArgs e)
        {

            // UserState is optional. A string replaces the status label text, and a CellSelection
            // notifies the windows of the cell id and column; the two checks are independent.
            if (e.UserState != null)
            {
                if (e.UserState is string)
                {
                    tssLabelInfo.Text = (string)e.UserState;
                }

                if (e.UserState is CellSelection)
                {
                    CellSelection cell = (e.UserState as CellSelection);

                    Notify(WindowInfo.CellChanged, cell.id, cell.column);
                }
            }

            // The bar value is set on every report; a percentage outside the bar's range would
            // make the Value setter throw ArgumentOutOfRangeException.
            tssProgress.Value = e.ProgressPercentage;
        }

    #endregion


}
}
