-- Stand-in for the Mail core (LormeVexServer.Mail.Core): adding and removing a site (Sites.cs). The
-- sites are the Common framework's (tblLormeVexServerCommonSite, stubs/LormeVexServer.Common/Schema.sql).

CREATE FUNCTION spLormeVexServerMailAddSite(p_name text)
RETURNS TABLE (intID integer) AS $$
    INSERT INTO tblLormeVexServerCommonSite (strName) VALUES (p_name) RETURNING intID;
$$ LANGUAGE sql;

CREATE FUNCTION spLormeVexServerMailRemoveSite(p_id integer)
RETURNS void AS $$
    DELETE FROM tblLormeVexServerCommonSite WHERE intID = p_id;
$$ LANGUAGE sql;
