#!/bin/bash
# Starts Debian's PostgreSQL 15 on 127.0.0.1:5432 for the program and the tests, with the login role and
# the TEMaster database the program expects. Safe to run again: every step checks first.
#   host name : pg.te.test, an /etc/hosts line for 127.0.0.1 (Helpers.CheckFQDN refuses IP addresses and names without a dot)
#   login     : admin / admin (the role's password is password + "<password-salt>", as TEMasterDB.CreateUser sets it)
#   master DB : temaster (user settings: Servers["pg.te.test:5432"] = "temaster")
set -e
HOST=${TE_PG_HOST:-pg.te.test}
ADMIN=${TE_PG_USER:-admin}
ADMINPW=${TE_PG_PASSWORD:-admin}
MASTERDB=${TE_PG_MASTERDB:-temaster}
SQLDIR="$(cd "$(dirname "$0")/.." && pwd)/src/Telvinia/TE/DataSource/sql"

grep -qE "^127\.0\.0\.1[[:space:]](.*[[:space:]])?$HOST([[:space:]]|\$)" /etc/hosts ||
  echo "127.0.0.1 $HOST" >> /etc/hosts || echo "pg-setup: could not add $HOST to /etc/hosts (set TE_PG_HOST for the tests)" >&2

install -d -o postgres -g postgres /var/run/postgresql
pg_lsclusters -h | grep -q "^15 *main " || pg_createcluster 15 main >/dev/null
pg_lsclusters -h 15 main | grep -q online || pg_ctlcluster 15 main start
for i in $(seq 1 30); do pg_isready -q -h 127.0.0.1 -p 5432 && break; sleep 1; done

psql_su() { runuser -u postgres -- psql -X -q -v ON_ERROR_STOP=1 "$@"; }
psql_su -v role="$ADMIN" -v pw="$ADMINPW<password-salt>" <<'EOF'
select format('create role %I login superuser createdb createrole', :'role')
  where not exists (select 1 from pg_roles where rolname = :'role') \gexec
select format('alter role %I password %L', :'role', :'pw') \gexec
EOF
psql_su -v db="$MASTERDB" -v role="$ADMIN" <<'EOF'
select format('create database %I owner %I encoding %L', :'db', :'role', 'UTF8')
  where not exists (select 1 from pg_database where datname = :'db') \gexec
EOF
if [ "$(psql_su -d "$MASTERDB" -tAc "select count(*) from pg_tables where schemaname='public' and tablename='tbl_users'")" != "1" ]; then
  PGPASSWORD="$ADMINPW<password-salt>" psql -X -q -v ON_ERROR_STOP=1 -h 127.0.0.1 -U "$ADMIN" -d "$MASTERDB" -f "$SQLDIR/SQLCreateMasterDB/TEMaster.sql"
fi
echo "PostgreSQL ready on $HOST:5432 (127.0.0.1), master database $MASTERDB, login $ADMIN"
