// Tests of the base parts: Data, Diagnostics, Globalization, IO.Stream, licence file reader.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Telvinia.Data;
using Telvinia.Diagnostics;
using Telvinia.Globalization;
using Telvinia.IO.Stream;
using Telvinia.TE.LicenseFileReader;
using Xunit;

/// <summary>
/// xUnit builds a new instance for every test, so each test gets its own temporary folder from the
/// constructor and loses it in Dispose.
/// </summary>
public class BaseTests : IDisposable
{
    /// <summary>
    /// The GUID in the name keeps repeated or parallel runs from sharing one folder.
    /// </summary>
    readonly string dir = Path.Combine(Path.GetTempPath(), "basetests_" + Guid.NewGuid().ToString("N"));

    public BaseTests() { Directory.CreateDirectory(dir); }

    /// <summary>
    /// Only an IOException on delete is swallowed, so a file still held open cannot fail a test
    /// that passed; any other exception still propagates.
    /// </summary>
    public void Dispose() { try { Directory.Delete(dir, true); } catch (IOException) { } }

    /// <summary>
    /// Fixture files come from data/base beside the test assembly, so they must be copied to the
    /// build output.
    /// </summary>
    static string Data(string name)
    {
        return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "base", name);
    }

    /// <summary>
    /// Each call gives a new uniquely named .csv in the per-test folder; the tests pass just a byte
    /// order mark to get a file that is empty apart from it.
    /// </summary>
    string NewFile(byte[] content)
    {
        string f = Path.Combine(dir, Guid.NewGuid().ToString("N") + ".csv");
        File.WriteAllBytes(f, content);
        return f;
    }

    // ---- FileReaderWriter: CSV lines in the three encodings with a byte order mark ----

    [Theory]
    [InlineData(new byte[] { 0xEF, 0xBB, 0xBF }, FileEncoding.UTF8)]
    [InlineData(new byte[] { 0xFF, 0xFE }, FileEncoding.UCS2LittleEndian)]
    [InlineData(new byte[] { 0xFE, 0xFF }, FileEncoding.UCS2BigEndian)]
    public void CsvLinesWrittenAndReadBackInTheFilesEncoding(byte[] bom, FileEncoding encoding)
    {
        // The file holds only the BOM, so the writer has to find the encoding from it alone and
        // still report the file as empty.
        string f = NewFile(bom);
        string line1 = "id;\"Größe; ¶\";Straße";
        // A quoted CRLF sits inside one field here, so ReadCSVLine must return both physical lines
        // as one record.
        string line2 = "2;\"zwei\r\nZeilen\";日本語";
        using (var w = new FileReaderWriter(f, false))
        {
            Assert.Equal(encoding, w.FileEncoding);
            Assert.True(w.IsEmpty);
            // The BOM check after writing expects the mark still at the start, so truncating to
            // zero here must keep it.
            w.SetLength(0);
            w.WriteLine(line1);
            w.WriteLine(line2);
        }
        byte[] bytes = File.ReadAllBytes(f);
        Assert.Equal(bom, bytes.Take(bom.Length).ToArray());
        using (var r = new FileReaderWriter(f, true))
        {
            Assert.Equal(encoding, r.FileEncoding);
            Assert.False(r.IsEmpty);
            Assert.Equal(line1, r.ReadCSVLine());
            Assert.Equal(line2, r.ReadCSVLine());
            // Null after the last record marks the end of the file.
            Assert.Null(r.ReadCSVLine());
        }
    }

    [Fact]
    public void CsvQuotesSeparatorsAndBrokenFiles()
    {
        // header lines 1-3 are not counted; the quoted ';' and ',' are ignored
        string text = "h1\r\nh2\r\nh3\r\na,\"x;y;z\",b\r\nc,\"d\r\ne;f\",g\r\n";
        // Outside quotes each data line has two commas and no semicolon, so ',' is the separator
        // expected below.
        string f = NewFile(Encoding.ASCII.GetBytes(text));
        using (var r = new FileReaderWriter(f, true))
        {
            Assert.Equal(FileEncoding.Other, r.FileEncoding);
            Assert.Equal(',', r.GetSeparator());
            // Rewinding puts the reader back at the first header line, wherever GetSeparator left
            // the position.
            r.Seek(0, SeekOrigin.Begin);
            // Three header lines and the first data record are read, so the fifth read gets the
            // record whose quoted field spans a CRLF.
            for (int i = 0; i < 4; i++) r.ReadCSVLine();
            Assert.Equal("c,\"d\r\ne;f\",g", r.ReadCSVLine());
        }
        f = NewFile(Encoding.ASCII.GetBytes("a;\"open\r\nstill open\r\n"));
        using (var r = new FileReaderWriter(f, true))
        {
            // With true, a quote still open at end of file gives the text up to the first line
            // break; without it the same file throws IOException.
            Assert.Equal("a;\"open", r.ReadCSVLine(true));
            r.Seek(0, SeekOrigin.Begin);
            Assert.Throws<IOException>(() => r.ReadCSVLine());
        }
        // a file without a byte order mark has one byte a character: a line that can't be held is not begun
        f = NewFile(Encoding.ASCII.GetBytes("a\r\n"));
        using (var w = new FileReaderWriter(f, false))
        {
            // Writing goes after the three bytes "a\r\n". Ω (U+03A9) cannot be held in one byte,
            // so WriteLine throws.
            w.Seek(0, SeekOrigin.End);
            Assert.Throws<OverflowException>(() => w.WriteLine("Motor \u03a9"));
        }
        // The length is still 3, so the failed write left nothing behind, not even the "Motor "
        // before the Ω.
        Assert.Equal(3, new FileInfo(f).Length);
    }

    // ---- compressed streams over the native stand-in ----

    [Fact]
    public void CompressedDataRoundTrip()
    {
        // 200 copies of a 36-byte UTF-8 element make 7,200 bytes, repetitive enough for the size
        // bound below.
        byte[] data = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("<string id=\"1\">Übersetzung</string>", 200)));
        var mem = new CompressedMemoryStream();
        mem.WriteCompressedData(data);
        // The compressed form must be longer than 4 bytes and, for this input, shorter than 1,800
        // bytes.
        Assert.True(mem.Length > 4 && mem.Length < data.Length / 4);
        // A second stream over the raw bytes reads the data back, so the result cannot rest on the
        // writing instance's state.
        var copy = new CompressedMemoryStream(new MemoryStream(mem.ToArray()));
        Assert.Equal(data, copy.GetUncompressedData());

        string f = Path.Combine(dir, "file.dcc");
        using (var fs = new CompressedFileStream(f, FileMode.Create))
            fs.WriteCompressedData(data);
        using (var fs = new CompressedFileStream(f, FileMode.Open))
        {
            // The file must hold exactly as many bytes as the memory stream did for the same data.
            Assert.Equal(mem.Length, fs.Length);
            Assert.Equal(data, fs.GetUncompressedData());
        }

        byte[] broken = mem.ToArray();
        // Inverting every bit of byte 10 must make decompression throw IOException rather than
        // return other data.
        broken[10] ^= 0xFF;
        Assert.Throws<IOException>(() => new CompressedMemoryStream(broken).GetUncompressedData());
    }

    // ---- cultures ----

    [Fact]
    public void CulturesFromIetfTagsAndTheirComparisons()
    {
        Cul de = CulFac.FromIETF("de-DE");
        Cul deRef = CulFac.FromIETFRef("de-DE*");
        Cul at = CulFac.FromIETF("de-AT");
        Cul us = CulFac.FromIETF("en-US");

        Assert.True(de == CulFac.FromIETF("de-DE"));
        Assert.False(de == null);
        Assert.True((Cul)null == null);
        // "de-DE*" is the reference form of de-DE. == tells the two apart, CC.IETF counts them
        // equal, and CC.STRICT orders the plain culture first.
        Assert.True(de != deRef);
        Assert.True(deRef.isRef);
        Assert.Equal("de-DE*", deRef.Name);
        Assert.Equal("txt|de-DE*", deRef.ColNameText);
        Assert.True(CC.IETF.Equals(de, deRef));
        Assert.True(CC.STRICT.Compare(de, deRef) < 0);
        Assert.True(CC.IETF.Compare(de, at) != 0);
        Assert.True(de.IsSameLanguage(at));
        Assert.False(Culture.IsSameLanguage(de, us));
        Assert.Equal("de", Culture.ConvertNeutralCulture(at).Name);
        Assert.Equal(de, deRef.unRefered);
        Assert.Equal("gb", CulFac.FromIETF("en").FlagStr);

        var sorted = new List<Cul> { us, deRef, at, de };
        sorted.Sort();
        // Starting from us, deRef, at, de, the sort must give de-DE, de-DE*, de-AT, en-US. Each
        // culture is followed by its reference form, and de-DE comes before de-AT, so this is not
        // plain name order.
        Assert.Equal(new[] { "de-DE", "de-DE*", "de-AT", "en-US" }, sorted.Select(c => c.Name).ToArray());
    }

    [Fact]
    public void KnownCulturesAndDisplayNames()
    {
        // More than 100 cultures are expected to be known.
        Assert.True(EXTCul.allcis.Count > 100);
        foreach (string tag in new[] { "de", "en", "fr", "zh-CN", "ja-JP" })
            Assert.NotNull(EXTCul.StringToCul(tag));
        Assert.Null(EXTCul.StringToCul("xx-nonsense"));
        Assert.Equal("de-CH", Culture.DisplayCultures["german (switzerland)"]);
        // The same entry is reached by the English display name and by .NET's lower-cased native
        // name for de-CH.
        Assert.Equal(Culture.DisplayCultures["german (switzerland)"], Culture.DisplayCultures[new System.Globalization.CultureInfo("de-CH").NativeName.ToLowerInvariant()]);
    }

    [Fact]
    public void CodePagesHoldTheirCharacters()
    {
        List<CodePage> pages = CodePageCollection.Singleton.GetAllKnownPages();
        // Single throws unless exactly one page name starts with the prefix, so the lookup also
        // checks that the page is not listed twice.
        CodePage latin = pages.Single(p => p.Name.StartsWith("windows-1252", StringComparison.OrdinalIgnoreCase));
        CodePage cyrillic = pages.Single(p => p.Name.StartsWith("windows-1251", StringComparison.OrdinalIgnoreCase));
        Assert.Contains('é', latin.chars);
        Assert.Contains('€', latin.chars);
        // Control characters such as LF count as part of the page's character set.
        Assert.Contains('\n', latin.chars);
        Assert.DoesNotContain('ж', latin.chars);
        Assert.Contains('ж', cyrillic.chars);
    }

    [Fact]
    public void UiTextsLoadedAndLookedUp()
    {
        var texts = new LanguageTexts(Data("texts.xml"));
        Assert.Equal(2, texts.Cultures.Length);
        Assert.Contains("frm.btnOk", texts.TranslationKeys);

        texts.SetLanguage("de-DE");
        Assert.Equal("Übernehmen", texts.GetText("frm.btnOk"));
        // An unknown key gives an empty string, not null or an exception; AppInfoTests relies on
        // this to find missing keys.
        Assert.Equal("", texts.GetText("no.such.key"));
        Assert.Equal("OK", texts.GetText("frm.btnOk", "en-GB"));
        // A key with only an English text gives an empty string for German, so there is no
        // fallback to another language.
        Assert.Equal("", texts.GetText("only.english", CulFac.FromIETF("de-DE")));

        texts.CurrentCulture = CulFac.FromIETF("en-GB");
        Assert.Equal("", texts.GetText("only.german"));
        // Setting a culture that the text file does not contain throws ArgumentException.
        Assert.Throws<ArgumentException>(() => texts.CurrentCulture = CulFac.FromIETF("fr-FR"));

        texts.SetLanguage("de-DE");
        var form = new Form();
        var btn = new Button { Name = "btnOk", Text = "x" };
        form.Controls.Add(btn);
        // The prefix "frm" and the control name btnOk together find the key frm.btnOk.
        texts.LocalizeControls(form, "frm");
        Assert.Equal("Übernehmen", btn.Text);
    }

    // ---- licence file ----

    [Fact]
    public void LicenceFileRead()
    {
        var lic = new LicenseFile(Data("licence.lic"));
        Assert.True(lic.Exists);
        Assert.Equal("Example Ltd.;SHOW LICENSE", lic.LicenseName);
        Assert.Equal("localhost", lic.LicenseServer);
        Assert.Equal(new KeyValuePair<string, string>("TeExt", "7777-8888"), lic.PrgStyle);
        // The languages keep the file's order, de then zh, and each is paired with its code.
        Assert.Equal(new[] { "de", "zh" }, lic.Languages.Select(p => p.Key).ToArray());
        Assert.Equal("3333-4444", lic.Languages[1].Value);
        Assert.Equal("WinCCFlex2008", lic.Formats.Single().Key);
        // A path that does not exist gives Exists false rather than an exception from the
        // constructor.
        Assert.False(new LicenseFile(Path.Combine(dir, "missing.lic")).Exists);
    }

    // ---- history of cell edits ----

    static DataTable NewTable()
    {
        var t = new DataTable();
        t.Columns.Add("id", typeof(int));
        t.Columns.Add("txt", typeof(string));
        t.Rows.Add(1, "a");
        t.Rows.Add(2, "b");
        // AcceptChanges marks the seeded rows unchanged, so each test starts from a table with no
        // pending edits.
        t.AcceptChanges();
        return t;
    }

    [Fact]
    public void HistoryUndoRedo()
    {
        DataTable t = NewTable();
        // The history follows cell edits of t and names rows by the "id" column.
        var h = new History(t, "id");
        t.Rows[0]["txt"] = "a2";
        t.Rows[1]["txt"] = "b2";
        Assert.Equal("txt", h.PeekUndo().Column);
        // PeekUndo shows the newest edit, on row 1, without undoing it.
        Assert.Same(t.Rows[1], h.PeekUndo().Row);

        HistoryNode n = h.Undo();
        Assert.Same(t.Rows[1], n.Row);
        Assert.Equal("b", t.Rows[1]["txt"]);
        Assert.True(h.CanRedo);
        h.Redo();
        Assert.Equal("b2", t.Rows[1]["txt"]);
        h.Undo();
        // After the redo, two undos take back b2 and then a2, leaving nothing to undo.
        h.Undo();
        Assert.Equal("a", t.Rows[0]["txt"]);
        Assert.False(h.CanUndo);
        // Undo on an empty history returns a node whose Row is null instead of throwing.
        Assert.Null(h.Undo().Row);

        // Edits made while suspended are not recorded.
        h.Suspend();
        t.Rows[0]["txt"] = "ignored";
        h.Resume();
        Assert.False(h.CanUndo);
        t.Rows[1]["txt"] = "b3";             // an edit after the undos: nothing is left to redo over it
        Assert.False(h.CanRedo);
    }

    [Fact]
    public void HistorySkipsDeletedRowsAndKeepsNewestWithinCapacity()
    {
        DataTable t = NewTable();
        var h = new History(t, "id");
        t.Rows[0]["txt"] = "a2";
        t.Rows[1]["txt"] = "b2";
        // Delete followed by AcceptChanges removes row 2 from t.Rows, so t.Rows[0] is still the
        // row with id 1.
        t.Rows[1].Delete();
        t.AcceptChanges();
        // the newest change belongs to a deleted row: it is dropped and the next one is used
        Assert.Same(t.Rows[0], h.PeekUndo().Row);
        Assert.Same(t.Rows[0], h.Undo().Row);
        Assert.Equal("a", t.Rows[0]["txt"]);

        // a history whose rows are all gone keeps recording afterwards
        t.Rows[0].Delete();
        t.AcceptChanges();
        // Once all rows are gone, Redo also returns a node with a null Row.
        Assert.Null(h.Redo().Row);
        t.Rows.Add(3, "c");
        // t.Rows[0] is now the new row with id 3, because the old row was removed.
        t.Rows[0]["txt"] = "c2";
        Assert.True(h.CanUndo);

        t = NewTable();
        h = new History(t, "id");
        t.Rows[0]["txt"] = "1";
        t.Rows[0]["txt"] = "2";
        t.Rows[0]["txt"] = "3";
        // Capacity drops to 1 after three edits, so only the newest ("2" to "3") is kept: one undo
        // gives "2" and nothing is left.
        h.Capacity = 1;
        h.Undo();
        Assert.Equal("2", t.Rows[0]["txt"]);
        Assert.False(h.CanUndo);
    }

    // ---- filters ----

    [Fact]
    public void FilterExpressionSelectsRows()
    {
        DataTable t = NewTable();
        t.Rows.Add(3, "xab*cx");
        t.Rows.Add(4, "xabZcx");
        var fe = new FilterExpression("txt", "ab*c", "LIKE", typeof(string));
        // The literal '*' is bracketed as [*] and the value is wrapped in '*' wildcards, a
        // "contains" match. Only id 3 ("xab*cx") passes; "xabZcx" fails because the star is
        // literal.
        Assert.Equal("[txt] LIKE '*ab[*]c*'", fe.GetDataRowFilter());
        Assert.Equal(new[] { 3 }, t.Select(fe.GetDataRowFilter()).Select(r => (int)r["id"]).ToArray());
        fe.MatchType = FilterMatchType.FromStart;
        // With FromStart, "xab*cx" fails because it starts with x, while "AB*cx" passes, so the
        // match ignores case.
        Assert.False(Filter.Check("xab*cx", fe));
        Assert.True(Filter.Check("AB*cx", fe));
        fe.Negated = true;
        Assert.True(Filter.Check("xab*cx", fe));
        // The operator must be upper-case: "like" fails in the constructor, while "=" is accepted
        // there but makes Check throw FilterException.
        Assert.Throws<ArgumentException>(() => new FilterExpression("txt", "a", "like", typeof(string)));
        Assert.Throws<FilterException>(() => Filter.Check("a", new FilterExpression("txt", "a", "=", typeof(string))));

        // With a list of values and Complete matching, a text passes when it equals any of them;
        // the test checks the clone, so Clone must carry the list over.
        var list = new FilterExpression("txt", new List<string> { "foo", "bar" }, "LIKE", typeof(string)) { MatchType = FilterMatchType.Complete };
        var clone = (FilterExpression)list.Clone();
        Assert.True(Filter.Check("bar", clone));
        Assert.False(Filter.Check("baz", clone));
    }

    // ---- error log ----

    [Fact]
    public void ErrorLogWritesTheLoggedTypesOnly()
    {
        // OutputFolder is static, so it is restored in finally and later tests still see the
        // original folder.
        string before = ErrorManager.OutputFolder;
        string[] lines;
        try
        {
            ErrorManager.OutputFolder = Path.Combine(dir, "log");
            ErrorManager.Write("first message", ErrorType.Warning);
            ErrorManager.Write("not logged", ErrorType.None);
            ErrorManager.Write("context", new InvalidOperationException("boom", new Exception("inner cause")));
            lines = File.ReadAllLines(Path.Combine(ErrorManager.OutputFolder, ErrorManager.Logfile));
        }
        finally
        {
            ErrorManager.OutputFolder = before;
        }
        string[] first = lines[0].Split('\t');
        // A log line splits on tabs into six fields: the fifth is the type, the sixth the message.
        Assert.Equal(6, first.Length);
        Assert.Equal("warning", first[4].ToLowerInvariant());
        Assert.Equal("first message", first[5]);
        string all = string.Join("\n", lines);
        Assert.DoesNotContain("not logged", all);
        // An exception entry holds the context, the exception's type and message, and the inner
        // exception's message.
        Assert.Contains("context: System.InvalidOperationException: boom", all);
        Assert.Contains("inner cause", all);
    }
}
