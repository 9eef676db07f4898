-- Stand-in for the Common framework (LormeVexServer.Common): its own tables and functions in
-- PostgreSQL (sites, user attribute values). Applied by setup-db.sh before the modules' schemas.

CREATE TABLE tblLormeVexServerCommonSite (
    intID serial PRIMARY KEY,
    strName text NOT NULL
);

CREATE TABLE tblLormeVexServerCommonUserAttribute (
    intUserID integer NOT NULL,
    strName text NOT NULL,
    strValue text NOT NULL,
    PRIMARY KEY (intUserID, strName)
);

CREATE FUNCTION spLormeVexServerCommonGetSite(p_id integer)
RETURNS TABLE (intID integer, strName text) AS $$
    SELECT intID, strName FROM tblLormeVexServerCommonSite WHERE intID = p_id;
$$ LANGUAGE sql;

CREATE FUNCTION spLormeVexServerCommonGetSites()
RETURNS TABLE (intID integer, strName text) AS $$
    SELECT intID, strName FROM tblLormeVexServerCommonSite ORDER BY strName;
$$ LANGUAGE sql;

CREATE FUNCTION spLormeVexServerCommonGetUserAttribute(p_userId integer, p_name text)
RETURNS TABLE (strValue text) AS $$
    SELECT strValue FROM tblLormeVexServerCommonUserAttribute WHERE intUserID = p_userId AND strName = p_name;
$$ LANGUAGE sql;

CREATE FUNCTION spLormeVexServerCommonSetUserAttribute(p_userId integer, p_name text, p_value text)
RETURNS void AS $$
    DELETE FROM tblLormeVexServerCommonUserAttribute WHERE intUserID = p_userId AND strName = p_name;
    INSERT INTO tblLormeVexServerCommonUserAttribute (intUserID, strName, strValue)
        SELECT p_userId, p_name, p_value WHERE p_value IS NOT NULL;
$$ LANGUAGE sql;

CREATE FUNCTION spLormeVexServerCommonFindUsersByAttribute(p_name text, p_value text)
RETURNS TABLE (intUserID integer) AS $$
    SELECT intUserID FROM tblLormeVexServerCommonUserAttribute WHERE strName = p_name AND strValue = p_value ORDER BY intUserID;
$$ LANGUAGE sql;
