#!/usr/bin/env bash
# Builds everything and runs the tests: starts PostgreSQL with the tests' login and database,
# builds the client-library stand-ins; the device-port stand-in is started by the tests.
set -euo pipefail
cd "$(dirname "$0")/.."

# PostgreSQL (15 on the machine, stopped; installed where missing)
if ! command -v pg_lsclusters >/dev/null 2>&1; then
    apt-get update -q && apt-get install -y -q postgresql
fi
read -r PG_VER PG_CLUSTER PG_PORT PG_STATUS _ < <(pg_lsclusters -h | head -n 1)
if [ "$PG_STATUS" != "online" ]; then
    # a socket lock left by a killed server stops the start when its PID now names another
    # process; stale when that PID is no running postgres (pg_ctlcluster's rule for its pid file)
    PG_LOCK="/var/run/postgresql/.s.PGSQL.$PG_PORT.lock"
    if [ -f "$PG_LOCK" ] && ! grep -qsw postgres "/proc/$(head -n 1 "$PG_LOCK")/cmdline"; then
        rm -f "$PG_LOCK"
    fi
    pg_ctlcluster "$PG_VER" "$PG_CLUSTER" start
fi
psql_postgres() { runuser -u postgres -- psql -p "$PG_PORT" -v ON_ERROR_STOP=1 -tAc "$1"; }
if [ -z "$(psql_postgres "SELECT 1 FROM pg_roles WHERE rolname = 'bench'")" ]; then
    psql_postgres "CREATE ROLE bench LOGIN CREATEDB PASSWORD 'bench'"
fi
if [ -z "$(psql_postgres "SELECT 1 FROM pg_database WHERE datname = 'mgs_test'")" ]; then
    psql_postgres "CREATE DATABASE mgs_test OWNER bench"
fi
export BENCH_PGPORT="$PG_PORT"

# Client-library stand-in and, for Linux, the kernel32 stand-in that loads it
command -v gcc >/dev/null 2>&1 || { apt-get update -q && apt-get install -y -q gcc; }
mkdir -p stubs/ClientLib/build
gcc -shared -fPIC -O2 -o stubs/ClientLib/build/MS_ServerClientLib.dll stubs/ClientLib/clientlib.c -lpthread
gcc -shared -fPIC -O2 -o stubs/ClientLib/build/kernel32.dll stubs/ClientLib/kernel32.c -ldl
cp stubs/ClientLib/build/kernel32.dll stubs/ClientLib/build/libkernel32.so

dotnet test tests/SymeRel.Tests --logger "console;verbosity=normal"
