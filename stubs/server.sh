#!/bin/bash
# STAND-IN: the PRINOVIO Connect database, as a local PostgreSQL server (Debian's package)
# holding db/schema.sql and the demo accounts and readings of stubs/demo-data.sql.
# Usage, as root: bash stubs/server.sh [database]    (the database defaults to vantage)
# The role vantage, password vantage, owns it; running it again reloads today's readings.
set -e
cd "$(dirname "$0")/.."
database=${1:-vantage}

service postgresql start
if ! su postgres -c "psql -tAc \"SELECT 1 FROM pg_roles WHERE rolname = 'vantage'\"" | grep -q 1; then
    su postgres -c "psql -qc \"CREATE ROLE vantage LOGIN PASSWORD 'vantage'\""
fi
if ! su postgres -c "psql -tAc \"SELECT 1 FROM pg_database WHERE datname = '$database'\"" | grep -q 1; then
    su postgres -c "createdb -O vantage '$database'"
fi
PGPASSWORD=vantage PGOPTIONS='--client-min-messages=warning' psql -q -h localhost -U vantage -d "$database" -v ON_ERROR_STOP=1 -f db/schema.sql -f stubs/demo-data.sql
