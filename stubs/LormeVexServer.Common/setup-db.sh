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

. "$root/stubs/postgres.sh"

recreate_database $db $db

apply_sql $db $db $db \
  "$root/stubs/LormeVexServer.Common/Schema.sql" \
  "$root/003_LormeVexServerCommonSecurityInte/src/Schema.sql" \
  "$root/stubs/LormeVexServer.Community/Schema.sql" \
  "$root/005_LormeVexServerCommunityConnectio/src/Schema.sql" \
  "$root/034_LormeVexServerCommunityMoblog/src/Schema.sql"
echo "database $db ready"
