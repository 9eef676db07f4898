# Sourced by the stand-ins' scripts that work in PostgreSQL (stubs/*/setup-db.sh, stubs/*/start.sh):
# makes sure PostgreSQL 15 is installed and runs, and gives the helpers they share. Run as root.

if ! command -v pg_ctlcluster >/dev/null 2>&1; then
  apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq postgresql >/dev/null
fi
if ! pg_lsclusters -h | awk '$1 == "15" && $2 == "main"' | grep -q online; then
  pg_ctlcluster 15 main start
fi

# psql as the postgres superuser, through the Unix socket.
psql_admin() { runuser -u postgres -- env PGOPTIONS="-c client_min_messages=warning" psql -v ON_ERROR_STOP=1 -q "$@"; }

# recreate_database DB USER: drops DB (any data is lost), makes the login USER (password USER) if it
# is missing, and creates DB owned by it.
recreate_database() {
  psql_admin -d postgres <<SQL
DROP DATABASE IF EXISTS $1 WITH (FORCE);
DO \$\$ BEGIN
  IF NOT EXISTS (SELECT 1 FROM pg_roles WHERE rolname = '$2') THEN
    CREATE ROLE $2 LOGIN PASSWORD '$2';
  END IF;
END \$\$;
CREATE DATABASE $1 OWNER $2;
SQL
}

# apply_sql DB USER PASSWORD FILE...: runs each file in DB as USER over 127.0.0.1:5432.
apply_sql() {
  local db="$1" user="$2" password="$3" file
  shift 3
  for file in "$@"; do
    PGPASSWORD="$password" PGOPTIONS="-c client_min_messages=warning" psql -h 127.0.0.1 -U "$user" -d "$db" -v ON_ERROR_STOP=1 -q -f "$file" >/dev/null
  done
}
