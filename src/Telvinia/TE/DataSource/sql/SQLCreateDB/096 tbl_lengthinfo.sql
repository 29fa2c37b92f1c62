-- Length limits per length reference, optionally with the font to measure with
CREATE TABLE tbl_lengthinfo (
  id uuid NOT NULL PRIMARY KEY,
  lengthref text NOT NULL,
  maxwidth integer,
  maxheight integer,
  maxchars integer,
  maxlines integer,
  fontid uuid
);
GRANT ALL PRIVILEGES ON tbl_lengthinfo TO public;
