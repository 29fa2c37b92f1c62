// Editing a project database's texts in the main window's grid, as a user edits them: the cell editor shows the
// stored text, an edit reaches tbl_translation, an edit left with Escape writes nothing, the edit state's cell takes letters.
using System;
using System.Data;
using System.Reflection;
using System.Windows.Forms;
using Telvinia.TE.DataSource;
using Telvinia.TE.Forms;
using TranslationEditor3;
using Xunit;

public class GridEditingTests : IClassFixture<PgFixture>
{
    private readonly PgFixture fx;

    public GridEditingTests(PgFixture fixture)
    {
        fx = fixture;
    }

    /// <summary>A key (WM_KEYDOWN) or a typed character (WM_CHAR, 0x0102) as it reaches the grid under Mono.</summary>
    private static void Key(Control c, Keys key, int msg = 0x0100)
    {
        Message m = Message.Create(c.Handle, msg, (IntPtr)key, IntPtr.Zero);
        if (!c.PreProcessMessage(ref m))
            typeof(Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(c, new object[] { m });
        MainTests.Pump();
    }

    /// <summary>A project database filled from a WinCC flexible 2005 text export; returns its name.</summary>
    private string CreateProject(string what)
    {
        string name = fx.CreateDatabase(what, Telvinia.DbFactory.TelviniaDBType.Translation);
        PostgreSQLDataSource created = new PostgreSQLDataSource(fx.Master, name);
        created.PrepareDatabase();
        created.Open();
        string file = System.IO.Path.Combine(fx.Dir, what + ".csv");
        System.IO.File.WriteAllText(file, "\"//$_Export WinCC flexible 2005\"\r\n\"//Maximum text length: 40 characters\"\r\n\"$_Typ Text\"\r\n\"$_Languages\"\r\n" +
            "\"1031(1031) Deutsch\";\"1033(1033) English\"\r\n\"Hallo Welt\";\"Hello world\"\r\n\"Straße\";\"\"\r\n", System.Text.Encoding.GetEncoding(1252));
        PgFixture.Import(created, file);
        created.Close();
        return name;
    }

    /// <summary>Opens the project database in the main window; the dialog that asks for its languages is confirmed as offered.</summary>
    private void Open(frmMain f, SessionData session, string name)
    {
        session.TEMaster = fx.Master;
        using (MainTests.Answer("frmProperties", dlg => ((Button)dlg.Controls.Find("btnOK", true)[0]).PerformClick()))
            Assert.True((bool)MainTests.Call(f, "OpenDB", name, false));
    }

    [Fact]
    public void DatabaseTextEditedInTheGridReachesTheTable()
    {
        string name = CreateProject("grid");
        string db = "trans_" + name;
        object untranslated = fx.Sql(db, "select count(*) from tbl_translation where txt = ''");

        MainTests.WithMainWindow(true, (f, session) =>
        {
            Open(f, session, name);
            DataSourceBase ds = session.DataSource;
            DataGridView grid = (DataGridView)f.Controls.Find("dgvTranslation", true)[0];

            // an edited text reaches tbl_translation; the Expand Cell, shown after the row was chosen, is clicked
            // into and left for the grid's cell (its box must hold the row's text, not write another over it)
            MainTests.GoTo(grid, ds, "Hallo Welt");
            MainTests.Pump();
            MainTests.Call(f, "HandleClickViewExpandCell", new object(), EventArgs.Empty);
            MainTests.Pump();
            MainTests.ExpandCell(f).TargetBox.TextArea.Focus();
            MainTests.Pump();
            grid.Focus();
            MainTests.Pump();
            Key(grid, Keys.F2);
            Assert.Equal("Hello world", ((TETextBox)grid.EditingControl).GetData());
            Key(grid, Keys.End);
            Key(grid, (Keys)'!', 0x0102);
            Key(grid, Keys.Return);
            Assert.False(grid.IsCurrentCellInEditMode);
            Assert.Equal("Hello world!", fx.Sql(db, "select txt from tbl_translation where culture = 'en-US' and txt like 'Hello%'"));
            // a text not yet translated opens empty, and Escape leaves it so
            MainTests.GoTo(grid, ds, "Straße");
            MainTests.Pump();
            Key(grid, Keys.F2);
            Assert.Equal("", ((TETextBox)grid.EditingControl).GetData());
            Key(grid, Keys.Escape);
            Assert.Equal(untranslated, fx.Sql(db, "select count(*) from tbl_translation where txt = ''"));
            Assert.Equal(2L, fx.Sql(db, "select count(*) from tbl_translation where txt in ('Hallo Welt', 'Straße')"));
        });
    }

    [Fact]
    public void LetterTypedInTheEditStateCell()
    {
        string name = CreateProject("state");
        MainTests.WithMainWindow(true, (f, session) =>
        {
            Open(f, session, name);
            DataSourceBase ds = session.DataSource;
            DataGridView grid = (DataGridView)f.Controls.Find("dgvTranslation", true)[0];
            MainTests.GoTo(grid, ds, "Hallo Welt");
            MainTests.Pump();
            // from the target's editor into the edit state's cell, whose own editor takes the letters typed
            Key(grid, Keys.F2);
            Key(grid, Keys.End);
            Key(grid, Keys.Right);
            Assert.StartsWith("editstate|", grid.CurrentCell.OwningColumn.Name);
            Key(grid, (Keys)'a', 0x0102);
            Key(grid, (Keys)'b', 0x0102);
            Assert.Equal("ab", grid.EditingControl.Text);
            Key(grid, Keys.Escape);
        });
    }
}
