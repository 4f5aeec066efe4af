#!/bin/bash
# Builds and starts all that the pages need: PostgreSQL with the database made afresh, the SQL Server
# stand-in in front of it, fastcgi-mono-server4 and nginx. ./start.sh stop stops them again.
set -e
cd "$(dirname "$0")"
SQLSERVER_PORT=14330   # the port that src/Web.config's DBConnectionDefault names
PG="Host=127.0.0.1;Username=program;Password=program;Database=program"
mkdir -p run src/Upload /tmp/program-sqlfiles
for p in run/*.pid; do [ -f "$p" ] && { kill "$(cat "$p")" 2>/dev/null || true; }; rm -f "$p"; done
[ "$1" = stop ] && exit 0

dotnet build Program.slnx --nologo -v q

cluster=$(pg_lsclusters -h | head -1 | awk '{print $1" "$2}')
pg_ctlcluster $cluster start > /dev/null 2>&1 || true
runuser -u postgres -- psql -q -v ON_ERROR_STOP=1 <<'SQL'
SET client_min_messages = warning;
DROP DATABASE IF EXISTS program WITH (FORCE);
DO $$ BEGIN CREATE ROLE program LOGIN PASSWORD 'program'; EXCEPTION WHEN duplicate_object THEN END $$;
GRANT pg_read_server_files TO program;
CREATE DATABASE program OWNER program;
\c program
GRANT EXECUTE ON FUNCTION pg_read_file(text) TO program;
SQL
for f in stubs/SqlServer/tsql.sql db/*.sql; do
    PGPASSWORD=program psql -q -h 127.0.0.1 -U program -d program -v ON_ERROR_STOP=1 -f "$f"
done

nohup dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll $SQLSERVER_PORT "$PG" > run/sqlserver.log 2>&1 &
echo $! > run/sqlserver.pid
nohup fastcgi-mono-server4 /applications=/:"$PWD/src/" /socket=tcp:127.0.0.1:9000 > run/mono.log 2>&1 &
echo $! > run/mono.pid
nginx -p "$PWD/" -c host/nginx.conf
for port in $SQLSERVER_PORT 9000 8080; do
    for i in $(seq 50); do (echo > /dev/tcp/127.0.0.1/$port) 2>/dev/null && break; sleep 0.2; done
done
echo "Serving http://127.0.0.1:8080/ - sign in first:"
echo "http://127.0.0.1:8080/SignIn.axd?userid=1&LastCompany=COR0001&usersegid=1&ExchangeSegmentID=1&LastFinYear=2026-2027&FinYearStart=2026-04-01&FinYearEnd=2027-03-31&userlastsegment=1&ReturnUrl=/management/MONTHLYDISCLOSURE.aspx"
