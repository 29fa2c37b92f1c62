-- Version 4: context information (attachments) linked to texts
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
