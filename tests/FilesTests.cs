// Tests of the file data sources, translation memory / terminology files and machine translation.
// Each format test writes a small sample, opens it through DataSourceBase.CreateFileDatasource, edits a
// target text, saves, reopens and reads the text back.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using Stubs.TranslationServices;
using Telvinia.AutoTranslation;
using Telvinia.Globalization;
using Telvinia.Spreadsheet;
using Telvinia.TE.Components;
using Telvinia.TE.DataSource;
using Xunit;

/// <summary>
/// xUnit builds a new instance for every test, so each test gets its own folder, made in the
/// constructor and deleted again in Dispose.
/// </summary>
public class FilesTests : IDisposable
{
    /// <summary>
    /// The "N" format gives 32 hex digits with no hyphens, so each instance's folder name is unique
    /// and no two tests or runs share sample files.
    /// </summary>
    private readonly string dir = Path.Combine(Path.GetTempPath(), "te3-files-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Code page 1252 is used both to write the CSV-like samples and to read the saved files back,
    /// so that letters such as ß and ö compare equal after the round trip.
    /// </summary>
    private static readonly Encoding Ansi = Encoding.GetEncoding(1252);

    public FilesTests()
    {
        // Write only creates subfolders, so the root folder must exist before the first test
        // writes into it.
        Directory.CreateDirectory(dir);
        // Runs for every test because each test has its own instance; the expected messages built
        // by Text depend on the texts loaded here.
        MainTests.UseProgramTexts();
    }

    public void Dispose()
    {
        // The folder is deleted recursively. Only IOException is swallowed, for example when a
        // file is still held open; other exceptions still fail the test.
        try { Directory.Delete(dir, true); } catch (IOException) { }
    }

    private string Write(string name, string text, Encoding enc)
    {
        string path = Path.Combine(dir, name);
        // Names such as "wincc7/Proj_Texts.txt" carry a subfolder, so companion files of one
        // format, like the languages file beside a texts file, end up side by side.
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        // With Encoding.Unicode and Encoding.UTF8, WriteAllText writes a byte order mark first.
        // Code page 1252, code page 850 and ASCII write none.
        File.WriteAllText(path, text, enc);
        return path;
    }

    // the UI texts may be this class's or the program's (another test class may have loaded them)
    private static string Text(string key, params object[] args)
    {
        // Builds an expected UI text the same way the code does, for example
        // Text("info.StatisticSourcefileLines", 3) puts 3 into the placeholder of that key's text.
        return string.Format(LanguageTexts.DefaultTexts.GetText(key), args);
    }

    private static string Col(DataSourceBase ds, string lang)
    {
        // Matches on the two-letter name of the effective culture, so "de" finds de-DE. First
        // throws when no culture matches, which fails the test; if two cultures share a language,
        // the first one wins.
        return ds.CulCol.getAllCuls().First(c => c.Eff.TwoLetterISOLanguageName == lang).GetEffColName();
    }

    private static List<string> Texts(DataSourceBase ds, string lang)
    {
        // The column name is looked up once, not for every row.
        string col = Col(ds, lang);
        // Values come in table row order, and ToString turns DBNull into "", so a missing text
        // compares equal to an empty one.
        return ds.GetTranslations().Rows.Cast<DataRow>().Select(r => r[col].ToString()).ToList();
    }

    /// <summary>Opens the file, checks both languages' texts, sets one target text, saves, reopens and reads it back.</summary>
    private static void EditSaveReopen(string file, string src, string[] srcTexts, string tgt, string oldText, string newText)
    {
        // The second argument is false whenever a test saves and true when a test only reads, as
        // in the reopen below.
        DataSourceBase ds = DataSourceBase.CreateFileDatasource(file, false);
        try
        {
            // Assert.Equal on arrays also compares order, so the source texts must come back in
            // the order of the file.
            Assert.Equal(srcTexts, Texts(ds, src).ToArray());
            // the grid is built from the column definitions: both text columns must be there
            List<string> shown = ds.GetTranslationColumns().Rows.Cast<DataRow>().Select(r => r["columnname"].ToString()).ToList();
            Assert.Contains(Col(ds, src), shown);
            Assert.Contains(Col(ds, tgt), shown);
            // Single demands exactly one row with oldText, so every caller picks a target text
            // that appears in only one row.
            DataRow row = ds.GetTranslations().Rows.Cast<DataRow>().Single(r => r[Col(ds, tgt)].ToString() == oldText);
            row[Col(ds, tgt)] = newText;
            // Shows that an edit made straight in the DataRow is noticed by the data source before
            // anything is saved.
            Assert.True(ds.HasChanged);
            ((FileDataSource)ds).SaveTranslations(ds.CulCol.getAllCuls().Select(c => c.Eff).ToList(), false, BackupFileFormat.Unknown);
        }
        finally
        {
            // Close runs even when an assertion fails, so the file is released for the reopen
            // below and for the folder delete in Dispose.
            ds.Close();
        }
        // Saving may not leave a ".tmp" file beside the saved one.
        Assert.False(File.Exists(file + ".tmp"));
        // A second data source reads the file from disk, so the checks below see what was written
        // and not what is still in memory.
        DataSourceBase again = DataSourceBase.CreateFileDatasource(file, true);
        try
        {
            // The source texts must be unchanged, in the same order, after the save.
            Assert.Equal(srcTexts, Texts(again, src).ToArray());
            List<string> tgts = Texts(again, tgt);
            // For example, in the WinCC 7 test the row "Welt\nweit" must now read "Erde\nweit",
            // and the old text must be gone.
            Assert.Contains(newText, tgts);
            Assert.DoesNotContain(oldText, tgts);
        }
        finally
        {
            again.Close();
        }
    }

    [Fact]
    public void WinCC7TextExportWithLanguageFile()
    {
        // The languages file gives the column names "English" and "Deutsch" that the texts file's
        // header uses. It ends with an empty line.
        Write("wincc7/Proj_Languages.txt", "<Languages>\r\nName\tLCID\r\nEnglish\t1033\r\nDeutsch\t1031\r\n\r\n", Encoding.Unicode);
        // Each "{LF}" in a text is read as a line break: "World{LF}wide" comes back as
        // "World\nwide".
        string file = Write("wincc7/Proj_Texts.txt", "<TextLibrary>\r\nTextId\tEnglish\tDeutsch\r\n1\tHello\tHallo\r\n2\tWorld{LF}wide\tWelt{LF}weit\r\n", Encoding.Unicode);
        EditSaveReopen(file, "en", new[] { "Hello", "World\nwide" }, "de", "Welt\nweit", "Erde\nweit");
        // On saving the line break is written as {LF} again, and the untouched English cell of the
        // row keeps its text.
        Assert.Contains("2\tWorld{LF}wide\tErde{LF}weit", File.ReadAllText(file, Encoding.Unicode));
    }

    [Fact]
    public void WinCC7PictureTextsChangeFonts()
    {
        Write("pdl/Proj_Languages.txt", "<Languages>\r\nName\tLCID\r\nEnglish\t1033\r\nDeutsch\t1031\r\n", Encoding.Unicode);
        // Each language has six columns here (text, font, size and three style flags), so the
        // German text is followed by its own font cell.
        string file = Write("pdl/Proj_Pictures.txt", "<Start.pdl>\r\nObject\tProperty\tText\tFont\tSize\tBold\tItalic\tUnderline\tText\tFont\tSize\tBold\tItalic\tUnderline\r\n" +
            "Button1\tText\tHello\tArial\t10\t0\t0\t0\tHallo\tArial\t10\t0\t0\t0\r\n" +
            "Button2\tText\tStop\tArial\t10\t0\t0\t0\tHalt\tArial\t10\t0\t0\t0\r\n", Encoding.Unicode);
        // Opened for writing, because ChangeFonts below writes the file itself and no
        // SaveTranslations follows.
        DataSourceBase ds = DataSourceBase.CreateFileDatasource(file, false);
        try
        {
            Assert.Equal(new[] { "Hallo", "Halt" }, Texts(ds, "de").ToArray());
            CultureEntry de = ds.CulCol.getAllCuls().First(c => c.Eff.TwoLetterISOLanguageName == "de");
            // Only German is given a new font, so the English font cells must stay as they were.
            ds.ChangeFonts(new Dictionary<CultureEntry, string>() { { de, "Tahoma" } }, false, BackupFileFormat.Unknown);
        }
        finally { ds.Close(); }
        string saved = File.ReadAllText(file, Encoding.Unicode);
        // "Arial" stays after "Hello", while "Tahoma" replaces Arial after "Hallo" and the size 10
        // that follows is kept.
        Assert.Contains("Button1\tText\tHello\tArial\t10\t0\t0\t0\tHallo\tTahoma\t10", saved);
        Assert.Contains("Button2\tText\tStop\tArial\t10\t0\t0\t0\tHalt\tTahoma\t10", saved);
    }

    [Fact]
    public void IntouchRecipeCsv()
    {
        // Lines starting with ":" are not texts: the ":Old" row is missing from the four source
        // texts expected below, although it uses the same unit.
        string file = Write("intouch/recipe.csv", ":Tag,UNIT,RECIPE,RECIPE\r\n:Name,Unit,Deutsch,English\r\nT1,U1,Hallo,Hello\r\n:Old,U1,Alt,Former\r\nT2,U1,Größe,Size\r\nT3,U1,Welt,World\r\nT4,U1,Ende,End\r\n", Ansi);
        EditSaveReopen(file, "de", new[] { "Hallo", "Größe", "Welt", "Ende" }, "en", "Size", "Dimension");
        // The ":Old" line must still stand, unchanged and in place, between the saved lines around
        // it.
        Assert.Contains("Hello\r\n:Old,U1,Alt,Former\r\nT2,U1,Größe,Dimension\r\nT3,U1,Welt,World", File.ReadAllText(file, Ansi));
    }

    [Fact]
    public void WinCCTextLibraryCsv()
    {
        // The lines above "Text-ID" are kept as a preamble. The languages are named like "German
        // (Germany)" rather than by culture codes.
        string file = Write("wincctl/lib.csv", "TEXT LIBRARY;;\r\nVersion;1;\r\n;;\r\nText-ID;German (Germany);English (United States)\r\n1;Hallo;Hello\r\n2;Straße;Street\r\n", Ansi);
        EditSaveReopen(file, "de", new[] { "Hallo", "Straße" }, "en", "Street", "Road");
        Assert.Contains("2;Straße;Road", File.ReadAllText(file, Ansi));
    }

    [Fact]
    public void WinCCPictureTextsCsvAndFontChange()
    {
        // The file is split into sections in brackets. Each picture's objects lie between
        // "[Picture:...]" and "[EndPicture]".
        string file = Write("winccvf/pictures.csv", "[Header]\r\nVersion;1\r\n[Languages]\r\nEnglish;1033\r\nDeutsch;1031\r\n[Pictures]\r\n[Picture:Start.pdl]\r\n" +
            "Object;Type;Text;FontName;Size;a;b;c;Text;FontName;Size;a;b;c\r\n" +
            "Button1;Text;Hello;Arial Unicode MS;10;;;;Hallo;Arial Unicode MS;10;;;\r\nButton2;Text;Two|lines;Arial Unicode MS;10;;;;Zwei|Zeilen;Arial Unicode MS;10;;;\r\n[EndPicture]\r\n", Ansi);
        // A "|" in a cell is read as "\r\n", so "Two|lines" comes back as "Two\r\nlines".
        EditSaveReopen(file, "en", new[] { "Hello", "Two\r\nlines" }, "de", "Hallo", "Guten Tag");
        Assert.Contains("Button1;Text;Hello;Arial Unicode MS;10;;;;Guten Tag;Arial Unicode MS;10;;;", File.ReadAllText(file, Ansi));
        DataSourceBase ds = DataSourceBase.CreateFileDatasource(file, false);
        try
        {
            // The table is loaded before ChangeFonts, just as the other font test loads it through
            // Texts.
            ds.GetTranslations();
            CultureEntry de = ds.CulCol.getAllCuls().First(c => c.Eff.TwoLetterISOLanguageName == "de");
            ds.ChangeFonts(new Dictionary<CultureEntry, string>() { { de, "Tahoma" } }, false, BackupFileFormat.Unknown);
        }
        finally { ds.Close(); }
        string saved = File.ReadAllText(file, Ansi);
        // The line break is written back as "|", and only the German font cell changes.
        Assert.Contains("Button2;Text;Two|lines;Arial Unicode MS;10;;;;Zwei|Zeilen;Tahoma;10;;;", saved);
        // "Tahoma" is shorter than "Arial Unicode MS", so the file shrinks. If "[EndPicture]\r\n"
        // (14 characters) starts exactly 14 characters before the end, no bytes of the longer old
        // text remain after it.
        Assert.Equal(saved.Length - "[EndPicture]\r\n".Length, saved.IndexOf("[EndPicture]")); // nothing of the longer old text left behind
    }

    [Fact]
    public void WinCCFlexible2004Csv()
    {
        // Every cell is quoted and cells are separated by ";". The language line names each column
        // as "7(1) Deutsch" and so on.
        string file = Write("flex2004/texts.csv", "\"//$_Export WinCC flexible\"\r\n\"$_Typ Text\"\r\n\"$_Languages\"\r\n\"7(1) Deutsch\";\"9(1) English\"\r\n" +
            "\"Hallo\";\"Hello\"\r\n\"Welt\";\"World\"\r\n\"Eins\";\"One\"\r\n", Ansi);
        EditSaveReopen(file, "de", new[] { "Hallo", "Welt", "Eins" }, "en", "One", "Single");
        Assert.Contains("\"Eins\";\"Single\"", File.ReadAllText(file, Ansi));
    }

    [Fact]
    public void WinCCFlexible2005CsvWithFieldAndLengthLimit()
    {
        // Doubled quotes inside a quoted cell stand for one quote: the third German text comes
        // back as <text>Wert <field ref="0" /></text>.
        string file = Write("flex2005/texts.csv", "\"//$_Export WinCC flexible 2005\"\r\n\"//Maximum text length: 40 characters\"\r\n\"$_Typ Text\"\r\n\"$_Languages\"\r\n" +
            "\"7(1) Deutsch\";\"9(1) English\"\r\n\"Hallo\";\"Hello\"\r\n\"Welt\";\"World\"\r\n" +
            "\"<text>Wert <field ref=\"\"0\"\" /></text>\";\"<text>Value <field ref=\"\"0\"\" /></text>\"\r\n", Ansi);
        DataSourceBase ds = DataSourceBase.CreateFileDatasource(file, true);
        try
        {
            // The "2005" header and the "Maximum text length" line lead the factory to this type,
            // and the length line is why HasLengthInfo is true.
            Assert.IsType<WinCCFlex2005CSVDataSource>(ds);
            Assert.True(ds.HasLengthInfo);
        }
        finally { ds.Close(); }
        EditSaveReopen(file, "de", new[] { "Hallo", "Welt", "<text>Wert <field ref=\"0\" /></text>" }, "en", "World", "Earth");
    }

    [Fact]
    public void ProToolCsvIsReachedFromTheCsvFactory()
    {
        // This layout differs from the WinCC flexible one only by its "ProTool" header and an
        // extra "//" line after the languages. The factory must still pick ProtoolDataSource.
        string file = Write("protool/texts.csv", "\"//$_Export ProTool\"\r\n\"// x\"\r\n\"$_Typ Text\"\r\n\"$_Languages\"\r\n\"7(1) Deutsch\";\"9(1) English\"\r\n\"//\"\r\n" +
            "\"Hallo\";\"Hello\"\r\n\"Welt\";\"World\"\r\n", Ansi);
        DataSourceBase ds = DataSourceBase.CreateFileDatasource(file, true);
        try { Assert.IsType<ProtoolDataSource>(ds); }
        finally { ds.Close(); }
        EditSaveReopen(file, "de", new[] { "Hallo", "Welt" }, "en", "World", "Earth");
        Assert.Contains("\"Welt\";\"Earth\"", File.ReadAllText(file, Ansi));
    }

    [Fact]
    public void EPlan5TranslationFile()
    {
        // Code page 850 holds ö and ß as single bytes. The file is written and read back with it.
        Encoding oem = Encoding.GetEncoding(850);
        // The first line names the columns as "1:deutsch" and "2:englisch", and cells are
        // separated by commas.
        string file = Write("eplan/texts.tf_", "\"1:deutsch\",\"2:englisch\"\r\n\"Hallo\",\"Hello\"\r\n\"Größe\",\"Size\"\r\n", oem);
        EditSaveReopen(file, "de", new[] { "Hallo", "Größe" }, "en", "Hello", "Good day");
        Assert.Contains("\"Hallo\",\"Good day\"", File.ReadAllText(file, oem));
    }

    [Fact]
    public void JavaPropertiesFilesOfOneFolder()
    {
        string de = Write("java/texts_de.properties", "# Texte\nk1=Hallo\nk2=Gr\\u00f6\\u00dfe\n", Ansi);
        string en = Write("java/texts_en.properties", "k1=Hello\nk2=Size\n", Ansi);
        // Neither file adds rows: Texts2 expects exactly two texts and a text count of 2 for the
        // de file.
        Write("java/texts.properties", "k1=Hi\n", Ansi);            // the default bundle and another bundle beside them
        Write("java/menu_de.properties", "m1=Datei\n", Ansi);
        // The de file is opened, but the edited English text must end up in texts_en.properties.
        EditSaveReopen(de, "de", Texts2(de), "en", "Size", "Dimension");
        Assert.Contains("k2=Dimension", File.ReadAllText(en, Ansi));
        // The untouched key keeps its English text in the rewritten file.
        Assert.Contains("k1=Hello", File.ReadAllText(en, Ansi));
    }

    // the properties table has no fixed order: the source texts are read once to compare the reopened ones with
    private static string[] Texts2(string file)
    {
        // Opened read only, once, to learn the row order that EditSaveReopen then expects after
        // reopening.
        DataSourceBase ds = DataSourceBase.CreateFileDatasource(file, true);
        try
        {
            string[] t = Texts(ds, "de").ToArray();
            // Sorting with ordinal comparison makes the check independent of the table's order:
            // "Größe" comes before "Hallo" because 'G' < 'H'.
            Assert.Equal(new[] { "Größe", "Hallo" }, t.OrderBy(s => s, StringComparer.Ordinal).ToArray());
            Assert.Equal(2, ds.GetTextCount());         // as Statistics shows it
            // The unsorted order is returned, so the reopened file must list its texts in the same
            // order as this first read.
            return t;
        }
        finally { ds.Close(); }
    }

    [Fact]
    public void LanguageTextXml()
    {
        string file = Write("ltext/texts.xml", "<languagetexts>" +
            "<ltext tag=\"K1\"><translation lang=\"de-DE\">Hallo</translation><translation lang=\"en-US\">Hello</translation></ltext>" +
            "<ltext tag=\"K2\"><translation lang=\"de-DE\">Welt &amp; Meer</translation><translation lang=\"en-US\">World &amp; sea</translation></ltext>" +
            "</languagetexts>", Encoding.UTF8);
        // Entities are decoded on reading: "Welt &amp; Meer" comes back as "Welt & Meer".
        EditSaveReopen(file, "de", new[] { "Hallo", "Welt & Meer" }, "en", "Hello", "Good day");
        DataSourceBase ds = DataSourceBase.CreateFileDatasource(file, false);
        try
        {
            // Changing the "linelabel" column of a row renames that entry's tag attribute in the
            // saved XML.
            ds.GetTranslations().Rows.Cast<DataRow>().Single(r => (string)r["linelabel"] == "K2")["linelabel"] = "K3";
            ((FileDataSource)ds).SaveTranslations(ds.CulCol.getAllCuls().Select(c => c.Eff).ToList(), false, BackupFileFormat.Unknown);
        }
        finally { ds.Close(); }
        // Without an encoding, ReadAllText detects the UTF-8 byte order mark.
        string saved = File.ReadAllText(file);
        Assert.Contains("tag=\"K3\"", saved);
        Assert.DoesNotContain("tag=\"K2\"", saved);
    }

    [Fact]
    public void SimpleSpreadsheetXlsx()
    {
        string file = Path.Combine(dir, "simple.xlsx");
        // Built on a path that does not exist yet; the sample is written by Save.
        var wb = new XMLExcelSpreadsheet(file);
        BaseSheet sheet = wb.Sheets[0];
        // Row 1 holds the headers, and the language columns are named by culture codes.
        sheet.SetValues(1, "TextID", "de-DE", "en-US");
        sheet.SetValues(2, "T1", "Hallo", "Hello");
        sheet.SetValues(3, "T2", "Welt", "World");
        wb.Save();
        EditSaveReopen(file, "de", new[] { "Hallo", "Welt" }, "en", "World", "Earth");
    }

    [Fact]
    public void SimpleSpreadsheetXls()
    {
        string file = Path.Combine(dir, "simple.xls");
        // The .xls sample is saved and closed before the data source opens the same file.
        BaseSpreadsheet wb = BaseSpreadsheet.OpenOrCreate(file, true, false);
        BaseSheet sheet = wb.Sheets[0];
        sheet.SetValues(1, "TextID", "de-DE", "en-US");
        sheet.SetValues(2, "T1", "Hallo", "Hello");
        sheet.SetValues(3, "T2", "Größe", "Size");
        wb.Save();
        wb.Close();
        EditSaveReopen(file, "de", new[] { "Hallo", "Größe" }, "en", "Size", "Dimension");
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]      // a third language, as many as the format holds
    public void WinCCFlexible2005Xls(bool third)
    {
        string file = Path.Combine(dir, "flex2005.xls");
        BaseSpreadsheet wb = BaseSpreadsheet.OpenOrCreate(file, true, false);
        BaseSheet sheet = wb.Sheets[0];
        sheet.SetValues(1, "$_Languages");
        // n is 2 or 3, and Take(n) trims every row to that many language columns.
        int n = third ? 3 : 2;
        // Row 1 holds "$_Languages", row 2 the languages, row 3 "$_Typ Text", and rows 4 and 5 the
        // texts.
        sheet.SetValues(2, new[] { "7(1) Deutsch", "9(1) English", "12(1) Francais" }.Take(n).ToArray());
        sheet.SetValues(3, "$_Typ Text");
        sheet.SetValues(4, new[] { "Hallo", "Hello", "Bonjour" }.Take(n).ToArray());
        sheet.SetValues(5, new[] { "Welt", "World", "Monde" }.Take(n).ToArray());
        wb.Save();
        wb.Close();
        DataSourceBase ds = DataSourceBase.CreateFileDatasource(file, true);
        // The same rows must be recognized as WinCC flexible 2005 in the .xls format as well.
        try { Assert.IsType<WinCCFlex2005XLSDataSource>(ds); }
        finally { ds.Close(); }
        // With three languages the French column is edited, so a third language column is read and
        // written too.
        if (third)
            EditSaveReopen(file, "de", new[] { "Hallo", "Welt" }, "fr", "Monde", "Terre");
        else
            EditSaveReopen(file, "de", new[] { "Hallo", "Welt" }, "en", "World", "Earth");
    }

    [Fact]
    public void TelviniaTranslationXmlDtx()
    {
        Cul de = CulFac.FromIETF("de-DE", false), en = CulFac.FromIETF("en-US", false);
        // The translation document is built in memory; each CreateTranslation adds one entry, and
        // its texts are set per culture.
        var doc = new Telvinia.TE.XML.TelviniaXMLDocument();
        doc.Cultures = new List<Cul>() { de, en };
        foreach (var pair in new[] { new[] { "Hallo", "Hello" }, new[] { "Welt", "World" } })
        {
            Telvinia.TE.XML.TelviniaXMLEntry entry = doc.CreateTranslation();
            entry[de].Text = pair[0];
            entry[en].Text = pair[1];
        }
        string file = Path.Combine(dir, "texts.dtx");
        // The using block closes the stream before EditSaveReopen opens the file.
        using (FileStream fs = File.Create(file)) doc.Save(fs);
        EditSaveReopen(file, "de", new[] { "Hallo", "Welt" }, "en", "World", "Earth");
    }

    [Fact]
    public void TiaPortalXlsxWithField()
    {
        string file = Path.Combine(dir, "tia.xlsx");
        var wb = new XMLExcelSpreadsheet(file);
        wb.GetCustomPropertyValue("TIA_Version", "1.1");
        BaseSheet sheet = wb.Sheets[0];
        sheet.SetValues(1, "Path", "Type", "Name", "Id", "de-DE", "en-US");
        // The seventh cell, "<Tag : 10, Motor1>", lies after the en-US column. When read, its
        // parts turn into the type="Tag", length="10" and name="Motor1" attributes of the German
        // field.
        sheet.SetValues(2, "P", "Text", "N1", "1", "Wert <field ref=\"0\" />", "Value <field ref=\"0\" />", "<Tag : 10, Motor1>");
        sheet.SetValues(3, "P", "Text", "N2", "2", "Hallo", "Hello");
        wb.Save();
        DataSourceBase ds = DataSourceBase.CreateFileDatasource(file, true);
        // Only this read-only check of the chosen type uses the first data source; the edit is
        // done through a second one.
        try { Assert.IsType<TIAV11DataSource>(ds); }
        finally { ds.Close(); }
        DataSourceBase rw = DataSourceBase.CreateFileDatasource(file, false);
        try
        {
            // Each text is read wrapped in <text>, including plain ones: "Hallo" becomes
            // "<text>Hallo</text>".
            Assert.Equal(new[] { "<text>Wert <field ref=\"0\" type=\"Tag\" name=\"Motor1\" length=\"10\" /></text>", "<text>Hallo</text>" }, Texts(rw, "de").ToArray());
            DataRow row = rw.GetTranslations().Rows.Cast<DataRow>().Single(r => r[Col(rw, "en")].ToString() == "<text>Hello</text>");
            // The new text is given as XML, so "&amp;" stands for "&".
            row[Col(rw, "en")] = "<text>Good &amp; day</text>";
            ((FileDataSource)rw).SaveTranslations(rw.CulCol.getAllCuls().Select(c => c.Eff).ToList(), false, BackupFileFormat.Unknown);
        }
        finally { rw.Close(); }
        // Opens the saved workbook to read its cells directly. Rows and columns count from 1, so
        // row 3, column 6 is the en-US cell of the "N2" row.
        var check = new XMLExcelSpreadsheet(file);
        // The cell holds the unescaped text, without the <text> wrapper.
        Assert.Equal("Good & day", check.Sheets[0].GetValue(3, 6));
        // The untouched row's English cell keeps its original field markup, without the attributes
        // added when reading.
        Assert.Equal("Value <field ref=\"0\" />", check.Sheets[0].GetValue(2, 6));
    }

    [Fact]
    public void AccessDatabaseThroughTheJetStandIn()
    {
        // The DataSet is written as XML with its schema under the .mdb name, and the texts must be
        // read from it through the file factory.
        var db = new DataSet();
        DataTable cul = db.Tables.Add("tblCul");
        cul.Columns.Add("sCul", typeof(string));
        // The cultures are listed in the same order as the text columns after "teID": first de-DE,
        // then en-US.
        cul.Rows.Add("de-DE");
        cul.Rows.Add("en-US");
        DataTable te = db.Tables.Add("toTE");
        te.Columns.Add("teID", typeof(string));
        te.Columns.Add("SOR", typeof(string));
        te.Columns.Add("DES", typeof(string));
        te.Rows.Add("1", "Hallo", "Hello");
        te.Rows.Add("2", "Welt", "World");
        string file = Path.Combine(dir, "texts.mdb");
        db.WriteXml(file, XmlWriteMode.WriteSchema);
        EditSaveReopen(file, "de", new[] { "Hallo", "Welt" }, "en", "World", "Earth");
    }

    [Fact]
    public void EmptyOrUnknownFilesGiveTheCodesOwnErrors()
    {
        string empty = Write("err/empty.csv", "", Ansi);
        // An empty file is refused before any format is tried. EndsWith is used so that anything
        // put before the text does not matter.
        var e1 = Assert.Throws<DataSourceException>(() => DataSourceBase.CreateFileDatasource(empty, true));
        Assert.EndsWith(Text("session.FileEmpty"), e1.Message);
        // Two lines of content that match no known layout give the "file type" error, not the
        // "empty" one.
        string unknown = Write("err/list.csv", "a;b\r\nc;d\r\n", Ansi);
        var e2 = Assert.Throws<DataSourceException>(() => DataSourceBase.CreateFileDatasource(unknown, true));
        Assert.EndsWith(Text("session.FileTypeError"), e2.Message);
        string other = Write("err/texts.doc", "x", Ansi);
        // Only the exception type is checked for an extension the factory does not handle.
        Assert.Throws<DataSourceException>(() => DataSourceBase.CreateFileDatasource(other, true));
    }

    [Fact]
    public void TheSameLanguageTwiceIsRefused()
    {
        // Both header cells name "deutsch", so the two columns would get the same culture.
        string file = Write("err/twice.tf_", "\"1:deutsch\",\"2:deutsch\"\r\n\"Hallo\",\"Hallo\"\r\n", Ansi);
        var e = Assert.Throws<DataSourceException>(() => DataSourceBase.CreateFileDatasource(file, true));
        Assert.EndsWith(Text("error.SameCultures"), e.Message);
    }

    [Fact]
    public void StatisticsAndFiltersOverOpenedTexts()
    {
        // The three rows hold 2, 3 and 2 German words. The second row has no English text.
        string file = Write("stats/texts.tf_", "\"1:deutsch\",\"2:englisch\"\r\n\"Hallo Welt\",\"Hello world\"\r\n\"Guten Morgen allerseits\",\"\"\r\n\"Motor 1\",\"Motor 2\"\r\n", Ansi);
        DataSourceBase ds = DataSourceBase.CreateFileDatasource(file, true);
        try
        {
            Cul de = ds.CulCol.getAllCuls().First(c => c.Eff.TwoLetterISOLanguageName == "de").Eff;
            Cul en = ds.CulCol.getAllCuls().First(c => c.Eff.TwoLetterISOLanguageName == "en").Eff;
            // Source and target are set before the statistics and filters that depend on them.
            ds.CulCol.SetSrc(de);
            ds.CulCol.SetTgt(en);
            List<DataRow> rows = ds.GetTranslations().Rows.Cast<DataRow>().ToList();
            string[] stat = ds.GetStatistics(de);
            // 3 is the number of data rows; the header line is not counted.
            Assert.Contains(Text("info.StatisticSourcefileLines", 3), stat);
            // 7 is 2 + 3 + 2, the German words of all three rows.
            Assert.Contains(Text("info.StatisticSourcefileWords", 7), stat);
            // The expected 57 matches 4 of the 7 words, those of the two rows with an English
            // text, as a whole percent.
            Assert.Contains(Text("info.StatisticAlreadyTranslatedWords", 57), stat);
            // German lengths are 10, 23 and 7 characters, so only "Guten Morgen allerseits" is
            // longer than 12.
            List<DataRow> longer = new FilterLengthAbsolute(Col(ds, "de"), 12, LengthComparisonType.GreaterThan, false).ApplyFilter(rows);
            Assert.Equal("Guten Morgen allerseits", Assert.Single(longer)[Col(ds, "de")]);
            // "Motor 1" and "Motor 2" differ in their digits. The other rows either have no digits
            // or have no English text, so only "Motor 1" is found.
            var digits = new FilterSimilarity(SimilarityType.Digits, new List<char>(), new List<string>(), Col(ds, "de"), Col(ds, "en"), de, en, false);
            Assert.Equal("Motor 1", Assert.Single(digits.ApplyFilter(rows))[Col(ds, "de")]);
        }
        finally { ds.Close(); }
    }

    [Fact]
    public void ImportFillsEmptyTargetsBySourceText()
    {
        // "Hallo" has no English text yet, while "Welt" already has "World".
        string file = Write("import/texts.tf_", "\"1:deutsch\",\"2:englisch\"\r\n\"Hallo\",\"\"\r\n\"Welt\",\"World\"\r\n", Ansi);
        DataSourceBase ds = DataSourceBase.CreateFileDatasource(file, false);
        try
        {
            Cul de = ds.CulCol.getAllCuls().First(c => c.Eff.TwoLetterISOLanguageName == "de").Eff;
            Cul en = ds.CulCol.getAllCuls().First(c => c.Eff.TwoLetterISOLanguageName == "en").Eff;
            ds.CulCol.SetSrc(de);
            ds.CulCol.SetTgt(en);
            // The content type is copied from an opened row so that the imported rows carry the
            // same one.
            object ctype = ds.GetTranslations().Rows[0]["contenttype"];
            // The import columns use the cultures' text column names. There are two conflicting
            // rows for "Welt", with "Earth" and "Globe".
            var import = new DataTable();
            import.Columns.Add(de.ColNameText);
            import.Columns.Add(en.ColNameText);
            import.Columns.Add("contenttype");
            import.Rows.Add("Hallo", "Hello", ctype);
            import.Rows.Add("Welt", "Earth", ctype);
            import.Rows.Add("Welt", "Globe", ctype);
            int warnings;
            ds.ImportTranslations(import, de, en, false, false, out warnings);
            // One warning is reported, and, as the check below shows, the existing "World" is not
            // overwritten while the empty "Hallo" target gets "Hello".
            Assert.Equal(1, warnings);
            Assert.Equal(new[] { "Hello", "World" }, Texts(ds, "en").ToArray());
            Assert.True(ds.HasChanged);
        }
        finally { ds.Close(); }
    }

    [Fact]
    public void SettingsOfAFileLiveInItsIniFile()
    {
        string file = Write("ini/texts.tf_", "\"1:deutsch\",\"2:englisch\"\r\n\"Hallo\",\"Hello\"\r\n", Ansi);
        // The settings file is named after the texts file with ".te3.ini" appended. A line without
        // "=" is placed before the value that is read.
        Write("ini/texts.tf_.te3.ini", "[Columns]\r\nbroken line\r\nwidth=120\r\n", Ansi);
        DataSourceBase ds = DataSourceBase.CreateFileDatasource(file, false);
        try
        {
            // The line without "=" does not stop the values after it from being read.
            Assert.Equal("120", ds.IniObject.GetSectionValue("Columns", "width"));
            ds.IniObject.SetSectionValue("Columns", "height", "30");
            // Save(false) writes the new value unquoted, as the check below shows.
            ds.IniObject.Save(false);
        }
        finally { ds.Close(); }
        Assert.Contains("height=30", File.ReadAllText(file + ".te3.ini"));
        // written quoted, read and written quoted again: each value keeps one pair of quotes
        for (int i = 0; i < 2; i++)
            new Telvinia.Data.IniObjectFile(file + ".te3.ini", false).Save(true);
        Assert.Contains("height=\"30\"" + Environment.NewLine, File.ReadAllText(file + ".te3.ini"));
    }

    [Fact]
    public void SaveWithBackupKeepsNumberedCopies()
    {
        string file = Write("backup/texts.tf_", "\"1:deutsch\",\"2:englisch\"\r\n\"Hallo\",\"Hello\"\r\n\"Welt\",\"World\"\r\n", Ansi);
        // The file is opened, edited and saved twice, each time asking for a backup.
        for (int i = 0; i < 2; i++)
        {
            DataSourceBase ds = DataSourceBase.CreateFileDatasource(file, false);
            try
            {
                ds.GetTranslations().Rows[0][Col(ds, "en")] = "Hi " + i;
                ((FileDataSource)ds).SaveTranslations(ds.CulCol.getAllCuls().Select(c => c.Eff).ToList(), true, BackupFileFormat.BakCsv);
            }
            finally { ds.Close(); }
        }
        // Each backup inserts a three-digit number and ".bak" before the extension, counting from
        // 000.
        string backup0 = Path.Combine(dir, "backup/texts.000.bak.tf_");
        string backup1 = Path.Combine(dir, "backup/texts.001.bak.tf_");
        // Each backup holds the file as it was before that save: 000 the original "Hello", 001 the
        // "Hi 0" of the first save, and the file itself the latest "Hi 1".
        Assert.Contains("\"Hallo\",\"Hello\"", File.ReadAllText(backup0, Ansi));
        Assert.Contains("\"Hallo\",\"Hi 0\"", File.ReadAllText(backup1, Ansi));
        Assert.Contains("\"Hallo\",\"Hi 1\"", File.ReadAllText(file, Ansi));
    }

    [Fact]
    public void TmxMemoryFindsSimilarTranslations()
    {
        // The TMX data sits inside a dcctranslationfile root. Its header has source language de-DE
        // and project "P".
        string file = Write("tm/memory.tmx", "<dcctranslationfile><tmx version=\"1.4\">" +
            "<header srclang=\"de-DE\" creationdate=\"20200101T000000Z\" creationid=\"a\" changedate=\"20200101T000000Z\" changeid=\"a\"><prop type=\"x-projectid\">P</prop></header><body>" +
            Tu("Motor einschalten", "Switch on motor") + Tu("Pumpe ausschalten", "Switch off pump") +
            "</body></tmx></dcctranslationfile>", Encoding.UTF8);
        var tm = new TMXTranslationMemory(file, "tester");
        // Open must come before any lookup.
        tm.Open();
        Cul de = CulFac.FromIETF("de-DE", false), en = CulFac.FromIETF("en-US", false);
        // The query differs from a stored German text only by its "!", and it names the same
        // content type and project "P" that Tu writes.
        List<SimilarTranslation> hits = tm.GetSimilarTranslations(null, "Motor einschalten!", TEContentType.ParseContentType("Text"), de, en, "P");
        Assert.NotEmpty(hits);
        Assert.Equal("Switch on motor", hits[0].TargetText);
        // An inexact match scores strictly between 0.5 and 1.
        Assert.True(hits[0].SimilarityValue > 0.5 && hits[0].SimilarityValue < 1);
        // The memory has one row for each of the two translation units.
        Assert.Equal(2, tm.GetTranslationMemory(de, en).Rows.Count);
    }

    private static string Tu(string de, string en)
    {
        // Each unit gets a fresh GUID as its tuid. The content type "Text" and project name "P"
        // are what the lookup asks for.
        return "<tu tuid=\"" + Guid.NewGuid() + "\"><prop type=\"x-contenttype\">Text</prop><prop type=\"x-projectname\">P</prop>" +
            "<tuv lang=\"de-DE\" creationdate=\"20200101T000000Z\" creationid=\"a\" changedate=\"20200101T000000Z\" changeid=\"a\"><seg>" + de + "</seg></tuv>" +
            "<tuv lang=\"en-US\" creationdate=\"20200101T000000Z\" creationid=\"a\" changedate=\"20200101T000000Z\" changeid=\"a\"><seg>" + en + "</seg></tuv></tu>";
    }

    [Fact]
    public void TbxTerminologyFindsCountsAndCreatesTerms()
    {
        // One term entry with the German term "Motor" and the English term "motor".
        string file = Write("tb/terms.tbx", "<martif type=\"TBX\" xml:lang=\"de-DE\"><text><body>" +
            "<termEntry id=\"" + Guid.NewGuid() + "\">" +
            "<langSet xml:lang=\"de-DE\"><tig><term id=\"" + Guid.NewGuid() + "\">Motor</term><termNote type=\"termType\">Term</termNote></tig></langSet>" +
            "<langSet xml:lang=\"en-US\"><tig><term id=\"" + Guid.NewGuid() + "\">motor</term><termNote type=\"termType\">Term</termNote></tig></langSet>" +
            "</termEntry></body></text></martif>", Encoding.UTF8);
        Cul de = CulFac.FromIETF("de-DE", false), en = CulFac.FromIETF("en-US", false);
        var tb = new TBXTerminology(file);
        tb.Open();
        TerminologyData data = tb.GetTerminology(de, en);
        // For this one entry, the terminology for de to en holds 2 terms.
        Assert.Equal(2, data.Terms.Count);
        // "Motor" is found in the German sentence, and HasTargetMatch is true because "motor"
        // appears in the English sentence.
        Dictionary<ITerm, TermRelation> hits = tb.GetTranslation("Den Motor einschalten", de, "Switch on the motor", en);
        ITerm hit = Assert.Single(hits.Keys);
        Assert.Equal("Motor", hit.Text);
        Assert.True(hit.HasTargetMatch);
        // "Motor" appears in two of the three German texts.
        string texts = Write("tb/texts.tf_", "\"1:deutsch\",\"2:englisch\"\r\n\"Motor starten\",\"\"\r\n\"Pumpe\",\"\"\r\n\"Den Motor stoppen\",\"\"\r\n", Ansi);
        DataSourceBase ds = DataSourceBase.CreateFileDatasource(texts, true);
        try
        {
            // The source language is set before the table is loaded, so that term counts use the
            // German column.
            ds.CulCol.SetSrc(ds.CulCol.getAllCuls().First(c => c.Eff.TwoLetterISOLanguageName == "de").Eff);
            ds.GetTranslations();
            tb.UpdateTermCounts(ds);
            // The ITerm taken earlier is updated in place: its frequency becomes 2, from the two
            // German texts that contain "Motor".
            Assert.Equal(2, hit.Frequency);
            // New entries are made from the opened texts.
            tb.CreateEntries(ds.GetTranslations(), true, false);
        }
        finally { ds.Close(); }
        // Closed before a new instance reads the file, so the checks below see what was written.
        tb.Close();
        var again = new TBXTerminology(file);
        again.Open();
        List<string> terms = again.GetTerminology(de, en).Terms.Keys.Select(t => t.Text).ToList();
        // This Assert.Single overload demands exactly one item equal to "Motor", so the existing
        // term is not added a second time.
        Assert.Single(terms, "Motor");
        Assert.Contains("Pumpe", terms);
        Assert.Contains("stoppen", terms);
    }

    [Fact]
    public void ContextInformationIsStoredInTheTranslationDocument()
    {
        var doc = new System.Xml.XmlDocument();
        // The document must already have a contextinfo element for the entries to go into.
        doc.LoadXml("<dcctranslationfile><translation /><contextinfo /></dcctranslationfile>");
        string screen = Write("ctx/screen.txt", "screen one", Encoding.ASCII);
        var ctx = new XMLContextInformation(doc);
        // Stores the file's content in the XML document.
        ctx.StoreFiles(new[] { screen });
        Assert.Equal(1, ctx.Count);
        // GetContent below takes the row's "id" to get the stored content back as a stream.
        DataRow row = Assert.Single(ctx.GetAllContent().Rows.Cast<DataRow>());
        using (var r = new StreamReader(ctx.GetContent((int)row["id"]).Stream))
            Assert.Equal("screen one", r.ReadToEnd());
        // The entry's datatype comes from the extension of the stored file: "txt".
        Assert.Equal("txt", doc.SelectSingleNode("/dcctranslationfile/contextinfo/entry/@datatype").Value);
    }

    [Fact]
    public void AutoTranslationThroughEachServiceAgainstTheStandIn()
    {
        // The service is disposed at the end of the using block, after every request.
        using (var service = new TranslationServiceStandIn())
        {
            // The addresses are set on the type itself, before AutoTranslation is created, so that
            // every service's requests go to this local service.
            TranslationServiceAddresses.DeepL = service.BaseAddress;
            TranslationServiceAddresses.Google = service.BaseAddress;
            TranslationServiceAddresses.Microsoft = service.BaseAddress;
            TranslationServiceAddresses.MicrosoftLanguages = service.BaseAddress;
            var at = new AutoTranslation(CulFac.FromIETF("de-DE", false), CulFac.FromIETF("en-US", false));
            at.tg.init("deepl-key", "google-key");
            // The same request is sent through each of the three services in turn.
            foreach (TranslationServices s in new[] { TranslationServices.DeepL, TranslationServices.Google, TranslationServices.Microsoft })
            {
                at.TranslationService = s;
                // The quotes and the "&" must come back unchanged, with only the words translated.
                var req = new TranslationRequest() { text = "Hallo \"Welt\" & Motor", srcCul = at.srcCul, tgtCul = at.tgtCul };
                Assert.Equal("Hello \"World\" & Motor", at.Translate(req));
                Assert.Equal(tranlateResultEnum.__OK__, req.Result.Code);
            }
        }
    }

    [Fact]
    public void AutoTranslationReportsMissingKeys()
    {
        using (var service = new TranslationServiceStandIn())
        {
            TranslationServiceAddresses.DeepL = service.BaseAddress;
            TranslationServiceAddresses.Google = service.BaseAddress;
            var at = new AutoTranslation(CulFac.FromIETF("de-DE", false), CulFac.FromIETF("en-US", false));
            // Both keys are empty.
            at.tg.init("", "");
            at.TranslationService = TranslationServices.Google;
            var req = new TranslationRequest() { text = "Hallo", srcCul = at.srcCul, tgtCul = at.tgtCul };
            // Translate returns null when it fails, and the reason is put in req.Result.
            Assert.Null(at.Translate(req));
            // With an empty key Google reports that no key was given, but DeepL reports that its
            // key is invalid.
            Assert.Equal(tranlateResultEnum.__NoAPIkey__, req.Result.Code);
            at.TranslationService = TranslationServices.DeepL;
            req = new TranslationRequest() { text = "Hallo", srcCul = at.srcCul, tgtCul = at.tgtCul };
            Assert.Null(at.Translate(req));
            Assert.Equal(tranlateResultEnum.__APIkeyinvalid__, req.Result.Code);
        }
    }
}
