// Tests of the PostgreSQL back end against the real server that tests/pg-setup.sh starts (pg.te.test:5432,
// login admin/admin, master database temaster): TEMaster login, users, projects and tasks; a project database
// created, prepared, upgraded, opened, filled from a file data source, edited, revised and locked; a
// translation memory and a terminology database. Every run works in databases of its own and drops them.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Telvinia.DbFactory;
using Telvinia.Globalization;
using Telvinia.TE.Components;
using Telvinia.TE.DataSource;
using TEMaster;
using Xunit;

public class PgFixture : IDisposable
{
    public static readonly string Host = Environment.GetEnvironmentVariable("TE_PG_HOST") ?? "pg.te.test";
    public const int Port = 5432;
    public const string MasterDb = "temaster";
    public const string Admin = "admin";
    public const string AdminPassword = "admin";

    public static readonly Cul De = CulFac.FromIETF("de-DE", false);
    public static readonly Cul En = CulFac.FromIETF("en-US", false);

    public readonly string Run = "pgt" + Guid.NewGuid().ToString("N").Substring(0, 8);
    public readonly string Dir;
    public readonly TEMasterDB Master;
    public readonly List<string> Databases = new List<string>();
    public readonly List<string> Users = new List<string>();

    public PgFixture()
    {
        // Each run gets its own temporary folder, named after Run. Dispose deletes it.
        Dir = Path.Combine(Path.GetTempPath(), "te3-" + Run);
        Directory.CreateDirectory(Dir);
        // The script folders are linked before any test creates or prepares a database, because
        // both steps read their SQL from those folders.
        LinkScripts();
        Master = new TEMasterDB(Host, Port, MasterDb, Admin, AdminPassword);
    }

    /// <summary>
    /// The program finds its SQL scripts beside the exe (Helpers.TryToFindScripts looks in Application.StartupPath
    /// and the two folders above it). Under the xunit runner that is the runner's folder, so the script folders,
    /// copied beside the test assembly by the build (or taken from the source tree), are linked into it.
    /// </summary>
    private static void LinkScripts([CallerFilePath] string testfile = "")
    {
        // Only the four script folders in this list are linked. A folder the program can already
        // find is left alone.
        foreach (string name in new[] { "SQLCreateDB", "SQLUpdateScripts", "SQLCreateDBTerm", "SQLCreateDBTranslationMemory" })
        {
            if (Telvinia.TE.DataSource.Helpers.TryToFindScripts(name) != null)
                continue;
            // The copy beside the test assembly is tried first. If it is absent, the path is built
            // from this source file's compile-time path, which CallerFilePath supplies, up to the
            // sql folder of the source tree.
            string source = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name);
            if (!Directory.Exists(source))
                source = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(testfile), "..", "src", "Telvinia", "TE", "DataSource", "sql", name));
            string link = Path.Combine(System.Windows.Forms.Application.StartupPath, name);
            // `ln -sfn` replaces a link left by an earlier run instead of creating a link inside
            // it. WaitForExit makes sure the link exists before the next folder is handled or the
            // master login is made. This step needs a Unix `ln` on the path.
            System.Diagnostics.Process.Start("ln", "-sfn \"" + source + "\" \"" + link + "\"").WaitForExit();
        }
    }

    /// <summary>
    /// Every database and user name starts with Run, so the names from one run cannot collide with
    /// another run. For example, NewName("user") gives Run followed by "user".
    /// </summary>
    public string NewName(string what)
    {
        return Run + what;
    }

    /// <summary>Creates a database as the main window does, through the master login.</summary>
    public string CreateDatabase(string what, TelviniaDBType type)
    {
        string name = NewName(what);
        Master.CreateDatabase(name, type, false);
        // The name is recorded with the type prefix the server uses: "trans_" for Translation,
        // "term_" for Terminology and "tm_" for any other type. Dispose can then drop the
        // databases by their server-side names.
        Databases.Add((type == TelviniaDBType.Translation ? "trans_" : type == TelviniaDBType.Terminology ? "term_" : "tm_") + name);
        return name;
    }

    /// <summary>A WinCC text library export with two texts that differ only in a number.</summary>
    public string WriteSourceFile(string name)
    {
        string path = Path.Combine(Dir, name + ".csv");
        // The layout is a title block, then a header row whose column names match the two
        // cultures, then four texts. Rows 3 and 4 differ only in their digit. Code page 1252
        // stores ß and ä as single bytes.
        File.WriteAllText(path, "TEXT LIBRARY;;\r\nVersion;1;\r\n;;\r\nText-ID;German (Germany);English (United States)\r\n" +
            "1;Hallo Welt;Hello world\r\n2;Straße;Street\r\n3;Motor 1 läuft;Motor 1 running\r\n4;Motor 2 läuft;Motor 2 running\r\n",
            Encoding.GetEncoding(1252));
        return path;
    }

    /// <summary>Creates, prepares, opens a project database and imports the sample file, as the main window does.</summary>
    public PostgreSQLDataSource CreateProject(string what)
    {
        // The steps run in a fixed order: create the database through the master login, prepare
        // its schema, open it, then import. Import needs an open data source.
        string name = CreateDatabase(what, TelviniaDBType.Translation);
        PostgreSQLDataSource ds = new PostgreSQLDataSource(Master, name);
        ds.PrepareDatabase();
        ds.Open();
        Import(ds, WriteSourceFile(name));
        return ds;
    }

    public static void Import(PostgreSQLDataSource ds, string file)
    {
        // CreateFileDatasource returns the base type. The cast to FileDataSource throws if the
        // file is read as another kind of source.
        FileDataSource source = (FileDataSource)DataSourceBase.CreateFileDatasource(file, true);
        try
        {
            // German is the reference culture and English the target, and later tests look rows up
            // by that German text. The finally block closes the file source even when the import
            // throws.
            ds.ImportData(source, De, En, false, false, true, false);
        }
        finally
        {
            source.Close();
        }
    }

    public static DataRow Row(DataSourceBase ds, string source)
    {
        // Rows are found by their reference-culture text. Single throws when no row or more than
        // one row has that text, so a text folded into a compressed row, such as "Motor 2 läuft"
        // before it is uncompressed, cannot be looked up.
        return ds.GetTranslations().Rows.Cast<DataRow>().Single(r => r[De.ColNameText].ToString() == source);
    }

    /// <summary>Runs SQL in one of this run's databases (for checks the program has no call for).</summary>
    public object Sql(string db, string sql)
    {
        // A separate connection is opened as the admin login and disposed after one query.
        // ExecuteScalar returns only the first column of the first row.
        TelviniaDbFactory f = TelviniaDbFactory.GetTelviniaDbFactory(Host, Port, db, Admin, AdminPassword);
        using (DbConnection c = f.OpenConnection())
        {
            return f.CreateCommand(c, sql).ExecuteScalar();
        }
    }

    public void Dispose()
    {
        // Users are deleted first, then the databases are dropped. The drops run from the master
        // database, because PostgreSQL cannot drop the database a connection is using. WITH
        // (FORCE) ends any sessions still connected to it.
        foreach (string user in Users)
            Master.DeleteUser(user);
        foreach (string db in Databases)
            Sql(MasterDb, "drop database if exists \"" + db + "\" with (force)");
        // A leftover file lock must not fail the cleanup, so an IOException is ignored and the
        // folder may remain.
        try { Directory.Delete(Dir, true); } catch (IOException) { }
    }
}

/// <summary>
/// xunit creates one PgFixture for all tests of this class and disposes it after the last one. The
/// tests therefore add to the same Users and Databases lists, and they tell their objects apart
/// only by NewName.
/// </summary>
public class PgTests : IClassFixture<PgFixture>
{
    private readonly PgFixture fx;

    public PgTests(PgFixture fixture)
    {
        fx = fixture;
    }

    [Fact]
    public void MasterLoginCreatesUserProjectAndTask()
    {
        string user = fx.NewName("user");
        User created = fx.Master.CreateUser(user, "secret", "Test User", "", false, true, true, false, false, false,
            true, true, true, true, true, true, true, true, true, true, true, true);
        Assert.NotNull(created);
        // The user is recorded only after creation succeeds, so Dispose deletes only users that
        // exist.
        fx.Users.Add(user);

        // the new user logs in with the password it was given
        TEMasterDB login = new TEMasterDB(PgFixture.Host, PgFixture.Port, PgFixture.MasterDb, user, "secret");
        // The second login succeeding with "secret" shows the password was stored for that user.
        Assert.Equal("Test User", login.GetUser(user).FullName);

        List<Language> languages = fx.Master.GetLanguages();
        Guid de = languages.Single(l => l.LanguageISO == "de-DE").Id;
        Guid en = languages.Single(l => l.LanguageISO == "en-US").Id;
        string projectname = fx.NewName("project");
        string dbname = fx.CreateDatabase("taskdb", TelviniaDBType.Translation);
        // The project database is referred to by its server-side name, with the "trans_" prefix.
        List<Database> databases = new List<Database> { new Database(Guid.Empty, "trans_" + dbname, PgFixture.Host, PgFixture.Port, Guid.Empty, 1, "first", Guid.Empty, Guid.Empty) };
        Assert.True(fx.Master.AddProject(projectname, de, "2026-01-05", 10, new List<Role>(), databases, null, en, false, PgFixture.Admin, PgFixture.AdminPassword));
        Project project = fx.Master.GetProjects().Single(p => p.Name == projectname);
        Database db = fx.Master.GetProjectDatabases(project.Id).Single();
        Assert.Equal("trans_" + dbname, db.DatabasenameInternal);
        // The definition is chosen by comparing its TaskStep number with the TaskType value.
        // Single throws unless exactly one definition has that step.
        TaskDefinition translation = fx.Master.GetTaskDefinitions().Single(t => t.TaskStep == (int)TaskType.Translation);
        Task task = new Task { ProjectId = project.Id, DatabaseId = db.Id, TaskDefinitionId = translation.Id, TargetLanguageId = en,
            TaskState = TaskState.NotFinished, StartDate = new DateTime(2026, 1, 5), Duration = 5 };
        Assert.True(fx.Master.AddTask(task, new List<Role>()));

        Task stored = fx.Master.GetProjectTasks(project.Id).Single();
        Assert.Equal(TaskType.Translation, stored.TaskType);
        Assert.Equal(db.Id, stored.DatabaseId);
        // TranslationDatabaseExists is given the name without the prefix.
        Assert.True(fx.Master.TranslationDatabaseExists(dbname));

        // a revision of the same language follows it, a correction of another language lies between their steps
        Guid other = languages.First(l => l.Id != de && l.Id != en).Id;
        // Each tuple pairs a task type with its target language. Revision goes to English like the
        // translation, and Correction goes to a third language.
        foreach (var step in new[] { Tuple.Create(TaskType.Revision, en), Tuple.Create(TaskType.Correction, other) })
            Assert.True(fx.Master.AddTask(new Task { ProjectId = project.Id, DatabaseId = db.Id, TaskDefinitionId = fx.Master.GetTaskDefinitions().Single(t => t.TaskStep == (int)step.Item1).Id,
                TargetLanguageId = step.Item2, TaskState = TaskState.NotFinished, StartDate = new DateTime(2026, 1, 5), Duration = 5 }, new List<Role>()));
        Task revision = fx.Master.GetProjectTasks(project.Id).Single(t => t.TaskType == TaskType.Revision);
        Assert.Equal(stored.Id, fx.Master.GetPreviousTask(revision.Id).Id);  // where rejected texts are handed back
        // The translation's next task is the revision, not the correction, because the correction
        // targets another language.
        Assert.Equal(revision.Id, fx.Master.GetNextTask(stored.Id).Id);
        // Deleting the project does not drop the database; Dispose still drops it through the
        // Databases list.
        Assert.True(fx.Master.DeleteProject(project));
    }

    [Fact]
    public void ProjectDatabaseImportEditSaveAndReopen()
    {
        PostgreSQLDataSource ds = fx.CreateProject("edit");
        string name = ds.DatabaseName;
        try
        {
            // A database prepared from scratch is already at the newest schema version.
            Assert.Equal(ds.LatestVersion, ds.GetDatabaseVersion());
            // the two motor texts differ only in their number: compressed to one row
            Assert.Equal(3, ds.GetTranslations().Rows.Count);
            // The "compressed" column counts the source texts folded into a row. Here 2 means both
            // motor texts.
            Assert.Equal(2, (int)PgFixture.Row(ds, "Motor 1 läuft")["compressed"]);
            // The sample file is written again to the same path with the same content, so
            // FileExists reports Identical. ImportedFiles still holds one entry because nothing
            // new was imported.
            FileDataSource same = (FileDataSource)DataSourceBase.CreateFileDatasource(fx.WriteSourceFile(name), true);
            Assert.Equal(SourceExistState.Identical, ds.FileExists(same));
            same.Close();
            Assert.Single(ds.ImportedFiles);

            // each cell edit is written to the database at once
            PgFixture.Row(ds, "Hallo Welt")[PgFixture.En.ColNameText] = "Hello World!";
            PgFixture.Row(ds, "Straße")[PgFixture.En.ColNameText] = "Road";
        }
        finally
        {
            // The session is closed before reopening, so the values read below come from the
            // server, not from the first session's table.
            ds.Close();
        }

        PostgreSQLDataSource again = new PostgreSQLDataSource(fx.Master, name);
        Assert.True(again.Open());
        try
        {
            Assert.Equal("Hello World!", PgFixture.Row(again, "Hallo Welt")[PgFixture.En.ColNameText]);
            Assert.Equal("Road", PgFixture.Row(again, "Straße")[PgFixture.En.ColNameText]);
            // The reference culture is read back from the database as the German used at import.
            Assert.Equal(PgFixture.De, again.ReferenceCulture);
        }
        finally
        {
            again.Close();
        }
    }

    [Fact]
    public void RevisionIsCreatedListedAndShowsTheOldText()
    {
        PostgreSQLDataSource ds = fx.CreateProject("rev");
        try
        {
            Assert.True(ds.RevisionChangeAllowed());
            // Creating a revision right after the import leaves no changes pending against it.
            ds.CreateNewRevision("first delivery", false);
            Assert.False(ds.ChangedFromCurrentRevision);
        }
        finally
        {
            ds.Close();
        }

        // the next session reads the revision tree and that nothing changed since the revision
        PostgreSQLDataSource again = new PostgreSQLDataSource(fx.Master, ds.DatabaseName);
        again.Open();
        try
        {
            Revision rev = again.Revisions.CurrentRevision;
            // The first revision of a database has number 1.
            Assert.Equal(1, rev.RevisionNumber);
            Assert.Equal("first delivery", rev.RevisionText);
            Assert.False(again.ChangedFromCurrentRevision);

            DataRow row = PgFixture.Row(again, "Straße");
            row[PgFixture.En.ColNameText] = "Road";
            // One cell edit is enough to mark the data as changed since the current revision.
            Assert.True(again.ChangedFromCurrentRevision);
            // The history for the edited cell holds the text from before the edit, the imported
            // "Street". Revision 1 returns the same text.
            List<TranslationRevision> history = again.GetRevisionHistory((int)row["id"], PgFixture.De, "Straße", PgFixture.En, "Road");
            Assert.Equal("Street", history.Single().TargetText);
            Assert.Equal("Street", again.GetRevisionText((int)row["id"], PgFixture.De, PgFixture.En, 1).TargetText);
        }
        finally
        {
            again.Close();
        }
    }

    [Fact]
    public void CompressedTextIsUncompressed()
    {
        PostgreSQLDataSource ds = fx.CreateProject("compress");
        try
        {
            // This is the id of the row that holds both motor texts. GetCompressedItems lists both
            // texts under it.
            int motor = (int)PgFixture.Row(ds, "Motor 1 läuft")["id"];
            Assert.Equal(2, ds.GetCompressedItems(motor).Rows.Count);
            // GetTextCount counts rows, not source texts: 3 before uncompressing and 4 after.
            Assert.Equal(3, ds.GetTextCount());

            // Uncompressing returns the one text split off into its own row. "Motor 2 läuft" then
            // stands alone with a compressed count of 1.
            Assert.Single(ds.UncompressItems(motor));
            Assert.Equal(4, ds.GetTranslations().Rows.Count);
            Assert.Equal(1, (int)PgFixture.Row(ds, "Motor 2 läuft")["compressed"]);
            Assert.Equal(4, ds.GetTextCount());
        }
        finally
        {
            ds.Close();
        }
    }

    [Fact]
    public void TranslationTableImportMarksChangedTexts()
    {
        PostgreSQLDataSource ds = fx.CreateProject("importtable");
        try
        {
            // The returned table is discarded here; the call is made only for its effect.
            ds.GetTranslations();
            // The column names follow the data source's culture text columns, plus a contenttype
            // column. "Unbekannt" matches no source text in the project.
            DataTable table = new DataTable();
            table.Columns.Add(PgFixture.De.ColNameText);
            table.Columns.Add(PgFixture.En.ColNameText);
            table.Columns.Add("contenttype");
            table.Rows.Add("Straße", "Road", "");
            table.Rows.Add("Unbekannt", "Unknown", "");
            table.AcceptChanges();
            int warnings;
            ds.ImportTranslations(table, PgFixture.De, PgFixture.En, true, false, out warnings);

            // Only the row whose translation the table changed gets TRANSLATION_CHANGED in
            // "customflags|en-US", stored as a long. The untouched "Hallo Welt" row keeps 0.
            DataRow row = PgFixture.Row(ds, "Straße");
            Assert.Equal("Road", row[PgFixture.En.ColNameText]);
            Assert.Equal((long)RowFlags.TRANSLATION_CHANGED, row["customflags|en-US"]);
            Assert.Equal(0L, PgFixture.Row(ds, "Hallo Welt")["customflags|en-US"]);
        }
        finally
        {
            ds.Close();
        }
        // Reopening shows that both the new text and the flag were saved, not only set in the
        // session's table.
        PostgreSQLDataSource again = new PostgreSQLDataSource(fx.Master, ds.DatabaseName);
        again.Open();
        try
        {
            Assert.Equal("Road", PgFixture.Row(again, "Straße")[PgFixture.En.ColNameText]);
            Assert.Equal((long)RowFlags.TRANSLATION_CHANGED, PgFixture.Row(again, "Straße")["customflags|en-US"]);
        }
        finally
        {
            again.Close();
        }
    }

    [Fact]
    public void ContextInformationIsStoredAndLinkedToText()
    {
        PostgreSQLDataSource ds = fx.CreateProject("context");
        try
        {
            int id = (int)PgFixture.Row(ds, "Hallo Welt")["id"];
            IContextInformation ci = ds.GetContextInformation();
            // Content is stored first so that it has an id. SetContentReference then links that id
            // to the text row.
            ContentStream content = ci.CreateContent();
            content.DataType = "txt";
            content.Title = "Screen 1";
            content.Description = "start screen";
            content.Stream = new MemoryStream(Encoding.UTF8.GetBytes("screen 1"));
            ci.StoreContent(content);
            ci.SetContentReference(id, content.Id);

            // A new data source, never opened, reads the link back, which shows the content and
            // reference are stored in the database.
            ContentStream linked = new PostgreSQLDataSource(fx.Master, ds.DatabaseName).GetContextInformation().GetReferencedContent(id).Single();
            Assert.Equal("txt", linked.DataType);
            Assert.Equal(new[] { "Screen 1", "start screen" }, new[] { linked.Title, linked.Description });
            // The stream is cast to MemoryStream. The cast throws if the content comes back as
            // another stream type.
            Assert.Equal("screen 1", Encoding.UTF8.GetString(((MemoryStream)linked.Stream).ToArray()));
        }
        finally
        {
            ds.Close();
        }
    }

    [Fact]
    public void CellLockedByOneSessionIsRefusedToAnother()
    {
        // Two sessions work on the same project database: first creates it, second opens it
        // separately.
        PostgreSQLDataSource first = fx.CreateProject("lock");
        PostgreSQLDataSource second = new PostgreSQLDataSource(fx.Master, first.DatabaseName);
        second.Open();
        try
        {
            int id = (int)PgFixture.Row(first, "Hallo Welt")["id"];
            // A lock names the table, row id, column and culture. While first holds it, second is
            // refused the same cell.
            Assert.True(first.LockCell("tbl_translation", id, "txt", "en-US"));
            Assert.False(second.LockCell("tbl_translation", id, "txt", "en-US"));
            // Both open sessions are counted as connected clients.
            Assert.Equal(2, second.GetConnectedClients().Rows.Count);
            // Editing the locked cell from the other session throws at the moment of assignment.
            Assert.Throws<LockedCellException>(() => PgFixture.Row(second, "Hallo Welt")[PgFixture.En.ColNameText] = "Hi");

            first.UnlockCell("tbl_translation", id, "txt", "en-US");
            // After the unlock, the same cell can be locked by the other session. The lock is
            // still held when the Straße edit below is made.
            Assert.True(second.LockCell("tbl_translation", id, "txt", "en-US"));

            // an edit in one session reaches the other through the change log
            int street = (int)PgFixture.Row(second, "Straße")["id"];
            object received = null;
            System.Threading.ManualResetEvent seen = new System.Threading.ManualResetEvent(false);
            // The handler reacts only to the Straße row's English text column, named "txt|en-US".
            // The value is set when the event fires.
            second.UpdateData += (tid, column, value) => { if (tid == street && column == "txt|en-US") { received = value; seen.Set(); } };
            PgFixture.Row(first, "Straße")[PgFixture.En.ColNameText] = "Road";
            // WaitOne returns false after ten seconds, so a change that never arrives fails the
            // test instead of hanging it.
            Assert.True(seen.WaitOne(10000));
            Assert.Equal("Road", received);
        }
        finally
        {
            second.Close();
            first.Close();
        }
    }

    [Fact]
    public void OlderProjectDatabaseIsUpgraded()
    {
        string name = fx.CreateDatabase("upgrade", TelviniaDBType.Translation);
        PostgreSQLDataSource ds = new PostgreSQLDataSource(fx.Master, name);
        ds.PrepareDatabase();
        // back to version 11: before the custom flags (V11toV12.sql) and the export target (version 14)
        fx.Sql("trans_" + name, "alter table tbl_translation drop customflags; alter table tbl_translation_rev drop customflags; " +
            "delete from tbl_column_definitions where columnname='customflags'; alter table tbl_info drop dailyexportto; update tbl_info set version=11");
        Assert.Equal(11, ds.GetDatabaseVersion());

        // The upgrade is run on a database that is not open, and the version is checked again
        // before opening.
        ds.UpgradeDatabase();
        Assert.Equal(ds.LatestVersion, ds.GetDatabaseVersion());
        ds.Open();
        try
        {
            PgFixture.Import(ds, fx.WriteSourceFile(name));
            // After the upgrade, the custom flags column exists again and imported rows read 0 in
            // it.
            Assert.Equal(0L, PgFixture.Row(ds, "Straße")["customflags|en-US"]);
            // The display name is read straight from the column definitions, which the program has
            // no call for.
            Assert.Equal("Edit State", fx.Sql("trans_" + name, "select displayname from tbl_column_definitions where columnname='editstate'"));
        }
        finally
        {
            ds.Close();
        }
    }

    [Fact]
    public void TranslationMemoryLearnsEditsAndFindsSimilarTranslations()
    {
        string tmname = fx.CreateDatabase("tm", TelviniaDBType.TranslationMemory);
        PostgresDBTranslationMemory tm = new PostgresDBTranslationMemory(fx.Master, tmname);
        // The memory is prepared with German as its reference culture before being opened.
        tm.PrepareTranslationMemory(PgFixture.De);
        tm.Open();
        // as the TM window does: load the language pair first
        tm.GetTranslationMemory(PgFixture.De, PgFixture.En);

        PostgreSQLDataSource ds = fx.CreateProject("tmproject");
        try
        {
            // With the memory connected, the cell edit below also reaches the memory.
            ds.AddTranslationMemoryConnection(tm);
            PgFixture.Row(ds, "Hallo Welt")[PgFixture.En.ColNameText] = "Hello World!";
            Assert.Equal(tm.Name, ds.GetConnectedTranslationMemory().Name);
        }
        finally
        {
            ds.Close();
        }
        // After the project closes, the memory holds temporary entries filed under the project's
        // Filename. ConvertTemporaryEntries turns them into permanent ones, after which none
        // remain.
        Assert.True(tm.HasTemporaryEntries(ds.Filename));
        tm.ConvertTemporaryEntries(ds.Filename);
        Assert.False(tm.HasTemporaryEntries(ds.Filename));

        PostgresDBTranslationMemory reopened = new PostgresDBTranslationMemory(fx.Master, tmname);
        reopened.Open();
        // "Hallo Welten" is not stored, so the best match is the learned pair with a similarity
        // above 0.2 but below 1. Asking for English to German returns nothing, because the pair
        // was learned only as German to English.
        List<SimilarTranslation> similar = reopened.GetSimilarTranslations(null, "Hallo Welten", TEContentType.ParseContentType(TEContentTypes.PLAIN), PgFixture.De, PgFixture.En, "other project");
        SimilarTranslation best = similar.First();
        Assert.Equal("Hallo Welt", best.SourceText);
        Assert.Equal("Hello World!", best.TargetText);
        Assert.True(best.SimilarityValue > 0.2 && best.SimilarityValue < 1);
        Assert.Empty(reopened.GetSimilarTranslations(null, "Hallo Welten", TEContentType.ParseContentType(TEContentTypes.PLAIN), PgFixture.En, PgFixture.De, "other project"));
    }

    [Fact]
    public void TerminologyFindsMatchingTerms()
    {
        string termname = fx.CreateDatabase("term", TelviniaDBType.Terminology);
        PostgresDBTerminology term = new PostgresDBTerminology(fx.Master, termname);
        term.PrepareTerminology(PgFixture.De);
        Assert.True(term.Open());
        term.GetTerminology(PgFixture.De, PgFixture.En);
        // Both terms share one TermRelation, which makes "Welt" and "world" translations of each
        // other.
        TermRelation entry = new TermRelation { TermRelationID = Guid.NewGuid(), TermsRelated = new List<MainTerm>() };
        term.AddTerm(TermType.Term, "Welt", PgFixture.De, "", PartOfSpeech.Noun, entry);
        term.AddTerm(TermType.Term, "world", PgFixture.En, "", PartOfSpeech.Noun, entry);

        PostgresDBTerminology reopened = new PostgresDBTerminology(fx.Master, termname);
        reopened.Open();
        TerminologyData data = reopened.GetTerminology(PgFixture.De, PgFixture.En);
        // A second instance reads back the two terms written through the first instance.
        Assert.Equal(2, data.Terms.Count);
        // The source text contains "Welt", so GetTranslation finds exactly that term.
        Dictionary<ITerm, TermRelation> found = reopened.GetTranslation("Hallo Welt", PgFixture.De, "Hello world", PgFixture.En);
        Assert.Equal("Welt", found.Keys.Single().Text);

        // the project finds its texts that contain the term (contains_term)
        PostgreSQLDataSource ds = fx.CreateProject("termproject");
        try
        {
            ds.AddTerminologyConnection(reopened);
            Assert.Single(ds.GetConnectedTerminologies());
            // Only "Hallo Welt" contains the term, so the count is 1. Column 3 of the match holds
            // the source text.
            Assert.Equal(1, ds.GetTermCount("Welt"));
            // Lower-case "welt" still finds the text, but the fragment "Wel" finds none.
            Assert.Equal("Hallo Welt", ds.GetTranslationsMatchingTerm(null, "welt", PgFixture.De, PgFixture.En).Single()[3]);
            Assert.Empty(ds.GetTranslationsMatchingTerm(null, "Wel", PgFixture.De, PgFixture.En));
        }
        finally
        {
            ds.Close();
        }
    }

    [Fact]
    public void MissingDatabaseAndWrongPasswordAreRefused()
    {
        // This name was never created, so Open throws and TranslationDatabaseExists returns false.
        PostgreSQLDataSource missing = new PostgreSQLDataSource(fx.Master, fx.NewName("missing"));
        Assert.Throws<DataSourceException>(() => missing.Open());
        Assert.False(fx.Master.TranslationDatabaseExists(fx.NewName("missing")));
        // A wrong password already fails in the constructor. ThrowsAny accepts any exception
        // derived from DbException.
        Assert.ThrowsAny<DbException>(() => new TEMasterDB(PgFixture.Host, PgFixture.Port, PgFixture.MasterDb, PgFixture.Admin, "wrong"));
    }
}
