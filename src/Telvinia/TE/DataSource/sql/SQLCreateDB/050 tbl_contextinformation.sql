-- Context information (attachments) and their links to texts; the column order is read by position
CREATE TABLE tbl_contextinformation (
  id integer NOT NULL PRIMARY KEY,
  datatype text,
  title text,
  description text,
  content bytea,
  createdate timestamp,
  createusr text,
  changedate timestamp,
  changeusr text
);

CREATE TABLE tbl_translation_contextinfo (
  tid integer NOT NULL,
  cid integer NOT NULL
);
