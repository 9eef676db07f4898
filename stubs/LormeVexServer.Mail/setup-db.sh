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

. "$root/stubs/postgres.sh"

recreate_database $db $user

apply_sql $db $user $user \
  "$root/stubs/LormeVexServer.Common/Schema.sql" \
  "$root/stubs/LormeVexServer.Common/MailSources.sql" \
  "$root/003_LormeVexServerCommonSecurityInte/src/Schema.sql" \
  "$root/stubs/LormeVexServer.Community/Schema.sql" \
  "$root/stubs/LormeVexServer.Community/MailSearch.sql" \
  "$root/stubs/LormeVexServer.Community/Templates.sql" \
  "$root/stubs/LormeVexServer.Mail/Schema.sql" \
  "$root/011_LormeVexServerMailSourcesDalviNe/src/Schema.sql" \
  "$root/012_LormeVexServerMailSourcesSampleS/src/Schema.sql" \
  "$root/029_LormeVexServerMailSourcesLormeVe/src/Schema.sql"
echo "database $db ready"
