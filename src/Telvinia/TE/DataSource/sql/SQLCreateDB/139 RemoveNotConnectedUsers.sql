-- Drops the sessions whose connection is gone, with their cell locks and change log rows
CREATE OR REPLACE FUNCTION removenotconnectedusers() RETURNS void AS $$
BEGIN
  DELETE FROM tbl_connectedclients WHERE clientconnectionid NOT IN (SELECT pid FROM pg_stat_activity WHERE pid IS NOT NULL);
  DELETE FROM tbl_rowlock WHERE usersessionid NOT IN (SELECT clientconnectionid FROM tbl_connectedclients);
  DELETE FROM tbl_changelog WHERE clientid NOT IN (SELECT clientconnectionid FROM tbl_connectedclients);
END;
$$ LANGUAGE plpgsql;
