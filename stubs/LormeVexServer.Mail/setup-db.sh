#!/usr/bin/env bash
# Stand-in for the database of a site with the Mail core and its recipient sources: makes sure
# PostgreSQL 15 runs, then (re)creates the database given (default "lvmail"; owned by the login
# "lvmail", password "lvmail", reached over 127.0.0.1:5432) and applies the schemas: the Common and
# Community stand-ins' (with the columns the RelatePlus parts add, Templates.sql) and the internal
# security handler's (003), the Mail stand-in's, and those of the recipient sources (011 saved searches,
# 012 sample, 029 Community users).
# Run as root (it works as the postgres system user). Any data in the database is dropped.
#
#   bash stubs/LormeVexServer.Mail/setup-db.sh [database]
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
root="$(cd "$here/../.." && pwd)"
db="${1:-lvmail}"
user=lvmail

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
  IF NOT EXISTS (SELECT 1 FROM pg_roles WHERE rolname = '$user') THEN
    CREATE ROLE $user LOGIN PASSWORD '$user';
  END IF;
END \$\$;
CREATE DATABASE $db OWNER $user;
SQL

for schema in \
  "$root/stubs/LormeVexServer.Common/Schema.sql" \
  "$root/stubs/LormeVexServer.Common/MailSources.sql" \
  "$root/003_LormeVexServerCommonSecurityInte/src/Schema.sql" \
  "$root/stubs/LormeVexServer.Community/Schema.sql" \
  "$root/stubs/LormeVexServer.Community/MailSearch.sql" \
  "$root/stubs/LormeVexServer.Community/Templates.sql" \
  "$root/stubs/LormeVexServer.Mail/Schema.sql" \
  "$root/011_LormeVexServerMailSourcesDalviNe/src/Schema.sql" \
  "$root/012_LormeVexServerMailSourcesSampleS/src/Schema.sql" \
  "$root/029_LormeVexServerMailSourcesLormeVe/src/Schema.sql"; do
  PGOPTIONS="-c client_min_messages=warning" PGPASSWORD=$user psql -h 127.0.0.1 -U $user -d $db -v ON_ERROR_STOP=1 -q -f "$schema"
done
echo "database $db ready"
