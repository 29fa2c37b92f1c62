-- Texts and the entries that pair a source text with its translation (groupid joins the entries of one source)
CREATE TABLE tbl_tm_texts (
  id uuid NOT NULL PRIMARY KEY,
  txt text NOT NULL,
  culture character varying(15) NOT NULL
);
CREATE INDEX ix_tbl_tm_texts_txt ON tbl_tm_texts (txt);

CREATE TABLE tbl_tm_entries (
  id uuid NOT NULL PRIMARY KEY,
  sourceid uuid NOT NULL REFERENCES tbl_tm_texts(id) ON DELETE CASCADE,
  targetid uuid NOT NULL REFERENCES tbl_tm_texts(id) ON DELETE CASCADE,
  groupid uuid NOT NULL,
  projectname text,
  istemporary boolean NOT NULL,
  createdate timestamp with time zone,
  createid text,
  changedate timestamp with time zone,
  changeid text,
  contenttype text
);
