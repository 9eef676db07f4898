#!/usr/bin/env bash
# Stand-in for SQL Server: makes sure PostgreSQL 15 runs, then starts the TDS listener (bin/Debug/SqlServer.exe,
# copied to a run folder so that a rebuild of bin/Debug cannot change it under the running process) in the
# background as the postgres system user, so that it can create the sa role through the Unix socket.
# Waits until it listens and prints its port. Log: $SQLSERVER_RUNDIR/sqlserver.log (default /tmp/sqlserver-standin).
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
bin="$(cd "$here/../.." && pwd)/bin/Debug"
run="${SQLSERVER_RUNDIR:-/tmp/sqlserver-standin}"

. "$here/../postgres.sh"
if [ ! -f "$bin/SqlServer.exe" ]; then
  dotnet build "$here/SqlServer.csproj" -nologo -v q >/dev/null
fi

port="$(sed -n 's/.*key="port" value="\([0-9]*\)".*/\1/p' "$bin/SqlServer.exe.config")"
port="${port:-14330}"
if (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; then
  echo "$port"   # already listening
  exit 0
fi

mkdir -p "$run"
cp "$bin"/SqlServer.exe "$bin"/SqlServer.exe.config "$bin"/*.dll "$run"/
touch "$run/sqlserver.log"
chown -R postgres "$run"
runuser -u postgres -- bash -c "cd '$run' && nohup mono '$run/SqlServer.exe' >>'$run/sqlserver.log' 2>&1 &"
for i in $(seq 1 100); do
  if (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; then
    echo "$port"
    exit 0
  fi
  sleep 0.1
done
echo "SQL Server stand-in did not start; see $run/sqlserver.log" >&2
tail -n 20 "$run/sqlserver.log" >&2
exit 1
