// Stand-in for SQL Server: its catalogue views (sysdatabases, syslogins, sysusers, sysobjects, sys.databases,
// sys.server_principals, sys.database_principals, sys.objects ...) as PostgreSQL subqueries over pg_database,
// pg_roles, pg_class, pg_proc, pg_constraint and the database ACL, so the answers come from PostgreSQL itself.
using System;
using System.Collections.Generic;

namespace LormeVexServer.Stubs.SqlServer
{
    internal static class Catalog
    {
        /// <summary>The name shown for a PostgreSQL database: its "postgres" database is SQL Server's master.</summary>
        public const string DbName = "CASE d.datname WHEN 'postgres' THEN 'master' ELSE d.datname END::varchar";

        /// <summary>
        /// Unlike SQL Server, every database reports compatibility level 100, ONLINE and not
        /// read-only, and its ids are PostgreSQL oids rather than SQL Server's small database ids.
        /// </summary>
        const string Databases =
            "SELECT " + DbName + " AS name, d.oid::int AS dbid, d.oid::int AS database_id, 100 AS cmptlevel, 100 AS compatibility_level," +
            " 'ONLINE'::varchar AS state_desc, 0 AS state," +
            " (CASE WHEN d.datallowconn THEN 'MULTI_USER' ELSE 'SINGLE_USER' END)::varchar AS user_access_desc," +
            " false AS is_read_only, pg_get_userbyid(d.datdba)::varchar AS owner_name" +
            " FROM pg_database d WHERE NOT d.datistemplate";

        /// <summary>
        /// Every login is shown as a SQL login that defaults to master and is never disabled; SQL
        /// Server's server roles and Windows logins, which its sys.server_principals also lists,
        /// have no rows.
        /// </summary>
        const string Logins =
            "SELECT r.rolname::varchar AS name, r.rolname::varchar AS loginname, r.oid::int AS principal_id," +
            " 'S'::varchar AS type, 'SQL_LOGIN'::varchar AS type_desc, false AS is_disabled, 'master'::varchar AS dbname," +
            " 'master'::varchar AS default_database_name, 1 AS hasaccess, 0 AS denylogin, 0 AS isntname, 0 AS isntgroup, 0 AS isntuser," +
            " (CASE WHEN r.rolsuper THEN 1 ELSE 0 END) AS sysadmin, (CASE WHEN r.rolcreaterole OR r.rolsuper THEN 1 ELSE 0 END) AS securityadmin," +
            " (CASE WHEN r.rolcreatedb OR r.rolsuper THEN 1 ELSE 0 END) AS dbcreator" +
            " FROM pg_roles r WHERE r.rolcanlogin";

        // Users of the current database: dbo (the database owner), the logins granted CONNECT on it
        // (CREATE USER), and SQL Server's fixed database roles, which the stand-in maps (db_owner,
        // db_datareader, db_datawriter) or knows by name (public, guest).
        const string Principals =
            "SELECT 1 AS uid, 1 AS principal_id, 'dbo'::varchar AS name, 'S'::varchar AS type, 'SQL_USER'::varchar AS type_desc," +
            " 1 AS islogin, 1 AS issqluser, 0 AS isntname, 0 AS isntgroup, 0 AS isntuser, 0 AS issqlrole, 0 AS isapprole, 1 AS hasdbaccess," +
            " NULL::int AS owning_principal_id, 'dbo'::varchar AS default_schema_name, false AS is_fixed_role" +
            " UNION ALL SELECT 2, 2, 'guest', 'S', 'SQL_USER', 1, 1, 0, 0, 0, 0, 0, 0, NULL, 'guest', false" +
            " UNION ALL SELECT u.oid::int, u.oid::int, u.rolname::varchar, 'S', 'SQL_USER', 1, 1, 0, 0, 0, 0, 0, 1, NULL, 'dbo', false" +
            "   FROM pg_roles u WHERE u.rolcanlogin AND u.oid IN (SELECT a.grantee FROM pg_database d, aclexplode(d.datacl) a" +
            "   WHERE d.datname = current_database() AND a.privilege_type = 'CONNECT' AND a.grantee <> d.datdba)" +
            " UNION ALL SELECT 0, 0, 'public', 'R', 'DATABASE_ROLE', 0, 0, 0, 0, 0, 1, 0, 0, 1, NULL, false" +
            " UNION ALL SELECT 16384, 16384, 'db_owner', 'R', 'DATABASE_ROLE', 0, 0, 0, 0, 0, 1, 0, 0, 1, NULL, true" +
            " UNION ALL SELECT 16390, 16390, 'db_datareader', 'R', 'DATABASE_ROLE', 0, 0, 0, 0, 0, 1, 0, 0, 1, NULL, true" +
            " UNION ALL SELECT 16391, 16391, 'db_datawriter', 'R', 'DATABASE_ROLE', 0, 0, 0, 0, 0, 1, 0, 0, 1, NULL, true";

        const string UserSchemas = "n.nspname NOT IN ('pg_catalog', 'information_schema') AND n.nspname NOT LIKE 'pg\\_toast%' AND n.nspname NOT LIKE 'pg\\_temp%'";

        /// <summary>Tables, views, sequences, functions, procedures, constraints and triggers of the current database.</summary>
        public const string Objects =
            "SELECT c.oid::int AS object_id, c.relname::varchar AS name, c.relnamespace::int AS schema_id, n.nspname::varchar AS schema_name," +
            " (CASE WHEN c.relkind IN ('r','p') THEN 'U' WHEN c.relkind IN ('v','m') THEN 'V' ELSE 'SO' END)::varchar AS type," +
            " (CASE WHEN c.relkind IN ('r','p') THEN 'USER_TABLE' WHEN c.relkind IN ('v','m') THEN 'VIEW' ELSE 'SEQUENCE_OBJECT' END)::varchar AS type_desc," +
            " 0 AS parent_object_id, NULL::int AS referenced_object_id, false AS is_ms_shipped" +
            " FROM pg_class c JOIN pg_namespace n ON n.oid = c.relnamespace WHERE c.relkind IN ('r','p','v','m','S') AND " + UserSchemas +
            " UNION ALL SELECT p.oid::int, p.proname::varchar, p.pronamespace::int, n.nspname::varchar," +
            " (CASE p.prokind WHEN 'p' THEN 'P' ELSE 'FN' END)::varchar, (CASE p.prokind WHEN 'p' THEN 'SQL_STORED_PROCEDURE' ELSE 'SQL_SCALAR_FUNCTION' END)::varchar," +
            " 0, NULL, false FROM pg_proc p JOIN pg_namespace n ON n.oid = p.pronamespace WHERE " + UserSchemas +
            " UNION ALL SELECT k.oid::int, k.conname::varchar, k.connamespace::int, n.nspname::varchar," +
            " (CASE k.contype WHEN 'p' THEN 'PK' WHEN 'u' THEN 'UQ' WHEN 'f' THEN 'F' ELSE 'C' END)::varchar," +
            " (CASE k.contype WHEN 'p' THEN 'PRIMARY_KEY_CONSTRAINT' WHEN 'u' THEN 'UNIQUE_CONSTRAINT' WHEN 'f' THEN 'FOREIGN_KEY_CONSTRAINT' ELSE 'CHECK_CONSTRAINT' END)::varchar," +
            " k.conrelid::int, NULLIF(k.confrelid, 0)::int, false FROM pg_constraint k JOIN pg_namespace n ON n.oid = k.connamespace" +
            " WHERE k.contype IN ('p','u','f','c') AND " + UserSchemas +
            " UNION ALL SELECT t.oid::int, t.tgname::varchar, c.relnamespace::int, n.nspname::varchar, 'TR'::varchar, 'SQL_TRIGGER'::varchar, t.tgrelid::int, NULL, false" +
            " FROM pg_trigger t JOIN pg_class c ON c.oid = t.tgrelid JOIN pg_namespace n ON n.oid = c.relnamespace WHERE NOT t.tgisinternal AND " + UserSchemas;

        /// <summary>
        /// Unlike SQL Server, there are no rows for sys, INFORMATION_SCHEMA, guest or the
        /// fixed-role schemas.
        /// </summary>
        const string Schemas =
            "SELECT (CASE n.nspname WHEN 'public' THEN 'dbo' ELSE n.nspname END)::varchar AS name, n.oid::int AS schema_id, n.nspowner::int AS principal_id" +
            " FROM pg_namespace n WHERE " + UserSchemas;

        /// <summary>
        /// Only names, positions, nullability and identity are given; SQL Server's sys.columns also
        /// gives type ids, lengths, precision and more, which are absent here.
        /// </summary>
        const string Columns =
            "SELECT a.attrelid::int AS object_id, a.attrelid::int AS id, a.attname::varchar AS name, a.attnum::int AS column_id, a.attnum::int AS colid," +
            " NOT a.attnotnull AS is_nullable, (a.attidentity <> '') AS is_identity" +
            " FROM pg_attribute a JOIN pg_class c ON c.oid = a.attrelid JOIN pg_namespace n ON n.oid = c.relnamespace" +
            " WHERE a.attnum > 0 AND NOT a.attisdropped AND " + UserSchemas;

        /// <summary>
        /// index_id is the index's oid, not SQL Server's number within the table (1 for the
        /// clustered index), and a table without indexes gets no heap row with index_id 0.
        /// </summary>
        const string Indexes =
            "SELECT i.indrelid::int AS object_id, c.relname::varchar AS name, i.indexrelid::int AS index_id, i.indisprimary AS is_primary_key," +
            " i.indisunique AS is_unique, (CASE WHEN i.indisclustered THEN 'CLUSTERED' ELSE 'NONCLUSTERED' END)::varchar AS type_desc" +
            " FROM pg_index i JOIN pg_class c ON c.oid = i.indexrelid JOIN pg_namespace n ON n.oid = c.relnamespace WHERE " + UserSchemas;

        /// <summary>
        /// sys.all_objects gives the same rows as sys.objects here, with no system objects, unlike
        /// SQL Server.
        /// </summary>
        static readonly Dictionary<string, string> Views = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "sysdatabases", Databases },
            { "sys.databases", Databases },
            { "syslogins", Logins },
            { "sys.syslogins", Logins },
            { "sys.server_principals", Logins },
            { "sys.sql_logins", Logins },
            { "sysusers", Principals },
            { "sys.sysusers", Principals },
            { "sys.database_principals", Principals },
            { "sys.objects", Objects },
            { "sys.all_objects", Objects },
            { "sysobjects", "SELECT object_id AS id, name, type AS xtype, type, schema_id AS uid, parent_object_id AS parent_obj, NULL::timestamp AS crdate FROM (" + Objects + ") o" },
            { "sys.sysobjects", "SELECT object_id AS id, name, type AS xtype, type, schema_id AS uid, parent_object_id AS parent_obj, NULL::timestamp AS crdate FROM (" + Objects + ") o" },
            { "sys.tables", "SELECT * FROM (" + Objects + ") o WHERE type = 'U'" },
            { "sys.views", "SELECT * FROM (" + Objects + ") o WHERE type = 'V'" },
            { "sys.procedures", "SELECT * FROM (" + Objects + ") o WHERE type = 'P'" },
            { "sys.foreign_keys", "SELECT * FROM (" + Objects + ") o WHERE type = 'F'" },
            { "sys.key_constraints", "SELECT * FROM (" + Objects + ") o WHERE type IN ('PK','UQ')" },
            { "sys.schemas", Schemas },
            { "sys.columns", Columns },
            { "syscolumns", Columns },
            { "sys.indexes", Indexes },
        };

        static readonly HashSet<string> ObjectLevel = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "sys.objects", "sys.all_objects", "sysobjects", "sys.sysobjects", "sys.tables", "sys.views", "sys.procedures",
            "sys.foreign_keys", "sys.key_constraints", "sys.columns", "syscolumns", "sys.indexes"
        };

        /// <summary>The subquery for a catalogue view name ("sysusers", "sys.objects"), or null.</summary>
        public static string View(string name)
        {
            string sql;
            return Views.TryGetValue(name, out sql) ? sql : null;
        }

        /// <summary>Views whose names are object names, which the stand-in stores in lower case.</summary>
        public static bool IsObjectLevel(string name)
        {
            return ObjectLevel.Contains(name);
        }
    }
}
