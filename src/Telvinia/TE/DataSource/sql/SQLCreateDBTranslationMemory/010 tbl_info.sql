-- Translation memory properties and schema version (one row; languages holds the source culture)
CREATE TABLE tbl_info (
  infoid serial NOT NULL PRIMARY KEY,
  kundennr text,
  orgname text,
  statefinished boolean,
  art text,
  projektnr text,
  languages text,
  projecttype text,
  version integer,
  createdate timestamp with time zone,
  createusr character varying(255),
  changedate timestamp with time zone,
  changeusr character varying(255),
  dailyexportto character varying(255)
);
