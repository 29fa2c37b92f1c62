-- Fonts for the length check: csv (char,width,height lines) or ttf (family,size)
CREATE TABLE tbl_fontinfo (
  id uuid NOT NULL PRIMARY KEY,
  fontref text NOT NULL,
  fonttype text NOT NULL,
  fontdata bytea
);
GRANT ALL PRIVILEGES ON tbl_fontinfo TO public;
