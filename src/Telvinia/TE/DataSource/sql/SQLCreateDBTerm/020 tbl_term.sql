-- Terms, their sub terms (synonyms, abbreviations, ...) and the relations joining the terms of one entry
CREATE TABLE tbl_term (
  id uuid NOT NULL PRIMARY KEY,
  type text NOT NULL,
  txt text NOT NULL DEFAULT '',
  culture text NOT NULL,
  category text,
  partofspeech text,
  createdate timestamp with time zone DEFAULT current_timestamp,
  createusr text,
  changedate timestamp with time zone,
  changeusr text
);

CREATE TABLE tbl_subterm (
  id uuid NOT NULL PRIMARY KEY,
  termid uuid NOT NULL,
  type text NOT NULL,
  txt text NOT NULL DEFAULT '',
  createdate timestamp with time zone DEFAULT current_timestamp,
  createusr text,
  changedate timestamp with time zone,
  changeusr text,
  CONSTRAINT tbl_subterm_termid_fkey FOREIGN KEY (termid) REFERENCES tbl_term (id) ON DELETE CASCADE
);

CREATE TABLE tbl_termrelation (
  id uuid NOT NULL,
  termid uuid NOT NULL,
  PRIMARY KEY (id, termid),
  CONSTRAINT tbl_termrelation_termid_fkey FOREIGN KEY (termid) REFERENCES tbl_term (id) ON DELETE CASCADE
);
