-- Project properties and schema version (one row, written by CreateDefaultDBProperties / SaveDBProperties)
CREATE TABLE tbl_info (
  art text,
  kundennr text,
  orgname text,
  statefinished boolean,
  projektnr text,
  languages text,
  projecttype text,
  version integer,
  createdate timestamp,
  changedate timestamp,
  createusr text,
  changeusr text,
  currentrevision integer,
  changed_from_currentrevision boolean NOT NULL DEFAULT true,
  dailyexportto character varying(255)
);
