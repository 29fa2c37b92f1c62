/*
 * Loads and saves a quoted CSV text export as a translation data source. Open reads the separator
 * and calls GetHeader. GetHeader scans the leading lines for a maximum-length note and for the
 * language list, whose cultures it registers through CulCol, and stores in m_contentstart how many
 * lines come before the text rows. GetTextCount and GetTranslations skip that many lines, then
 * read one column per registered culture. GetTranslations builds its table once and marks edited
 * rows through HandleColumnChanged. SaveTranslations copies the original file into the work stream
 * and rebuilds only the rows flagged as changed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

using Telvinia.Data;
using Telvinia.Globalization;
using Telvinia.IO.Stream;
using Telvinia.TE.Components;
using Telvinia.TE.Forms;

namespace Telvinia.TE.DataSource
{
    public class WinCCFlex2005CSVDataSource : FileDataSource
    {
        // Export header
        private const string EXPORT = "\"//$_Export";

        // Export type
        private const string TYPE = "\"$_Typ";

        // Language settings
        private const string LANGUAGES = "\"$_Languages";

        /// <summary>
        /// The export header also begins with this prefix, so outside SupportsFormat it is handled
        /// like any other comment line when reading, counting header lines and saving.
        /// </summary>
        private const string COMMENT = "\"//";

        /// <summary>
        /// Number of lines before the first text row. GetHeader sets it, and GetTextCount,
        /// GetTranslations and SaveTranslations skip that many lines.
        /// </summary>
        private uint m_contentstart;

        private char m_separator;
        /// <summary>
        /// Key of the single LengthInfo entry, for example "maxchars40". It stays empty when no
        /// maximum-length line is found, and then no LengthRef column is added.
        /// </summary>
        private string m_lenref = "";

        public WinCCFlex2005CSVDataSource( string filename )
        {
            Filename = filename;
        }

        /// <summary>
        /// Capability flags read by callers: this source supports tags, cannot change fonts or add
        /// records, has no context information and allows at most three cultures.
        /// </summary>
        public override bool SupportsWinCCTags
        {
            get
            {
                return true;
            }
        }

        public override ApplicationType ApplicationType
        {
            get
            {
                return ApplicationType.WinCCFlex2005;
            }
        }

        public override FileType FileType
        {
            get
            {
                return FileType.CSV;
            }
        }

        public override bool CanChangeFonts
        {
            get
            {
                return false;
            }
        }

        public override int MaxCultures
        {
            get
            {
                return 3;
            }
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
        /// Counts header lines in i. A length line, a comment line or a type line adds 1, and the
        /// language line adds 2 because it also consumes the next line, which holds the codes. The
        /// first other line ends the scan. Example: export, type, length and language lines
        /// followed by the codes line give 1+1+1+2 = 5, so text rows start at line index 5.
        /// </summary>
        private void GetHeader()
        {
            string[] tmpLangCodes;
            String line = "";
            int hexLang = 0;
            int hexCodePage = 0;

            m_workfilestream.Seek( 0, SeekOrigin.Begin );

            // Both wordings of the length line are accepted. A later match replaces m_lengthinfo,
            // so only the last length found is kept.
            Regex chars1 = new Regex( @"//Maximale Textlänge: (\d+) Zeichen" );
            Regex chars2 = new Regex( @"//Maximum text length: (\d+) characters" );

            uint i = 0;
            while ( (line = m_workfilestream.ReadCSVLine( false )) != null )
            {
                // parse header to get the maximum length info
                MatchCollection mc = chars1.Matches( line );
                if ( mc.Count == 0 )
                {
                    mc = chars2.Matches( line );
                }

                if ( mc.Count > 0 )
                {
                    Match m = mc[0];
                    Int32 maxnum = Int32.Parse( m.Groups[1].Value );

                    m_lengthinfo = new Dictionary<string, LengthInfo>();
                    m_lenref = string.Format( "maxchars{0}", maxnum );

                    LengthInfo linfo = new LengthInfo();
                    linfo.ID = m_lenref;
                    linfo.MaxChars = maxnum;

                    m_lengthinfo.Add( m_lenref, linfo );

                    i++;
                }
                else if ( line.StartsWith( COMMENT ) || line.StartsWith( TYPE ) )
                {
                    i++;
                }
                else if ( line.StartsWith( LANGUAGES ) )
                {
                    i += 2;
                    line = m_workfilestream.ReadCSVLine( false );
                    tmpLangCodes = Helpers.SplitCSVLine( line, m_separator );

                    if ( tmpLangCodes.Length == 0 )
                    {
                        throw new DataSourceException( "Languages could not be found." );
                    }
                    else
                    {
                        foreach ( string entry in tmpLangCodes ) // Set Lanuages from CSV
                        {
                            hexLang = 0;
                            hexCodePage = 0;
                            // Entries are expected in the form "12(34) Name": a number, a second
                            // number in parentheses, a space and a name. Entries without a space
                            // are skipped. Convert.ToInt32 parses both numbers as decimal and
                            // throws FormatException on anything else.
                            string[] parts = entry.Split( ' ' );

                            if ( parts.Length >= 2 )
                            {
                                hexLang = Convert.ToInt32( parts[0].Replace( "\"", "" ).Split( '(' )[0] );
                                String dummy = parts[0].Replace( "\"", "" ).Split( '(' )[1];
                                hexCodePage = Convert.ToInt32( dummy.Split( ')' )[0] );
                                Cul culture;
                                try
                                {
                                    // A language and code page pair that cannot be turned into a
                                    // culture is reported as a DataSourceException naming the text
                                    // after the space.
                                    culture = CulFac.FromLng_Reg(hexLang, hexCodePage, false).CreateSafeCulture;
                                }
                                catch (ArgumentException e)
                                {
                                    throw new DataSourceException(
                                        String.Format(LanguageTexts.DefaultTexts.GetText("error.CultureNotSupported"), parts[1]), e);
                                }

                                try
                                {
                                    // Registering an equivalent culture a second time throws
                                    // ArgumentException, which is reported as the same-cultures
                                    // error.
                                    CulCol.AddInternalCulture(culture, parts[1]);
                                }
                                catch ( ArgumentException )
                                {
                                    throw new DataSourceException(
                                        String.Format(LanguageTexts.DefaultTexts.GetText("error.SameCultures")));
                                }
                            }
                        }
                    }
                }
                else
                {
                    // module data found
                    this.m_contentstart = i;
                    break;
                }
            }
            // Also reached when the stream ends inside the header, in which case every line read
            // counts as header.
            this.m_contentstart = i;
        }

        /// <summary>
        /// Returns the next line that is neither empty nor a comment, split into fields, or null at
        /// end of stream. Skipped lines are handled by calling itself again. Line breaks inside
        /// fields are first reduced to \n and then all turned into \r\n, so "\r\n" and "\n" both
        /// end up as "\r\n".
        /// </summary>
        private String[] ReadLineAsColumns( FileReaderWriter stream )
        {
            String[] lineAsArray = null;
            String line = null;

            try
            {
                line = stream.ReadCSVLine(false);
            }
            catch ( IOException io )
            {
                throw new DataSourceException( io.Message, io );
            }

            if ( line == null )
            {
                // Done - return null
                return null;
            }
            else if ( line.StartsWith( COMMENT ) || line.Length == 0 )
            {
                // Spalten Kommentar, recursiv das nächste Element holen
                return ReadLineAsColumns( stream );
            }

            lineAsArray = Helpers.SplitCSVLine( line, this.m_separator );
            for ( int i = 0; i < lineAsArray.Length; i++ )
            {
                // readCSV gibt immer \r auch am Ende des letzten Wortes einer Zeile zurück.
                lineAsArray[i] = lineAsArray[i].Replace( "\r\n", "\n" ).Replace( "\n", "\r\n");
            }

            Helpers.StripCharacters( lineAsArray, true );
            return lineAsArray;
        }

        /// <summary>
        /// GetHeader splits the language line with the separator, so the separator must be read
        /// first. On any failure the streams are closed before rethrowing. IO errors are wrapped in
        /// DataSourceException, and other exceptions propagate unchanged.
        /// </summary>
        public override bool Open()
        {
            base.Open();

            try
            {
                m_separator = m_workfilestream.GetSeparator();
                GetHeader();
            }
            catch ( IOException e )
            {
                Close();
                throw new DataSourceException( e.Message, e );
            }
            catch
            {
                Close();
                throw;
            }
            
            return true;
        }

        /// <summary>
        /// Rewrites the work stream from m_filestream. Header lines up to m_contentstart, comment
        /// lines and empty lines are copied as they are. Every other line takes the next DataTable
        /// row in order, so the table must hold exactly the file's text rows in file order. With no
        /// cultures given, nothing is written.
        /// </summary>
        protected override void SaveTranslations( object data, List<Cul> cultures )
        {
            if ( !( data is System.Data.DataTable ) )
            {
                throw new DataSourceException( "WinCCFlex2005CSVDataSource: SaveTranslationsTo: Wrong data format." );
            }

            System.Data.DataTable dt = (System.Data.DataTable) data;

            string line;

            int datapos = 0;
            long rowpos = 0;
            string[] content;

            if ( cultures.Count == 0 )
            {
                return;
            }

            // Build translation array for saving
            List<CInfo> cis = new List<CInfo>();
            // cis has one entry per registered culture, in CulCol order, which is also the column
            // order of a text line. A pos of -1 marks a culture that is not being saved, so its
            // column keeps the file's text.
            foreach( CultureEntry ce in CulCol.getAllCuls() )
            {
                if ( cultures.Contains( ce.Int ) || cultures.Contains( ce.Eff ) )
                {
                    cis.Add( new CInfo( ce, CulCol.GetIntIndex( ce ) ) );
                }
                else
                {
                    cis.Add( new CInfo( ce, -1 ) );
                }
            }

            // Switch streams for reading and writing
            m_filestream.Seek( 0, SeekOrigin.Begin );
            m_workfilestream.Seek( 0, SeekOrigin.Begin );
            m_workfilestream.SetLength( 0 );

            try
            {
                while( ( line = m_filestream.ReadCSVLine(false) ) != null )
                {
                    // Progress is measured by byte position in the original file, not by row
                    // count.
                    base.ReportProgress( Convert.ToInt32( m_filestream.Position * 100 / m_filestream.Length ) );

                    if ( line.StartsWith( COMMENT ) || line.Length == 0 || rowpos < this.m_contentstart )
                    {
                        m_workfilestream.WriteLine( line );
                        rowpos++;
                    }
                    else
                    {
                        // datapos advances for every text line, including unchanged ones, which
                        // keeps file lines and table rows aligned.
                        System.Data.DataRow row = dt.Rows[datapos++];
                        if( !(bool) row["RowChanged_Internal"] )
                        {
                            line = line.Replace( "\r\n", "\n" );
                            m_workfilestream.WriteLine( line );

                            continue;
                        }

                        // Parse translations from original line
                        content = Helpers.SplitCSVLine( line, this.m_separator );
                        Helpers.StripCharacters( content, true );

                        // Copy the original translations into a new array, substituting any changed values
                        // in the process.
                        int i = 0;
                        // Column i belongs to the i-th entry of cis. A selected culture's column
                        // is overwritten with the row's text converted to that culture's ANSI code
                        // page, and every column has its line breaks reduced to \n. The line must
                        // have at least as many fields as there are cultures.
                        foreach( CInfo ci in cis )
                        {
                            // Skip any columns that don't correspond to a culture
                            if ( ci.pos != -1 )
                            {
                                String text = row[ci.culture.GetEffColName()].ToString();
                                content[i] = StringConvert.FromUnicode( text, ci.culture.EffANSICodePage );
                            }
                            content[i] = content[i].Replace( "\r\n", "\n" );
                            i++;
                        }

                        line = Helpers.BuildCSVLine( content, this.m_separator, true, false );
                        m_workfilestream.WriteLine( line );
                    }
                }
            }
            catch ( IOException e )
            {
                throw new DataSourceException( e.Message, e );
            }

            // Only the work stream is written; the original file stream is only read here.
            m_workfilestream.Flush();
         }

        /// <summary>
        /// Skips the m_contentstart header lines, then counts what ReadLineAsColumns returns.
        /// Comment and empty lines are ignored, so the count equals the number of rows
        /// GetTranslations creates.
        /// </summary>
        public override int GetTextCount()
        {
            m_workfilestream.Seek( 0, SeekOrigin.Begin );

            // get content start in workstream
            String[] csvLine = null;

            UInt32 i = 0;
            while ( i < this.m_contentstart )
            {
                i++;
                try
                {
                    m_workfilestream.ReadCSVLine( false );
                }
                catch ( IOException e )
                {
                    throw new DataSourceException( e.Message, e );
                }
            }

            csvLine = ReadLineAsColumns( m_workfilestream );
            UInt32 rows = 0;
            while ( csvLine != null )
            {
                rows++;
                csvLine = ReadLineAsColumns( m_workfilestream ); // continue reading
                base.ReportProgress( Convert.ToInt32( m_workfilestream.Position * 100 / m_workfilestream.Length ) );
            }

            return Convert.ToInt32( rows );
        }

        /// <summary>
        /// The table is built once and cached in m_tblCache, so later calls return the same
        /// instance, including any edits. It has the base translation columns, one non-null string
        /// column per culture in CulCol order, and LengthRef when a maximum length was found.
        /// </summary>
        public override System.Data.DataTable GetTranslations()
        {
            if ( m_tblCache != null )
                return m_tblCache;

            m_tblCache = Helpers.CreateTranslationDataTable();
            m_tblCache.TableName = "WinCCFlex2005CSVDataSource";

            System.Data.DataColumn dc;

            foreach( CultureEntry ce in CulCol.getAllCuls() )
            {
                dc = new System.Data.DataColumn( ce.GetEffColName(), typeof( String ) );
                dc.AllowDBNull = false;
                dc.DefaultValue = "";
                m_tblCache.Columns.Add( dc );
            }

            if ( m_lenref != "" )
            {
                // add length info to datatable
                dc = new System.Data.DataColumn( "LengthRef", typeof( String ) );
                dc.DefaultValue = "";
                m_tblCache.Columns.Add( dc );
            }

            m_workfilestream.Seek( 0, SeekOrigin.Begin );
            // get content start in workstream

            String[] csvLine = null;

            UInt32 i = 0;
            while ( i < this.m_contentstart )
            {
                i++;
                try
                {
                    m_workfilestream.ReadCSVLine( false );
                }
                catch ( IOException e )
                {
                    throw new DataSourceException( e.Message, e );
                }
            }

            String text;

            TEContentType context = TEContentType.ParseContentType( (Object) TEContentTypes.staticlabel.ToString() );

            csvLine = ReadLineAsColumns( m_workfilestream );
            while ( csvLine != null )
            {
                bool hasContext = false;

                System.Data.DataRow row = Helpers.NewRow( m_tblCache );

                // After a recovery, every loaded row starts flagged as changed, so the next save
                // rebuilds all of them; AcceptChanges below does not reset this value.
                if ( m_recovered )
                {
                    row["RowChanged_Internal"] = true;
                }
                int num = 0;
                // Whether a row gets the static-label content type is decided from the first
                // column only, read with the first culture's code page. When it does, columns of
                // other cultures that lack the <text> wrapper are converted with
                // StringOps.ConvertText.
                text = StringConvert.ToUnicode( csvLine[0], CulCol[0].Eff.TextInfo.ANSICodePage );
                if ( text.StartsWith( "<text>" ) && text.EndsWith( "</text>" ) )
                {
                    row["contenttype"] = context;
                    hasContext = true;
                }
                foreach ( CultureEntry ce in CulCol.getAllCuls() )
                {
                    // Column num holds the text of the num-th culture, decoded with that culture's
                    // ANSI code page. A line with fewer fields than cultures fails here with an
                    // index error.
                    text = StringConvert.ToUnicode( csvLine[num], ce.Eff.TextInfo.ANSICodePage );

                    // i in the message is m_contentstart plus the number of rows already read.
                    // Comment and empty lines skipped in between are not counted.
                    if ( !StringOps.CheckWinCCFlexXMLConformance( text ) )
                    {
                        // Text is not valid according to the gramma defined in the conventions
                        throw new DataSourceException(
                            String.Format( LanguageTexts.DefaultTexts.GetText("WinCCFlex.InvalidCSVXML"), i, text ) );
                    }
                    if ( hasContext )
                    {
                        if ( !text.StartsWith( "<text>" ) || !text.EndsWith( "</text>" ) )
                        {
                            text = StringOps.ConvertText( text, context );
                        }
                    }

                    row[ce.GetEffColName()] = text;

                    String info;
                    // The warning is raised once per cell that CheckForASCIITags reports, so one
                    // row can raise several.
                    if ( ( info = Helpers.CheckForASCIITags( (string) row[ce.GetEffColName()] ) ) != null )
                    {
                        OnDataSourceWarning( "info.nonASCIItags", info );
                    }

                    num++;
                }

                if ( m_lenref != "" )
                    row["LengthRef"] = m_lenref;

                m_tblCache.Rows.Add( row );

                // continue reading
                csvLine = ReadLineAsColumns( m_workfilestream );
                i++;

                base.ReportProgress( Convert.ToInt32( m_workfilestream.Position * 100 / m_workfilestream.Length ) );
            }

            m_tblCache.AcceptChanges(); //otherwise DataTable would consider all rows as changed
            // The handler is attached only after loading and AcceptChanges, so filling the table
            // does not flag rows. Later calls return the cache early, so it is attached once per
            // cached table.
            m_tblCache.ColumnChanged += HandleColumnChanged;

            return m_tblCache;
        }

        /// <summary>
        /// Any edit to a column other than the two flag columns sets RowChanged_Internal, which
        /// tells SaveTranslations which lines to rebuild. Setting that flag raises ColumnChanged
        /// again, and the early return for flag columns stops it there.
        /// </summary>
        private void HandleColumnChanged( object sender, System.Data.DataColumnChangeEventArgs e )
        {
            if ( e.Row.RowState == System.Data.DataRowState.Deleted )
            {
                throw new NotSupportedException( "row deletion is not supported." );
            }

            if ( e.Column.ColumnName == "RowChanged_Internal" ||
                e.Column.ColumnName == "RowNew_Internal" )
            {
                return;
            }

            e.Row["RowChanged_Internal"] = true;
            HasChanged = true;

            OnDataSourceChanged();
        }

        /// <summary>
        /// Builds a metadata table with one row per column of the translation table. Internal
        /// fields are read-only and hidden, except that RowChanged_Internal is writable and lineno
        /// is visible. Culture columns are editable and visible, and LengthRef, when present, is
        /// hidden and read-only.
        /// </summary>
        public override System.Data.DataTable GetTranslationColumns()
        {
            System.Data.DataRow dr;
            System.Data.DataTable dt = new System.Data.DataTable();

            foreach ( Constants.FieldDef fd in Constants.FIELDS_COLDEF )
            {
                dt.Columns.Add( fd.name, fd.type );
            }

            foreach ( Constants.FieldDef fd in Constants.FIELDS_TRANSLATION )
            {
                dr = dt.NewRow();
                dr["columnname"] = fd.name;
                dr["sourcetable"] = "WinCCFlex2005CSVDataSource";
                dr["columntype"] = fd.type;
                dr["defaultvalue"] = fd.defaultvalue;
                if ( fd.name != "RowChanged_Internal" )
                {
                    dr["readonly"] = true;
                }
                else
                {
                    dr["readonly"] = false;
                }
                dr["displayname"] = fd.name;
                if ( fd.name == "lineno" )
                {
                    dr["visible"] = true;
                }
                else
                {
                    dr["visible"] = false;
                }
                dr["xmlexportfield"] = fd.name;
                dr["isinternal"] = fd.isinternal;
                dr["isunique"] = fd.isunique;
                dt.Rows.Add( dr );
            }

            foreach ( CultureEntry ce in CulCol.getAllCuls() )
            {
                dr = dt.NewRow();
                dr["columnname"] = ce.GetEffColName();
                dr["sourcetable"] = "WinCCFlex2005CSVDataSource";
                dr["columntype"] = typeof(String);
                dr["readonly"] = false;
                dr["displayname"] = ce.EffDispName;
                dr["visible"] = true;
                dr["defaultvalue"] = "";
                dr["xmlexportfield"] = "";
                dr["isinternal"] = false;
                dr["isunique"] = false;
                dt.Rows.Add( dr );
            }

            if ( m_lenref != "" )
            {
                dr = dt.NewRow();
                dr["columnname"] = "LengthRef";
                dr["sourcetable"] = "WinCCFlex2005CSVDataSource";
                dr["columntype"] = typeof(String);
                dr["readonly"] = true;
                dr["displayname"] = "LengthRef";
                dr["visible"] = false;
                dr["defaultvalue"] = "";
                dr["xmlexportfield"] = "";
                dr["isinternal"] = false;
                dr["isunique"] = false;
                dt.Rows.Add( dr );
            }

            return dt;
        }

        // Speziele Methoden dieser DataSource

        /// <summary>
        /// Parst das CSV, nach typischen Zeilen eines WinCC Flex Exports (Stichprobenartig, 200 Zeilen),
        /// um zu erkennen, ob es sich um einen CSV Export des WinCC Flex 2005 HSP handelt.
        /// </summary>
        /// <param name="filename">Source file name</param>
        /// <returns>true, wenn die Datei wie ein solcher Export aussieht</returns>
        public static bool SupportsFormat( String filename )
        {
            using ( var fileReaderWriter = new FileReaderWriter( filename, true ) )
            {
                String line = "";
                int quoted = 0;
                int context = 0;
                int sample = 0;

                sample = 0;
                while ( sample < 200 )
                {
                    // Die ersten 200 Zeilen auf Schema prüfen
                    try
                    {
                        line = fileReaderWriter.ReadCSVLine( false );
                    }
                    catch ( IOException e )
                    {
                        throw new DataSourceException( e.Message, e);
                    }

                    if ( line == null )
                    {
                        // Dateiende
                        break;
                    }

                    sample++;

                    if ( line.StartsWith( "\"" ) ) // stimmt einigermassen
                    {
                        quoted++;
                    }

                    if ( ( sample < 7 && line.StartsWith( EXPORT ) ) ||
                        line.StartsWith( TYPE ) ||
                        line.StartsWith( LANGUAGES ) )
                    {
                        // Ok, nach diesem Muster sind in der Datei ganz vorne nach 3 Zeilen die Texte zu finden
                        context++;
                    }
                }

                if ( quoted > 6 &&
                    context >= 2 )
                {
                    // Wenn nicht, dann wird beim Laden der Datei ein Fehler mit der Exception geworfen.
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Every value is accepted for every column.
        /// </summary>
        public override ValueValidationType IsValidValue( String column, Object value )
        {
            return ValueValidationType.Valid;
        }
    }

    /// <summary>
    /// Keeps its own message and inner exception instead of passing them to the base constructor,
    /// so only this class's InnerException property returns the stored inner exception.
    /// Exception.InnerException as declared on the base class stays null.
    /// </summary>
    public class LockedCellException : Exception
    {
        private string message;
        private Exception inner;

        public LockedCellException()
        {
            this.message = "";
            this.inner = null;
        }

        public LockedCellException( string message )
        {
            this.message = message;
            this.inner = null;
        }

        public LockedCellException( string message, Exception inner )
        {
            this.message = message;
            this.inner = inner;
        }

        /// <summary>
        /// Starts with the localized locked-cell text and adds ":\n" and the message when one was
        /// given. For example, "A1" produces the localized text, then a new line, then "A1". The
        /// inner exception is appended only while a debugger is attached.
        /// </summary>
        public override string Message
        {
            get
            {
                string returnval = LanguageTexts.DefaultTexts.GetText( "exception.LockedCell" );
                if ( this.message != "" )
                {
                    returnval += ":\n" + this.message;
                }
                if ( Debugger.IsAttached && inner != null )
                {
                    returnval += "\n\n" + this.inner.ToString();
                }
                return returnval;
            }
        }

        public Exception InnerException
        {
            get
            {
                return this.inner;
            }
        }
    }
    
}
