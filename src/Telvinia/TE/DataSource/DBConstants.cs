/*
 * Holds the table and column names of the translation database as public string constants, so that
 * queries, DataRow lookups and column definitions share one spelling. Nothing is computed here:
 * callers read the fields through the class name, as WinCCFlex2004DataSource does when it tags a
 * row with DBConstants.F_CONTENTTYPE_TBL_TRANS_HEADER. Several fields share a value; for example,
 * every culture field is "culture". A field's value alone therefore does not tell which table it
 * belongs to. Because these are const, their values are copied into each assembly that uses them,
 * so changing one needs those assemblies rebuilt.
 */
using Telvinia.Diagnostics;

using Telvinia.TE.Components;
using Telvinia.TE.XML;

namespace Telvinia.TE.DataSource
{
    public sealed class DBConstants
    {
        /// <summary>
        /// The constructor sets no state; every member is const and is reached through the type, so
        /// reading a name never needs an instance.
        /// </summary>
        public DBConstants()
        {
        }

        /// <summary>
        /// Each TBL_ value is the literal table name, and the F_ fields below are grouped in
        /// regions under the table they belong to.
        /// </summary>
        public const string TBL_TRANS_HEADER = "tbl_translation_header";
        public const string TBL_TRANS = "tbl_translation";
        public const string TBL_EXPAND = "tbl_expand";
        public const string TBL_CULTURES = "tbl_cultures";
        public const string TBL_DATASOURCE = "tbl_datasource";
        public const string TBL_DATASOURCE_FILES = "tbl_datasource_files";
        public const string TBL_USERS = "tbl_users";
        public const string TBL_GROUPS = "tbl_groups";
        public const string TBL_COLUMN_DEFS = "tbl_column_definitions";
        public const string TBL_ROWLOCK = "tbl_rowlock";
        public const string TBL_HISTORY = "tbl_history";
        public const string TBL_CHANGELOG = "tbl_changelog";
        public const string TBL_USERCONFIG = "tbl_userconfig";

        public const string TBL_CONNECTED_CLIENTS = "tbl_connectedclients";


        #region view constants

        /// <summary>
        /// The term fields have the same values as F_TEXT_TBL_TRANS and F_CULTURE_TBL_TRANS: txt
        /// and culture.
        /// </summary>
        public const string TBL_DICTIONARIES = "tbl_dictionaries";
        public const string F_TEXT_TBL_TERM = "txt";
        public const string F_CULTURE_TBL_TERM = "culture";
        public const string F_COUNT_TBL_TERM = "count";

        #endregion

        #region common fieldnames

        /// <summary>
        /// Common field names carry no table suffix; tbl_changelog has its own id constant,
        /// changelogid, instead of F_ID.
        /// </summary>
        public const string F_ID = "id";
        public const string F_CREATEDATE = "createdate";
        public const string F_CHANGEDATE = "changedate";
        public const string F_CREATEUSER = "createusr";
        public const string F_CHANGEUSER = "changeusr";

        #endregion

        #region tbl_translation_header

        public const string F_LINENO_TBL_TRANS_HEADER = "lineno";
        public const string F_LINELABEL_TBL_TRANS_HEADER = "linelabel";
        public const string F_TEXTTYPE_TBL_TRANS_HEADER = "texttype";
        public const string F_LENGTHID_TBL_TRANS_HEADER = "lengthid";
        public const string F_SOURCEFILEID_TBL_TRANS_HEADER = "sourcefileid";
        public const string F_TRANSLATABLE_TBL_TRANS_HEADER = "translatable";
        /// <summary>
        /// FilterSimilarity reads this column by the literal name "contenttype".
        /// WinCCFlex2004DataSource sets it to TEContentTypes.XMLText when the first culture's text
        /// starts with &lt;text&gt; and ends with &lt;/text&gt;. A different value here would no
        /// longer match that literal lookup.
        /// </summary>
        public const string F_CONTENTTYPE_TBL_TRANS_HEADER = "contenttype";

        #endregion

        #region tbl_translation
        public const string F_TID_TBL_TRANS = "tid";
        public const string F_CULTURE_TBL_TRANS = "culture";
        public const string F_TEXT_TBL_TRANS = "txt";
        /// <summary>
        /// This field has no table suffix, although it sits in the tbl_translation region.
        /// </summary>
        public const string F_EDITSTATE = "editstate";

        #endregion

        #region tbl_expand
        public const string F_FULLID_TBL_EXPAND = "fullid";
        public const string F_COMPRESSID_TBL_EXPAND = "compressid";
        /// <summary>
        /// F_COMPRESSIDD_INTERNAL has the same value as F_COMPRESSID_TBL_EXPAND, so both name the
        /// same column.
        /// </summary>
        public const string F_COMPRESSIDD_INTERNAL = "compressid";
        public const string F_ISAMBIGUOUS_TBL_EXPAND = "isambiguous";

        #endregion

        #region tbl_cultures
        public const string F_CULTURE_TBL_CULTURES = "culture";
        public const string F_REPLACECULTURE_TBL_CULTURES = "replaceculture";
        public const string F_SOURCEFILEID_TBL_CULTURES = "sourcefileid";
        public const string F_SOURCEFILELANGUAGE_TBL_CULTURES = "sourcefilelanguage";
        public const string F_SOURCEFILECOLUMNINDEX_TBL_CULTURES = "sourcefilecolumnindex";
        public const string F_CODEPAGE_TBL_CULTURES = "codepage";
        public const string F_MAPPINGCODEPAGE_TBL_CULTURES = "mappingcodepage";
        public const string F_COMPRESSION_TBL_CULTURES = "compression";

        #endregion

        #region tbl_datasource_files
        public const string F_FILEDATA_TBL_DATASOURCE_FILES = "sourcefiledata";
        public const string F_FILENAME_TBL_DATASOURCE_FILES = "filename";
        public const string F_FILECRC_TBL_DATASOURCE_FILES = "sourcefilecrc";
        public const string F_DATASOURCE_ID_TBL_DATASOURCE_FILES = "datasource_id";
        #endregion

        #region tbl_datasource
        public const string F_SOURCEFILENAME_TBL_DATASOURCE = "sourcefilename";
        public const string F_SOURCEFILETYPE_TBL_DATASOURCE = "sourcefiletype";
        public const string F_APPLICATIONTYPE_TBL_DATASOURCE = "applicationtype";
        #endregion

        #region tbl_users
        public const string F_USERNAME_TBL_USERS = "username";
        public const string F_USERPASSWD_TBL_USERS = "userpassword";
        public const string F_GROUPNAME_TBL_USERS = "groupname";
        #endregion

        #region tbl_groups
        public const string F_GROUPNAME_TBL_GROUPS = "groupname";
        public const string F_GROUPRIGHTS_TBL_GROUPS = "grouprights";
        public const string F_DESCRIPTION_TBL_GROUPS = "description";
        #endregion

        #region tbl_column_definitions
        /// <summary>
        /// These values match the keys that WinCCFlex2004DataSource.GetTranslationColumns writes as
        /// literals, such as columnname, sourcetable, readonly and visible. Renaming one here
        /// leaves those literals unchanged.
        /// </summary>
        public const string F_COLUMNNAME_TBL_COLUMN_DEFS = "columnname";
        public const string F_SOURCETABLE_TBL_COLUMN_DEFS = "sourcetable";
        public const string F_READONLY_TBL_COLUMN_DEFS = "readonly";
        public const string F_VISIBLE_TBL_COLUMN_DEFS = "visible";
        public const string F_COLUMNTYPE_TBL_COLUMN_DEFS = "columntype";
        public const string F_DISPLAYNAME_TBL_COLUMN_DEFS = "displayname";
        public const string F_DEFAULTVALUE_TBL_COLUMN_DEFS = "defaultvalue";
        public const string F_XMLEXPORT_TBL_COLUMN_DEFS = "xmlexportfield";
        public const string F_ISUNIQUE_TBL_COLUMN_DEFS = "isunique";
        #endregion

        #region tbl_rowlock
        /// <summary>
        /// tbl_rowlock and tbl_history use the same names for tid, culture, columnname, sourcetable
        /// and usersessionid.
        /// </summary>
        public const string F_SOURCETABLE_TBL_ROWLOCK = "sourcetable";
        public const string F_TID_TBL_ROWLOCK = "tid";
        public const string F_CULTURE_TBL_ROWLOCK = "culture";
        public const string F_COLUMNNAME_TBL_ROWLOCK = "columnname";
        public const string F_USERNAME_TBL_ROWLOCK = "username";
        public const string F_USERSESSIONID_TBL_ROWLOCK = "usersessionid";
        #endregion

        #region tbl_history
        public const string F_TID_TBL_HISTORY = "tid";
        public const string F_CULTURE_TBL_HISTORY = "culture";
        public const string F_COLUMNNAME_TBL_HISTORY = "columnname";
        public const string F_SOURCETABLE_TBL_HISTORY = "sourcetable";
        public const string F_IDX_TBL_HISTORY = "idx";
        public const string F_OLDVALUE_TBL_HISTORY = "oldvalue";
        public const string F_NEWVALUE_TBL_HISTORY = "newvalue";
        public const string F_USERSESSIONID_TBL_HISTORY = "usersessionid";
        #endregion

        #region tbl_changelog
        public const string F_ID_TBL_CHANGELOG = "changelogid";
        public const string F_CLIENTID_TBL_CHANGELOG = "clientid";
        public const string F_TABLENAME_TBL_CHANGELOG = "tablename";
        public const string F_REFID_TBL_CHANGELOG = "refid";
        public const string F_COLUMNNAME_TBL_CHANGELOG = "columnname";
        public const string F_DTYPE_TBL_CHANGELOG = "dtype";
        public const string F_OLDVALUE_TBL_CHANGELOG = "oldvalue";
        public const string F_NEWVALUE_TBL_CHANGELOG = "newvalue";
        #endregion

        #region tbl_userconfig
        public const string F_USERNAME_TBL_USERCONFIG = "username";
        public const string F_SECTION_TBL_USERCONFIG = "configsection";
        public const string F_KEY_TBL_USERCONFIG = "configkey";
        public const string F_VALUE_TBL_USERCONFIG = "configvalue";
        #endregion

        #region tbl_connected_clients

        /// <summary>
        /// The client id field is clientconnectionid, while the table constant
        /// TBL_CONNECTED_CLIENTS has the value tbl_connectedclients.
        /// </summary>
        public const string F_CONNECTEDCLIENTID_TBL_CONNECTED_CLIENTS = "clientconnectionid";
        public const string F_USERNAME_TBL_CONNECTED_CLIENTS = "username";
        public const string F_LOGINDATE_TBL_CONNECTED_CLIENTS = "logindate";

        #endregion
    }
}
