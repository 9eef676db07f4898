#!/usr/bin/env bash
# Stand-in for a web server: starts WebHost.exe on the sample site (bin/Debug/site, laid out by the build)
# or on the site folder given, at http://127.0.0.1:PORT/ (PORT from the first argument, else 8090).
# Before that it makes sure PostgreSQL 15 runs and that the site's database exists: the role and database
# named in the site's web.config, with every App_Data/*.sql of the site applied in name order.
#
#   bash stubs/WebHost/start.sh [port] [siteFolder]
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
root="$(cd "$here/../.." && pwd)"
port="${1:-8090}"
site="$(cd "${2:-$root/bin/Debug/site}" && pwd)"

. "$root/stubs/postgres.sh"

# Database, user and password of the connection string "LormeVexServer".
cs="$(sed -n 's/.*name="LormeVexServer" connectionString="\([^"]*\)".*/\1/p' "$site/web.config")"
part() { echo "$cs" | tr ';' '\n' | sed -n "s/^$1=//p"; }
db="$(part Database)"; user="$(part Username)"; password="$(part Password)"
if [ -z "$(psql_admin -tAc "SELECT 1 FROM pg_roles WHERE rolname = '$user'")" ]; then
  psql_admin -c "CREATE ROLE \"$user\" LOGIN PASSWORD '$password'"
fi
if [ -z "$(psql_admin -tAc "SELECT 1 FROM pg_database WHERE datname = '$db'")" ]; then
  psql_admin -c "CREATE DATABASE \"$db\" OWNER \"$user\""
fi
for sql in "$site"/App_Data/*.sql; do
  [ -f "$sql" ] || continue
  apply_sql "$db" "$user" "$password" "$sql"
done

cd "$root/bin/Debug"
# The CMS code names its pages in the case Windows ignores (edit/default.aspx).
export MONO_IOMAP=all
exec mono WebHost.exe "$site" "$port"
