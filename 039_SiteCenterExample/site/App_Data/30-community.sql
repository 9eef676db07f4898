-- The tables and functions of the Common framework and its internal security handler (003), which the
-- Community admin menu (036) reads: made once, from the schemas the build puts in App_Data/community.
SELECT to_regclass('tblLormeVexServerCommonSite') IS NULL AS community_missing \gset
\if :community_missing
\ir community/common.sql
\ir community/security.sql
\endif
