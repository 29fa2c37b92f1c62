/*
 * Stores terminology in a PostgreSQL database and keeps an in-memory copy of the terms loaded for
 * one source and target language pair in m_cache. UpgradeDatabase brings the schema up to
 * CURRENT_DB_VERSION one step at a time. PrepareTerminology builds a new database from SQL
 * scripts, and GetTerminology loads terms, subterms and term relations into the cache. Adds,
 * updates, deletes, XML import and bulk creation from a table write to tbl_term, tbl_subterm and
 * tbl_termrelation and then change m_cache in place, so m_cache must have been filled by Open or
 * GetTerminology first. A term relation groups main terms of different cultures under one id, and
 * each main term owns a sorted list of subterms such as abbreviations and descriptions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlTypes;
using System.Collections;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Diagnostics;
using System.Windows.Forms;

using TEMaster;
using Telvinia.DbFactory;
using Telvinia.Globalization;
using Telvinia.TE.Components;

namespace Telvinia.TE.DataSource
{
  /// <summary>
  /// Implements ITerminology on a database named term_ plus the given name; m_cache holds the
  /// currently loaded TerminologyData, and most public methods both read and change it.
  /// </summary>
  public class PostgresDBTerminology : ITerminology
  {
    /// <summary>
    /// Schema version this code brings a database to. UpgradeDatabase stamps it into tbl_info after
    /// running the steps, and PrepareTerminology writes it straight into new databases, so raising
    /// it needs a new UpgradeToVersionN step and a matching switch case.
    /// </summary>
    public const int CURRENT_DB_VERSION = 7;

    /// <summary>
    /// Logical database name without the term_ prefix; used by Name, Description and DatabaseName.
    /// </summary>
    private string m_dbname;
    /// <summary>
    /// Supplies server, port and credentials for the connection, and the user name written into the
    /// create and change columns.
    /// </summary>
    private TEMasterDB m_temaster = null;
    /// <summary>
    /// Connection and command factory bound to the term_ database; every query in this class goes
    /// through it.
    /// </summary>
    private TelviniaDbFactory m_dbfactory = null;


    /// <summary>
    /// Upgrades the database
    /// </summary>
    public void UpgradeDatabase()
    {
        // Starts at -1 and is then replaced, either by 1 after tbl_info has been created or by the
        // version stored in tbl_info.
        int dbversion = -1;
        using (DbConnection conn = m_dbfactory.OpenConnection())
        {
            // One transaction covers the version check and every step. Because PostgreSQL DDL is
            // transactional, a failing step also undoes the table changes made by earlier steps
            // and leaves the stored version untouched.
            DbTransaction t = conn.BeginTransaction();
            try
            {
                // Looks up tbl_info in schema public through pg_tables; count(*) comes back as a
                // 64-bit integer, hence the cast to long.
                DbCommand cmd = m_dbfactory.CreateCommand(t, "select count(*) from pg_tables where schemaname='public' and tablename='tbl_info';");
                long result = (long)cmd.ExecuteScalar();
                // No tbl_info yet: create it and treat the database as version 1, so the switch
                // goes on with the version 2 step.
                if (result == 0)
                {
                    UpgradeToVersion1(t);
                    dbversion = 1;
                }
                else
                {
                    cmd = m_dbfactory.CreateCommand(t, "select version from tbl_info");
                    // Convert.ToInt32 accepts whatever numeric type the driver returns for the
                    // version column.
                    dbversion = Convert.ToInt32(cmd.ExecuteScalar());
                }

                // Each case runs the step for the next version and then jumps on with goto case. A
                // database at version 4 therefore runs steps 5, 6 and 7 in that order before it
                // breaks at case 7.
                switch (dbversion)
                {
                    case -1:
                        UpgradeToVersion1(t);
                        goto case 1;
                    case 1:
                        // Only needed to update database structure or data requires upgrading
                        UpgradeToVersion2(t);
                        goto case 2;
                    case 2:
                        UpgradeToVersion3(t);
                        goto case 3;
                    case 3:
                        UpgradeToVersion4(t);
                        goto case 4;
                    case 4:
                        UpgradeToVersion5(t);
                        goto case 5;
                    case 5:
                        UpgradeToVersion6(t);
                        goto case 6;
                    case 6:
                        UpgradeToVersion7(t);
                        goto case 7;
                    // Already current: no step runs, but the version is still stamped below.
                    case 7:
                        break;
                    // Any stored value not handled above, such as 0 or 8, aborts the upgrade, and
                    // the catch rolls everything back.
                    default:
                        throw new DataSourceException("Database upgrade failed. Unknown database version or version newer.");
                }

                // Always update the programm database version
                cmd = m_dbfactory.CreateCommand(t, string.Format("update tbl_info set version={0}", CURRENT_DB_VERSION));
                // The update has no where clause, so every tbl_info row gets the new version.
                cmd.ExecuteNonQuery();

                // The commit comes after the version stamp, so the recorded version and the schema
                // change are committed together.
                t.Commit();
            }
            catch (Exception exc)
            {
                // Rolls back first, then wraps the error; the original exception becomes the inner
                // exception of DataSourceException.
                t.Rollback();
                throw new DataSourceException("Database upgrade failed.", exc);
            }
        }
    }
    /// <summary>
    /// Creates tbl_info and inserts its first row with version 0 and Administrator as creator and
    /// changer. The caller, not this row, decides which version the following steps start from.
    /// </summary>
    private void UpgradeToVersion1(DbTransaction action)
    {
        // Create tbl_info table
        DbCommand cmd = m_dbfactory.CreateCommand(action, "create table tbl_info(infoid serial not NULL,version integer,languages text,createdate timestamp with time zone,createusr character varying(255),changedate timestamp with time zone,changeusr character varying(255),CONSTRAINT pk_tbl_info PRIMARY KEY (infoid))");
        cmd.ExecuteNonQuery();
        // Insert first version value
        cmd = m_dbfactory.CreateCommand(action, "insert into tbl_info (version,changedate,changeusr,createdate,createusr) values (:version,:changedate,:changeusr,:createdate,:createusr)");
        // This stored 0 is overwritten by the final update in UpgradeDatabase, within the same
        // transaction.
        cmd.Parameters.Add(m_dbfactory.CreateParameter("version", DbType.Int32, 0));
        cmd.Parameters.Add(m_dbfactory.CreateParameter("changedate", DbType.DateTime, DateTime.Now));
        cmd.Parameters.Add(m_dbfactory.CreateParameter("changeusr", DbType.String, "Administrator"));
        cmd.Parameters.Add(m_dbfactory.CreateParameter("createdate", DbType.DateTime, DateTime.Now));
        cmd.Parameters.Add(m_dbfactory.CreateParameter("createusr", DbType.String, "Administrator"));
        cmd.ExecuteNonQuery();
    }
    /// <summary>
    /// Adds tbl_info.sourcelanguage and fills it from the old languages column, or with de-DE when
    /// that column is NULL.
    /// </summary>
    private void UpgradeToVersion2(DbTransaction action)
    {
        // tbl_info need new row to save source language
        DbCommand cmd = m_dbfactory.CreateCommand(action, "select languages from tbl_info");
        // The languages value of the tbl_info row, or DBNull when the column is empty.
        object oldlang = cmd.ExecuteScalar();
        // Fallback culture used when languages is NULL.
        Cul srclang = CulFac.FromIETF("de-DE");
        // A non-null languages value must be an IETF tag that CulFac.FromIETF can read.
        if (!(oldlang is System.DBNull))
            srclang = CulFac.FromIETF((string)oldlang);

        // The column is added as nullable, filled, and only then made NOT NULL. Adding it as NOT
        // NULL directly would fail on a table that already has rows and no default.
        cmd = m_dbfactory.CreateCommand(action, "alter table tbl_info add sourcelanguage character varying(10);");
        cmd.ExecuteNonQuery();
        cmd = m_dbfactory.CreateCommand(action, "update tbl_info set sourcelanguage=:lang");
        // Stores the culture's Name, which is de-DE in the fallback case.
        cmd.Parameters.Add(m_dbfactory.CreateParameter("lang", DbType.String, srclang.Name));
        cmd.ExecuteNonQuery();
        cmd = m_dbfactory.CreateCommand(action, "alter table tbl_info alter column sourcelanguage set not null;");
        cmd.ExecuteNonQuery();
    }
    /// <summary>
    /// Adds creation and change columns to tbl_term and tbl_term_comment, which UpgradeToVersion4
    /// reads. createdate defaults to current_timestamp, while changedate and the user columns start
    /// out NULL.
    /// </summary>
    private void UpgradeToVersion3(DbTransaction action)
    {
        // tbl_term needs a create date to enable export for a specific date
        DbCommand cmd = m_dbfactory.CreateCommand(action,
            "alter table tbl_term add createdate timestamp with time zone default current_timestamp;" +
            "alter table tbl_term add changedate timestamp with time zone;" +
            "alter table tbl_term add createusr text;" +
            "alter table tbl_term add changeusr text;" +
            "alter table tbl_term_comment add createdate timestamp with time zone default current_timestamp;" +
            "alter table tbl_term_comment add changedate timestamp with time zone;" +
            "alter table tbl_term_comment add createusr text;" +
            "alter table tbl_term_comment add changeusr text;");
        // All eight alter statements are sent as one command text inside the upgrade transaction.
        cmd.ExecuteNonQuery();
    }

    /// <summary>
    /// In-memory shape of a term while UpgradeToVersion4 carries rows from the old tables to the
    /// new ones.
    /// </summary>
    private class ITerm_V4
    {
        /// <summary>
        /// Holds the old termentryid for main terms; subterms leave it at 0 in the shown code.
        /// </summary>
        public int ID;
        public TermType Type;
        public string Text;
        public int MatchPercent;
        public bool HasTargetMatch;
        public DateTime CreateDate;
        public string CreateUser;
        public DateTime ChangeDate;
        public string ChangeUser;
        /// <summary>
        /// Creates a shallow copy of the instance.
        /// </summary>
        public virtual ITerm_V4 Clone()
        {
            // Reference fields, such as the strings, are shared with the original.
            return (ITerm_V4)this.MemberwiseClone();
        }
    }
    /// <summary>
    /// Abbreviation and description entries attached to a MainTerm_V4.
    /// </summary>
    private class SubTerm_V4 : ITerm_V4
    { }
    /// <summary>
    /// Orders subterms in a SortedList by text first; for equal text it orders by creation date,
    /// unless both sides are the same object. Two distinct subterms with equal text and equal
    /// creation date compare as 0, so SortedList treats them as the same key: Add throws and
    /// ContainsKey reports a match.
    /// </summary>
    private class TermComparer_V4 : IComparer<ITerm_V4>
    {
        /// <summary>
        /// Compare function for sorting. Compares primary by text, terms with the same
        /// text are compared by their create date.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public int Compare(ITerm_V4 x, ITerm_V4 y)
        {
            // Same text then compare for reference 
            if (x.Text.Equals(y.Text))
            {
                // Same reference
                if (ReferenceEquals(x, y))
                    return 0;
                else
                    // Different references compare date
                    return x.CreateDate.CompareTo(y.CreateDate);
            }

            // Have to compare caseinsensitive and casesensitive, because string compare using culture info
            // uses caseinsensitive compare, and ordinal compare uses casesensitive
            int i = string.Compare(x.Text, y.Text);
            // Reached only when the texts differ but the culture-sensitive compare still reports
            // them equal; the result of a case-insensitive compare is returned instead.
            if (i == 0)
                return string.Compare(x.Text, y.Text, true);

            return i;
        }
    }
    /// <summary>
    /// Main term with culture, category, part of speech and its subterms, held as keys of a
    /// SortedList ordered by TermComparer_V4; every Add in this class stores null as the value.
    /// </summary>
    private class MainTerm_V4 : ITerm_V4
    {
        public Cul Culture;
        public string Category;
        public PartOfSpeech PartOfSpeech;
        public SortedList<ITerm_V4, object> SubTerms;

        public override ITerm_V4 Clone()
        {
            // base.Clone copies every field, including the reference to the original SubTerms
            // list.
            MainTerm_V4 clone = (MainTerm_V4)base.Clone();
            clone.Culture = Culture;
            clone.Category = Category;
            clone.PartOfSpeech = this.PartOfSpeech;
            // Replaces that shared reference with a new list holding the same subterm objects, so
            // adding to or removing from the clone's list leaves the original list unchanged.
            clone.SubTerms = new SortedList<ITerm_V4, object>(SubTerms, new TermComparer_V4());
            return clone;
        }

        public bool ContainsSubTerm(string text)
        {
            // Linear scan with exact text comparison. The foreach casts each key to SubTerm_V4, so
            // every key must be of that type.
            foreach (SubTerm_V4 subterm in SubTerms.Keys)
                if (subterm.Text == text)
                    return true;

            return false;
        }
    }
    /// <summary>
    /// Groups related main terms of different cultures under one relation id.
    /// </summary>
    private class TermRelation_V4
    {
        /// <summary>
        /// Related terms in different languages/cultures
        /// </summary>
        public int TermRelationID;
        public List<MainTerm_V4> TermsRelated;

        /// <summary>
        /// Checks if the relation list of terms contains the given term
        /// </summary>
        /// <param name="text"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public MainTerm_V4 ContainsTerm(string text, Cul culture)
        {
            // Returns the first member whose culture has the same language according to
            // Culture.IsSameLanguage and whose text matches exactly, or null when there is none.
            foreach (MainTerm_V4 term in this.TermsRelated)
                if (Telvinia.Globalization.Culture.IsSameLanguage(term.Culture, culture) && term.Text == text)
                    return term;

            return null;
        }
    }
    /// <summary>
    /// Pairs a row's previous id with its previous termid, so that UpgradeToVersion5 can address
    /// the row by both once the ids are uuids.
    /// </summary>
    private struct _entry
    {
        public Guid oldid;
        public Guid oldtermid;

        public _entry(Guid _oldid, Guid _oldtermid)
        {
            oldid = _oldid;
            oldtermid = _oldtermid;
        }
    }

    /// <summary>
    /// Replaces the old tbl_term/tbl_term_comment layout with tbl_term, tbl_subterm and
    /// tbl_termrelation. All rows are read into memory, and abbreviations and comments become
    /// subterms. Source-language terms with identical text in different entries are merged, then
    /// the old tables are dropped and everything is written back.
    /// </summary>
    private void UpgradeToVersion4(DbTransaction action)
    {
        // Get source language of database
        DbCommand cmd = m_dbfactory.CreateCommand(action, "select sourcelanguage from tbl_info");
        // The scalar is turned into text with ToString before CulFac.FromIETF reads it.
        Cul sourceculture = CulFac.FromIETF(cmd.ExecuteScalar().ToString());

        // Read all tbl_term_comment entries
        Dictionary<int, SubTerm_V4> comments = new Dictionary<int, SubTerm_V4>();
        // Comment rows are keyed by their own id; further down, a comment is attached to the term
        // rows whose termentryid equals that id.
        cmd = m_dbfactory.CreateCommand(action, "select * from tbl_term_comment");
        using (DbDataReader dr = cmd.ExecuteReader())
        {
            while (dr.Read())
            {
                // DBNull.ToString() returns an empty string, so this skips both empty and NULL
                // comment texts.
                if (dr["txt"].ToString() == "")
                    continue;

                SubTerm_V4 t = new SubTerm_V4();
                t.Type = TermType.Description;
                t.Text = dr["txt"].ToString();
                // A missing create or change date falls back to the current time, and a missing
                // user to the logged-in user name; every term and subterm below uses the same
                // fallbacks.
                t.CreateDate = Convert.ToDateTime(dr["createdate"].ToString() == "" ? DateTime.Now : dr["createdate"]);
                t.CreateUser = dr["createusr"].ToString() == "" ? m_temaster.Username : dr["createusr"].ToString();
                t.ChangeDate = Convert.ToDateTime(dr["changedate"].ToString() == "" ? DateTime.Now : dr["changedate"]);
                t.ChangeUser = dr["changeusr"].ToString() == "" ? m_temaster.Username : dr["changeusr"].ToString();
                // The cast requires the id to come back as a 32-bit integer, and Add throws if the
                // same id occurs twice.
                comments.Add((int)dr["id"], t);
            }
        }

        // Read and create main terms and subterms, replacing comments in the source culture
        Dictionary<int, List<MainTerm_V4>> oldjointerm = new Dictionary<int, List<MainTerm_V4>>();
        cmd = m_dbfactory.CreateCommand(action, "select * from tbl_term");
        using (DbDataReader dr = cmd.ExecuteReader())
        {
            while (dr.Read())
            {
                // termentryid groups the rows of all cultures that belonged to one old entry; it
                // becomes the relation id in the new layout.
                int oldtermid = Convert.ToInt32(dr["termentryid"]);
                Cul culture = CulFac.FromIETF(dr["culture"].ToString());
                MainTerm_V4 term = new MainTerm_V4();

                // The entry key is registered before the empty-row check. An entry whose rows are
                // all empty therefore stays in the dictionary with an empty list and produces no
                // inserts.
                if (!oldjointerm.ContainsKey(oldtermid))
                    oldjointerm.Add(oldtermid, new List<MainTerm_V4>());

                // Rows with neither text nor abbreviation carry nothing and are dropped.
                if (dr["txt"].ToString() == "" && dr["abbrev"].ToString() == "")
                    continue;
                // Only an abbreviation: the abbreviation itself becomes the main term, with type
                // Abbreviation.
                if (dr["txt"].ToString() == "")
                {
                    // Abbrevation only term (not actually terms but short texts like MS, BMP, JPG)
                    term.ID = oldtermid;
                    term.Type = TermType.Abbreviation;
                    term.Text = dr["abbrev"].ToString();
                    term.Culture = culture;
                    term.Category = "";
                    term.CreateDate = Convert.ToDateTime(dr["createdate"].ToString() == "" ? DateTime.Now : dr["createdate"]);
                    term.CreateUser = dr["createusr"].ToString() == "" ? m_temaster.Username : dr["createusr"].ToString();
                    term.ChangeDate = Convert.ToDateTime(dr["changedate"].ToString() == "" ? DateTime.Now : dr["changedate"]);
                    term.ChangeUser = dr["changeusr"].ToString() == "" ? m_temaster.Username : dr["changeusr"].ToString();
                    term.SubTerms = new SortedList<ITerm_V4, object>(new TermComparer_V4());
                    // The entry's comment is attached only to terms in the database's source
                    // culture. If several such rows exist, they share the same SubTerm_V4 object.
                    if (comments.ContainsKey(oldtermid) && culture.Equals(sourceculture))
                        term.SubTerms.Add(comments[oldtermid], null);

                    oldjointerm[oldtermid].Add(term);
                }
                else
                {
                    // Term
                    term.ID = oldtermid;
                    term.Type = TermType.Term;
                    term.Text = dr["txt"].ToString();
                    term.Culture = culture;
                    term.Category = "";
                    term.CreateDate = Convert.ToDateTime(dr["createdate"].ToString() == "" ? DateTime.Now : dr["createdate"]);
                    term.CreateUser = dr["createusr"].ToString() == "" ? m_temaster.Username : dr["createusr"].ToString();
                    term.ChangeDate = Convert.ToDateTime(dr["changedate"].ToString() == "" ? DateTime.Now : dr["changedate"]);
                    term.ChangeUser = dr["changeusr"].ToString() == "" ? m_temaster.Username : dr["changeusr"].ToString();
                    term.SubTerms = new SortedList<ITerm_V4, object>(new TermComparer_V4());
                    // A row with both text and abbreviation yields a Term with an Abbreviation
                    // subterm, which takes the row's dates and users.
                    if (dr["abbrev"].ToString() != "")
                    {
                        // Abbrevation
                        SubTerm_V4 subterm = new SubTerm_V4();
                        subterm.Type = TermType.Abbreviation;
                        subterm.Text = dr["abbrev"].ToString();
                        subterm.CreateDate = Convert.ToDateTime(dr["createdate"].ToString() == "" ? DateTime.Now : dr["createdate"]);
                        subterm.CreateUser = dr["createusr"].ToString() == "" ? m_temaster.Username : dr["createusr"].ToString();
                        subterm.ChangeDate = Convert.ToDateTime(dr["changedate"].ToString() == "" ? DateTime.Now : dr["changedate"]);
                        subterm.ChangeUser = dr["changeusr"].ToString() == "" ? m_temaster.Username : dr["changeusr"].ToString();
                        term.SubTerms.Add(subterm, null);
                    }
                    // Same source-culture rule for the entry's comment as in the abbreviation-only
                    // branch.
                    if (comments.ContainsKey(oldtermid) && culture.Equals(sourceculture))
                        term.SubTerms.Add(comments[oldtermid], null);

                    oldjointerm[oldtermid].Add(term);
                }
            }
        }

        // Now combine all terms with the same texts in the source language, so for example all all.jpg
        // in different cases are combined with different subterm types
        Dictionary<string, MainTerm_V4> sourcelanguageterms = new Dictionary<string, MainTerm_V4>();
        // Example with source culture de: entry 10 holds de Datei and en file, entry 20 holds de
        // Datei and fr fichier. When entry 20 is reached, Datei is already known from entry 10.
        // Entry 20's Datei hands its subterms to entry 10's Datei, fr fichier is appended to entry
        // 10's list, and entry 20's list is cleared.
        foreach (KeyValuePair<int, List<MainTerm_V4>> keyvalue in oldjointerm)
        {
            // Set when a source-culture term of this entry matches an earlier one; the whole entry
            // is then emptied after the loop.
            bool merged = false;
            foreach (MainTerm_V4 term in keyvalue.Value)
            {
                // Check if this term is in the source language
                if (term.Culture.Equals(sourceculture))
                {
                    // Check if a term with the same text exists
                    if (sourcelanguageterms.ContainsKey(term.Text))
                    {
                        // The current entry is folded into the earlier one. Its source-culture
                        // terms hand over the subterms that are not yet present and are then
                        // emptied; ContainsKey uses TermComparer_V4, so the same object, or the
                        // same text with the same creation date, counts as present. Its
                        // other-culture terms are appended to the list of the entry that owns the
                        // earlier term, found through that term's ID, which is the old
                        // termentryid.
                        merged = true;
                        // Add all comments to the "global" entry
                        foreach (MainTerm_V4 oldterm in keyvalue.Value)
                        {
                            // Check if this term is in the source language
                            if (oldterm.Culture.Equals(sourceculture))
                            {
                                // Copy unused comments
                                foreach (SubTerm_V4 subterm in oldterm.SubTerms.Keys)
                                    if (!sourcelanguageterms[term.Text].SubTerms.ContainsKey(subterm))
                                        sourcelanguageterms[term.Text].SubTerms.Add(subterm, null);

                                // Remove comments
                                oldterm.SubTerms.Clear();
                            }
                            else
                            {
                                // Copy term
                                oldjointerm[sourcelanguageterms[term.Text].ID].Add(oldterm);
                            }
                        }
                        // The duplicate text is not registered again; the remaining terms of this
                        // entry are still visited by the outer loop.
                        continue;
                    }

                    // The first occurrence of a source-culture text becomes the merge target for
                    // later entries. Keys use ordinal string equality, so Datei and datei stay
                    // separate.
                    sourcelanguageterms.Add(term.Text, term);
                }
            }

            // If new source language term was created, remove all old terms, 
            // otherwise we have multiple source language terms for a termentry
            if (merged)
                oldjointerm[keyvalue.Key].Clear();
        }

        // Create the new tbl_term, tbl_subterm and tbl_termrelation tables
        cmd = m_dbfactory.CreateCommand(action, "drop table tbl_term, tbl_term_comment");
        cmd.ExecuteNonQuery();
        // New layout: tbl_subterm and tbl_termrelation rows reference tbl_term ids and are removed
        // with their term by ON DELETE CASCADE; a relation row is a pair of relation id and term
        // id.
        cmd = m_dbfactory.CreateCommand(action,
            @"CREATE TABLE tbl_term
                (
                   id serial NOT NULL PRIMARY KEY,
                   type text NOT NULL,
                   txt text NOT NULL default '',
                   culture text NOT NULL,
                   category text,
                   partofspeech text,
                   createdate timestamp with time zone default current_timestamp,
                   createusr text,
                   changedate timestamp with time zone,
                   changeusr text
                );
                CREATE TABLE tbl_subterm
                (
                   id serial NOT NULL PRIMARY KEY,
                   termid integer NOT NULL REFERENCES tbl_term(id) ON DELETE CASCADE,
                   type text NOT NULL,
                   txt text NOT NULL default '',
                   createdate timestamp with time zone default current_timestamp,
                   createusr text,
                   changedate timestamp with time zone,
                   changeusr text
                );
                CREATE TABLE tbl_termrelation
                (
                   id integer NOT NULL,
                   termid integer NOT NULL REFERENCES tbl_term(id) ON DELETE CASCADE,
                   PRIMARY KEY (id, termid)
                );");
        cmd.ExecuteNonQuery();

        // Now write all tbl_term contents to database
        DbCommand t_insert = m_dbfactory.CreateCommand(action, "insert into tbl_term (id, type, txt, culture, category, partofspeech, createdate, createusr, changedate, changeusr) values(default, :type, :txt, :culture, '', '', :createdate, :createusr, :changedate, :changeusr)");
        // The parameters are created once without values and prepared, then reused with new values
        // for every term. The id comes from the serial default, and category and part of speech
        // are written as empty strings.
        t_insert.Parameters.Add(m_dbfactory.CreateParameter("type", DbType.String));
        t_insert.Parameters.Add(m_dbfactory.CreateParameter("txt", DbType.String));
        t_insert.Parameters.Add(m_dbfactory.CreateParameter("culture", DbType.String));
        t_insert.Parameters.Add(m_dbfactory.CreateParameter("createdate", DbType.DateTime));
        t_insert.Parameters.Add(m_dbfactory.CreateParameter("createusr", DbType.String));
        t_insert.Parameters.Add(m_dbfactory.CreateParameter("changedate", DbType.DateTime));
        t_insert.Parameters.Add(m_dbfactory.CreateParameter("changeusr", DbType.String));
        t_insert.Prepare();
        // currval('tbl_term_id_seq') returns the id generated by the latest tbl_term insert in
        // this session. Subterm and relation rows must therefore be inserted right after their
        // term and before the next term.
        DbCommand st_insert = m_dbfactory.CreateCommand(action, "insert into tbl_subterm (id, termid, type, txt, createdate, createusr, changedate, changeusr) values(default, currval('tbl_term_id_seq'), :type, :txt, :createdate, :createusr, :changedate, :changeusr)");
        st_insert.Parameters.Add(m_dbfactory.CreateParameter("type", DbType.String));
        st_insert.Parameters.Add(m_dbfactory.CreateParameter("txt", DbType.String));
        st_insert.Parameters.Add(m_dbfactory.CreateParameter("createdate", DbType.DateTime));
        st_insert.Parameters.Add(m_dbfactory.CreateParameter("createusr", DbType.String));
        st_insert.Parameters.Add(m_dbfactory.CreateParameter("changedate", DbType.DateTime));
        st_insert.Parameters.Add(m_dbfactory.CreateParameter("changeusr", DbType.String));
        st_insert.Prepare();
        // The relation id is the old termentryid, so all terms grouped under one entry share one
        // relation, including terms moved there by the merge.
        DbCommand tr_insert = m_dbfactory.CreateCommand(action, "insert into tbl_termrelation (id, termid) values(:id, currval('tbl_term_id_seq'))");
        tr_insert.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Int32));
        tr_insert.Prepare();

        // Cleared entries contribute nothing. Each remaining term is inserted, followed by its
        // relation row and then its subterms.
        foreach (KeyValuePair<int, List<MainTerm_V4>> keyvalue in oldjointerm)
        {
            foreach (MainTerm_V4 term in keyvalue.Value)
            {
                // Insert term
                t_insert.Parameters["type"].Value = term.Type.ToString();
                t_insert.Parameters["txt"].Value = term.Text;
                t_insert.Parameters["culture"].Value = term.Culture.Name;
                t_insert.Parameters["createdate"].Value = term.CreateDate;
                t_insert.Parameters["createusr"].Value = term.CreateUser;
                t_insert.Parameters["changedate"].Value = term.ChangeDate;
                t_insert.Parameters["changeusr"].Value = term.ChangeUser;
                // Generates the id that currval returns for the relation and subterm inserts that
                // follow.
                t_insert.ExecuteNonQuery();

                // Insert term relation
                tr_insert.Parameters["id"].Value = keyvalue.Key;
                tr_insert.ExecuteNonQuery();

                // Insert sub terms
                foreach (SubTerm_V4 subterm in term.SubTerms.Keys)
                {
                    // The subterm type is stored as the enum name, for example Abbreviation or
                    // Description.
                    st_insert.Parameters["type"].Value = subterm.Type.ToString();
                    st_insert.Parameters["txt"].Value = subterm.Text;
                    st_insert.Parameters["createdate"].Value = subterm.CreateDate;
                    st_insert.Parameters["createusr"].Value = subterm.CreateUser;
                    st_insert.Parameters["changedate"].Value = subterm.ChangeDate;
                    st_insert.Parameters["changeusr"].Value = subterm.ChangeUser;
                    st_insert.ExecuteNonQuery();
                }
            }
        }
    }
    /// <summary>
    /// Converts the integer ids of tbl_term, tbl_subterm and tbl_termrelation to uuids, then
    /// replaces them with random ones. In-memory maps from old to new ids keep the subterm and
    /// relation links consistent.
    /// </summary>
    private void UpgradeToVersion5(DbTransaction action)
    {
        // Remove all defaults first, because they are wrong
        DbCommand cmd = m_dbfactory.CreateCommand(action, @"alter table tbl_term alter id drop default;alter table tbl_subterm alter id drop default,alter termid drop default,drop constraint tbl_subterm_termid_fkey;alter table tbl_termrelation alter id drop default,alter termid drop default,drop constraint tbl_termrelation_termid_fkey;");
        // The serial defaults and the two foreign keys are removed first; without the foreign
        // keys, the tbl_term ids can be rewritten before the rows that refer to them.
        cmd.ExecuteNonQuery();
        // Change all serials to uuids and update user ids
        cmd = m_dbfactory.CreateCommand(action, @"alter table tbl_term alter id type uuid using ('00000000-0000-0000-0000-' || lpad(id::text, 12, '0'))::uuid;alter table tbl_subterm alter id type uuid using ('00000000-0000-0000-0000-' || lpad(id::text, 12, '0'))::uuid,alter termid type uuid using ('00000000-0000-0000-0000-' || lpad(termid::text, 12, '0'))::uuid;alter table tbl_termrelation alter id type uuid using ('00000000-0000-0000-0000-' || lpad(id::text, 12, '0'))::uuid,alter termid type uuid using ('00000000-0000-0000-0000-' || lpad(termid::text, 12, '0'))::uuid;");
        // Each integer is padded into the last group of a uuid, so 42 becomes
        // 00000000-0000-0000-0000-000000000042; references still match after the type change.
        cmd.ExecuteNonQuery();

        // Creates new unique ids for the data rows
        Dictionary<Guid, Guid> new_termid = new Dictionary<Guid, Guid>();
        // new_termid maps each converted term id to a random new one. new_relid does the same for
        // relation ids, so all rows of one relation get the same new id.
        Dictionary<Guid, Guid> new_relid = new Dictionary<Guid, Guid>();

        // Subterm and relation rows are recorded with both old keys, because their updates match
        // on id and termid together.
        List<_entry> new_subid = new List<_entry>();
        List<_entry> new_relterm = new List<_entry>();

        // All reads finish before any update, so the maps are keyed by the converted ids, not by
        // the new ones.
        cmd = m_dbfactory.CreateCommand(action, "select id from tbl_term");
        using (DbDataReader dr = cmd.ExecuteReader())
            while (dr.Read())
                new_termid.Add((Guid)dr[0], Guid.NewGuid());
        cmd = m_dbfactory.CreateCommand(action, "select id, termid from tbl_subterm");
        using (DbDataReader dr = cmd.ExecuteReader())
            while (dr.Read())
                new_subid.Add(new _entry((Guid)dr[0], (Guid)dr[1]));
        cmd = m_dbfactory.CreateCommand(action, "select id, termid from tbl_termrelation");
        using (DbDataReader dr = cmd.ExecuteReader())
            while (dr.Read())
            {
                // A relation id appears once for each member term; only its first occurrence
                // creates a mapping.
                new_relterm.Add(new _entry((Guid)dr[0], (Guid)dr[1]));

                // Creating a new guid for each term, and associate the old guid with the new one
                if (!new_relid.ContainsKey((Guid)dr[0]))
                    new_relid.Add((Guid)dr[0], Guid.NewGuid());
            }

        // Now update can be performed
        foreach (KeyValuePair<Guid, Guid> guid in new_termid)
        {
            // One update per term, with a new command built for each row.
            cmd = m_dbfactory.CreateCommand(action, "update tbl_term set id=:newuid where id=:oldid");
            cmd.Parameters.Add(m_dbfactory.CreateParameter("newuid", DbType.Guid, guid.Value));
            cmd.Parameters.Add(m_dbfactory.CreateParameter("oldid", DbType.Guid, guid.Key));
            cmd.ExecuteNonQuery();
        }
        foreach (_entry entry in new_subid)
        {
            cmd = m_dbfactory.CreateCommand(action, "update tbl_subterm set id=:id, termid=:termid where id=:oldid and termid=:oldtermid");
            // Subterms need no map of their own: each gets a fresh id, and its termid follows the
            // new id of its term.
            cmd.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Guid, Guid.NewGuid()));
            // This lookup needs every subterm's termid to exist in tbl_term, which the dropped
            // foreign key had enforced.
            cmd.Parameters.Add(m_dbfactory.CreateParameter("termid", DbType.Guid, new_termid[entry.oldtermid]));
            cmd.Parameters.Add(m_dbfactory.CreateParameter("oldid", DbType.Guid, entry.oldid));
            cmd.Parameters.Add(m_dbfactory.CreateParameter("oldtermid", DbType.Guid, entry.oldtermid));
            cmd.ExecuteNonQuery();
        }
        foreach (_entry entry in new_relterm)
        {
            cmd = m_dbfactory.CreateCommand(action, "update tbl_termrelation set id=:id, termid=:termid where id=:oldid and termid=:oldtermid");
            cmd.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Guid, new_relid[entry.oldid]));
            cmd.Parameters.Add(m_dbfactory.CreateParameter("termid", DbType.Guid, new_termid[entry.oldtermid]));
            cmd.Parameters.Add(m_dbfactory.CreateParameter("oldid", DbType.Guid, entry.oldid));
            cmd.Parameters.Add(m_dbfactory.CreateParameter("oldtermid", DbType.Guid, entry.oldtermid));
            cmd.ExecuteNonQuery();
        }
        // The foreign keys are restored once every termid points at a new tbl_term id; deleting a
        // term again cascades to its subterms and relation rows.
        cmd = m_dbfactory.CreateCommand(action, @"alter table tbl_subterm add CONSTRAINT tbl_subterm_termid_fkey FOREIGN KEY (termid) REFERENCES tbl_term (id) MATCH SIMPLE ON UPDATE NO ACTION ON DELETE CASCADE;alter table tbl_termrelation add constraint tbl_termrelation_termid_fkey foreign key (termid) REFERENCES tbl_term (id) MATCH SIMPLE ON UPDATE NO ACTION ON DELETE CASCADE;");
        cmd.ExecuteNonQuery();
    }
    /// <summary>
    /// Grants every privilege on the four tables to PUBLIC, so every database role can read and
    /// write them.
    /// </summary>
    private void UpgradeToVersion6(DbTransaction action)
    {
        // Add grant all privileges to all tables to all users
        DbCommand cmd = m_dbfactory.CreateCommand(action, @"GRANT ALL PRIVILEGES ON tbl_info TO public;
                GRANT ALL PRIVILEGES ON tbl_term TO public;
                GRANT ALL PRIVILEGES ON tbl_subterm TO public;
                GRANT ALL PRIVILEGES ON tbl_termrelation TO public;");
        cmd.ExecuteNonQuery();
    }
    /// <summary>
    /// Adds a nullable dailyexportto column of up to 255 characters to tbl_info.
    /// </summary>
    private void UpgradeToVersion7(DbTransaction action)
    {
        // Adds infos to tbl_info for the upcoming export function
        DbCommand cmd = m_dbfactory.CreateCommand(action, "alter table tbl_info add dailyexportto character varying(255);");
        cmd.ExecuteNonQuery();
    }

    /// <summary>
    /// Creates an instance of a PostgreSQL terminology data source. Requires the database to
    /// be already present.
    /// </summary>
    /// <param name="temaster"></param>
    /// <param name="dbname"></param>
    public PostgresDBTerminology(TEMasterDB temaster, string dbname)
    {
       m_temaster = temaster;
       m_dbname = dbname;
       // Targets the database named term_ plus the given name, so glossary becomes term_glossary,
       // on the server, port and account that temaster holds.
       m_dbfactory = TelviniaDbFactory.GetTelviniaDbFactory(m_temaster.Server, m_temaster.Port, string.Concat("term_", dbname),
           m_temaster.Username, m_temaster.PasswordPlain);
    }
    #region Properties

    /// <summary>
    /// Latest db version
    /// </summary>
    public override int LatestVersion { get { return CURRENT_DB_VERSION; } }
    /// <summary>
    /// Name of the data source in format "dbname@serverandport"
    /// </summary>
    public override string Name { get { return m_dbname + "@" + m_temaster.ServerPort; } }

    /// <summary>
    /// Database name
    /// </summary>
    public string DatabaseName { get { return m_dbname; } }

    /// <summary>
    /// Type of data source
    /// </summary>
    public override DictionaryType Type { get { return DictionaryType.PGTerm; } }

    /// <summary>
    /// Description of data source
    /// </summary>
    public override string Description { get { return string.Concat(m_dbname, " on ", m_temaster.ServerPort); } }

    #endregion

    #region Actions
    /// <summary>
    /// Opens the connection/file and checks presents/format of the data source according to
    /// its type. Will correct a missing data source according to its type.
    /// </summary>
    /// <returns>True on successful opening, false otherwise</returns>
    public override bool Open()
    {
        // The connection is closed at the end of the using block; only the source culture read
        // here is kept.
        using (DbConnection conn = m_dbfactory.OpenConnection())
        {
            // Check if tbl_term exists if not this maybe a sysadmin/term where table is not present, 
            // trying to import would not work
            DbCommand cmd = m_dbfactory.CreateCommand(conn, "select count(*) from tbl_term");
            try
            {
                // Only success matters here. When tbl_term is missing, the DbException is rethrown
                // as DataSourceException.
                cmd.ExecuteScalar();
            }
            catch (DbException exc)
            {
                // Wrong database structure/declare exception for clean exit
                throw new DataSourceException("Database is not a terminology", exc);
            }

            cmd = m_dbfactory.CreateCommand(conn, "select sourcelanguage from tbl_info;");
            // Replaces any earlier cache with a new TerminologyData that holds just the source
            // culture from tbl_info; GetTerminology later loads its terms and sets the target
            // culture.
            m_cache = new TerminologyData();
            m_cache.SourceCulture = CulFac.FromIETF(cmd.ExecuteScalar().ToString());
        }

        // Failures surface as exceptions, so whenever this method returns, it returns true.
        return true;
    }

    /// <summary>
    /// Export terminology in XML
    /// </summary>
    public override XmlNode GetXML()
    {
        // Without both cultures in the cache there is nothing selected to export, so null is
        // returned.
        if (m_cache.SourceCulture == null || m_cache.TargetCulture == null)
            return null;

        XmlDocument doc = new XmlDocument();
        doc.AppendChild(doc.CreateXmlDeclaration("1.0", "UTF-8", null));
        // Builds a TBX-style martif root with the source culture as xml:lang, a fixed header, and
        // a body that receives one termEntry per relation.
        XmlElement martif = doc.CreateElement("martif");
        martif.Attributes.Append(doc.CreateAttribute("type")).Value = "TBX";
        martif.Attributes.Append(doc.CreateAttribute("xml:lang")).Value = m_cache.SourceCulture.Name;
        doc.AppendChild(martif);
        XmlElement martifHeader = doc.CreateElement("martifHeader");
        martif.AppendChild(martifHeader);
        XmlElement fileDesc = doc.CreateElement("fileDesc");
        martifHeader.AppendChild(fileDesc);
        XmlElement sourceDesc = doc.CreateElement("sourceDesc");
        fileDesc.AppendChild(sourceDesc);
        XmlElement sourceDescP = doc.CreateElement("p");
        sourceDescP.InnerText = "TELVINIA Translation Editor Terminology";
        sourceDesc.AppendChild(sourceDescP);
        XmlElement text = doc.CreateElement("text");
        martif.AppendChild(text);
        XmlElement body = doc.CreateElement("body");
        text.AppendChild(body);

        // Several main terms map to the same relation object, so relations are tracked by id and
        // each one is written once.
        Dictionary<Guid, TermRelation> termrelations = new Dictionary<Guid, TermRelation>();
        foreach (TermRelation relation in m_cache.Terms.Values)
        {
            if (!termrelations.ContainsKey(relation.TermRelationID))
                termrelations.Add(relation.TermRelationID, relation);
            else
                continue;

            XmlElement termentry = doc.CreateElement("termEntry");
            // The relation id becomes the termEntry id, which ImportXML reads back with new Guid.
            termentry.Attributes.Append(doc.CreateAttribute("id")).Value = relation.TermRelationID.ToString();
            body.AppendChild(termentry);

            // One langSet per main term, so two terms of the same culture in one relation yield
            // two langSets with the same xml:lang.
            foreach (MainTerm term in relation.TermsRelated)
            {
                XmlElement langsec = doc.CreateElement("langSet");
                langsec.Attributes.Append(doc.CreateAttribute("xml:lang")).Value = term.Culture.Name;
                termentry.AppendChild(langsec);
                XmlElement tig = doc.CreateElement("tig");
                langsec.AppendChild(tig);
                XmlElement term1 = doc.CreateElement("term");
                // The term id is exported so that ImportXML can tell existing terms from new ones.
                term1.Attributes.Append(doc.CreateAttribute("id")).Value = term.ID.ToString();
                term1.InnerText = term.Text;
                tig.AppendChild(term1);
                XmlElement tnote1 = doc.CreateElement("termNote");
                tnote1.Attributes.Append(doc.CreateAttribute("type")).Value = "termType";
                tnote1.InnerText = term.Type.ToString();
                tig.AppendChild(tnote1);
                XmlElement tnote2 = doc.CreateElement("termNote");
                tnote2.Attributes.Append(doc.CreateAttribute("type")).Value = "partOfSpeech";
                // Enum names are written as text; ImportXML maps them back case-insensitively.
                tnote2.InnerText = term.PartOfSpeech.ToString();
                tig.AppendChild(tnote2);
                XmlElement tg1 = doc.CreateElement("transacGrp");
                tig.AppendChild(tg1);
                XmlElement transac1 = doc.CreateElement("transac");
                transac1.Attributes.Append(doc.CreateAttribute("type")).Value = "transactionType";
                transac1.InnerText = "origination";
                tg1.AppendChild(transac1);
                tg1.AppendChild(doc.CreateElement("transacNote")).InnerText = term.CreateUser;
                // Dates use the sortable s pattern yyyy-MM-ddTHH:mm:ss without a time zone, which
                // DateTime.Parse in ImportXML reads back.
                tg1.AppendChild(doc.CreateElement("date")).InnerText = term.CreateDate.ToString("s");
                XmlElement tg2 = doc.CreateElement("transacGrp");
                tig.AppendChild(tg2);
                XmlElement transac2 = doc.CreateElement("transac");
                transac2.Attributes.Append(doc.CreateAttribute("type")).Value = "transactionType";
                transac2.InnerText = "modification";
                tg2.AppendChild(transac2);
                tg2.AppendChild(doc.CreateElement("transacNote")).InnerText = term.ChangeUser;
                tg2.AppendChild(doc.CreateElement("date")).InnerText = term.ChangeDate.ToString("s");
               
                // Only Abbreviation and Description subterms are written, and the creation date
                // and user of subterms are never exported.
                foreach (SubTerm subterm in term.SubTerms.Keys)
                {
                    if (subterm.Type == TermType.Abbreviation)
                    {
                        XmlElement subterm1 = doc.CreateElement("termNote");
                        subterm1.Attributes.Append(doc.CreateAttribute("type")).Value = "abbreviatedForm";
                        subterm1.Attributes.Append(doc.CreateAttribute("id")).Value = subterm.ID.ToString();
                        subterm1.Attributes.Append(doc.CreateAttribute("changedate")).Value = subterm.ChangeDate.ToString("s");
                        subterm1.Attributes.Append(doc.CreateAttribute("changeuser")).Value = subterm.ChangeUser;
                        subterm1.InnerText = subterm.Text;
                        tig.AppendChild(subterm1);
                    }
                    else if (subterm.Type == TermType.Description)
                    {
                        XmlElement subterm1 = doc.CreateElement("descrip");
                        subterm1.Attributes.Append(doc.CreateAttribute("id")).Value = subterm.ID.ToString();
                        subterm1.Attributes.Append(doc.CreateAttribute("changedate")).Value = subterm.ChangeDate.ToString("s");
                        subterm1.Attributes.Append(doc.CreateAttribute("changeuser")).Value = subterm.ChangeUser;
                        subterm1.InnerText = subterm.Text;
                        tig.AppendChild(subterm1);
                    }
                }
            }
        }
        // Returns the martif element; the XML declaration lives on its OwnerDocument.
        return martif;
    }

    /// <summary>
    /// Prepares a data source for use, create missing tables, databases, etc.
    /// </summary>
    /// <param name="srcculture"></param>
    public override void PrepareTerminology(Cul srcculture)
    {
        // Looks up the SQLCreateDBTerm script folder; null means the folder was not found.
        DirectoryInfo di = Helpers.TryToFindScripts("SQLCreateDBTerm");
        if (di == null) throw new DataSourceException("Could not find SQL scripts.");
        FileInfo[] scripts = di.GetFiles();
        List<string> filenames = new List<string>(); // files in correct order
        foreach (FileInfo fi in scripts)
        {
            // Takes only files whose name starts with a digit and whose extension is exactly .sql,
            // compared case-sensitively.
            if ((fi.Name[0] >= '0') && (fi.Name[0] <= '9') && (fi.Extension == ".sql"))
                filenames.Add(fi.FullName);
        }
        // Sorting the full paths character by character sets the run order: 01_a.sql runs before
        // 02_b.sql, but 10_c.sql also runs before 2_d.sql, so the leading numbers need equal width
        // to run in numeric order.
        filenames.Sort();

        using (DbConnection conn = m_dbfactory.OpenConnection())
        {
            // All scripts and the tbl_info insert share one transaction, so a failing script also
            // undoes the ones before it.
            DbTransaction action = conn.BeginTransaction();
            try
            {
                foreach (string filename in filenames)
                {
                    StreamReader sr = null;

                    sr = new StreamReader(filename);
                    // Each script is sent whole as one command text, so a file may hold several
                    // statements.
                    string txt = sr.ReadToEnd();
                    sr.Close();

                    DbCommand cmd = m_dbfactory.CreateCommand(action, txt);
                    cmd.ExecuteNonQuery();
                }

                // Write language attributes
                DbCommand cmdinfo = m_dbfactory.CreateCommand(action, string.Format("insert into tbl_info (infoid, kundennr, orgname, statefinished, art, projektnr, languages, projecttype, version, sourcelanguage, createdate, changedate, createusr, changeusr) values(0, 0, '', false, '', '', :languages, '', {0}, :srclang, :createdate, :changedate, '','')", CURRENT_DB_VERSION));
                cmdinfo.Parameters.Add(m_dbfactory.CreateParameter("languages", DbType.String, srcculture.Name));
                cmdinfo.Parameters.Add(m_dbfactory.CreateParameter("srclang", DbType.String, srcculture.Name));
                cmdinfo.Parameters.Add(m_dbfactory.CreateParameter("createdate", DbType.DateTime, DateTime.Now));
                cmdinfo.Parameters.Add(m_dbfactory.CreateParameter("changedate", DbType.DateTime, DateTime.Now));
                cmdinfo.ExecuteNonQuery();

                action.Commit();
            }
            catch (IOException exc)
            {
                // Read errors get their own message; this specific catch clause has to come before
                // the general one.
                action.Rollback();
                throw new DataSourceException("Could not read SQL script.", exc);
            }
            catch (Exception exc)
            {
                action.Rollback();
                throw new DataSourceException("Could not create database", exc);
            }
        }
    }


    /// <summary>
    /// Returns the version of the database
    /// </summary>
    /// <returns></returns>
    public int GetDatabaseVersion()
    {
        using (DbConnection conn = m_dbfactory.OpenConnection())
        {
            try
            {
                DbCommand cmd = m_dbfactory.CreateCommand(conn, "select version from tbl_info");
                object version = cmd.ExecuteScalar();
                // Only a boxed Int32 counts. A NULL version (DBNull), no row at all (null) or
                // another numeric type yields 0.
                if (version is Int32)
                    return Convert.ToInt32(version);
                else
                    return 0;
            }
            catch (DbException exc)
            {
                // A PostgreSQL error with this SQLSTATE becomes AccessDeniedException. Any other
                // database error, including one not raised by Npgsql, is rethrown unchanged.
                if ((exc as Npgsql.PostgresException)?.SqlState == "42501")
                    throw new AccessDeniedException(exc);
                else
                    throw;
            }
        }
    }

    /// <summary>
    /// Gets the terms for a given source and target culture
    /// </summary>
    /// <param name="sourceculture"></param>
    /// <param name="targetculture"></param>
    /// <returns></returns>
    public override TerminologyData GetTerminology(Cul sourceculture, Cul targetculture)
    {
        // Cache termdictionary with query [... where sourcelang or targetlang in lang], then for different combinations of source, target
        // the correct terms are selected, uses already cached terms so no need to reload terms

        if (!Telvinia.Globalization.Culture.IsSameLanguage(sourceculture, m_cache.SourceCulture))
            return null;

        // The cache is rebuilt when either requested language differs from the cached one.
        // Otherwise the existing cache is returned as it is, including the in-place edits made
        // since it was loaded.
        if (m_cache == null || !Telvinia.Globalization.Culture.IsSameLanguage(m_cache.SourceCulture, sourceculture)
            || !Telvinia.Globalization.Culture.IsSameLanguage(m_cache.TargetCulture, targetculture))
        {
            // maintermdict indexes the loaded terms by id, termrelations collects each relation
            // once, and tmptermrelations maps each term id to its relation for building the cache.
            Dictionary<Guid, MainTerm> maintermdict = new Dictionary<Guid, MainTerm>();
            Dictionary<Guid, TermRelation> termrelations = new Dictionary<Guid, TermRelation>();
            Dictionary<Guid, TermRelation> tmptermrelations = new Dictionary<Guid, TermRelation>();
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                // First create the terms list
                DbCommand cmd = m_dbfactory.CreateCommand(conn, "select * from tbl_term where substr(culture, 1, 2)=:srclng or substr(culture, 1, 2)=:tgtlng");
                // Terms are selected by the first two characters of their culture, which for de-DE
                // is de, compared with LngStr of the requested cultures. Any culture whose first
                // two characters match is therefore loaded.
                cmd.Parameters.Add(m_dbfactory.CreateParameter("srclng", DbType.String, sourceculture.LngStr));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("tgtlng", DbType.String, targetculture.LngStr));
                using (DbDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        MainTerm t = new MainTerm();
                        t.ID = (Guid)dr["id"];
                        // Type and part of speech are stored as enum names, and Enum.Parse throws
                        // for any other text; an empty part of speech becomes Unspecified.
                        t.Type = (TermType)Enum.Parse(typeof(TermType), (string)dr["type"]);
                        t.Text = (string)dr["txt"];
                        t.Culture = CulFac.FromIETF((string)dr["culture"]);
                        t.Category = dr["category"].ToString();
                        if (dr["partofspeech"].ToString() == "")
                            t.PartOfSpeech = PartOfSpeech.Unspecified;
                        else
                            t.PartOfSpeech = (PartOfSpeech)Enum.Parse(typeof(PartOfSpeech), (string)dr["partofspeech"]);
                        // Subterms go into a SortedList ordered by TermComparer.
                        t.SubTerms = new SortedList<ITerm, object>(new TermComparer());
                        t.CreateDate = Convert.ToDateTime(dr["createdate"]);
                        t.CreateUser = dr["createusr"].ToString();
                        t.ChangeDate = Convert.ToDateTime(dr["changedate"]);
                        t.ChangeUser = dr["changeusr"].ToString();

                        maintermdict.Add((Guid)dr["id"], t);
                    }
                }

                // Subterms are filtered by language through their owning term, so every termid
                // read here is already in maintermdict.
                cmd = m_dbfactory.CreateCommand(conn, "select tbl_subterm.* from tbl_term join tbl_subterm on tbl_subterm.termid=tbl_term.id where substr(culture, 1, 2)=:srclng or substr(culture, 1, 2)=:tgtlng");
                cmd.Parameters.Add(m_dbfactory.CreateParameter("srclng", DbType.String, sourceculture.LngStr));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("tgtlng", DbType.String, targetculture.LngStr));
                using (DbDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        SubTerm t = new SubTerm();
                        t.ID = (Guid)dr["id"];
                        t.Type = (TermType)Enum.Parse(typeof(TermType), (string)dr["type"]);
                        t.Text = (string)dr["txt"];
                        t.CreateDate = Convert.ToDateTime(dr["createdate"]);
                        t.CreateUser = dr["createusr"].ToString();
                        t.ChangeDate = Convert.ToDateTime(dr["changedate"]);
                        t.ChangeUser = dr["changeusr"].ToString();
                        Guid termid = (Guid)dr["termid"];
                        maintermdict[termid].SubTerms.Add(t, null);
                    }
                }
                // Relation rows are filtered through their term, so TermsRelated holds only
                // members in the two loaded languages.
                cmd = m_dbfactory.CreateCommand(conn, "select tbl_termrelation.* from tbl_termrelation join tbl_term on tbl_termrelation.termid=tbl_term.id where substr(culture, 1, 2)=:srclng or substr(culture, 1, 2)=:tgtlng");
                cmd.Parameters.Add(m_dbfactory.CreateParameter("srclng", DbType.String, sourceculture.LngStr));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("tgtlng", DbType.String, targetculture.LngStr));
                using (DbDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        Guid tmp = (Guid)dr["id"];
                        if (!termrelations.ContainsKey(tmp))
                        {
                            TermRelation tr = new TermRelation();
                            tr.TermRelationID = tmp;
                            tr.TermsRelated = new List<MainTerm>();
                            termrelations.Add(tmp, tr);
                        }
                        termrelations[tmp].TermsRelated.Add(maintermdict[(Guid)dr["termid"]]);
                        // Add throws if a term appears in two relations, so each term must belong
                        // to at most one relation.
                        tmptermrelations.Add((Guid)dr["termid"], termrelations[tmp]);
                    }
                }
            }

            // The new cache replaces the old one only after all three queries have succeeded.
            m_cache = new TerminologyData();
            m_cache.SourceCulture = sourceculture;
            m_cache.TargetCulture = targetculture;
            m_cache.Terms = new Dictionary<MainTerm, TermRelation>();
            m_cache.SubTerms = new Dictionary<SubTerm, MainTerm>();
            m_cache.Terminology = this;
            
            foreach (MainTerm t in maintermdict.Values)
            {
                // Every loaded term must have a relation row; otherwise this lookup throws
                // KeyNotFoundException.
                m_cache.Terms.Add(t, tmptermrelations[t.ID]);
                foreach (SubTerm st in t.SubTerms.Keys)
                    m_cache.SubTerms.Add(st, t);
            }
        }


        // Create cache again with selected terms
        return m_cache;
    }

    /// <summary>
    /// Returns the number of terms
    /// </summary>
    /// <returns></returns>
    public override int GetTermCount()
    {
        // -1 means nothing has been loaded. Otherwise the count covers the main terms of the
        // loaded languages, not the whole database.
        if (m_cache == null)
            return -1;
        return m_cache.Terms.Count;
    }

    /// <summary>
    /// Imports (merges) terms from a xml import document
    /// </summary>
    /// <param name="import">to import</param>
    public override void ImportXML(XmlNode import, ImportModes importmode)
    {
        // Export date
        DateTime exportdate = DateTime.Parse(import.OwnerDocument.DocumentElement.Attributes["exportdate"].Value);

        // Creating suplementing dictionaries for checking existing terms and terms relations
        Dictionary<Guid, MainTerm> maintermdict = new Dictionary<Guid, MainTerm>();
        // exportdate comes from an exportdate attribute on the document element, which GetXML does
        // not write, so the caller must add it; imported changes are weighed against that time.
        // The dictionaries index the cached terms, subterms and relations by id.
        Dictionary<Guid, SubTerm> subtermdict = new Dictionary<Guid, SubTerm>();
        Dictionary<Guid, TermRelation> termrelations = new Dictionary<Guid, TermRelation>();
        // Needs a filled m_cache. The import merges into what GetTerminology loaded, so terms
        // outside the loaded languages are treated as new.
        foreach (KeyValuePair<MainTerm, TermRelation> keyvalue in m_cache.Terms)
        {
            maintermdict.Add(keyvalue.Key.ID, keyvalue.Key);
            if (!termrelations.ContainsKey(keyvalue.Value.TermRelationID))
                termrelations.Add(keyvalue.Value.TermRelationID, keyvalue.Value);
            foreach (SubTerm t in keyvalue.Key.SubTerms.Keys)
                subtermdict.Add(t.ID, t);
        }

        // Start transaction in termbase database
        using (DbConnection conn = m_dbfactory.OpenConnection())
        {
            // The whole import runs in one transaction, which is rolled back on any exception.
            DbTransaction action = conn.BeginTransaction();
            try
            {
                // Reading xml into databaase
                foreach (XmlNode termentry in import.SelectNodes("text/body/termEntry"))
                {
                    // The termEntry id is the relation id; terms new to the database join this
                    // relation.
                    Guid id = new Guid(termentry.Attributes["id"].Value);
                    foreach (XmlNode langset in termentry.SelectNodes("langSet"))
                    {
                        Cul culture = CulFac.FromIETF(langset.Attributes["xml:lang"].Value);
                        // Each langSet becomes one candidate term, starting as a Term with
                        // Unspecified part of speech, empty category and empty text, and is then
                        // filled from its tig children.
                        MainTerm term = new MainTerm();
                        term.Culture = culture;
                        term.Category = "";
                        term.PartOfSpeech = PartOfSpeech.Unspecified;
                        term.SubTerms = new SortedList<ITerm, object>(new TermComparer());
                        term.Text = "";
                        term.Type = TermType.Term;
                        // Several tig elements in one langSet all write into the same term, so the
                        // values read last win.
                        foreach (XmlNode tig in langset.SelectNodes("tig"))
                        {
                            foreach (XmlNode tnote in tig.ChildNodes)
                            {
                                if (tnote.Name == "term")
                                {
                                    Guid termid = new Guid(tnote.Attributes["id"].Value);
                                    term.Text = tnote.InnerText;
                                    term.ID = termid;
                                }
                                else if (tnote.Name == "termNote")
                                {
                                    String type = tnote.Attributes["type"].Value;
                                    if (type == "termType")
                                    {
                                        // Only abbreviation and notterm change the type; any other
                                        // value, including term, keeps Term.
                                        switch (tnote.InnerText.ToLowerInvariant())
                                        {
                                            case "abbreviation": term.Type = TermType.Abbreviation; break;
                                            case "notterm": term.Type = TermType.NotTerm; break;
                                        }
                                    }
                                    if (type == "partOfSpeech")
                                    {
                                        // Unknown part-of-speech names keep Unspecified.
                                        switch (tnote.InnerText.ToLowerInvariant())
                                        {
                                            case "adjective": term.PartOfSpeech = PartOfSpeech.Adjective; break;
                                            case "adverb": term.PartOfSpeech = PartOfSpeech.Adverb; break;
                                            case "noun": term.PartOfSpeech = PartOfSpeech.Noun; break;
                                            case "preposition": term.PartOfSpeech = PartOfSpeech.Preposition; break;
                                            case "verb": term.PartOfSpeech = PartOfSpeech.Verb; break;
                                            case "other": term.PartOfSpeech = PartOfSpeech.Other; break;
                                        }
                                    }
                                    // An abbreviatedForm note becomes an Abbreviation subterm.
                                    // Only the change date and user are read, because the export
                                    // carries no creation data for subterms.
                                    if (type == "abbreviatedForm")
                                    {
                                        SubTerm subterm = new SubTerm();
                                        subterm.ID = new Guid(tnote.Attributes["id"].Value);
                                        subterm.Type = TermType.Abbreviation;
                                        subterm.Text = tnote.InnerText;
                                        subterm.ChangeDate = DateTime.Parse(tnote.Attributes["changedate"].Value);
                                        subterm.ChangeUser = tnote.Attributes["changeuser"].Value;
                                        term.SubTerms.Add(subterm, null);
                                    }
                                }
                                else if (tnote.Name == "descrip")
                                {
                                    SubTerm subterm = new SubTerm();
                                    subterm.ID = new Guid(tnote.Attributes["id"].Value);
                                    subterm.Type = TermType.Description;
                                    subterm.Text = tnote.InnerText;
                                    subterm.ChangeDate = DateTime.Parse(tnote.Attributes["changedate"].Value);
                                    subterm.ChangeUser = tnote.Attributes["changeuser"].Value;
                                    term.SubTerms.Add(subterm, null);
                                }
                                else if (tnote.Name == "transacGrp")
                                {
                                    // An origination group sets the creation user and date, a
                                    // modification group the change user and date; a transacGrp
                                    // without a transac child throws here.
                                    XmlNode transacnode = tnote.SelectSingleNode("transac");
                                    if (transacnode.Attributes["type"].Value == "transactionType" && transacnode.InnerText == "origination")
                                    {
                                        term.CreateUser = tnote.SelectSingleNode("transacNote").InnerText;
                                        term.CreateDate = DateTime.Parse(tnote.SelectSingleNode("date").InnerText);
                                    }
                                    else if (transacnode.Attributes["type"].Value == "transactionType" && transacnode.InnerText == "modification")
                                    {
                                        term.ChangeUser = tnote.SelectSingleNode("transacNote").InnerText;
                                        term.ChangeDate = DateTime.Parse(tnote.SelectSingleNode("date").InnerText);
                                    }
                                }
                            }
                        }

                        // Process main term
                        if (maintermdict.ContainsKey(term.ID))
                        {
                            // Existing term: an update is considered only when the imported term
                            // was changed after the export.
                            if (term.ChangeDate > exportdate)
                            {
                                MainTerm oldterm = maintermdict[term.ID];
                                // The prompt text is prepared before the mode check, even when no
                                // box is shown.
                                string msg = string.Format(LanguageTexts.DefaultTexts.GetText("Terminology.ImportTermYesNo"),
                                    oldterm.Text, oldterm.Type, oldterm.Culture.Name, oldterm.Category,
                                    oldterm.PartOfSpeech, term.Text, term.Type, term.Culture.Name,
                                    term.Category, term.PartOfSpeech);
                                // External always updates. Internal updates only if the local copy
                                // is unchanged since the export. Auto updates if the imported
                                // change is newer than the local one. Manual updates if the local
                                // copy is older than the export, or, when it is newer, if the user
                                // answers Yes. Example with export at T, local change at T+1 and
                                // imported change at T+2: Internal skips, Auto updates, Manual
                                // asks. A local change exactly at T makes Manual skip.
                                if (importmode == ImportModes.External ||
                                    (importmode == ImportModes.Internal && oldterm.ChangeDate <= exportdate)
                                    || (importmode == ImportModes.Auto && term.ChangeDate > oldterm.ChangeDate)
                                    || (importmode == ImportModes.Manual && oldterm.ChangeDate < exportdate)
                                    || ((importmode == ImportModes.Manual && oldterm.ChangeDate > exportdate) && MessageBox.Show(msg, "", MessageBoxButtons.YesNo) == DialogResult.Yes))
                                    UpdateTerm(term, maintermdict[term.ID], action);
                            }

                            // Subterms of an existing term are matched by id. Known ones follow
                            // the same rules; unknown ones are inserted and added to the cached
                            // term and to m_cache.SubTerms.
                            foreach (SubTerm txt in term.SubTerms.Keys)
                            {
                                if (subtermdict.ContainsKey(txt.ID))
                                {
                                    if (txt.ChangeDate > exportdate)
                                    {
                                        SubTerm oldterm = subtermdict[txt.ID];
                                        string msg = string.Format(LanguageTexts.DefaultTexts.GetText("Terminology.ImportSubTermYesNo"),
                                            oldterm.Text, oldterm.Type, txt.Text, txt.Type);
                                        if (importmode == ImportModes.External ||
                                            (importmode == ImportModes.Internal && oldterm.ChangeDate <= exportdate)
                                            || (importmode == ImportModes.Auto && txt.ChangeDate > oldterm.ChangeDate)
                                            || (importmode == ImportModes.Manual && oldterm.ChangeDate < exportdate)
                                            || ((importmode == ImportModes.Manual && oldterm.ChangeDate > exportdate) && MessageBox.Show(msg, "", MessageBoxButtons.YesNo) == DialogResult.Yes))
                                            UpdateSubTerm(txt, subtermdict[txt.ID], action);
                                    }
                                }
                                else
                                {
                                    subtermdict.Add(txt.ID, txt);
                                    // The new subterm is attached to the cached term, not the
                                    // imported object, so its termid is the existing term's id.
                                    AddSubTerm(maintermdict[term.ID], txt, action);
                                    maintermdict[term.ID].SubTerms.Add(txt, null);
                                    m_cache.SubTerms.Add(txt, maintermdict[term.ID]);
                                }
                            }
                            // Existing terms keep their relation; the termEntry id is not applied
                            // to them.
                            continue;
                        }

                        // New term: it is recorded first, so a later langSet with the same id is
                        // treated as existing, and then inserted together with its relation row.
                        maintermdict.Add(term.ID, term);
                        AddTerm(term, id, action);
                        TermRelation relation;
                        // Reuses a relation that is already cached or was created earlier in this
                        // import; otherwise a new relation with the termEntry id is created.
                        if (termrelations.ContainsKey(id))
                            relation = termrelations[id];
                        else
                        {
                            relation = new TermRelation();
                            relation.TermRelationID = id;
                            relation.TermsRelated = new List<MainTerm>();
                            termrelations.Add(id, relation);
                        }
                        relation.TermsRelated.Add(term);
                        m_cache.Terms.Add(term, relation);
                        foreach (SubTerm t in term.SubTerms.Keys)
                        {
                            // Subterms of a new term are inserted after the term, so the row their
                            // termid refers to already exists.
                            AddSubTerm(maintermdict[term.ID], t, action);
                            m_cache.SubTerms.Add(t, maintermdict[term.ID]);
                        }
                    }
                }
                // Commits once every entry has been written.
                action.Commit();
            }
            catch (Exception)
            {
                action.Rollback();
                throw;
            }
        }
    }

    /// <summary>
    /// Cleans up the data source, should be called before discarding it.
    /// </summary>
    public override void Dispose() { }

    /// <summary>
    /// Cose the connection/file
    /// </summary>
    public override void Close() { }


    /// <summary>
    /// Inserts a term with its given id and a relation row joining it to relationid, both in the
    /// caller's transaction; the cache is not touched.
    /// </summary>
    private void AddTerm(MainTerm term, Guid relationid, DbTransaction action)
    {
        DbCommand cmd = m_dbfactory.CreateCommand(action, "insert into tbl_term(id, type, txt, culture, category, partofspeech, createdate, createusr, changedate, changeusr) values(:id, :type, :txt, :cul, :cat, :pos, :crd, :cru, :chd, :chu)");
        cmd.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Guid, term.ID));
        cmd.Parameters.Add(m_dbfactory.CreateParameter("type", DbType.String, term.Type.ToString()));
        cmd.Parameters.Add(m_dbfactory.CreateParameter("txt", DbType.String, term.Text));
        cmd.Parameters.Add(m_dbfactory.CreateParameter("cul", DbType.String, term.Culture.Name));
        cmd.Parameters.Add(m_dbfactory.CreateParameter("cat", DbType.String, term.Category));
        cmd.Parameters.Add(m_dbfactory.CreateParameter("pos", DbType.String, term.PartOfSpeech.ToString()));
        cmd.Parameters.Add(m_dbfactory.CreateParameter("crd", DbType.DateTime, term.CreateDate));
        cmd.Parameters.Add(m_dbfactory.CreateParameter("cru", DbType.String, term.CreateUser));
        cmd.Parameters.Add(m_dbfactory.CreateParameter("chd", DbType.DateTime, term.ChangeDate));
        cmd.Parameters.Add(m_dbfactory.CreateParameter("chu", DbType.String, term.ChangeUser));
        cmd.ExecuteNonQuery();
        cmd = m_dbfactory.CreateCommand(action, "insert into tbl_termrelation(id, termid) values(:id, :termid)");
        cmd.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Guid, relationid));
        cmd.Parameters.Add(m_dbfactory.CreateParameter("termid", DbType.Guid, term.ID));
        cmd.ExecuteNonQuery();
    }
    /// <summary>
    /// Inserts a subterm row under mainterm's id in the caller's transaction; the cache is not
    /// touched.
    /// </summary>
    private void AddSubTerm(MainTerm mainterm, SubTerm subterm, DbTransaction action)
    {
        DbCommand cmd = m_dbfactory.CreateCommand(action, "insert into tbl_subterm(id, termid, type, txt, createdate, createusr, changedate, changeusr) values(:id, :termid, :type, :txt, :crd, :cru, :chd, :chu)");
        cmd.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Guid, subterm.ID));
        cmd.Parameters.Add(m_dbfactory.CreateParameter("termid", DbType.Guid, mainterm.ID));
        cmd.Parameters.Add(m_dbfactory.CreateParameter("type", DbType.String, subterm.Type.ToString()));
        cmd.Parameters.Add(m_dbfactory.CreateParameter("txt", DbType.String, subterm.Text));
        cmd.Parameters.Add(m_dbfactory.CreateParameter("crd", DbType.DateTime, subterm.CreateDate));
        cmd.Parameters.Add(m_dbfactory.CreateParameter("cru", DbType.String, subterm.CreateUser));
        cmd.Parameters.Add(m_dbfactory.CreateParameter("chd", DbType.DateTime, subterm.ChangeDate));
        cmd.Parameters.Add(m_dbfactory.CreateParameter("chu", DbType.String, subterm.ChangeUser));
        cmd.ExecuteNonQuery();
    }

    /// <summary>
    /// Updates a MainTerm in the source and keeps the old term in sync
    /// </summary>
    /// <param name="newterm"></param>
    /// <param name="oldterm"></param>
    private void UpdateTerm(MainTerm newterm, MainTerm oldterm, DbTransaction action)
    {
        // The command starts with empty text. Parameters are added as differences are found, and
        // the text is set at the end.
        DbCommand cmd = m_dbfactory.CreateCommand(action, "");
        // Culture and creation fields are never compared or written by this method.
        List<string> set = new List<string>();
        List<string> cond = new List<string>();
        // Each differing field adds a SET part with the new value and a WHERE part that requires
        // the old value, and copies the new value into the cached term at once.
        if (newterm.Text != oldterm.Text)
        {
            set.Add("txt=:txt"); cond.Add("txt=:oldtxt");
            cmd.Parameters.Add(m_dbfactory.CreateParameter("txt", DbType.String, newterm.Text));
            cmd.Parameters.Add(m_dbfactory.CreateParameter("oldtxt", DbType.String, oldterm.Text));
            oldterm.Text = newterm.Text;
        }
        if (newterm.Type != oldterm.Type)
        {
            set.Add("type=:type"); cond.Add("type=:oldtype");
            cmd.Parameters.Add(m_dbfactory.CreateParameter("type", DbType.String, newterm.Type.ToString()));
            cmd.Parameters.Add(m_dbfactory.CreateParameter("oldtype", DbType.String, oldterm.Type.ToString()));
            oldterm.Type = newterm.Type;
        }
        if (newterm.Category != oldterm.Category)
        {
            set.Add("category=:category"); cond.Add("category=:oldcategory");
            cmd.Parameters.Add(m_dbfactory.CreateParameter("category", DbType.String, newterm.Category.ToString()));
            cmd.Parameters.Add(m_dbfactory.CreateParameter("oldcategory", DbType.String, oldterm.Category.ToString()));
            oldterm.Category = newterm.Category;
        }
        if (newterm.PartOfSpeech != oldterm.PartOfSpeech)
        {
            set.Add("partofspeech=:partofspeech"); cond.Add("partofspeech=:oldpartofspeech");
            cmd.Parameters.Add(m_dbfactory.CreateParameter("partofspeech", DbType.String, newterm.PartOfSpeech.ToString()));
            cmd.Parameters.Add(m_dbfactory.CreateParameter("oldpartofspeech", DbType.String, oldterm.PartOfSpeech.ToString()));
            oldterm.PartOfSpeech = newterm.PartOfSpeech;
        }
        // A differing change date also writes the change user; a differing user with equal dates
        // is not written.
        if (newterm.ChangeDate != oldterm.ChangeDate)
        {
            set.Add("changedate=:changedate"); cond.Add("changedate=:oldchangedate");
            cmd.Parameters.Add(m_dbfactory.CreateParameter("changedate", DbType.DateTime, newterm.ChangeDate));
            cmd.Parameters.Add(m_dbfactory.CreateParameter("oldchangedate", DbType.DateTime, oldterm.ChangeDate));
            oldterm.ChangeDate = newterm.ChangeDate;
            set.Add("changeusr=:changeusr"); cond.Add("changeusr=:oldchangeusr");
            cmd.Parameters.Add(m_dbfactory.CreateParameter("changeusr", DbType.String, newterm.ChangeUser.ToString()));
            cmd.Parameters.Add(m_dbfactory.CreateParameter("oldchangeusr", DbType.String, oldterm.ChangeUser.ToString()));
            oldterm.ChangeUser = newterm.ChangeUser;
        }
        // Only perform update query if something got updated
        if (set.Count > 0)
        {
            // Where all old entries stay as they are in the source (optimistic locking)
            string commandtext = string.Format("update tbl_term set {0} where {1} and id=:id", string.Join(",", set.ToArray()), string.Join(" AND ", cond.ToArray()));
            // Example: only the text differs, Datei to Akte, giving update tbl_term set txt=:txt
            // where txt=:oldtxt and id=:id. If the row no longer holds the old text, no row
            // changes and no error is raised, while the cached term already holds the new values.
            cmd.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Guid, oldterm.ID));
            cmd.CommandText = commandtext;
            cmd.ExecuteNonQuery();
        }
    }
    /// <summary>
    /// Updates a SubTerm in the source and keeps the old term in sync
    /// </summary>
    /// <param name="newterm"></param>
    /// <param name="oldterm"></param>
    private void UpdateSubTerm(SubTerm newterm, SubTerm oldterm, DbTransaction action)
    {
        // Same scheme as the MainTerm overload, limited to the text, type and change data of
        // tbl_subterm.
        DbCommand cmd = m_dbfactory.CreateCommand(action, "");
        List<string> set = new List<string>();
        List<string> cond = new List<string>();
        // Each differing field is both added to the statement and copied into the cached subterm.
        if (newterm.Text != oldterm.Text)
        {
            set.Add("txt=:txt"); cond.Add("txt=:oldtxt");
            cmd.Parameters.Add(m_dbfactory.CreateParameter("txt", DbType.String, newterm.Text));
            cmd.Parameters.Add(m_dbfactory.CreateParameter("oldtxt", DbType.String, oldterm.Text));
            oldterm.Text = newterm.Text;
        }
        if (newterm.Type != oldterm.Type)
        {
            set.Add("type=:type"); cond.Add("type=:oldtype");
            cmd.Parameters.Add(m_dbfactory.CreateParameter("type", DbType.String, newterm.Type.ToString()));
            cmd.Parameters.Add(m_dbfactory.CreateParameter("oldtype", DbType.String, oldterm.Type.ToString()));
            oldterm.Type = newterm.Type;
        }
        // As for main terms, the change user is written only together with a differing change
        // date.
        if (newterm.ChangeDate != oldterm.ChangeDate)
        {
            set.Add("changedate=:changedate"); cond.Add("changedate=:oldchangedate");
            cmd.Parameters.Add(m_dbfactory.CreateParameter("changedate", DbType.DateTime, newterm.ChangeDate));
            cmd.Parameters.Add(m_dbfactory.CreateParameter("oldchangedate", DbType.DateTime, oldterm.ChangeDate));
            oldterm.ChangeDate = newterm.ChangeDate;
            set.Add("changeusr=:changeusr"); cond.Add("changeusr=:oldchangeusr");
            cmd.Parameters.Add(m_dbfactory.CreateParameter("changeusr", DbType.String, newterm.ChangeUser.ToString()));
            cmd.Parameters.Add(m_dbfactory.CreateParameter("oldchangeusr", DbType.String, oldterm.ChangeUser.ToString()));
            oldterm.ChangeUser = newterm.ChangeUser;
        }
        // Only perform update query if something got updated
        if (set.Count > 0)
        {
            // Where all old entries stay as they are in the source (optimistic locking)
            string commandtext = string.Format("update tbl_subterm set {0} where {1} and id=:id", string.Join(",", set.ToArray()), string.Join(" AND ", cond.ToArray()));
            // If any old value no longer matches the row, nothing is updated and no error is
            // raised.
            cmd.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Guid, oldterm.ID));
            cmd.CommandText = commandtext;
            cmd.ExecuteNonQuery();
        }
    }

    /// <summary>
    /// Updates the given term in the database and the cached copy. 
    /// </summary>
    /// <param name="iterm"></param>
    public override void UpdateTerm(ITerm iterm)
    {
        // MainTerm and SubTerm are handled; any other ITerm is ignored.
        if (iterm is MainTerm)
        {
            MainTerm term = (MainTerm)iterm;
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                // The stored row is read first, and only a difference in the compared columns
                // leads to a write. When no row is found, changed stays false and nothing is
                // written.
                bool changed = false;
                DbCommand cmd = m_dbfactory.CreateCommand(conn, "select * from tbl_term where id=:id");
                cmd.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Guid, term.ID));
                using (DbDataReader dr = cmd.ExecuteReader())
                {
                    if (dr.Read())
                    {
                        // Culture is compared by language only, so a change limited to the region
                        // is not detected; enum values are compared by name with the stored text.
                        if (!term.Type.ToString().Equals(dr["type"]) ||
                            !term.Text.Equals(dr["txt"]) ||
                            !Telvinia.Globalization.Culture.IsSameLanguage(term.Culture, CulFac.FromIETF((string)dr["culture"])) ||
                            !term.Category.Equals(dr["category"]) ||
                            !term.PartOfSpeech.ToString().Equals(dr["partofspeech"]))
                        {
                            changed = true;
                        }
                    }
                }
                if (changed)
                {
                    // The passed object gets the new change time and user before the write, so it
                    // matches the written row.
                    term.ChangeDate = DateTime.Now;
                    term.ChangeUser = m_temaster.Username;
                    // All editable columns are written at once with PostgreSQL's multi-column SET
                    // form.
                    cmd = m_dbfactory.CreateCommand(conn, "update tbl_term set(type, txt, culture, category, partofspeech, changedate, changeusr) =(:type, :txt, :cul, :cat, :pos, :cd, :cu) where id=:id");
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("type", DbType.String, term.Type.ToString()));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("txt", DbType.String, term.Text));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("cul", DbType.String, term.Culture.Name));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("cat", DbType.String, term.Category));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("pos", DbType.String, term.PartOfSpeech.ToString()));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("cd", DbType.DateTime, term.ChangeDate));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("cu", DbType.String, term.ChangeUser));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Guid, term.ID));
                    cmd.ExecuteNonQuery();
                }
            }
        }
        else if (iterm is SubTerm)
        {
            SubTerm term = (SubTerm)iterm;
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                bool changed = false;
                DbCommand cmd = m_dbfactory.CreateCommand(conn, "select * from tbl_subterm where id=:id");
                cmd.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Guid, term.ID));
                using (DbDataReader dr = cmd.ExecuteReader())
                {
                    if (dr.Read())
                    {
                        // For subterms, only type and text are compared.
                        if (!term.Type.ToString().Equals(dr["type"]) ||
                            !term.Text.Equals(dr["txt"]))
                        {
                            changed = true;
                        }
                    }
                }
                if (changed)
                {
                    term.ChangeDate = DateTime.Now;
                    term.ChangeUser = m_temaster.Username;
                    cmd = m_dbfactory.CreateCommand(conn, "update tbl_subterm set(type, txt, changedate, changeusr) =(:type, :txt, :cd, :cu) where id=:id");
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("type", DbType.String, term.Type.ToString()));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("txt", DbType.String, term.Text));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("cd", DbType.DateTime, term.ChangeDate));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("cu", DbType.String, term.ChangeUser));
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Guid, term.ID));
                    cmd.ExecuteNonQuery();
                }
            }
        }
    }

    /// <summary>
    /// Deletes the term in question
    /// </summary>
    /// <param name="term">term to delete</param>
    /// <param name="deleterelated">if set, delete also all related terms, 
    /// otherwise delete this term only in this culture</param>
    public override void DeleteTerm(ITerm term, bool deleterelated)
    {
        if (term is MainTerm)
        {
            MainTerm mainterm = (MainTerm)term;
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                // The nested select finds every relation containing this term and deletes all
                // their member terms, in every language. Foreign keys with ON DELETE CASCADE, as
                // UpgradeToVersion5 creates them, remove their subterms and relation rows.
                if (deleterelated)
                {
                    // Deletes the term and all related terms
                    DbCommand cmd = m_dbfactory.CreateCommand(conn, "delete from tbl_term where id in (select tbl_termrelation.termid from tbl_termrelation where tbl_termrelation.id in (select id from tbl_termrelation where termid=:id))");
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Guid, term.ID));
                    cmd.ExecuteNonQuery();
                    // The cache drops every member of the term's cached relation, which holds only
                    // the loaded languages.
                    if (m_cache.Terms.ContainsKey(mainterm))
                        foreach (MainTerm related in m_cache.Terms[mainterm].TermsRelated)
                            m_cache.Terms.Remove(related);
                }
                else
                {
                    // Deletes only this entry
                    DbCommand cmd = m_dbfactory.CreateCommand(conn, "delete from tbl_term where id=:id");
                    // Deletes just this term. Its relation row goes with it through the cascade,
                    // and the relation remains for the other members.
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Guid, term.ID));
                    cmd.ExecuteNonQuery();
                    if (m_cache.Terms.ContainsKey(mainterm))
                    {
                        // The term leaves its relation's member list before it leaves the map,
                        // because the relation is found through the map.
                        m_cache.Terms[mainterm].TermsRelated.Remove(mainterm);
                        m_cache.Terms.Remove(mainterm);
                    }
                }
            }
        }
        else if (term is SubTerm)
        {
            SubTerm subterm = (SubTerm)term;
            using (DbConnection conn = m_dbfactory.OpenConnection())
            {
                DbCommand cmd = m_dbfactory.CreateCommand(conn, "delete from tbl_subterm where id=:id");
                cmd.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Guid, term.ID));
                cmd.ExecuteNonQuery();
            }
            // m_cache.SubTerms maps a subterm to its main term, and that term's sorted list is
            // where the subterm is removed.
            if (m_cache.SubTerms.ContainsKey(subterm))
            {
                m_cache.SubTerms[subterm].SubTerms.Remove(subterm);
                m_cache.SubTerms.Remove(subterm);
            }
        }
    }

    /// <summary>
    /// Deletes multiple terms at once
    /// </summary>
    /// <param name="terms">list of terms to delete</param>
    /// <param name="deleterelated">if set, delete also all related terms, 
    /// otherwise delete this term only in this culture</param>
    public override void DeleteTerms(List<ITerm> terms, bool deleterelated)
    {
        // Same rules as DeleteTerm for each item, on one shared connection without a transaction,
        // so an error partway leaves the earlier deletions in place.
        using (DbConnection conn = m_dbfactory.OpenConnection())
        {
            foreach (ITerm term in terms)
            {
                if (term is MainTerm)
                {
                    MainTerm mainterm = (MainTerm)term;
                    if (deleterelated)
                    {
                        // Deletes the term and all related terms
                        DbCommand cmd = m_dbfactory.CreateCommand(conn, "delete from tbl_term where id in (select tbl_termrelation.termid from tbl_termrelation where tbl_termrelation.id in (select id from tbl_termrelation where termid=:id))");
                        cmd.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Guid, term.ID));
                        cmd.ExecuteNonQuery();
                        if (m_cache.Terms.ContainsKey(mainterm))
                            foreach (MainTerm related in m_cache.Terms[mainterm].TermsRelated)
                                m_cache.Terms.Remove(related);
                    }
                    else
                    {
                        // Deletes only this entry
                        DbCommand cmd = m_dbfactory.CreateCommand(conn, "delete from tbl_term where id=:id");
                        cmd.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Guid, term.ID));
                        cmd.ExecuteNonQuery();
                        if (m_cache.Terms.ContainsKey(mainterm))
                        {
                            m_cache.Terms[mainterm].TermsRelated.Remove(mainterm);
                            m_cache.Terms.Remove(mainterm);
                        }
                    }
                }
                else if (term is SubTerm)
                {
                    SubTerm subterm = (SubTerm)term;
                    DbCommand cmd = m_dbfactory.CreateCommand(conn, "delete from tbl_subterm where id=:id");
                    cmd.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Guid, term.ID));
                    cmd.ExecuteNonQuery();
                    if (m_cache.SubTerms.ContainsKey(subterm))
                    {
                        m_cache.SubTerms[subterm].SubTerms.Remove(subterm);
                        m_cache.SubTerms.Remove(subterm);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Adds a new term and update the cache
    /// </summary>
    /// <param name="text">text of the term</param>
    /// <param name="cul">culture of the term</param>
    /// <returns></returns>
    public override MainTerm AddTerm(TermType type, string text, Cul cul, string category,
        PartOfSpeech pos, TermRelation relation)
    {
        using (DbConnection conn = m_dbfactory.OpenConnection())
        {
            DbTransaction action = conn.BeginTransaction();
            try
            {
                MainTerm term = new MainTerm();
                term.ID = Guid.NewGuid();
                term.Type = type;
                // The text is trimmed, so '  Datei ' is stored as 'Datei'. The id is a new random
                // Guid, and the create and change stamps both use the current user and time.
                term.Text = text.Trim();
                term.Culture = cul;
                term.Category = category;
                term.PartOfSpeech = pos;
                term.CreateUser = m_temaster.Username;
                term.CreateDate = DateTime.Now;
                term.ChangeUser = m_temaster.Username;
                term.ChangeDate = DateTime.Now;
                term.SubTerms = new SortedList<ITerm, object>(new TermComparer());

                DbCommand cmd = m_dbfactory.CreateCommand(action, "insert into tbl_term(id, type, txt, culture, category, partofspeech, createdate, createusr, changedate, changeusr) values(:id, :type, :txt, :cul, :cat, :pos, :crd, :cru, :chd, :chu)");
                cmd.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Guid, term.ID));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("type", DbType.String, term.Type.ToString()));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("txt", DbType.String, term.Text));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("cul", DbType.String, term.Culture.Name));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("cat", DbType.String, term.Category));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("pos", DbType.String, term.PartOfSpeech.ToString()));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("crd", DbType.DateTime, term.CreateDate));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("cru", DbType.String, term.CreateUser));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("chd", DbType.DateTime, term.ChangeDate));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("chu", DbType.String, term.ChangeUser));

                cmd.ExecuteNonQuery();

                Guid relationid;
                // A given relation is joined by this term; null starts a new relation with a new
                // id.
                if (relation != null)
                    relationid = relation.TermRelationID;
                else
                    relationid = Guid.NewGuid();

                cmd = m_dbfactory.CreateCommand(conn, "insert into tbl_termrelation(id, termid) values(:id, :termid)");
                cmd.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Guid, relationid));
                cmd.Parameters.Add(m_dbfactory.CreateParameter("termid", DbType.Guid, term.ID));
                cmd.ExecuteNonQuery();
                // The cache is changed only after the commit, so a failed insert leaves it as it
                // was.
                action.Commit();

                if (relation != null)
                    relation.TermsRelated.Add(term);
                else
                {
                    // The new relation object is reachable only through m_cache.Terms.
                    relation = new TermRelation();
                    relation.TermRelationID = relationid;
                    relation.TermsRelated = new List<MainTerm>();
                    relation.TermsRelated.Add(term);
                }
                m_cache.Terms.Add(term, relation);

                return term;
            }
            catch (Exception)
            {
                action.Rollback();
                throw;
            }
        }
    }
    /// <summary>
    /// Adds a new subterm and update the cache
    /// </summary>
    /// <param name="term">MainTerm to add a subterm</param>
    /// <param name="type">subterm type</param>
    /// <param name="text">text of the term</param>
    /// <returns></returns>
    public override SubTerm AddSubTerm(MainTerm term, TermType type, string text)
    {
        // Inserts a subterm of term on a new connection without a transaction, then adds it to the
        // term's sorted list and to m_cache.SubTerms; the text is trimmed and the id is new.
        using (DbConnection conn = m_dbfactory.OpenConnection())
        {
            SubTerm subterm = new SubTerm();
            subterm.ID = Guid.NewGuid();
            subterm.Text = text.Trim();
            subterm.Type = type;
            subterm.CreateDate = DateTime.Now;
            subterm.CreateUser = m_temaster.Username;
            subterm.ChangeDate = DateTime.Now;
            subterm.ChangeUser = m_temaster.Username;

            DbCommand cmd = m_dbfactory.CreateCommand(conn, "insert into tbl_subterm(id, termid, type, txt, createdate, createusr, changedate, changeusr) values(:id, :termid, :type, :txt, :crd, :cru, :chd, :chu)");
            cmd.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Guid, subterm.ID));
            cmd.Parameters.Add(m_dbfactory.CreateParameter("termid", DbType.Guid, term.ID));
            cmd.Parameters.Add(m_dbfactory.CreateParameter("type", DbType.String, subterm.Type.ToString()));
            cmd.Parameters.Add(m_dbfactory.CreateParameter("txt", DbType.String, subterm.Text));
            cmd.Parameters.Add(m_dbfactory.CreateParameter("crd", DbType.DateTime, subterm.CreateDate));
            cmd.Parameters.Add(m_dbfactory.CreateParameter("cru", DbType.String, subterm.CreateUser));
            cmd.Parameters.Add(m_dbfactory.CreateParameter("chd", DbType.DateTime, subterm.ChangeDate));
            cmd.Parameters.Add(m_dbfactory.CreateParameter("chu", DbType.String, subterm.ChangeUser));
            cmd.ExecuteNonQuery();

            term.SubTerms.Add(subterm, null);
            m_cache.SubTerms.Add(subterm, term);

            return subterm;
        }
    }

    /// <summary>
    /// Creates terminology entries with given source culture and text
    /// </summary>
    /// <param name="dataTable">table with data</param>
    /// <param name="casesensitive">case sensitive tokenizing and table lookup</param>
    /// <param name="translate">translate what can be translated</param>
    public override void CreateEntries(DataTable dataTable, bool casesensitive, bool translate)
    {
        // Without a loaded cache there are no known terms to compare against, so nothing is done.
        if (m_cache == null)
            return;

        // Add case insensitiveness or casesensitiveness
        Dictionary<string, int> sourcetermdict = new Dictionary<string, int>();
        // sourcetermdict counts occurrences of known texts. Existing main term texts and
        // non-description subterm texts start at 0, words added by this run start at 1, and each
        // later hit adds 1.
        foreach (KeyValuePair<MainTerm, TermRelation> keyvalue in m_cache.Terms)
        {
            if (!sourcetermdict.ContainsKey(keyvalue.Key.Text))
                sourcetermdict.Add(keyvalue.Key.Text, 0);

            foreach (SubTerm comment in keyvalue.Key.SubTerms.Keys)
            {
                // Descriptions are free text and are not treated as terms.
                if (comment.Type != TermType.Description && !sourcetermdict.ContainsKey(comment.Text))
                    sourcetermdict.Add(comment.Text, 0);
            }
        }

        // Get each row from datatable and tokenize contents
        using (DbConnection conn = m_dbfactory.OpenConnection())
        {
            // count drives the progress report: with 50 rows, the 26th row reports 25 * 100 / 50 =
            // 50 percent.
            int count = 0;
            foreach (DataRow r in dataTable.Rows)
            {
                // Cancellation is checked once per row; entries created for earlier rows stay
                // committed.
                if (CancellationPending)
                    return;
                ReportProgress((count++) * 100 / dataTable.Rows.Count);

                // The column name joins txt| with the source culture's string form; the cell must
                // hold a string.
                string txt = (string)r["txt" + "|" + sourceCulture];

                TEContentType ct = TEContentType.ParseContentType(r["contenttype"]);
                // The text is run through SubstituteXMLText according to the row's content type
                // before it is split into words.
                txt = StringOps.SubstituteXMLText(txt, true, true, ct);
                List<string> words = StringOps.SplitWords(txt, true);
                // Reads words as termentries into database
                foreach (string word in words)
                {
                    string text = word;
                    // In case-insensitive runs each word is lowercased with the source culture
                    // before it is looked up and stored.
                    if (!casesensitive)
                        text = ExtString.ToLower(word, sourceCulture);
                    // An unknown word becomes a new source-culture term in its own relation, each
                    // in its own transaction.
                    if (!sourcetermdict.ContainsKey(text))
                    {
                        DbTransaction action = conn.BeginTransaction();
                        try
                        {
                            MainTerm term = new MainTerm();
                            term.ID = Guid.NewGuid();
                            term.Type = TermType.Term;
                            term.Text = text;
                            term.Culture = sourceCulture;
                            term.Category = "";
                            term.PartOfSpeech = PartOfSpeech.Unspecified;
                            term.CreateUser = m_temaster.Username;
                            term.CreateDate = DateTime.Now;
                            term.ChangeUser = m_temaster.Username;
                            term.ChangeDate = DateTime.Now;
                            term.SubTerms = new SortedList<ITerm, object>(new TermComparer());

                            DbCommand cmd = m_dbfactory.CreateCommand(action, "insert into tbl_term(id, type, txt, culture, category, partofspeech, createdate, createusr, changedate, changeusr) values(:id, :type, :txt, :cul, :cat, :pos, :crd, :cru, :chd, :chu)");
                            cmd.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Guid, term.ID));
                            cmd.Parameters.Add(m_dbfactory.CreateParameter("type", DbType.String, term.Type.ToString()));
                            cmd.Parameters.Add(m_dbfactory.CreateParameter("txt", DbType.String, term.Text));
                            cmd.Parameters.Add(m_dbfactory.CreateParameter("cul", DbType.String, term.Culture.Name));
                            cmd.Parameters.Add(m_dbfactory.CreateParameter("cat", DbType.String, term.Category));
                            cmd.Parameters.Add(m_dbfactory.CreateParameter("pos", DbType.String, term.PartOfSpeech.ToString()));
                            cmd.Parameters.Add(m_dbfactory.CreateParameter("crd", DbType.DateTime, term.CreateDate));
                            cmd.Parameters.Add(m_dbfactory.CreateParameter("cru", DbType.String, term.CreateUser));
                            cmd.Parameters.Add(m_dbfactory.CreateParameter("chd", DbType.DateTime, term.ChangeDate));
                            cmd.Parameters.Add(m_dbfactory.CreateParameter("chu", DbType.String, term.ChangeUser));
                            cmd.ExecuteNonQuery();

                            // Every new word gets a fresh relation id, so source words are never
                            // grouped with each other.
                            Guid relationid = Guid.NewGuid();
                            cmd = m_dbfactory.CreateCommand(conn, "insert into tbl_termrelation(id, termid) values(:id, :termid)");
                            cmd.Parameters.Add(m_dbfactory.CreateParameter("id", DbType.Guid, relationid));
                            cmd.Parameters.Add(m_dbfactory.CreateParameter("termid", DbType.Guid, term.ID));
                            cmd.ExecuteNonQuery();
                            action.Commit();

                            TermRelation relation = new TermRelation();
                            relation.TermRelationID = relationid;
                            relation.TermsRelated = new List<MainTerm>();
                            relation.TermsRelated.Add(term);
                            // The cache is updated after the commit.
                            m_cache.Terms.Add(term, relation);

                            // the target text of a row of one word is the target term
                            string tgt = translate && words.Count == 1 ? StringOps.SubstituteXMLText(r["txt" + "|" + TargetCulture].ToString(), true, true, ct) : "";
                            // With translate on and a row of exactly one word, the row's
                            // target-culture text joins the same relation as a target term through
                            // the public AddTerm, which opens its own connection. Rows with more
                            // words, or with an empty target, add nothing.
                            if (tgt.Trim() != "")
                                AddTerm(TermType.Term, tgt, TargetCulture, "", PartOfSpeech.Unspecified, relation);

                            // Recorded with count 1; continue skips the increment below.
                            sourcetermdict.Add(text, 1);
                            continue;
                        }
                        catch (Exception)
                        {
                            action.Rollback();
                            throw;
                        }
                    }
                    // Known word: only its counter goes up.
                    sourcetermdict[text]++;
                }
            }
        }
    }
    #endregion
  }
}
