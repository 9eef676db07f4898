#!/usr/bin/env bash
# Stand-in for the Common/Community framework's database: makes sure PostgreSQL 15 runs, then (re)creates
# the database "lvcommunity" (owned by the login "lvcommunity", password "lvcommunity", reached over
# 127.0.0.1:5432) and applies the schemas: the stand-ins' own (stubs/LormeVexServer.Common, .Community),
# then those shipped with the modules (003 security, 005 connection link, 034 moblog).
# Run as root (it works as the postgres system user). Any data in the database is dropped.
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
root="$(cd "$here/../.." && pwd)"
db=lvcommunity

if ! command -v pg_ctlcluster >/dev/null 2>&1; then
  apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq postgresql >/dev/null
fi
if ! pg_lsclusters -h | awk '$1 == "15" && $2 == "main"' | grep -q online; then
  pg_ctlcluster 15 main start
fi

psql_admin() { runuser -u postgres -- env PGOPTIONS="-c client_min_messages=warning" psql -v ON_ERROR_STOP=1 -q "$@"; }
psql_admin -d postgres <<SQL
DROP DATABASE IF EXISTS $db WITH (FORCE);
DO \$\$ BEGIN
  IF NOT EXISTS (SELECT 1 FROM pg_roles WHERE rolname = '$db') THEN
    CREATE ROLE $db LOGIN PASSWORD '$db';
  END IF;
END \$\$;
CREATE DATABASE $db OWNER $db;
SQL

for schema in \
  "$root/stubs/LormeVexServer.Common/Schema.sql" \
  "$root/003_LormeVexServerCommonSecurityInte/src/Schema.sql" \
  "$root/stubs/LormeVexServer.Community/Schema.sql" \
  "$root/005_LormeVexServerCommunityConnectio/src/Schema.sql" \
  "$root/034_LormeVexServerCommunityMoblog/src/Schema.sql"; do
  PGOPTIONS="-c client_min_messages=warning" PGPASSWORD=$db psql -h 127.0.0.1 -U $db -d $db -v ON_ERROR_STOP=1 -q -f "$schema"
done
echo "database $db ready"
