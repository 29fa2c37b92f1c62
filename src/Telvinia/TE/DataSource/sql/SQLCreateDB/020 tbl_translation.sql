-- Texts: one header row per text (id fixed by the import), one row per text and culture,
-- and the compression map (fullid -> compressid of the text that stands for it).
CREATE TABLE tbl_translation_header (
  id integer NOT NULL PRIMARY KEY,
  lineno integer,
  sourcefileid integer,
  translatable boolean,
  contenttype text,
  createdate timestamp,
  createusr text,
  changedate timestamp,
  changeusr text
);

CREATE TABLE tbl_translation (
  id serial NOT NULL PRIMARY KEY,
  tid integer NOT NULL,
  culture text NOT NULL,
  txt text,
  createdate timestamp,
  createusr text,
  changedate timestamp,
  changeusr text,
  editstate character varying(50) DEFAULT 'NotEdited',
  customflags bigint NOT NULL DEFAULT 0
);
CREATE INDEX ix_tbl_translation_tid ON tbl_translation (tid, culture);

CREATE TABLE tbl_expand (
  fullid integer NOT NULL,
  compressid integer NOT NULL,
  isambiguous boolean NOT NULL DEFAULT false,
  createdate timestamp,
  createusr text,
  changedate timestamp,
  changeusr text
);
CREATE INDEX ix_tbl_expand_fullid ON tbl_expand (fullid);
CREATE INDEX ix_tbl_expand_compressid ON tbl_expand (compressid);
