-- createtrigger(table): after each update of a row of the table, writes every changed column
-- (name, type, new value as text) to tbl_changelog once for each other connected session;
-- the sessions read and delete their rows (PostgreSQLDataSource.SynchronizeData).
CREATE OR REPLACE FUNCTION createtrigger(text) RETURNS void AS $$
BEGIN
  EXECUTE format($f$
    CREATE OR REPLACE FUNCTION %I() RETURNS trigger AS $body$
    BEGIN
      INSERT INTO tbl_changelog (clientid, tablename, refid, columnname, dtype, newvalue)
        SELECT c.clientconnectionid, TG_TABLE_NAME, NEW.id, n.key, format_type(a.atttypid, NULL), convert_to(n.value, 'UTF8')
          FROM jsonb_each_text(to_jsonb(NEW)) n
          JOIN pg_attribute a ON a.attrelid = TG_RELID AND a.attname = n.key
          CROSS JOIN tbl_connectedclients c
         WHERE n.value IS DISTINCT FROM (to_jsonb(OLD) ->> n.key)
           AND c.clientconnectionid <> pg_backend_pid();
      RETURN NEW;
    END;
    $body$ LANGUAGE plpgsql$f$, $1 || '_tup');
  EXECUTE format('DROP TRIGGER IF EXISTS %I ON %I', $1 || '_changelog', $1);
  EXECUTE format('CREATE TRIGGER %I AFTER UPDATE ON %I FOR EACH ROW EXECUTE PROCEDURE %I()', $1 || '_changelog', $1, $1 || '_tup');
END;
$$ LANGUAGE plpgsql;
