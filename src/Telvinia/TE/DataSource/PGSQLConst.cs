/*
 * Holds the PostgreSQL statement texts for users and groups, client logins and change logs, the
 * translation and header tables, data sources and their files, cultures, column definitions, user
 * configuration and row locks. Two styles appear. Texts with {0} placeholders are filled with
 * string.Format, so values land in the SQL as literal text. Texts with colon-prefixed names such
 * as :username expect command parameters bound under those names.
 */
namespace Telvinia.TE.DataSource
{
    /// <summary>
    /// Constants for postgresql SQL statements
    /// </summary>
    internal sealed class PGSQLConst
    {
        public const string FUNC_NEWUSERLOGIN = "select newuserlogin('{0}', '{1}')";
        public const string FUNC_REMNOTCONNUSERS = "select removenotconnectedusers()";
        /// <summary>
        /// A single string holding two statements, which calls the server-side createtrigger
        /// function once for tbl_translation and once for tbl_translation_header.
        /// </summary>
        public const string CMD_CREATE_TRIGGER = @"select createtrigger('tbl_translation'); select createtrigger('tbl_translation_header');";
        /// <summary>
        /// Nine placeholders match the nine listed columns in order. {2} and {3} are unquoted, so
        /// the caller must supply readonly and visible as SQL boolean literals, while the others
        /// are inserted inside quotes.
        /// </summary>
        public const string CMD_INSERT_COLDEF = @"insert into tbl_column_definitions(columnname, sourcetable, readonly, visible, columntype, displayname, xmlexportfield, defaultvalue, isunique) values ('{0}', '{1}', {2}, {3}, '{4}', '{5}', '{6}', '{7}', '{8}')";
        /// <summary>
        /// No column list is given, so the three parameters must follow the column order of
        /// tbl_groups. The same holds for the user and userconfig inserts.
        /// </summary>
        public const string CMD_INSERT_GROUP = "insert into tbl_groups values (:groupname,:grouprights,:description)";
        /// <summary>
        /// :origgroup is the group's current name, which lets a row be renamed by matching the old
        /// name while setting the new one.
        /// </summary>
        public const string CMD_UPDATE_GROUP = @"update tbl_groups set groupname = :groupname, grouprights = :grouprights,description = :description where groupname=:origgroup";
        public const string CMD_DELETE_GROUP = "delete from tbl_groups where groupname=:origgroup;";
        public const string CMD_INSERT_USER = "insert into tbl_users values (:username,:userpassword,:groupname)";
        public const string CMD_UPDATE_USER = @"update tbl_users set username=:username, userpassword=:userpassword, groupname=:groupname where username=:origuser;";
        public const string CMD_DELETE_USER = @"delete from tbl_users where username=:origuser;";
        /// <summary>
        /// Built once at type initialisation from fixed parts, giving "select username from
        /// tbl_users". It is static rather than const because string.Format is not a constant
        /// expression.
        /// </summary>
        public static string QUERY_USERNAMES = string.Format("select {0} from {1}", "username", "tbl_users");
        /// <summary>
        /// Counts the rows matching both name and password, so a result of 1 means the pair exists
        /// and 0 means it does not.
        /// </summary>
        public const string QUERY_USER = "select count(*) from tbl_users where username='{0}' and userpassword='{1}'";
        /// <summary>
        /// clientid is inserted unquoted and is therefore expected to be numeric. The query and the
        /// delete below take the same key.
        /// </summary>
        public const string QUERY_CHANGELOG = "select * from tbl_changelog where clientid = {0}";
        public const string DELETE_CHANGELOG = "delete from tbl_changelog where clientid = {0}";
        public const string DELETE_HISTORY = "delete from tbl_history";
        public const string QUERY_TRANSLATION = "select * from tbl_translation where id = {0}";
        public const string QUERY_TRANSLATION_LANG = "select id,tid,txt from tbl_translation where culture = '{0}'";
        public const string SELECT_EXPAND = "select * from tbl_expand";
        public const string DELETE_EXPAND = "delete from tbl_expand";
        public const string CMD_INSERT_EXPAND = "insert into tbl_expand(fullid,compressid,isambiguous,createdate,createusr,changedate,changeusr) values(:fullid,:compressid,:isambiguous,:createdate,:createusr,:changedate,:changeusr)";
        public const string SELECT_TRANS_HEADER = "select * from tbl_translation_header";
        public const string SELECT_TRANS = "select * from tbl_translation";
        public const string SELECT_CONNCLIENTS = "select * from tbl_connectedclients";
        public const string SELECT_DATASOURCES = "select * from tbl_datasource";
        public const string SELECT_DATASOURCE_FILES = "select * from tbl_datasource_files";
        /// <summary>
        /// E'...' is PostgreSQL escape-string syntax, so backslashes in the file name are read as
        /// escape sequences.
        /// </summary>
        public const string QUERY_DATASOURCE_FILENAME = "select * from tbl_datasource where sourcefilename = E'{0}'";
        public const string SELECT_COLDEFS = "select * from tbl_column_definitions";
        public const string SELECT_CULTURES = "select * from tbl_cultures";
        public const string QUERY_CULTURES = "select * from tbl_cultures where sourcefileid = {0}";
        public const string SELECT_USERS = "select * from tbl_users";
        public const string SELECT_GROUPS = "select * from tbl_groups";
        public const string QUERY_USERCONFIG = "select * from tbl_userconfig where username = '{0}'";
        public const string CMD_INSERT_USERCONFIG = "insert into tbl_userconfig values(:username,:section,:key,:value)";
        public const string CMD_DELETE_USERCONFIG = "delete from tbl_userconfig where username = '{0}'";
        /// <summary>
        /// The count, insert and delete rowlock statements all identify a lock by the same four
        /// values: sourcetable, tid, culture and columnname.
        /// </summary>
        public const string QUERY_COUNT_ROWLOCK = "select count(*) from tbl_rowlock where sourcetable='{0}' AND tid={1} AND culture='{2}' AND columnname='{3}'";
        public const string CMD_INSERT_ROWLOCK = "insert into tbl_rowlock(sourcetable, tid, culture, columnname, username, usersessionid) values(:sourcetable,:tid,:culture,:columnname,:username,:usersessionid)";
        public const string CMD_DELETE_ROWLOCK = "delete from tbl_rowlock where sourcetable='{0}' AND tid={1} AND culture='{2}' AND columnname='{3}'";
        public const string CMD_INSERT_DATASOURCE = "insert into tbl_datasource(sourcefilename,sourcefiletype,applicationtype) values(:sourcefilename,:sourcefiletype,:applicationtype)";
        public const string CMD_INSERT_DATASOURCE_FILES = "insert into tbl_datasource_files(sourcefiledata,filename,sourcefilecrc,datasource_id) values(:sourcefiledata,:filename,:sourcefilecrc,:datasource_id)";
        /// <summary>
        /// Returns the highest id in tbl_datasource, or null when the table is empty.
        /// </summary>
        public const string QUERY_DATASOURCE_MAX = "select max(id) from tbl_datasource";
        public const string CMD_INSERT_CULTURES = "insert into tbl_cultures(culture,replaceculture,sourcefileid,sourcefilelanguage,sourcefilecolumnindex,codepage,mappingcodepage,compression) values(:culture,:replaceculture,:sourcefileid,:sourcefilelanguage,:sourcefilecolumnindex,:codepage,:mappingcodepage,:compression)";
        /// <summary>
        /// Gives no id, leaving it to the table, whereas the header insert below supplies :id
        /// explicitly.
        /// </summary>
        public const string CMD_INSERT_TRANS = "insert into tbl_translation(tid,culture,txt,createdate,createusr,changedate,changeusr) values(:tid,:culture,:txt,:createdate,:createusr,:changedate,:changeusr)";
        public const string CMD_INSERT_TRANS_HEADER = "insert into tbl_translation_header(id,lineno,linelabel,texttype,sourcefileid,translatable,createdate,createusr,changedate,changeusr) values(:id,:lineno,:linelabel,:texttype,:sourcefileid,:translatable,:createdate,:createusr,:changedate,:changeusr)";
    }
}
