-- Open sessions of the project; clientconnectionid is the server process id of the session's connection
CREATE TABLE tbl_connectedclients (
  clientid serial NOT NULL PRIMARY KEY,
  clientconnectionid integer NOT NULL,
  username text,
  hostname text,
  logindate timestamp DEFAULT now()
);
GRANT ALL PRIVILEGES ON tbl_connectedclients TO public;
GRANT ALL PRIVILEGES ON tbl_connectedclients_clientid_seq TO public;
