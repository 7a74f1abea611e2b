#!/usr/bin/env bash
# Builds and starts the SQL Server stand-in (SqlServerStandIn) in the background, after making sure PostgreSQL runs
# and its postgres role can log in over TCP as the stand-in's connection string says. Safe to run again: a stand-in
# started earlier by this script is stopped and started anew. Run as root (or as a user that may use su postgres).
#   Settings: appsettings.json beside this script, or SQLSTANDIN_PORT / SQLSTANDIN_LOGIN / SQLSTANDIN_PASSWORD /
#   SQLSTANDIN_POSTGRES / SQLSTANDIN_LOGSQL in the environment.
set -euo pipefail
here="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
port="${SQLSTANDIN_PORT:-14333}"
pgpass="${SQLSTANDIN_PG_PASSWORD:-postgres}"   # the password of the default connection string in appsettings.json
run="${TMPDIR:-/tmp}"
log="$run/sqlserver-standin.log"
pidfile="$run/sqlserver-standin.pid"
export DOTNET_NOLOGO=1 DOTNET_CLI_TELEMETRY_OPTOUT=1

# 1. PostgreSQL running, postgres role with a password (TCP logins on 127.0.0.1 use scram-sha-256)
if ! pg_isready -q -h 127.0.0.1 -p 5432 2>/dev/null; then
    if command -v pg_lsclusters >/dev/null; then
        read -r ver name _ < <(pg_lsclusters -h | head -n1) || true
        if [ -z "${ver:-}" ]; then
            ver="$(ls /usr/lib/postgresql | sort -V | tail -n1)"; name=main
            pg_createcluster "$ver" "$name"
        fi
        pg_ctlcluster "$ver" "$name" start || true
    else
        service postgresql start || true
    fi
    for _ in $(seq 1 60); do pg_isready -q -h 127.0.0.1 -p 5432 && break; sleep 0.5; done
fi
pg_isready -q -h 127.0.0.1 -p 5432 || { echo "start.sh: PostgreSQL does not answer on 127.0.0.1:5432" >&2; exit 1; }
if [ -z "${SQLSTANDIN_POSTGRES:-}" ]; then
    (cd / && su postgres -c "psql -qX -c \"ALTER ROLE postgres PASSWORD '$pgpass'\"") >/dev/null
fi

# 2. build
dotnet build "$here/SqlServerStandIn.csproj" -c Release -nologo -v q >"$run/sqlserver-standin-build.log" 2>&1 \
    || { tail -n 30 "$run/sqlserver-standin-build.log" >&2; exit 1; }

# 3. (re)start in the background and wait for the port
if [ -f "$pidfile" ] && kill -0 "$(cat "$pidfile")" 2>/dev/null; then
    kill "$(cat "$pidfile")"
    for _ in $(seq 1 20); do kill -0 "$(cat "$pidfile")" 2>/dev/null || break; sleep 0.25; done
fi
cd "$here/bin/Release/net10.0"
setsid nohup dotnet SqlServerStandIn.dll >"$log" 2>&1 < /dev/null &
echo $! >"$pidfile"
for _ in $(seq 1 120); do
    if (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; then
        echo "SQL Server stand-in listening on 127.0.0.1,$port (pid $(cat "$pidfile"), log $log)"
        exit 0
    fi
    kill -0 "$(cat "$pidfile")" 2>/dev/null || break
    sleep 0.5
done
echo "start.sh: the stand-in did not start; its log:" >&2
cat "$log" >&2
exit 1
