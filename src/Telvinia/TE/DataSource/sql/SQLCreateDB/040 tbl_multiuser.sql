-- Cell locks, undo history, change log for the other sessions, per user settings, linked TM/terminologies
CREATE TABLE tbl_rowlock (
  sourcetable text NOT NULL,
  tid integer NOT NULL,
  culture text,
  columnname text NOT NULL,
  username text,
  usersessionid integer NOT NULL
);

CREATE TABLE tbl_history (
  idx serial NOT NULL PRIMARY KEY,
  tid integer,
  culture text,
  columnname text,
  sourcetable text,
  oldvalue text,
  newvalue text,
  usersessionid integer,
  createdate timestamp,
  createusr text
);

CREATE TABLE tbl_changelog (
  changelogid serial NOT NULL PRIMARY KEY,
  clientid integer NOT NULL,
  tablename text NOT NULL,
  refid integer NOT NULL,
  columnname text NOT NULL,
  dtype text,
  newvalue bytea
);

CREATE TABLE tbl_userconfig (
  username text NOT NULL,
  configsection text,
  configkey text,
  configvalue text
);

CREATE TABLE tbl_dictionaries (
  dictionary text NOT NULL,
  dictionarytype text NOT NULL,
  CONSTRAINT pk_tbl_dictionaries PRIMARY KEY (dictionary, dictionarytype)
);
