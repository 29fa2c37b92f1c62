// Tests of the settings, shared components, licence check, translation XML and TEMaster parts through their own
// code: user settings saved and read back, grid search with each engine, q-gram and
// term matching, dummy translation, the text helpers, the licence check without a licence, .dtx and TMX files,
// task rights and the database factory's connection settings.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Telvinia.DbFactory;
using Telvinia.Globalization;
using Telvinia.TE.ApplicationSettings;
using Telvinia.TE.Components;
using Telvinia.TE.Components.Search;
using Telvinia.TE.LicenseCheck;
using Telvinia.TE.XML;
using TEMaster;
using Xunit;

// Runs alone: it sets XDG_CONFIG_HOME for the process and sets the licence check's static state.
[CollectionDefinition("core-serial", DisableParallelization = true)]
public class CoreSerialCollection { }

[Collection("core-serial")]
public class CoreTests : IDisposable
{
    /// <summary>
    /// Each test gets its own folder because xUnit builds a new class instance per test. The folder
    /// serves as the config home, the licence folder and the output folder, and Dispose deletes it.
    /// </summary>
    private readonly string m_dir = Path.Combine(Path.GetTempPath(), "te3-core-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// These cultures are shared by the matching, licence and file tests. They never change, so
    /// they are static.
    /// </summary>
    private static readonly Cul En = CulFac.FromIETF("en-US", false);
    private static readonly Cul De = CulFac.FromIETF("de-DE", false);
    /// <summary>
    /// For the Xml content type, StringOps takes fields and tags out and puts them back. The Plain
    /// type is one that StringOps leaves as it is (see the assertion with Plain in the text-helper
    /// test).
    /// </summary>
    private static readonly TEContentType Xml = TEContentType.ParseContentType("TIAV11");
    private static readonly TEContentType Plain = TEContentType.ParseContentType("Text");

    public CoreTests()
    {
        // The folder is created in the constructor so every test can write into it straight away.
        Directory.CreateDirectory(m_dir);
    }

    public void Dispose()
    {
        // Only IOException is swallowed, so a file still held open does not fail the test at
        // cleanup. Any other exception still surfaces.
        try { Directory.Delete(m_dir, true); } catch (IOException) { }
    }

    // ---------------------------------------------------------------- settings

    [Fact]
    public void UserSettings_SavedAndReadBack_CreatesFolder()
    {
        // The old value is kept so the finally block can put it back; the variable holds for the
        // whole process.
        string old = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", m_dir);
        try
        {
            // m_dir is still empty, so nothing is read from disk and RowHeightLines shows its
            // default of 5.
            var s = new TEUserSettings("core");
            Assert.Equal(5, s.RowHeightLines);               // default
            s.RowHeightLines = 7;
            // A value holding < and & shows that such characters survive being saved and read
            // back.
            s.LastDirectory = "/tmp/a < b & c";
            s.SearchHistory = new List<string> { "motor", "pump" };
            s.Servers = new Dictionary<string, string> { { "db.example:5432", "temaster" } };
            s.DockingLayout = new MemoryStream(System.Text.Encoding.UTF8.GetBytes("<DockPanel FormatVersion=\"1.0\" />"));
            s.Save();

            // On Unix, .NET resolves ApplicationData from XDG_CONFIG_HOME. That is why the path
            // starts with m_dir.
            string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "TELVINIA GmbH", "TELVINIA Translation Editor 3", "user.config");
            Assert.StartsWith(m_dir, file);
            Assert.True(File.Exists(file), file);

            // A second instance must read the values from the file, not from the first object's
            // memory.
            var r = new TEUserSettings("core");
            Assert.Equal(7, r.RowHeightLines);
            Assert.Equal("/tmp/a < b & c", r.LastDirectory);
            Assert.Equal(new[] { "motor", "pump" }, r.SearchHistory);
            Assert.Equal("temaster", r.Servers["db.example:5432"]);
            Assert.Contains("DockPanel", new StreamReader(r.DockingLayout).ReadToEnd());

            // Substring(0, 40) needs the saved file to be at least 40 characters long; a shorter
            // file would throw ArgumentOutOfRangeException here.
            File.WriteAllText(file, File.ReadAllText(file).Substring(0, 40));   // a file cut off gives the defaults
            Assert.Equal(5, new TEUserSettings("core").RowHeightLines);
        }
        finally
        {
            // Restoring in finally means a failed assertion cannot leave the process pointing at a
            // folder that Dispose deletes.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", old);
        }
    }

    // ---------------------------------------------------------------- search over a grid

    private static DataGridView MakeGrid()
    {
        // The grid sits on a form and is created, so it has handles like a grid on screen before
        // its current cell is set.
        var form = new Form();
        // Without the blank new-user row, RowCount is exactly the three data rows. FindAll counts
        // on that for its count of moves.
        var g = new DataGridView { AllowUserToAddRows = false };
        g.Columns.Add("id", "id");
        g.Columns.Add("contenttype", "contenttype");
        g.Columns.Add("source", "source");
        g.Columns.Add("target", "target");
        // Row 0 holds "st" in both text columns. Row 2 holds both "1x5" and "1.5", so a literal
        // dot can be told apart from a pattern wildcard.
        g.Rows.Add("1", "Text", "Motor start", "Motor Start");
        g.Rows.Add("2", "Text", "Pump 12 stop", "Pumpe 12 Stopp");
        g.Rows.Add("3", "Text", "Speed 1x5 or 1.5", "Tempo 1,5");
        form.Controls.Add(g);
        form.CreateControl();
        // The current cell is in the id column, which is not searched.
        g.CurrentCell = g[0, 0];
        return g;
    }

    // Walks the grid the way the find-next loop does and returns "row,col:match" for every hit (one round).
    private static List<string> FindAll(ISearchEngine engine, string text, bool down, bool word = false, bool cell = false, bool matchCase = false)
    {
        // A fresh grid per call makes every walk start at row 0, column 0.
        DataGridView g = MakeGrid();
        var e = new SearchEventArgs
        {
            Engine = engine,
            SearchText = text,
            SearchDown = down,
            ColIndices = new[] { 2, 3 },
            Options = new SearchExtraSettings { wholeWord = word, wholeCell = cell, matchCase = matchCase },
        };
        // The traverser holds the current cell and text position. DocFindFromPositionEnd searches
        // its text from there.
        var gt = new GridTraverser(g, e);
        var hits = new List<string>();
        // 3 rows times 2 searched columns gives 6. The loop ends after 6 finds that fail, each of
        // which moves one cell, so each cell is searched through once.
        int cells = g.RowCount * e.ColIndices.Length;
        for (int moves = 0; moves < cells; )
        {
            // After a success the traverser stays in the same cell and moves stays the same. The
            // next call has to go on past the match, or the loop would not end. This is how the
            // same cell yields several hits.
            SearchResult r = engine.DocFindFromPositionEnd(gt, e);
            // An expression that does not parse stops the walk with null, which the regex test
            // asserts.
            if (r.ReturnState == SearchResultEnum.IllegalExpression)
                return null;
            if (r.ReturnState == SearchResultEnum.SuccessFind)
                hits.Add(r.Row + "," + r.Col + ":" + gt.Text.Substring(r.StartIndex, r.EndIndex - r.StartIndex));
            else
            {
                // Only a failed find moves on to the next cell in the search direction and counts
                // as a move.
                gt.TravToNextCell();
                moves++;
            }
        }
        return hits;
    }

    [Fact]
    public void Search_Plain_FromNonSearchedColumn_StartsInCurrentRow()
    {
        // Case is ignored by default, so "st" and "St" both match. Row 2 has no "st" at all. Hits
        // come row by row, source column before target column.
        Assert.Equal(new[] { "0,2:st", "0,3:St", "1,2:st", "1,3:St" }, FindAll(new SearchEnginePlain(), "st", true));
        // With matchCase, only the target "Motor Start" matches; the source has a lower-case
        // "start".
        Assert.Equal(new[] { "0,3:Motor S" }, FindAll(new SearchEnginePlain(), "Motor S", true, matchCase: true));
        // whole word takes the text literally, dots included
        Assert.Equal(new[] { "2,2:1.5" }, FindAll(new SearchEnginePlain(), "1.5", true, word: true));
    }

    [Fact]
    public void Search_RegexAndWildcard_UpAndDown()
    {
        // Also without case: \w* takes "" in "Pump 12" and "e" in "Pumpe 12".
        Assert.Equal(new[] { "1,2:Pump 12", "1,3:Pumpe 12" }, FindAll(new SearchEngineRegex(), @"pump\w* \d+", true));
        // upwards: the last cell first, and patterns that are no palindromes are found
        Assert.Equal(new[] { "1,3:12 Stopp", "1,2:12 stop" }, FindAll(new SearchEngineRegex(), @"\d+ st\w+", false));
        // "(unclosed" is not a valid regex, so FindAll returns null.
        Assert.Null(FindAll(new SearchEngineRegex(), "(unclosed", true));
        // from a start index on: down the next match behind it, up the last one before it
        var from = new SearchEventArgs { SearchText = @"p\d", SearchDown = true, Options = new SearchExtraSettings() };
        // Matches of p\d in "p1 p2 p3" start at 0, 3 and 6. Searching down from 1 skips the match
        // at 0 and gives 3.
        Assert.Equal(3, new SearchEngineRegex().StringFind("p1 p2 p3", 1, from).StartIndex);
        from.SearchDown = false;
        // Searching up from 6 gives 3, so a match beginning exactly at the start index is not
        // taken upwards.
        Assert.Equal(3, new SearchEngineRegex().StringFind("p1 p2 p3", 6, from).StartIndex);
        // ? one char, * any run, # a digit
        Assert.Equal(new[] { "1,2:Pump 12", "1,3:Pumpe 12" }, FindAll(new SearchEngineWildCard(), "Pump* ##", true));
        // "?e??o" fits "Tempo" only. "Speed" has p, not e, as its second letter.
        Assert.Equal(new[] { "2,3:Tempo" }, FindAll(new SearchEngineWildCard(), "?e??o", false));
        // With whole cell, the pattern must cover the entire cell text. Both row-0 cells begin
        // with "Motor" and end in t; case is ignored.
        Assert.Equal(new[] { "0,2:Motor start", "0,3:Motor Start" }, FindAll(new SearchEngineWildCard(), "Motor*t", true, cell: true));
    }

    [Fact]
    public void Search_ReplaceAll_ReplacesInEveryCellOfTheSearchedColumnsBothWays()
    {
        // Replace all must reach every searched cell whichever direction the search starts in.
        foreach (bool down in new[] { true, false })
        {
            DataGridView g = MakeGrid();
            // Replacements are written to the data source that the DataRowCache wraps, keyed by
            // the int id. The assertion therefore reads the DataTable, not the grid.
            var table = new DataTable();
            table.Columns.Add("id", typeof(int));
            foreach (string name in new[] { "contenttype", "source", "target" })
                table.Columns.Add(name);
            foreach (DataGridViewRow r in g.Rows)
                table.Rows.Add(int.Parse((string)r.Cells[0].Value), r.Cells[1].Value, r.Cells[2].Value, r.Cells[3].Value);
            // Every "o" becomes "00", for example "Motor" becomes "M00t00r" and "or" becomes
            // "00r". The contenttype column is not in ColIndices and stays untouched.
            var e = new SearchEventArgs { SearchText = "o", ReplaceText = "00", SearchDown = down, ColIndices = new[] { 2, 3 }, Options = new SearchExtraSettings() };
            new SearchEnginePlain().ReplaceAllAndSelectLast(new GridTraverser(g, e), new Telvinia.TE.DataSource.DataRowCache<int>(table, "id"), e);
            Assert.Equal(new[] { "M00t00r start", "M00t00r Start", "Pump 12 st00p", "Pumpe 12 St00pp", "Speed 1x5 00r 1.5", "Temp00 1,5" },
                table.Rows.Cast<DataRow>().SelectMany(r => new[] { (string)r["source"], (string)r["target"] }).ToArray());
        }
    }

    [Fact]
    public void Search_CodePage_FindsRunsInAndOutsideTheSet()
    {
        // With an empty search text, the engine finds runs of characters that are in its set. Row
        // 1 gives "12" in each column. "1x5" and "1.5" each split into "1" and "5", and so does
        // "1,5".
        var digits = new SearchEngineCodePage("0123456789".ToCharArray());
        Assert.Equal(new[] { "1,2:12", "1,3:12", "2,2:1", "2,2:5", "2,2:1", "2,2:5", "2,3:1", "2,3:5" }, FindAll(digits, "", true));
        // Range(32, 95) gives the characters 32 to 126, the printable ASCII range.
        var ascii = new SearchEngineCodePage(Enumerable.Range(32, 95).Select(i => (char)i).ToArray());
        // Invert looks for runs outside the set. In "Grüße aus Köln", "üß" is at 2 to 4; ö further
        // on would be the next run.
        var e = new SearchEventArgs { SearchDown = true, Invert = true, Options = new SearchExtraSettings() };
        SearchResult r = ascii.StringFind("Grüße aus Köln", 0, e);
        Assert.Equal(SearchResultEnum.SuccessFind, r.ReturnState);
        Assert.Equal(2, r.StartIndex);
        Assert.Equal(4, r.EndIndex);
    }

    // ---------------------------------------------------------------- matching, dummy translation, text helpers

    [Fact]
    public void QGrams_SimilarityOrdersCandidates()
    {
        var q = new QGramsDistance();
        // Identical strings score 1 to three decimal places.
        Assert.Equal(1f, q.getSimilarity("Motor start", "Motor start"), 3);
        float near = q.getSimilarity("Motor 1 start", "Motor 2 start");
        float far = q.getSimilarity("Motor 1 start", "Valve closed");
        // One changed digit keeps the score high. Unrelated text falls below 0.2.
        Assert.InRange(near, 0.5f, 0.99f);
        Assert.True(far < 0.2f, far.ToString());
    }

    [Fact]
    public void Terminology_MultiWordMatch_ExactAndFuzzy()
    {
        // The word indices here are The=0, main=1, motor=2 and stops=3, so the match spans words 1
        // to 2 with case ignored.
        var source = MultiwordStringOps.SplitWordsEx("The main motor stops.");
        var term = MultiwordStringOps.SplitWordsEx("Main Motor");
        // The last argument is the lowest accepted percent. At 100 only exact matches return; the
        // fuzzy call below asks for 80 and gets a weaker match.
        var exact = MultiwordStringOps.SearchMultiWordMatches(En, term, source, 100);
        var m = Assert.Single(exact);
        Assert.Equal(1, m.StartIndex);
        Assert.Equal(2, m.LastIndex);
        Assert.Equal(100, m.Percent);

        // the per-word map the editor highlights from: first word leads, last trails, the space between is covered
        var map = new TerminologyDocumentMatches();
        map.updateMultiple(source, exact);
        Assert.Equal(new[] { 1, 2 }, map.Keys);
        Assert.Equal(100, map[1].leadingPercent);
        Assert.Equal(100, map[1].WSTrailPercent);
        Assert.Equal(100, map[2].trailingPercent);
        // offsetEx 4 is where "main" starts in "The main motor stops.", just after "The ".
        Assert.Equal(4, map[1].offsetEx);
        // KeepMinPercent keeps the lower value, so linePercent becomes 60. KeepMaxPercent at 90
        // then lifts it to 90, because 90 beats the stored 60.
        map.updateMultiple(source, exact, TerminologyDocumentMatches.KeepMinPercent, 60);
        Assert.Equal(60, map[2].linePercent);
        map.updateMultiple(source, exact, TerminologyDocumentMatches.KeepMaxPercent, 90);
        Assert.Equal(90, map[2].linePercent);

        var fuzzy = MultiwordStringOps.SearchMultiWordMatches(En, MultiwordStringOps.SplitWordsEx("main motors"), source, 80);
        Assert.Contains(fuzzy, f => f.StartIndex == 1 && f.Percent >= 80 && f.Percent < 100);
        // A swap of two neighbouring letters counts as one edit.
        Assert.Equal(1, StringOps.DamerauLevenshteinDistance("motor", "motro"));
        // Against an empty string, the distance is the other string's length.
        Assert.Equal(3, StringOps.DamerauLevenshteinDistance("", "abc"));
    }

    [Fact]
    public void DummyTranslation_FillsToRunLength()
    {
        // 50 against a 10-character text gives 5 characters. They are taken from the model text
        // with its space left out.
        var letters = new DummytranslateModelLetter("abc def", 50, false, true);
        Assert.Equal("abcde", letters.CreateText("0123456789"));
        // 100 against 10 characters gives "alpha beta", exactly 10 characters, with the comma
        // dropped.
        var words = new DummytranslateModelWord("alpha, beta gamma", 100, true, true);
        Assert.Equal("alpha beta", words.CreateText("0123456789"));
        // The next call goes on with the following word and keeps it whole: "gamma" is 5
        // characters for a 3-character text. The model therefore keeps its place between calls.
        Assert.Equal("gamma", words.CreateText("abc"));
    }

    [Fact]
    public void StringOps_FieldsOutAndBackIn()
    {
        string src = "<text>Motor <b>1</b> <field type=\"tag\"><handle>5</handle></field> on &amp; off</text>";
        // Entities are decoded and tags are stripped. How the field is handled depends on the
        // flags: true, true drops it; false, true leaves {0}; false, false keeps its XML.
        Assert.Equal("Motor 1  on & off", StringOps.SubstituteXMLText(src, true, true, Xml));
        Assert.Equal("Motor 1 {0} on & off", src.SubstituteXMLText(false, true, Xml));
        Assert.Equal("Motor 1 <field type=\"tag\"><handle>5</handle></field> on & off", StringOps.SubstituteXMLText(src, false, false, Xml));
        Assert.Equal(src, StringOps.SubstituteXMLText(src, true, true, Plain));     // other content types stay

        // GetTagList collects the field elements, one here. SubstituteReplacementTags puts each
        // one back at its {n}, escapes & again and wraps the result in <text>.
        var tags = StringOps.GetTagList(src, "field");
        Assert.Single(tags);
        string tgt = StringOps.SubstituteReplacementTags("Motor 2 {0} ein & aus", tags, Xml);
        Assert.Equal("<text>Motor 2 <field type=\"tag\"><handle>5</handle></field> ein &amp; aus</text>", tgt);
        Assert.Equal("Motor 2 {0} ein & aus", StringOps.SubstituteXMLText(tgt, false, true, Xml));
        // The placeholder goes, and the two spaces around it stay.
        Assert.Equal("Motor 2  ein", StringOps.RemoveReplacementTags("Motor 2 {0} ein", Xml));
        Assert.Equal("<text>a &lt; b</text>", StringOps.ConvertText("a < b", Xml));
        // CRLF inside the text survives.
        Assert.Equal("a\r\nb", StringOps.SubstituteXMLText("<text>a\r\nb</text>", true, true, Xml));

        // Well-formed tags inside <text> pass. An unclosed <b> fails, and so do tags without the
        // <text> wrapper. Loose angle brackets that form no tag pass.
        Assert.True(StringOps.CheckWinCCFlexXMLConformance("<text>ok <b>bold</b></text>"));
        Assert.False(StringOps.CheckWinCCFlexXMLConformance("<text>broken <b></text>"));
        Assert.False(StringOps.CheckWinCCFlexXMLConformance("plain <b>tag</b>"));
        Assert.True(StringOps.CheckWinCCFlexXMLConformance("a < b > c"));
    }

    [Fact]
    public void StringOps_NumbersOfCompressedTexts()
    {
        // The numbers 1 and 2 of the reference source map to 7 and 9 of the new source, and are
        // replaced the same way in the reference target.
        Assert.Equal("Ventil 7 von 9", StringOps.transitiveTranslation("Valve 7 of 9", "Valve 1 of 2", "Ventil 1 von 2", Plain));
        // The field handle "1" is not replaced by 7, although 1 maps to 7 in the text.
        Assert.Equal("<text>Ventil 7 <field type=\"tag\"><handle>1</handle></field></text>",
            StringOps.transitiveTranslation("<text>Valve 7 <field type=\"tag\"><handle>1</handle></field></text>",
                "<text>Valve 1 <field type=\"tag\"><handle>1</handle></field></text>",
                "<text>Ventil 1 <field type=\"tag\"><handle>1</handle></field></text>", Xml));
        var subst = new List<SubstitutionEntry>();
        // 1→3 and 2→4 are unique, so the substitution is not ambiguous.
        Assert.False(StringOps.HasAmbiguousSubstitution(new NumericSplitter("1 of 2"), new NumericSplitter("3 of 4"), ref subst));
        // The source number 1 faces both 2 and 3, which is ambiguous. Afterwards subst holds one
        // entry.
        Assert.True(StringOps.HasAmbiguousSubstitution(new NumericSplitter("1 of 1"), new NumericSplitter("2 of 3"), ref subst));
        Assert.Single(subst);
        // Surrounding spaces and the separators . and , are accepted, but a letter is not.
        Assert.True(StringOps.IsNumber(" 1.500,25 "));
        Assert.False(StringOps.IsNumber("1a"));
    }

    [Fact]
    public void StringOps_WordsAndHosts()
    {
        // Apostrophes and hyphens stay inside words, the digit-bearing "A4" is dropped, and
        // punctuation goes. "well-known" starts at offset 18.
        var words = StringOps.SplitWordsForSpellcheck("Don't stop at A4, well-known!");
        Assert.Equal(new[] { "Don't", "stop", "at", "well-known" }, words.Select(w => w.word));
        Assert.Equal(18, words[3].offset);
        // "1.500" counts as one word, giving Pump, 1.500, stops and now.
        Assert.Equal(4, StringOps.SplitWordsForStatistics("Pump 1.500 stops now.").Count);
        // With true, the number "12" is left out.
        Assert.Equal(new[] { "Pump", "stop" }, StringOps.SplitWords("Pump 12 stop", true));
        Assert.Equal(new[] { "ab ", "cd" }, StringOps.SplitWordsIncludeTrailingWhitespace("ab cd", true).Select(w => w.word));

        string db, host; int port;
        // The format is db@host:port.
        StringOps.GetDBHostPort("trans_x@db.example:5433", out db, out host, out port);
        Assert.Equal(new object[] { "trans_x", "db.example", 5433 }, new object[] { db, host, port });
        // Without a port, 5432 is taken.
        StringOps.GetDBHostPort("x@h", out db, out host, out port);
        Assert.Equal(5432, port);
        // A missing @ and a port that is not a number both throw ArgumentException.
        Assert.Throws<ArgumentException>(() => StringOps.GetDBHostPort("nohost", out db, out host, out port));
        Assert.Throws<ArgumentException>(() => StringOps.GetDBHostPort("x@h:port", out db, out host, out port));
        // The result is lower-case hex MD5.
        Assert.Equal("5f933566e6a228758725650790720349", StringOps.CalculateMD5("password"));
    }

    // ---------------------------------------------------------------- licence

    [Fact]
    public void Licence_NoFileNoDongle_RunsAsDemo()
    {
        // Init sets ValidateLicense's static state. Each licence test calls it first, so neither
        // depends on what the other left behind.
        string result = ValidateLicense.Init(Path.Combine(m_dir, "none.lic"), "ABCDEFGHJK", 4711, "dte", "3.3");
        Assert.Equal("", result);
        Assert.Equal(LicDte.LicenseModel.none, ValidateLicense.licModel);
        Assert.Equal(LicDte.PrgStyle.Te, ValidateLicense.ProgramStyle);
        // Without a licence, no name is valid, not even null.
        Assert.False(ValidateLicense.IsValid("TELVINIA_XML", De));
        Assert.False(ValidateLicense.IsValid(null, De));
        Assert.Empty(ValidateLicense.LicenseCollection.Cast<object>());
    }

    [Fact]
    public void Licence_FileWithWrongKeys_IsRefused()
    {
        string lic = Path.Combine(m_dir, "wrong.lic");
        // The sections are read, but keys that don't fit the given arguments are refused, so the
        // result is the same as having no licence.
        File.WriteAllLines(lic, new[]
        {
            "[LicName]", "Test Customer",
            "[LicKey_Language]", "ALL_LANG=0123456789",
            "[LicKey_ImExport]", "ALL=0123456789",
            "[LicKey_PrgStyle]", "TeEnterprise=0123456789",
        });
        ValidateLicense.Init(lic, "ABCDEFGHJK", 4711, "dte", "3.3");
        Assert.Equal(LicDte.LicenseModel.none, ValidateLicense.licModel);
        Assert.Equal(LicDte.PrgStyle.Te, ValidateLicense.ProgramStyle);
        Assert.False(ValidateLicense.IsValid("TELVINIA_XML", De));
        // A null culture is refused too.
        Assert.False(ValidateLicense.IsValid("TELVINIA_XML", null));
    }

    // ---------------------------------------------------------------- translation files

    [Fact]
    public void TranslationXml_WrittenCompressedAndReadBack()
    {
        var doc = new TelviniaXMLDocument();
        // Both cultures are in the document, with German as the source.
        doc.Cultures = new List<Cul> { De, En };
        doc.SourceCulture = De;
        // CreateTranslation adds the entry to the document; Load later finds exactly one.
        TelviniaXMLEntry e = doc.CreateTranslation();
        e.ContentType = Xml;
        e[De].Text = "<text>Motor <field type=\"tag\"><handle>5</handle></field> läuft</text>";
        e[En].Text = "<text>Motor <field type=\"tag\"><handle>5</handle></field> running</text>";
        e[En].EditState = EditState.Translated;
        doc.AddUser("anna", "secret", true, false, true, false, true, false, true, false);

        string file = Path.Combine(m_dir, "t.dtx");
        using (var fs = new FileStream(file, FileMode.Create))
            doc.Save(fs);
        // The first byte is not '<', so the file is not plain XML text.
        Assert.NotEqual((byte)'<', File.ReadAllBytes(file)[0]);      // compressed on disk

        var back = new TelviniaXMLDocument();
        using (var fs = new FileStream(file, FileMode.Open))
            back.Load(fs);
        TelviniaXMLEntry b = Assert.Single(back.Translations);
        Assert.Equal(e[En].Text, b[En].Text);
        Assert.Equal(EditState.Translated, b[En].EditState);
        // The German text was set but its state never was, so it reads back as NotEdited.
        Assert.Equal(EditState.NotEdited, b[De].EditState);
        Assert.Equal(De, back.SourceCulture);
        // A document with no task set has an empty task id and the state NotFinished.
        Assert.Equal(Guid.Empty, back.TaskId);
        Assert.Equal(TaskState.NotFinished, back.TaskState);
        // The password is kept as the MD5 of "secret", the same value CalculateMD5 gives.
        Assert.Equal(StringOps.CalculateMD5("secret"), back.UserPasswords["anna"]);

        string file2 = Path.Combine(m_dir, "t2.dtx");
        // This exercises the Save and Load overloads that take a file path.
        back.Save(file2);
        var again = new TelviniaXMLDocument();
        again.Load(file2);
        Assert.Equal(e[De].Text, again.Translations[0][De].Text);
    }

    [Fact]
    public void Tmx_SavedAndLoaded()
    {
        var tmx = new TMXDocument();
        // Saving without SourceLang throws DataSourceException.
        Assert.Throws<DataSourceException>(() => tmx.Save(Path.Combine(m_dir, "nolang.tmx")));
        tmx.SourceLang = De;
        TMXTUEntry tu = tmx.CreateTranslationUnit();
        tu.ContentType = Plain;
        tu.CreateTranslationUnit(De).Text = "Pumpe aus";
        tu.CreateTranslationUnit(En).Text = "Pump off";
        // A neutral French culture, so fr-FR below can fall back to it.
        tu.CreateTranslationUnit(CulFac.FromIETF("fr", false)).Text = "Pompe arrêtée";
        // Two seconds of slack on each side allow for clock granularity in the creation date.
        DateTime before = DateTime.UtcNow.AddSeconds(-2);
        string file = Path.Combine(m_dir, "tm.tmx");
        tmx.Save(file);

        var back = new TMXDocument();
        back.Load(file);
        TMXTUEntry t = Assert.Single(back.TranslationUnits);
        Assert.Equal(tu.Id, t.Id);
        Assert.Equal("Pump off", t[En].Text);
        Assert.Equal("Pompe arrêtée", t.GetLanguageEntryWithFallback(CulFac.FromIETF("fr-FR", false)).Text);
        // There is no Italian entry and no neutral one to fall back to, so null comes back.
        Assert.Null(t.GetLanguageEntryWithFallback(CulFac.FromIETF("it-IT", false)));
        Assert.InRange(t[En].CreateDate, before, DateTime.UtcNow.AddSeconds(2));
        Assert.Equal(De, back.SourceLang);
    }

    // ---------------------------------------------------------------- TEMaster

    [Fact]
    public void TaskRights_WithAndWithoutRights()
    {
        // A null user gets every right.
        var all = new TaskRights(null, TaskType.Project);
        Assert.True(all.CanWriteTranslation && all.CanWriteTerminology && all.IsAdmin);

        var user = new User(Guid.NewGuid(), "anna", "Anna", Guid.NewGuid())
        {
            TransR = true, TransW = false, TmR = true, TmW = null, StateW = true, IsAdmin = false
        };
        // A user with TmW left null gets no write right on the translation memory.
        var r = new TaskRights(user, TaskType.Translation);
        Assert.True(r.CanReadTranslation);
        Assert.False(r.CanWriteTranslation);
        Assert.False(r.CanWriteTranslationMemory);        // not set means not allowed
        // Automatic TM translation is refused for this user as well.
        Assert.False(r.CanTMTranslateAutomatically);
        Assert.False(r.CanImportFiles);
        Assert.False(r.IsAdmin);
        // A translation task accepts Translated but not Approved. A read-only task accepts not
        // even Edited.
        Assert.True(r.IsSupportedEditState(EditState.Translated));
        Assert.False(r.IsSupportedEditState(EditState.Approved));
        Assert.False(new TaskRights(user, TaskType.ReadOnly).IsSupportedEditState(EditState.Edited));
        // An undefined TaskType value falls back to Project.
        Assert.Equal(TaskType.Project, new TaskRights(user, (TaskType)42).TaskType);
        // Guid.Empty resolves to ReadOnly, while any other unknown id throws.
        Assert.Equal(TaskType.ReadOnly, TaskRights.ResolveSystemTask(Guid.Empty));
        Assert.Throws<ArgumentException>(() => TaskRights.ResolveSystemTask(Guid.NewGuid()));
    }

    [Fact]
    public void DbFactory_ConnectionSettings()
    {
        TelviniaDbFactory f = TelviniaDbFactory.GetTelviniaDbFactory("db.example", 5433, "trans_x", "anna", "secret");
        // DbConnectionStringBuilder parses the keys so each one can be checked alone.
        var csb = new DbConnectionStringBuilder { ConnectionString = f.ConnectionString };
        Assert.Equal("db.example", csb["Host"]);
        Assert.Equal("5433", csb["Port"].ToString());
        Assert.Equal("trans_x", csb["Database"]);
        Assert.Equal("anna", csb["Username"]);
        // The stored password has PasswordSalt appended.
        Assert.Equal("secret" + TelviniaDbFactory.PasswordSalt, csb["Password"]);

        // A null bool becomes DBNull.Value.
        Assert.Equal(DBNull.Value, f.CreateParameter("v", DbType.Boolean, (bool?)null).Value);
        Assert.Equal(typeof(int), f.GetTypeFromDBTypeString("Int32"));
        // A Guid parameter maps to the native type "uuid".
        Assert.Equal("uuid", f.GetNativeTypeName(f.CreateParameter("id", DbType.Guid)));

        string server; int port;
        // Without a port, 5432 is taken. A port that is not a number throws DataSourceException
        // here, where StringOps.GetDBHostPort throws ArgumentException.
        TelviniaDbFactory.GetServerAndPort("db.example", out server, out port);
        Assert.Equal(5432, port);
        TelviniaDbFactory.GetServerAndPort("db.example:6000", out server, out port);
        Assert.Equal(6000, port);
        Assert.Throws<DataSourceException>(() => TelviniaDbFactory.GetServerAndPort("db.example:x", out server, out port));
    }
}
