#!/usr/bin/env bash
# Builds the example, starts the SQL Server and SMTP stand-ins on a fresh database, runs the
# example against them, shows the mail the SMTP stand-in received, and stops both stand-ins.
set -euo pipefail

root="$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)"
cd "$root"

dotnet build example/Example.csproj -v q -nologo
dotnet build stubs/SqlServer/SqlServer.csproj -v q -nologo
sqlserver="stubs/SqlServer/bin/Debug/net48/SqlServer.exe"

work="$(mktemp -d)"
pids=()
cleanup()
{
    for pid in "${pids[@]}"; do
        kill "$pid" 2>/dev/null || true
        wait "$pid" 2>/dev/null || true
    done
    rm -rf "$work"
}
trap cleanup EXIT

# Starts a stand-in with its output in a log file and waits for its "listening" line.
start()
{
    local name="$1"
    shift
    "$@" >"$work/$name.log" 2>&1 &
    pids+=("$!")
    local pid="$!"
    for _ in $(seq 1 300); do
        if grep -q "listening" "$work/$name.log"; then
            grep "listening" "$work/$name.log"
            return 0
        fi
        if ! kill -0 "$pid" 2>/dev/null; then
            echo "$name stopped before it listened:" >&2
            cat "$work/$name.log" >&2
            return 1
        fi
        sleep 0.1
    done
    echo "$name did not start listening in time:" >&2
    cat "$work/$name.log" >&2
    return 1
}

start sqlserver mono "$sqlserver" --port 14334 --schema src/Database/tracker.sql
start smtp /usr/bin/python3 -u stubs/Smtp/smtp_server.py --port 2527 --user tracker --password secret --out "$work/mail.txt"

mono example/bin/Debug/net48/Example.exe

echo "--- received by the SMTP stand-in ---"
cat "$work/mail.txt"
