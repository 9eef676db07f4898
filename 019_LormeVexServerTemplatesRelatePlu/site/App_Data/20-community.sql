-- The tables and functions of the Common and Community stand-ins and of the internal security handler
-- (App_Data/community, copied by the build), made once: when the user table is not there yet.
SELECT NOT EXISTS (SELECT 1 FROM pg_tables WHERE tablename = 'tbllormevexservercommonuser') AS fresh \gset
\if :fresh
\ir community/common.sql
\ir community/security.sql
\ir community/community.sql
\ir community/clubs.sql
\endif
