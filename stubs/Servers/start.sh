#!/usr/bin/env bash
# Builds and starts the stand-in HTTP servers (licence server, ...) on 127.0.0.1 in the background; idempotent.
set -euo pipefail
cd "$(dirname "$0")"
PORT="${WELROREX_STANDIN_PORT:-18080}"
if (exec 3<>/dev/tcp/127.0.0.1/"$PORT") 2>/dev/null; then exit 0; fi
dotnet build -c Release -nologo -v:q >/dev/null
nohup dotnet bin/Release/WelroRex.StandInServers.dll "$PORT" > /tmp/welrorex-standin-servers.log 2>&1 &
for _ in $(seq 1 50); do
    if (exec 3<>/dev/tcp/127.0.0.1/"$PORT") 2>/dev/null; then exit 0; fi
    sleep 0.2
done
echo "stand-in servers did not start" >&2; exit 1
