// Tests of the text editor controls (TETextBox/TextArea over the Telvinia.Drawing layer, the
// grid editor TETextBoxColumn in a SpellCheckDataGridView), the RTF copy and the
// autocompletion. Input goes through the controls' own message handling: typed
// characters as WM_CHAR to the TextArea's WndProc, keys through ProcessDialogKey (the key map),
// mouse through the mouse events the handler listens to.
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Telvinia.AutoCompletion;
using Telvinia.AutoCompletionImp;
using Telvinia.Data;
using Telvinia.Data.RalroRix;
using Telvinia.Drawing.Text;
using Telvinia.Globalization;
using Telvinia.Rtf;
using Telvinia.TE.DataSource;
using Telvinia.TE.Forms;
using Xunit;

// Mono's WinForms has one X11 connection and clipboard for the process: test classes that open
// windows must not run at the same time (a paste then waits on another test's UI thread).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

[Collection("WinForms")]
public class EditorTests
{
    private const BindingFlags Inst = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

    private static readonly System.Collections.Concurrent.BlockingCollection<Action> uiQueue =
        new System.Collections.Concurrent.BlockingCollection<Action>();
    private static Thread uiThread;

    /// <summary>
    /// Runs the body on one long-lived STA thread (Mono's WinForms keeps its message queue and the
    /// BackgroundWorker's completion on the first UI thread) and rethrows its failure.
    /// </summary>
    private static void OnUiThread(Action body)
    {
        lock (uiQueue)
        {
            if (uiThread == null)
            {
                uiThread = new Thread(() => { foreach (Action a in uiQueue.GetConsumingEnumerable()) a(); });
                uiThread.IsBackground = true;
                uiThread.SetApartmentState(ApartmentState.STA);
                uiThread.Start();
            }
        }
        Exception failure = null;
        using (ManualResetEvent done = new ManualResetEvent(false))
        {
            uiQueue.Add(() =>
            {
                try { body(); }
                catch (Exception ex) { failure = ex; }
                finally { done.Set(); }
            });
            done.WaitOne();
        }
        if (failure != null)
            throw new Exception("editor test failed", failure);
    }

    private static void Pump()
    {
        for (int i = 0; i < 5; i++) Application.DoEvents();
    }

    /// <summary>Types the characters as WM_CHAR messages into the control's window procedure.</summary>
    private static void Type(Control c, string text)
    {
        MethodInfo wndproc = typeof(Control).GetMethod("WndProc", Inst);
        foreach (char ch in text)
            wndproc.Invoke(c, new object[] { Message.Create(c.Handle, 0x0102, (IntPtr)ch, IntPtr.Zero) });
        Pump();
    }

    /// <summary>Presses a key (with modifiers) as the message loop hands it to the control.</summary>
    private static bool Press(Control c, Keys keyData)
    {
        bool done = (bool)typeof(Control).GetMethod("ProcessDialogKey", Inst).Invoke(c, new object[] { keyData });
        Pump();
        return done;
    }

    /// <summary>
    /// A WM_KEYDOWN as the message loop handles it: pre-processing (key map, dialog keys), then the
    /// window procedure when it was not used. Returns whether pre-processing used it.
    /// </summary>
    private static bool KeyDown(Control c, Keys key)
    {
        Message m = Message.Create(c.Handle, 0x0100, (IntPtr)key, IntPtr.Zero);
        bool used = c.PreProcessMessage(ref m);
        if (!used)
            typeof(Control).GetMethod("WndProc", Inst).Invoke(c, new object[] { m });
        Pump();
        return used;
    }

    private static void Mouse(Control c, string what, Point p, int clicks = 1)
    {
        typeof(Control).GetMethod("On" + what, Inst, null, new[] { typeof(MouseEventArgs) }, null)
            .Invoke(c, new object[] { new MouseEventArgs(MouseButtons.Left, clicks, p.X, p.Y, 0) });
    }

    /// <summary>A one-line text box of WinCC flexible texts on the shown form, holding the given text.</summary>
    private static TETextBox ShowWinCCFlexBox(Form f, string xml)
    {
        TETextBox tb = new TETextBox();
        tb.Bounds = new Rectangle(10, 10, 380, 60);
        f.Controls.Add(tb);
        f.Show();
        tb.Parser = new TextParserWinCCFlex();
        tb.Parse(xml);
        return tb;
    }

    private static TETextBox NewTextBox(Form f, string text)
    {
        TETextBox tb = new TETextBox();
        tb.Multiline = true;
        tb.Bounds = new Rectangle(10, 10, 380, 140);
        f.Controls.Add(tb);
        f.Show();
        tb.Parse(text);
        tb.TextArea.Focus();
        Pump();
        return tb;
    }

    private static Form NewForm()
    {
        Form f = new Form();
        f.StartPosition = FormStartPosition.Manual;
        f.Bounds = new Rectangle(0, 0, 420, 220);
        return f;
    }

    [Fact]
    public void TextBox_TypeMoveSelectDeleteUndo()
    {
        OnUiThread(() =>
        {
            using (Form f = NewForm())
            {
                TETextBox tb = NewTextBox(f, "");
                TextArea area = tb.TextArea;
                Type(area, "Hallo Welt");
                Assert.Equal("Hallo Welt", tb.GetData());
                Assert.Equal(new Point(10, 0), area.Caret.Position);

                // the caret is drawn where the layout puts column 10, right of column 9
                Point p9 = area.GetPointFromLineColumn(0, 9), p10 = area.GetPointFromLineColumn(0, 10);
                Assert.True(p10.X > p9.X);

                Press(area, Keys.Control | Keys.Left);        // word start of "Welt"
                Assert.Equal(6, area.Caret.Column);
                Press(area, Keys.Shift | Keys.End);           // select "Welt"
                Assert.Equal("Welt", tb.Selection.GetText());
                Type(area, "Leute");                          // typing replaces the selection
                Assert.Equal("Hallo Leute", tb.GetData());

                Press(area, Keys.Home);
                Press(area, Keys.Delete);
                Press(area, Keys.End);
                Press(area, Keys.Back);
                Assert.Equal("allo Leut", tb.GetData());
                Press(area, Keys.Return);                     // multi-line: new line
                Type(area, "X");
                Assert.Equal(2, tb.Document.LineCount);
                Assert.Equal(new Point(1, 1), area.Caret.Position);
                Press(area, Keys.Home);
                Press(area, Keys.Back);                       // joins the lines again
                Assert.Equal("allo LeutX", tb.GetData());

                tb.Undo();
                Assert.Equal(2, tb.Document.LineCount);
                tb.Redo();
                Assert.Equal("allo LeutX", tb.GetData());
            }
        });
    }

    [Fact]
    public void TextBox_MouseSelectCutPaste()
    {
        OnUiThread(() =>
        {
            using (Form f = NewForm())
            {
                TETextBox tb = NewTextBox(f, "Hallo Welt");
                TextArea area = tb.TextArea;
                Point a = area.GetPointFromLineColumn(0, 0), b = area.GetPointFromLineColumn(0, 5);
                Mouse(area, "MouseDown", new Point(a.X + 1, a.Y + 3));
                Mouse(area, "MouseMove", new Point(b.X, b.Y + 3));
                Mouse(area, "MouseUp", new Point(b.X, b.Y + 3));
                Assert.Equal("Hallo", tb.Selection.GetText());

                Press(area, Keys.Control | Keys.X);
                Assert.Equal(" Welt", tb.GetData());
                Press(area, Keys.End);
                Press(area, Keys.Control | Keys.V);
                Assert.Equal(" WeltHallo", tb.GetData());
                Assert.Equal(10, area.Caret.Column);

                // a double click selects the word under the mouse
                Point w = area.GetPointFromLineColumn(0, 3);
                Mouse(area, "MouseDown", new Point(w.X + 1, w.Y + 3), 2);
                Assert.StartsWith("Welt", tb.Selection.GetText());

                // after a context menu was opened and closed, a click places the caret again
                using (ContextMenuStrip menu = new ContextMenuStrip())
                {
                    menu.Items.Add("Copy");
                    area.ContextMenuStrip = menu;
                    menu.Show(area, Point.Empty);
                    Pump();
                    menu.Close();
                    Pump();
                    Point c = area.GetPointFromLineColumn(0, 2);
                    foreach (string what in new[] { "MouseDown", "MouseUp", "MouseClick" })
                        Mouse(area, what, new Point(c.X + 1, c.Y + 3));
                    Assert.Equal(2, area.Caret.Column);
                }
            }
        });
    }

    [Fact]
    public void TextArea_RightToLeftRunIsReversedAndHitTested()
    {
        OnUiThread(() =>
        {
            using (Form f = NewForm())
            {
                TETextBox tb = NewTextBox(f, "ab \u05D0\u05D1\u05D2 cd");
                TextArea area = tb.TextArea;
                int x2 = area.GetPointFromLineColumn(0, 2).X;
                int x3 = area.GetPointFromLineColumn(0, 3).X, x4 = area.GetPointFromLineColumn(0, 4).X, x5 = area.GetPointFromLineColumn(0, 5).X;
                // the Hebrew word runs right to left: the leading (right) edge of its second letter
                // stands right of the third's; the run is drawn after "ab "
                Assert.True(x4 > x5 && x5 > x3 && x3 > x2, x2 + " " + x3 + " " + x4 + " " + x5);
                // a click into the right half of a right-to-left letter puts the caret before it
                int y = area.GetPointFromLineColumn(0, 4).Y + 3;
                Assert.Equal(4, area.GetPositionFromPoint(new Point(x4 - 1, y)).Column);
                Assert.Equal(5, area.GetPositionFromPoint(new Point(x5 - 1, y)).Column);
                Press(area, Keys.Home);
                Press(area, Keys.Right);
                Press(area, Keys.Right);
                Press(area, Keys.Right);
                Press(area, Keys.Right);
                Assert.Equal(4, area.Caret.Column);   // caret steps go by characters, not pixels
            }
        });
    }

    [Fact]
    public void TextBox_FieldImageAndBoldFormat()
    {
        OnUiThread(() =>
        {
            using (Form f = NewForm())
            {
                TETextBox tb = ShowWinCCFlexBox(f, "<text>Wert <field type=\"tag\"><handle>Motor1</handle><datatype>Int</datatype><length>4</length></field> ok</text>");
                tb.TextArea.Focus();
                Pump();
                TextArea area = tb.TextArea;
                Assert.Single(tb.Document.GetImages());
                // the field image (column 5) takes room in the line: "ok" starts behind it
                int before = area.GetPointFromLineColumn(0, 5).X, after = area.GetPointFromLineColumn(0, 6).X;
                Assert.True(after - before > 10, before + " " + after);

                WinCCFlexToolbar bar = new WinCCFlexToolbar();
                f.Controls.Add(bar);
                bar.TextBox = tb;
                tb.Select(PositionFactory.Create(0, 0), PositionFactory.Create(0, 4));
                bar.Bold = true;
                string xml = tb.GetData();
                Assert.Contains("<b>Wert</b>", xml);
                Assert.Contains("<handle>Motor1</handle>", xml);
                // the bold run is wider than the same text plain
                tb.ResetSelection();
                Pump();
                int boldWidth = area.GetPointFromLineColumn(0, 4).X - area.GetPointFromLineColumn(0, 0).X;
                int plainWidth = TextRenderer.MeasureText("Wert", tb.Font, Size.Empty, TextFormatFlags.NoPadding).Width;
                Assert.True(boldWidth > plainWidth - 1, boldWidth + " " + plainWidth);
                using (Bitmap bmp = new Bitmap(380, 60))
                using (Graphics g = Graphics.FromImage(bmp))
                    tb.PaintOnGraphics(g, new Rectangle(0, 0, 380, 60), 0, 0);
            }
        });
    }

    [Fact]
    public void TextBox_KeepImagesReadOnlyAndMaximumLengthRefuseEdits()
    {
        OnUiThread(() =>
        {
            using (Form f = NewForm())
            {
                TETextBox tb = ShowWinCCFlexBox(f, "<text>ab<field type=\"tag\"><handle>M1</handle><datatype>Int</datatype><length>2</length></field>cd</text>");
                TextArea area = tb.TextArea;
                area.Focus();
                Pump();
                tb.KeepImages = true;
                area.Caret.Position = new Point(3, 0);        // behind the field
                Press(area, Keys.Back);
                Assert.Single(tb.Document.GetImages());
                Press(area, Keys.Left);
                Press(area, Keys.Back);                       // the letter before it may go
                Assert.Equal("acd", tb.Document.GetText());
                Assert.Single(tb.Document.GetImages());

                tb.MaximumLength = 5;
                Type(area, "xyz");                            // the field counts as one
                Assert.Equal("axcd", tb.Document.GetText());

                tb.ReadOnly = true;
                Press(area, Keys.End);
                Type(area, "q");
                Press(area, Keys.Back);
                Assert.Equal("axcd", tb.Document.GetText());
            }
        });
    }

    [Fact]
    public void TextBox_OverwriteModeBesideAField()
    {
        OnUiThread(() =>
        {
            using (Form f = NewForm())
            {
                TETextBox tb = ShowWinCCFlexBox(f, "<text><field type=\"tag\"><handle>M1</handle><datatype>Int</datatype><length>2</length></field>abc<field type=\"tag\"><handle>M2</handle><datatype>Int</datatype><length>2</length></field></text>");
                TextArea area = tb.TextArea;
                area.Focus();
                Pump();
                Press(area, Keys.Insert);                     // overwrite mode
                area.Caret.Position = new Point(3, 0);        // before "c", behind the field
                Type(area, "X");
                Assert.Equal("abX", tb.Document.GetText());
                Type(area, "YZ");                             // before the last field the letters are added
                Assert.Equal("abXYZ", tb.Document.GetText());
                Assert.Contains("</field>abXYZ<field", tb.GetData());
            }
        });
    }

    /// <summary>A translation grid over a table (id, contenttype, German and English text).</summary>
    private static SpellCheckDataGridView NewGrid(Form f, DataTable t)
    {
        SpellCheckDataGridView grid = new SpellCheckDataGridView();
        grid.Name = "dgvTranslation";
        grid.Bounds = new Rectangle(0, 0, 400, 200);
        grid.AutoGenerateColumns = false;
        grid.AllowUserToAddRows = false;
        grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "id", DataPropertyName = "id", Visible = false });
        grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "contenttype", DataPropertyName = "contenttype", Visible = false });
        foreach (string name in new[] { "txt|de-DE", "txt|en-GB" })
        {
            TETextBoxColumn col = new TETextBoxColumn(name, name, false, true);
            col.DataPropertyName = name;
            grid.Columns.Add(col);
        }
        f.Controls.Add(grid);
        grid.DataSource = t;
        f.Show();
        Pump();
        return grid;
    }

    private static DataTable NewTable()
    {
        DataTable t = new DataTable();
        t.Columns.Add("id", typeof(int));
        t.Columns.Add("contenttype", typeof(string));
        t.Columns.Add("txt|de-DE", typeof(string));
        t.Columns.Add("txt|en-GB", typeof(string));
        t.Rows.Add(1, "Text", "Motor an", "");
        t.Rows.Add(2, "WinCCFlex", "<text><b>Pumpe</b> aus</text>", "<text>Pump off</text>");
        return t;
    }

    [Fact]
    public void Grid_CopyPasteThroughGridMessages()
    {
        OnUiThread(() =>
        {
            using (Form f = NewForm())
            {
                f.Size = new Size(420, 240);
                DataTable t = NewTable();
                SpellCheckDataGridView grid = NewGrid(f, t);

                // WM_COPY on the grid copies the cell as plain text; WM_PASTE starts editing the
                // current cell and hands the message on to its editor
                MethodInfo wndproc = typeof(Control).GetMethod("WndProc", Inst);
                grid.CurrentCell = grid["txt|de-DE", 1];
                wndproc.Invoke(grid, new object[] { Message.Create(grid.Handle, 0x0301, IntPtr.Zero, IntPtr.Zero) });
                Assert.Equal("Pumpe aus", Clipboard.GetText());
                grid.CurrentCell = grid["txt|en-GB", 1];
                wndproc.Invoke(grid, new object[] { Message.Create(grid.Handle, 0x0302, IntPtr.Zero, IntPtr.Zero) });
                Assert.True(grid.IsCurrentCellInEditMode);
                Assert.True(grid.EndEdit());
                Assert.Contains("Pumpe aus", (string)t.Rows[1]["txt|en-GB"]);
            }
        });
    }

    [Fact]
    public void Grid_CompletionOffersTranslationMemoryTextAndInsertsIt()
    {
        string tmx = Path.Combine(Path.GetTempPath(), "editortests.tmx");
        string tu = "<tu tuid=\"{0}\"><prop type=\"x-contenttype\">Text</prop><prop type=\"x-projectname\"></prop>" +
            "<tuv lang=\"de-DE\"><seg>{1}</seg></tuv><tuv lang=\"en-GB\"><seg>{2}</seg></tuv></tu>";
        File.WriteAllText(tmx, "<?xml version=\"1.0\" encoding=\"utf-8\"?><dcctranslationfile><tmx version=\"1.4\">" +
            "<header srclang=\"de-DE\" adminlang=\"en-GB\" /><body>" +
            string.Format(tu, Guid.NewGuid(), "Motor an", "Motor on") + string.Format(tu, Guid.NewGuid(), "Pumpe aus", "Pump off") +
            "</body></tmx></dcctranslationfile>");
        try
        {
            OnUiThread(() =>
            {
                using (Form f = NewForm())
                {
                    DataTable t = NewTable();
                    SpellCheckDataGridView grid = NewGrid(f, t);
                    TranslationWindowCompletionProvider provider = new TranslationWindowCompletionProvider(
                        f, null, null, CulFac.FromIETF("en-GB"), CulFac.FromIETF("de-DE"));
                    TextAreaCompletionWrapper wrapper = new TextAreaCompletionWrapper(f, provider, provider,
                        new DataGridViewColumn[] { grid.Columns["txt|en-GB"] });
                    string error = null;
                    wrapper.Error += (o, e) => error = e.Message;
                    grid.EditingControlShowing += (o, e) =>
                    {
                        if (wrapper.Control == null) wrapper.Control = ((TETextBoxEditingControl)e.Control).TextArea;
                    };
                    provider.setTextSource(null, new TMXTranslationMemory(tmx, "test"), null);

                    grid.CurrentCell = grid["txt|en-GB", 0];
                    Assert.True(grid.BeginEdit(true));
                    TextArea area = ((TETextBoxEditingControl)grid.EditingControl).TextArea;
                    // under Mono the grid keeps the focus while its editor is open: the keys go to the grid
                    Type(grid, "Mo");
                    Assert.Null(error);
                    Assert.False(wrapper.State.isHidden);
                    Assert.Equal(new object[] { "Motor on" }, new List<object>(wrapper.State.LBTexts.Cast<object>()));

                    // Return while the list is shown takes the candidate instead of breaking the line
                    Assert.True(KeyDown(grid, Keys.Return));
                    Assert.Equal("Motor on", area.Document.GetText());
                    Assert.True(wrapper.State.isHidden);

                    // on a second line of the cell the candidate replaces the input on that line
                    Press(area, Keys.Shift | Keys.Return);
                    Type(grid, "Pu");
                    Assert.False(wrapper.State.isHidden);
                    Assert.True(KeyDown(grid, Keys.Return));
                    Assert.Equal("Motor on" + Environment.NewLine + "Pump off", area.Document.GetText());
                    Assert.True(grid.EndEdit());
                    Assert.Equal("Motor on" + Environment.NewLine + "Pump off", t.Rows[0]["txt|en-GB"]);
                }
            });
        }
        finally
        {
            File.Delete(tmx);
        }
    }

    [Fact]
    public void Grid_SpellCheckMarksMisspelledWordsAndRechecksEditedCells()
    {
        OnUiThread(() =>
        {
            using (Form f = NewForm())
            {
                DataTable t = NewTable();
                t.Rows[0]["txt|en-GB"] = "Teh motor";
                SpellCheckDataGridView grid = NewGrid(f, t);
                TETextBoxColumn col = (TETextBoxColumn)grid.Columns["txt|en-GB"];
                Assert.True(grid.CreateSpellCheck(row => t.Rows[row], "/usr/share/hunspell/en_US.dic", "/usr/share/hunspell/en_US.aff"));
                grid.SpellCheck.Columns = new List<DataGridViewColumn> { col };
                col.SpellCheck = grid.SpellCheck;

                List<List<WordEntry>> entry = grid.SpellCheck.GetEntry(0, col.Index);
                Assert.Equal(new[] { "Teh" }, entry[0].Select(w => w.word).ToArray());
                Assert.Empty(grid.SpellCheck.GetEntry(1, col.Index)[0]);

                // an edited cell is checked again when the edit ends
                grid.CurrentCell = grid[col.Index, 0];
                Assert.True(grid.BeginEdit(true));
                TextArea area = ((TETextBoxEditingControl)grid.EditingControl).TextArea;
                Press(area, Keys.Home);
                Press(area, Keys.Shift | Keys.Control | Keys.Right);
                Type(area, "The ");
                Assert.True(grid.EndEdit());
                Assert.Equal("The motor", t.Rows[0]["txt|en-GB"]);
                Assert.Empty(grid.SpellCheck.GetEntry(0, col.Index)[0]);
                grid.ResetSpellCheck();
                Assert.Null(col.SpellCheck);
            }
        });
    }
}
