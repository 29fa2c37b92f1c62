-- Imported source files (with their stored content), their cultures and the column definitions
CREATE TABLE tbl_datasource (
  id serial NOT NULL PRIMARY KEY,
  sourcefilename text,
  sourcefiletype text,
  applicationtype text
);

CREATE TABLE tbl_datasource_files (
  id serial NOT NULL,
  datasource_id integer NOT NULL,
  sourcefiledata bytea,
  filename character varying(1000),
  sourcefilecrc bigint,
  CONSTRAINT pk_tbl_datasource_files PRIMARY KEY (id)
);

CREATE TABLE tbl_cultures (
  culture text,
  replaceculture text,
  sourcefileid integer,
  sourcefilelanguage text,
  sourcefilecolumnindex integer,
  codepage integer,
  mappingcodepage integer,
  compression boolean
);

CREATE TABLE tbl_column_definitions (
  columnname text NOT NULL,
  sourcetable text NOT NULL,
  readonly boolean,
  visible boolean,
  columntype text,
  displayname text,
  xmlexportfield text,
  defaultvalue text,
  isunique boolean
);
