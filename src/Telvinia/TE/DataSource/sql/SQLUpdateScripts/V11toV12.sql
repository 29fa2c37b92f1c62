-- Version 12: custom flags per text and culture (RowFlags), in the table, its revisions and the column definitions
ALTER TABLE tbl_translation ADD customflags bigint NOT NULL DEFAULT 0;
ALTER TABLE tbl_translation_rev ADD customflags bigint NOT NULL DEFAULT 0;
INSERT INTO tbl_column_definitions (columnname, sourcetable, readonly, visible, columntype, displayname, xmlexportfield, defaultvalue, isunique)
  VALUES ('customflags', 'tbl_translation', false, false, 'Int64', 'Custom Flags', 'customflags', '0', false);
INSERT INTO tbl_column_definitions_rev (columnname, sourcetable, readonly, visible, columntype, displayname, xmlexportfield, defaultvalue, isunique, rev_id)
  SELECT 'customflags', 'tbl_translation', false, false, 'Int64', 'Custom Flags', 'customflags', '0', false, id FROM tbl_revisions;
