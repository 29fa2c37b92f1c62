-- Revisions: one row per revision, and a copy of each versioned table with the revision id
CREATE TABLE tbl_revisions (
  id uuid NOT NULL PRIMARY KEY,
  revision integer NOT NULL,
  parent_rev uuid,
  comment text,
  createusr text,
  createdate timestamp with time zone,
  changeusr text,
  changedate timestamp with time zone
);
CREATE TABLE tbl_column_definitions_rev (LIKE tbl_column_definitions, rev_id uuid NOT NULL REFERENCES tbl_revisions ON DELETE CASCADE);
CREATE TABLE tbl_contextinformation_rev (LIKE tbl_contextinformation, rev_id uuid NOT NULL REFERENCES tbl_revisions ON DELETE CASCADE);
CREATE TABLE tbl_cultures_rev (LIKE tbl_cultures, rev_id uuid NOT NULL REFERENCES tbl_revisions ON DELETE CASCADE);
CREATE TABLE tbl_datasource_rev (LIKE tbl_datasource, rev_id uuid NOT NULL REFERENCES tbl_revisions ON DELETE CASCADE);
CREATE TABLE tbl_datasource_files_rev (LIKE tbl_datasource_files, rev_id uuid NOT NULL REFERENCES tbl_revisions ON DELETE CASCADE);
CREATE TABLE tbl_expand_rev (LIKE tbl_expand, rev_id uuid NOT NULL REFERENCES tbl_revisions ON DELETE CASCADE);
CREATE TABLE tbl_fontinfo_rev (LIKE tbl_fontinfo, rev_id uuid NOT NULL REFERENCES tbl_revisions ON DELETE CASCADE);
CREATE TABLE tbl_lengthinfo_rev (LIKE tbl_lengthinfo, rev_id uuid NOT NULL REFERENCES tbl_revisions ON DELETE CASCADE);
CREATE TABLE tbl_translation_rev (LIKE tbl_translation, rev_id uuid NOT NULL REFERENCES tbl_revisions ON DELETE CASCADE);
CREATE TABLE tbl_translation_contextinfo_rev (LIKE tbl_translation_contextinfo, rev_id uuid NOT NULL REFERENCES tbl_revisions ON DELETE CASCADE);
CREATE TABLE tbl_translation_header_rev (LIKE tbl_translation_header, rev_id uuid NOT NULL REFERENCES tbl_revisions ON DELETE CASCADE);
