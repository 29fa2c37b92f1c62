-- newuserlogin(username, hostname): registers the calling connection as a session and returns its id
CREATE OR REPLACE FUNCTION newuserlogin(text, text) RETURNS integer AS $$
BEGIN
  PERFORM removenotconnectedusers();
  DELETE FROM tbl_connectedclients WHERE clientconnectionid = pg_backend_pid();
  INSERT INTO tbl_connectedclients (clientconnectionid, username, hostname) VALUES (pg_backend_pid(), $1, $2);
  RETURN pg_backend_pid();
END;
$$ LANGUAGE plpgsql;
