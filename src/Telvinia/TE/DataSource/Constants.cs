/*
 * Defines the column names, table names and relation name for the translation and term tables,
 * plus the column-definition field names. It also holds typed field descriptions that pair each
 * column with a CLR type and a default value. FieldDef is the record shape, and the two static
 * FieldDef arrays list the fixed columns of the translation table and of the column-definition
 * table. Several names are deliberately equal: the term and translation id are both "id", and both
 * text prefixes are "txt|".
 */
using System;
using Telvinia.TE.Components;

namespace Telvinia.TE.DataSource
{
    /// <summary>
    /// Definiation of constants 
    /// </summary>
    public sealed class Constants
    {
        // Constants for table tbl_translation
        public const string FIELD_TRANSLATION_ID = "id";
        public const string FIELD_TRANSLATION_TEXTID = "TextID";
        public const string FIELD_TRANSLATION_LINELABEL = "linelabel";
        public const string FIELD_TRANSLATION_TEXTTYPE = "texttype";
        /// <summary>
        /// The two RowChanged_Internal and RowNew_Internal names are marked internal in
        /// FIELDS_TRANSLATION below, so they are flags kept alongside a row rather than user-facing
        /// columns.
        /// </summary>
        public const string FIELD_TRANSLATION_CHANGED = "RowChanged_Internal";
        public const string FIELD_TRANSLATION_NEW = "RowNew_Internal";
        /// <summary>
        /// DB fieldname, holding TE content type (ContentTypes enum) for Simple texts
        /// </summary>
        public const string FIELD_TRANSLATION_TYPE = "contenttype";
        /// <summary>
        /// Has the same value as FIELD_TRANSLATION_TYPE, so either constant addresses the one
        /// "contenttype" column.
        /// </summary>
        public const string FIELD_TRANSLATION_CONTENTTYPE = "contenttype";
        public const string FIELD_TRANSLATION_LINE = "lineno";
        /// <summary>
        /// Each prefix ends in a pipe, which separates it from the rest of the name in a family of
        /// columns whose names start with it.
        /// </summary>
        public const string PREFIX_TRANSLATION_COLUMN = "txt|";
        public const string PREFIX_EDITSTATE_COLUMN = "editstate|";
        public const string PREFIX_FLAGS_COLUMN = "customflags|";

        public const string PREFIX_CHANGEUSER_COLUMN = "changeusr|";
        public const string PREFIX_CHANGEDATE_COLUMN = "changedate|";
        public const string FIELD_TRANSLATION_COMPRESSED = "compressed";
        public const string FIELD_TRANSLATION_ISAMBIGUOUS = "isambiguous";
        public const string FIELD_TRANSLATION_TRANSLATABLE = "translatable";

        // Constants for table Terms
        public const string FIELD_TERM_ID = "id";
        public const string FIELD_TERM_INTERNALID = "_id";
        /// <summary>
        /// Equal to PREFIX_TRANSLATION_COLUMN, so a name test against one prefix also matches the
        /// other.
        /// </summary>
        public const string PREFIX_TERM_COLUMN = "txt|";
        public const string FIELD_TERM_CULTURE = "culture";
        public const string FIELD_TERM_COUNT = "count";

        /// <summary>DB TableNames and Master-Children relation name</summary>
        public const string TABLE_TERMS = "Terms";
        public const string TABLE_TRANSLATIONS = "Translations";
        /// <summary>
        /// Names the DataRelation linking the Terms master table to the Translations child table.
        /// </summary>
        public const string TERM_RELATION = "TermTranslations";

        // Constants for Column Definitions
        public const string FIELD_COLDEF_NAME = "columnname";
        public const string FIELD_COLDEF_TABLE = "sourcetable";
        public const string FIELD_COLDEF_READONLY = "readonly";
        public const string FIELD_COLDEF_TYPE = "columntype";
        public const string FIELD_COLDEF_DISPLAYNAME = "displayname";
        public const string FIELD_COLDEF_XMLEXPORT = "xmlexportfield";
        public const string FIELD_COLDEF_VISIBLE = "visible";
        public const string FIELD_COLDEF_DEFAULTVALUE = "defaultvalue";
        public const string FIELD_COLDEF_ISINTERNAL = "isinternal";
        public const string FIELD_COLDEF_ISUNIQUE = "isunique";

        /// <summary>
        /// Describes one fixed column: its name, its CLR type and its default value, whether it is
        /// internal, and whether its values must be unique.
        /// </summary>
        public struct FieldDef
        {
            public string name;
            public Type type;
            public object defaultvalue;
            public bool isinternal;
            public bool isunique;

            public FieldDef(string name, Type type, object defaultvalue, bool isinternal, bool isunique)
            {
                this.name = name;
                this.type = type;
                this.defaultvalue = defaultvalue;
                this.isinternal = isinternal;
                this.isunique = isunique;
            }
        }

        /// <summary>
        /// Only the id entry is unique, and only id and lineno are non-internal. The contenttype
        /// default is the name of TEContentTypes.Undefined, stored as a string because the column
        /// type is string.
        /// </summary>
        public static FieldDef[] FIELDS_TRANSLATION = new FieldDef[] { 
            new FieldDef(Constants.FIELD_TRANSLATION_ID, typeof(Int32), 0, false, true),
            new FieldDef(Constants.FIELD_TRANSLATION_CHANGED, typeof(bool), false, true, false),
            new FieldDef(Constants.FIELD_TRANSLATION_NEW, typeof(bool), false, true, false),
            new FieldDef(Constants.FIELD_TRANSLATION_LINE, typeof(Int32), 0, false, false),
            new FieldDef(Constants.FIELD_TRANSLATION_COMPRESSED, typeof(int), 0, true, false),
            new FieldDef(Constants.FIELD_TRANSLATION_TRANSLATABLE, typeof(Boolean), true, true, false),
            new FieldDef(Constants.FIELD_TRANSLATION_TEXTTYPE, typeof(string), "Simple", true, false),
            new FieldDef(Constants.FIELD_TRANSLATION_TYPE, typeof(string), TEContentTypes.Undefined.ToString(), true, false)
        };

        /// <summary>
        /// Has one entry for each of the ten FIELD_COLDEF_ names, none internal or unique.
        /// columntype holds a Type, defaulting to Type.Missing, and defaultvalue is typed object
        /// with a null default.
        /// </summary>
        public static FieldDef[] FIELDS_COLDEF = new FieldDef[] { 
            new FieldDef(FIELD_COLDEF_NAME, typeof(string), "", false, false),
            new FieldDef(FIELD_COLDEF_TABLE, typeof(string), "", false, false),
            new FieldDef(FIELD_COLDEF_READONLY, typeof(bool), false, false, false),
            new FieldDef(FIELD_COLDEF_TYPE, typeof(Type), Type.Missing, false, false),
            new FieldDef(FIELD_COLDEF_DISPLAYNAME, typeof(string), "", false, false),
            new FieldDef(FIELD_COLDEF_XMLEXPORT, typeof(string), "", false, false),
            new FieldDef(FIELD_COLDEF_VISIBLE, typeof(bool), false, false, false),
            new FieldDef(FIELD_COLDEF_DEFAULTVALUE, typeof(object), null, false, false),
            new FieldDef(FIELD_COLDEF_ISINTERNAL, typeof(bool), false, false, false),
            new FieldDef(FIELD_COLDEF_ISUNIQUE, typeof(bool), false, false, false),
        };
    }
}
