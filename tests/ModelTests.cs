// Tests of the document model, spell check and spreadsheet parts through their own code:
// documents of each content type edited (insert, delete, format, field image) and undone/redone, a
// document copied as the clipboard does it, hunspell words (German umlauts included) with suggestions
// and the personal dictionary, and sheets written to .xlsx and .xls and read back.
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using Telvinia.Data;
using Telvinia.Data.RalroRix;
using Telvinia.Data.SpellCheck;
using Telvinia.Spreadsheet;
using Xunit;

/// <summary>
/// xUnit builds a new instance for each test and disposes it afterwards, so each test gets its own
/// directory under the temp path and loses it at the end.
/// </summary>
public class ModelTests : IDisposable
{
    /// <summary>
    /// The GUID in "N" form is 32 hex digits without hyphens, so runs that overlap never share a
    /// directory.
    /// </summary>
    private readonly string m_dir = Path.Combine(Path.GetTempPath(), "te3-model-" + Guid.NewGuid().ToString("N"));

    public ModelTests()
    {
        Directory.CreateDirectory(m_dir);
    }

    public void Dispose()
    {
        // The recursive delete removes the directory with its files; an IOException, such as from
        // a file still open, is swallowed so the clean-up does not fail the test.
        try { Directory.Delete(m_dir, true); } catch (IOException) { }
    }

    /// <summary>
    /// The tests use P(0, 0) as the start of a document, so lines and columns count from zero;
    /// columns are raw, so an image takes one column.
    /// </summary>
    private static IPosition P(int line, int column)
    {
        return PositionFactory.Create(line, column);
    }

    // ---------------------------------------------------------------- document model

    [Theory]
    [InlineData("Text", "Hello World")]
    [InlineData("WinCCFlex", "<text>Hello <b>World</b><field type=\"tag\"><handle>7</handle><datatype>Int</datatype><length>4</length></field> end</text>")]
    [InlineData("TIAV11", "<text>Hello <b>World</b><field ref=\"0\" type=\"Variable\" name=\"Tag_1\" length=\"5\" /> end</text>")]
    public void EditEachContentType_UndoRestoresAndRedoRepeats(string contenttype, string data)
    {
        TextParserBase parser = TextParserFactory.GetParser(contenttype);
        // The parser for the content type gives the document.
        IDocument doc = parser.ParseData(data);
        // The baseline is the parser's own serialization of the document, not the input string, so
        // the later comparison does not depend on how the input was spelled.
        string original = parser.GetData(doc);
        int images = doc.GetImages().Length;

        doc.Insert(P(0, 0), "Say ");                                  // "Say Hello World..."
        // The field goes in at column 3, between "Say" and the space; WinCCFlex gets its own field
        // type, while Text and TIAV11 both get a TIAV11 field.
        doc.Insert(P(0, 3), contenttype == "WinCCFlex"
            ? (IImage)new FieldImageWinCCflex("9", 3, 0, FieldType.Tag, "Int", "", null, "<field type=\"tag\"><handle>9</handle><length>3</length></field>")
            : new FieldImageTIAV11("Tag_9", 3, FieldType.Tag, 9));
        // Italic covers raw columns 0 to 2, the word "Say".
        doc.InsertFormat(P(0, 0), 3, new FormatInformation(new Font(doc.DefaultFormat.Font, FontStyle.Italic), Color.Black));
        // Raw line after the inserts: S0 a1 y2 image3 space4 H5 ... space10 W11, so columns 5 to
        // 11 hold "Hello " and the text becomes "Say" image " World".
        doc.Remove(P(0, 5), P(0, 11));                                // drops "Hello " (raw columns, image at 3)
        string edited = parser.GetData(doc);

        Assert.Equal(images + 1, doc.GetImages().Length);
        Assert.StartsWith("Say W", doc.GetText());
        // The new field sits before any field already in the data, so it is the first image, and
        // the removal behind it left its column at 3.
        Assert.Equal(P(0, 3), doc.GetImagePositions()[0]);
        // The WinCCFlex and TIAV11 data also carry a bold run, hence the filter on italic; the
        // removal lay after the italic run, so it keeps start 0 and length 3.
        FormatInformation italic = doc.GetFormats(0).Single(f => f.Font.Italic);
        Assert.Equal(0, italic.Start);
        Assert.Equal(3, italic.Length);

        // Four edits were made (text, image, format, removal); four undos take them back, and a
        // fifth returning null shows each edit took exactly one entry.
        for (int i = 0; i < 4; i++)
            doc.UndoStack.Undo();
        Assert.Null(doc.UndoStack.Undo());
        Assert.Equal(original, parser.GetData(doc));
        Assert.Equal(images, doc.GetImages().Length);

        // Four redos repeat the edits in order and must give the same serialization as before the
        // undos.
        for (int i = 0; i < 4; i++)
            doc.UndoStack.Redo();
        Assert.Equal(edited, parser.GetData(doc));
    }

    [Fact]
    public void WinCCFlexXml_RoundTripsFormatsAndFields()
    {
        // "a" is plain, "bold" bold, "both" bold and italic inside the bold, "z" plain, then a tag
        // field.
        string xml = "<text>a<b>bold<i>both</i></b>z<field type=\"tag\"><handle>7</handle><length>4</length></field></text>";
        TextParserBase parser = TextParserFactory.GetParser("WinCCFlex");
        IDocument doc = parser.ParseData(xml);

        Assert.Equal("aboldbothz", doc.GetText());
        // The text has 10 characters, so the field after "z" stands at column 10.
        Assert.Equal(P(0, 10), doc.GetImagePositions().Single());
        FormatInformation[] formats = doc.GetFormats(0);
        // The nested tags become two runs: bold "bold" from 1, and bold-italic "both" from 5,
        // which carries both styles.
        Assert.Equal(new[] { 1, 5 }, formats.Select(f => f.Start).ToArray());
        Assert.True(formats[1].Font.Bold && formats[1].Font.Italic);
        // Writing back rebuilds the nesting exactly as read.
        Assert.Equal(xml, parser.GetData(doc));

        // the same parser serves the source boxes and the target: a text keeps only its own placeholders
        parser.ParseData("<text>a<field type=\"placeholder\"><index>1</index></field></text>");
        // The first parse's result is discarded; only the second document's output is checked for
        // placeholders.
        string second = parser.GetData(parser.ParseData("<text>b<field type=\"placeholder\"><index>2</index></field></text>"));
        Assert.Contains("<index>2</index>", second);
        Assert.DoesNotContain("<index>1</index>", second);
    }

    [Fact]
    public void TypingAtTheEndOfAFormat_ExtendsIt_AndMultiLineInsertUndoes()
    {
        // A plain Text document with one line.
        IDocument doc = TextParserFactory.CreateDocument("Text", "abcdef");
        // Bold covers columns 1 and 2, "bc".
        doc.InsertFormat(P(0, 1), 2, new FormatInformation(new Font(doc.DefaultFormat.Font, FontStyle.Bold), Color.Red));
        doc.Insert(P(0, 3), "X");                 // right behind the bold "bc": becomes bold too
        doc.Insert(P(0, 0), "_");                 // before it: the format moves
        // Trace: start 1, length 2; "X" at 3 makes length 3; "_" at 0 moves the start to 2, giving
        // bold "bcX" in "_abcXdef".
        FormatInformation bold = doc.GetFormats(0).Single();
        Assert.Equal(2, bold.Start);
        Assert.Equal(3, bold.Length);

        doc.Insert(P(0, 2), "1" + Environment.NewLine + "2");
        Assert.Equal(2, doc.LineCount);
        Assert.Equal("_a1", doc.GetLine(0));
        // One undo takes back the whole multi-line insert, line break included.
        doc.UndoStack.Undo();
        Assert.Equal("_abcXdef", doc.GetText());
        Assert.Equal(1, doc.LineCount);

        doc.Insert(P(2, 0), new FieldImageTIAV11("T", 2, FieldType.Tag, 1));   // below the last line
        Assert.Equal(3, doc.LineCount);
        // One undo removes the image; only the images are checked afterwards, not the line count.
        doc.UndoStack.Undo();
        Assert.Empty(doc.GetImages());
    }

    [Fact]
    public void OffsetsWithLineBreaks_MatchGetText()
    {
        IDocument doc = TextParserFactory.CreateDocument("Text", "ab" + Environment.NewLine + "cd");
        // The offset depends on Environment.NewLine: 4 with "\r\n", 3 with "\n"; the ...W_NLCR
        // methods take offsets into this GetText string.
        int at = doc.GetText().IndexOf("cd");                        // as the search engines find it
        doc.SelectW_NLCR(at, at + 2);
        Assert.Equal("cd", doc.GetText(doc.SelectionStart, doc.SelectionEnd));
        // The selection's start position converts back to the same GetText offset.
        Assert.Equal(at, doc.GetTextOffsetW_NLCR(doc.SelectionStart));
        doc.RemoveW_NLCR(at, at + 2);
        // "cd" removed and "xy" inserted at the same offset replace the second line.
        doc.InsertW_NLCR(at, "xy");
        Assert.Equal("ab" + Environment.NewLine + "xy", doc.GetText());
    }

    [Fact]
    public void RawPositionsBesideAnImage_MatchTheFormatsAndTheText()
    {
        // an image, "abcd" with "b" bold, then the line "ef"
        IDocument doc = TextParserFactory.CreateDocument("Text", "abcd" + Environment.NewLine + "ef");
        doc.InsertFormat(P(0, 1), 1, new FormatInformation(new Font(doc.DefaultFormat.Font, FontStyle.Bold), Color.Red));
        // An image at column 0 shifts every raw column by one, so the bold "b" moves from raw 1 to
        // raw 2 and its format follows.
        doc.Insert(P(0, 0), new FieldImageTIAV11("T", 2, FieldType.Tag, 1));
        Assert.True(doc.GetFormats(P(0, 2), P(0, 3)).Single().Font.Bold);    // the toolbar's view of the selected "b"
        Assert.True(((Document)doc).getFontAt(P(0, 2)).Bold);

        // Raw 0 to 3 holds the image, "a" and "b"; the end offset is 2 because the image adds
        // nothing to text offsets.
        doc.Select(P(0, 0), P(0, 3));                                       // the image and "ab": the text offset after "ab"
        Assert.Equal(2, doc.SelectionEndOffset);

        // The second line "ef" starts at 4, the length of "abcd" alone, so neither the image nor
        // the line break counts in these offsets.
        GeneralSelection[] lines = doc.getAllLineIndices();
        Assert.Equal(4, lines[1].Start);
        Assert.Equal(2, lines[1].Length);
    }

    [Fact]
    public void DocumentOnTheClipboard_SerializesAndMergesWithFormatsAndImages()
    {
        IDocument src = TextParserFactory.CreateDocument("Text", "one two");
        // The image goes right after "one" at column 3, and the bold covers "one" at columns 0 to
        // 2.
        src.Insert(P(0, 3), new FieldImageTIAV11("T", 2, FieldType.Tag, 1));
        src.InsertFormat(P(0, 0), 3, new FormatInformation(new Font(src.DefaultFormat.Font, FontStyle.Bold), Color.Blue));
        IDocument part = src.GetSelection(P(0, 0), P(0, 5));          // "one", image, " "

        BinaryFormatter bf = new BinaryFormatter();
        // The selection goes through BinaryFormatter into memory and back, as a copy to the
        // clipboard does; the copy that comes back is what is merged.
        MemoryStream ms = new MemoryStream();
        bf.Serialize(ms, part);
        ms.Position = 0;
        IDocument pasted = (IDocument)bf.Deserialize(ms);

        IDocument dst = TextParserFactory.CreateDocument("Text", "[]");
        // Merging at column 1 puts the copy between the brackets and returns the raw position
        // after the merged part.
        IPosition end = dst.Merge(pasted, P(0, 1), false);
        Assert.Equal("[one ]", dst.GetText());
        // Trace: 1 plus the five raw columns merged ("one", image, space) gives 6; the image lands
        // at 1 + 3 = 4 and the bold run starts at 1.
        Assert.Equal(P(0, 6), end);
        Assert.Equal(P(0, 4), dst.GetImagePositions().Single());
        FormatInformation bold = dst.GetFormats(0).Single();
        Assert.Equal(1, bold.Start);
        Assert.Equal(3, bold.Length);
        Assert.True(bold.Font.Bold);

        // One undo takes back the whole merge, text and image alike.
        dst.UndoStack.Undo();
        Assert.Equal("[]", dst.GetText());
        Assert.Empty(dst.GetImages());
        pasted.Insert(P(0, 0), "x");                                  // a pasted document stays editable
        Assert.Equal("xone ", pasted.GetText());
    }

    [Fact]
    public void EditContext_SetDefaultsClearsTheStatusLine()
    {
        EditContext ec = new EditContext();
        ec.Caret = P(1, 4);
        ec.CaretChars = 9;
        ec.CurChars = 12;
        ec.MaxChars = 40;
        ec.MarkLen = 3;
        // The current string comes from CurChars.
        Assert.Equal("Akt12", ec.getCurrentString());
        Assert.Equal("Cursor 9[2|4]", ec.getCompleteCursorString());

        ec.setDefaults();
        // After setDefaults all four status strings join to empty, so each of them is empty.
        Assert.Equal("", ec.getCurrentString() + ec.getLimitString() + ec.getSelectString() + ec.getCompleteCursorString());
    }

    // ---------------------------------------------------------------- spell check

    private const string Dicts = "/usr/share/hunspell/";

    /// <summary>
    /// The tests read the hunspell dictionaries from that system path, so they need the en_US and
    /// de_DE files installed there.
    /// </summary>
    [Fact]
    public void SpellCheck_WordsSuggestionsAndUmlauts()
    {
        using (SpellCheck en = new SpellCheck(Dicts + "en_US.dic", Dicts + "en_US.aff"))
        {
            Assert.True(en.Check("house"));
            Assert.False(en.Check("hosue"));
            Assert.Contains("house", en.Suggest("hosue"));
        }
        using (DocSpellCheck de = new DocSpellCheck(Dicts + "de_DE.dic", Dicts + "de_DE.aff"))
        {
            // Only "Grösse" is wrong; its offset 14 counts characters, each umlaut and ß as one:
            // "Die Größe der " is 14 long.
            WordEntry wrong = de.CheckLine(0, "Die Größe der Grösse").Single();
            Assert.Equal("Grösse", wrong.word);
            Assert.Equal(14, wrong.offset);
            Assert.True(de.Check("Größe"));
            Assert.False(de.Check("Grösse"));
            // For the misspelling the German dictionary gives exactly one suggestion.
            Assert.Equal(new[] { "Größe" }, de.Suggest("Grösse"));
        }
    }

    [Fact]
    public void SpellCheck_PersonalDictionary_SavedAndLoaded()
    {
        string file = Path.Combine(m_dir, "de_DE_spellcheck.txt");
        using (SpellCheck de = new SpellCheck(Dicts + "de_DE.dic", Dicts + "de_DE.aff"))
        {
            Assert.False(de.Check("Übersetzungsätzer"));
            int added = 0;
            de.WordAdded += delegate { added++; };
            // Add and Ignore both make Check pass, but only Add raises WordAdded (once) and only
            // added words are written by SaveOwn.
            de.Add("Übersetzungsätzer");
            de.Ignore("Qwrtz");
            Assert.True(de.Check("Übersetzungsätzer") && de.Check("Qwrtz"));
            Assert.True(de.HasChanged);
            Assert.Equal(1, added);
            de.SaveOwn(file);
        }
        // The saved file holds the added word alone; the ignored word is not in it.
        Assert.Equal(new[] { "Übersetzungsätzer" }, File.ReadAllLines(file));
        using (SpellCheck de = new SpellCheck(Dicts + "de_DE.dic", Dicts + "de_DE.aff"))
        {
            de.LoadOwn(file);
            Assert.True(de.Check("Übersetzungsätzer"));
            // After loading, the ignored word fails again: Ignore lasted only for the earlier
            // instance, and loading leaves HasChanged false.
            Assert.False(de.Check("Qwrtz"));
            Assert.False(de.HasChanged);
        }
    }

    // ---------------------------------------------------------------- spreadsheets

    [Theory]
    [InlineData(".xlsx")]
    [InlineData(".xls")]
    public void Spreadsheet_WrittenAndReadBack(string extension)
    {
        // The same steps run for both formats, so both writers must give the same values when read
        // back.
        string file = Path.Combine(m_dir, "export" + extension);
        BaseSpreadsheet book = BaseSpreadsheet.OpenOrCreate(file, true, false);
        BaseSheet sheet = book.Sheets[0];
        // A new book has no rows.
        Assert.Equal(0u, sheet.RowCount);
        // Rows and columns count from 1; row 1 takes the header texts in columns 1 to 3.
        sheet.SetValues(1, "de-DE", "en-US", "ContentType");
        sheet.SetValues(2, "Größe", "size", "Text");
        // A number written as 42 is read back as the string "42".
        sheet.SetValue(3, 1, 42);
        BaseFont font = sheet.CreateFont();
        font.Bold = true;
        font.Color = Color.Red;
        // Font and fill go on row 1; below they are read back from its third cell, the
        // "ContentType" header.
        sheet.SetFont(1, font);
        BaseFill fill = sheet.CreateFill();
        fill.BackgroundColor = Color.LightGray;
        sheet.SetFill(1, fill);
        sheet.SetColumnWidth(1, 40);
        book.Save();
        book.Close();

        book = BaseSpreadsheet.OpenOrCreate(file, false, true);
        sheet = book.Sheets[0];
        Assert.Equal(3u, sheet.RowCount);
        Assert.Equal(new[] { "Größe", "size", "Text" }, sheet.GetValues(2));
        Assert.Equal("42", sheet.GetValue(3, 1));
        // The width is compared with precision 0, that is after rounding.
        Assert.Equal(40, sheet.GetColumnWidth(1), 0);
        book.Close();

        // fonts and fills, read with the library that writes the format
        bool bold;
        Color fontcolor, fillcolor;
        if (extension == ".xlsx")
        {
            // Through reflection: the workbook's first worksheet from the object getEPP returns,
            // then its cells; Item 1, 3 is row 1, column 3.
            object style = Of(Of(Of(Of(new XMLExcelSpreadsheet(file, true), "getEPP"), "Workbook", "Worksheets"), "Item", 1), "Cells");
            style = Of(Of(style, "Item", 1, 3), "Style");
            bold = (bool)Of(style, "Font", "Bold");
            fontcolor = ColorTranslator.FromHtml("#" + Of(style, "Font", "Color", "Rgb"));
            fillcolor = ColorTranslator.FromHtml("#" + Of(style, "Fill", "BackgroundColor", "Rgb"));
        }
        else
        {
            using (FileStream fs = File.OpenRead(file))
            {
                // NPOI counts from zero, so row 0, cell 2 is the same header cell read in the
                // .xlsx branch.
                object wb = Activator.CreateInstance(Type.GetType("NPOI.HSSF.UserModel.HSSFWorkbook, NPOI.Core"), fs, true);
                object style = Of(Of(Of(Of(wb, "GetSheetAt", 0), "GetRow", 0), "GetCell", 2), "CellStyle");
                object nfont = Of(style, "GetFont", wb);
                object palette = Of(wb, "GetCustomPalette");
                bold = (bool)Of(nfont, "IsBold");
                // In .xls a colour is a palette index; the workbook's palette turns the font's and
                // the fill's index into an RGB triplet.
                byte[] f = (byte[])Of(Of(palette, "GetColor", Of(nfont, "Color")), "GetTriplet");
                byte[] b = (byte[])Of(Of(palette, "GetColor", Of(style, "FillForegroundColor")), "GetTriplet");
                fontcolor = Color.FromArgb(f[0], f[1], f[2]);
                fillcolor = Color.FromArgb(b[0], b[1], b[2]);
            }
        }
        Assert.True(bold);
        // Comparing ToArgb ignores whether a Color is a named one, which plain Color equality does
        // not.
        Assert.Equal(Color.Red.ToArgb(), fontcolor.ToArgb());
        Assert.Equal(Color.LightGray.ToArgb(), fillcolor.ToArgb());
    }

    /// <summary>
    /// Reads a member of a library object by name (the tests reference neither EPPlus nor NPOI):
    /// a property, an indexer ("Item") or a method with the given arguments; several names in a
    /// row read a chain of argument-less members.
    /// </summary>
    private static object Of(object o, string name, params object[] args)
    {
        // When every argument is a string they are read as a chain of member names, so Of(style,
        // "Font", "Color", "Rgb") reads style.Font.Color.Rgb; a method taking only string
        // arguments cannot be called this way.
        if (args.Length > 0 && args.All(a => a is string))
        {
            o = Of(o, name);
            foreach (string n in args.Cast<string>())
                o = Of(o, n);
            return o;
        }
        // Public methods named name or get_name with as many parameters as arguments match, so
        // properties and indexers (get_Item) are found by their getters.
        foreach (var m in o.GetType().GetMethods().Where(m => (m.Name == name || m.Name == "get_" + name) && m.GetParameters().Length == args.Length))
        {
            var ps = m.GetParameters();
            // The first candidate whose parameter types accept every argument is invoked; a null
            // argument fits no parameter.
            if (Enumerable.Range(0, args.Length).All(i => ps[i].ParameterType.IsInstanceOfType(args[i])))
                return m.Invoke(o, args);
        }
        // No candidate matched the name and arguments.
        throw new MissingMemberException(o.GetType().FullName, name);
    }
}
