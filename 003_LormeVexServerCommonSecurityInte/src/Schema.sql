-- Tables of the internal security handler and one PostgreSQL function for each stored procedure
-- Data/SecurityFactory.cs calls (SELECT * FROM spName(...)). A user row is: ID, user name, password,
-- password provider, given name, surname, e-mail, birth date, culture, removed, remove date, alias,
-- create date; a pending user row: ID, activation GUID, user name, password, password provider,
-- given name, surname, e-mail, birth date, culture, alias; a group row: ID, name. Names, e-mail
-- addresses and aliases compare without regard to case.

CREATE TABLE tblLormeVexServerCommonUser (
    intID serial PRIMARY KEY,
    strUserName text NOT NULL,
    binPassword bytea NOT NULL,
    strPasswordProvider text NOT NULL,
    strGivenName text NOT NULL,
    strSurName text NOT NULL,
    strEMail text NOT NULL,
    datBirthDate timestamp NOT NULL,
    strCulture text NOT NULL,
    blnRemoved boolean NOT NULL DEFAULT false,
    datRemoveDate timestamp,
    strAlias text NOT NULL,
    datCreateDate timestamp NOT NULL DEFAULT now(),
    datActivateDate timestamp
);

CREATE TABLE tblLormeVexServerCommonUserToActivate (
    intID serial PRIMARY KEY,
    unqActivationGuid uuid NOT NULL UNIQUE,
    strUserName text NOT NULL,
    binPassword bytea NOT NULL,
    strPasswordProvider text NOT NULL,
    strGivenName text NOT NULL,
    strSurName text NOT NULL,
    strEMail text NOT NULL,
    datBirthDate timestamp NOT NULL,
    strCulture text NOT NULL,
    strAlias text NOT NULL,
    datCreateDate timestamp NOT NULL DEFAULT now()
);

CREATE TABLE tblLormeVexServerCommonGroup (
    intID serial PRIMARY KEY,
    strName text NOT NULL
);

CREATE TABLE tblLormeVexServerCommonGroupUser (
    intGroupID integer NOT NULL,
    intUserID integer NOT NULL,
    PRIMARY KEY (intGroupID, intUserID)
);

CREATE TABLE tblLormeVexServerCommonGroupGroup (
    intParentGroupID integer NOT NULL,
    intChildGroupID integer NOT NULL,
    PRIMARY KEY (intParentGroupID, intChildGroupID)
);

CREATE TABLE tblLormeVexServerCommonAdministrativeAccessRightUser (
    intSectionID integer NOT NULL,
    intUserID integer NOT NULL,
    PRIMARY KEY (intSectionID, intUserID)
);

CREATE TABLE tblLormeVexServerCommonAdministrativeAccessRightGroup (
    intSectionID integer NOT NULL,
    intGroupID integer NOT NULL,
    PRIMARY KEY (intSectionID, intGroupID)
);

CREATE TABLE tblLormeVexServerCommonModuleAccessRightUser (
    strModule text NOT NULL,
    intUserID integer NOT NULL,
    PRIMARY KEY (strModule, intUserID)
);

CREATE TABLE tblLormeVexServerCommonModuleAccessRightGroup (
    strModule text NOT NULL,
    intGroupID integer NOT NULL,
    PRIMARY KEY (strModule, intGroupID)
);

CREATE TABLE tblLormeVexServerCommonSiteAccessRightUser (
    intSiteID integer NOT NULL,
    intUserID integer NOT NULL,
    PRIMARY KEY (intSiteID, intUserID)
);

CREATE TABLE tblLormeVexServerCommonSiteAccessRightGroup (
    intSiteID integer NOT NULL,
    intGroupID integer NOT NULL,
    PRIMARY KEY (intSiteID, intGroupID)
);

CREATE VIEW vwLormeVexServerCommonUser AS
    SELECT intID, strUserName, binPassword, strPasswordProvider, strGivenName, strSurName, strEMail,
           datBirthDate, strCulture, blnRemoved, datRemoveDate, strAlias, datCreateDate
    FROM tblLormeVexServerCommonUser;

CREATE VIEW vwLormeVexServerCommonUserToActivate AS
    SELECT intID, unqActivationGuid, strUserName, binPassword, strPasswordProvider, strGivenName, strSurName,
           strEMail, datBirthDate, strCulture, strAlias
    FROM tblLormeVexServerCommonUserToActivate;

CREATE VIEW vwLormeVexServerCommonGroup AS
    SELECT intID, strName FROM tblLormeVexServerCommonGroup;

-- Reads

CREATE FUNCTION spLormeVexServerCommonGetUserCount()
RETURNS TABLE (intCount integer) AS $$
    SELECT count(*)::integer FROM tblLormeVexServerCommonUser WHERE NOT blnRemoved;
$$ LANGUAGE sql;

CREATE FUNCTION spLormeVexServerCommonGetUserByUserName(p_userName text)
RETURNS TABLE (intID integer) AS $$
    SELECT intID FROM tblLormeVexServerCommonUser WHERE lower(strUserName) = lower(p_userName);
$$ LANGUAGE sql;

CREATE FUNCTION spLormeVexServerCommonGetUserByEMail(p_email text)
RETURNS SETOF vwLormeVexServerCommonUser AS $$
    SELECT * FROM vwLormeVexServerCommonUser WHERE lower(strEMail) = lower(p_email) ORDER BY intID;
$$ LANGUAGE sql;

CREATE FUNCTION spLormeVexServerCommonGetUsersByAlias(p_alias text)
RETURNS SETOF vwLormeVexServerCommonUser AS $$
    SELECT * FROM vwLormeVexServerCommonUser WHERE lower(strAlias) = lower(p_alias) ORDER BY intID;
$$ LANGUAGE sql;

CREATE FUNCTION spLormeVexServerCommonGetUser(p_userId integer)
RETURNS SETOF vwLormeVexServerCommonUser AS $$
    SELECT * FROM vwLormeVexServerCommonUser WHERE intID = p_userId;
$$ LANGUAGE sql;

CREATE FUNCTION spLormeVexServerCommonGetUserExist(p_userId integer)
RETURNS TABLE (blnExists boolean) AS $$
    SELECT EXISTS (SELECT 1 FROM tblLormeVexServerCommonUser WHERE intID = p_userId);
$$ LANGUAGE sql;

CREATE FUNCTION spLormeVexServerCommonGetUsers()
RETURNS SETOF vwLormeVexServerCommonUser AS $$
    SELECT * FROM vwLormeVexServerCommonUser WHERE NOT blnRemoved ORDER BY strUserName;
$$ LANGUAGE sql;

CREATE FUNCTION spLormeVexServerCommonGetGroups()
RETURNS SETOF vwLormeVexServerCommonGroup AS $$
    SELECT * FROM vwLormeVexServerCommonGroup ORDER BY strName;
$$ LANGUAGE sql;

CREATE FUNCTION spLormeVexServerCommonGetGroup(p_groupId integer)
RETURNS SETOF vwLormeVexServerCommonGroup AS $$
    SELECT * FROM vwLormeVexServerCommonGroup WHERE intID = p_groupId;
$$ LANGUAGE sql;

CREATE FUNCTION spLormeVexServerCommonGetGroupByName(p_name text)
RETURNS SETOF vwLormeVexServerCommonGroup AS $$
    SELECT * FROM vwLormeVexServerCommonGroup WHERE lower(strName) = lower(p_name);
$$ LANGUAGE sql;

CREATE FUNCTION spLormeVexServerCommonGetGroupUsers(p_groupId integer)
RETURNS SETOF vwLormeVexServerCommonUser AS $$
    SELECT u.* FROM vwLormeVexServerCommonUser u
    JOIN tblLormeVexServerCommonGroupUser gu ON gu.intUserID = u.intID
    WHERE gu.intGroupID = p_groupId ORDER BY u.strUserName;
$$ LANGUAGE sql;

CREATE FUNCTION spLormeVexServerCommonGetUserGroups(p_userId integer)
RETURNS SETOF vwLormeVexServerCommonGroup AS $$
    SELECT g.* FROM vwLormeVexServerCommonGroup g
    JOIN tblLormeVexServerCommonGroupUser gu ON gu.intGroupID = g.intID
    WHERE gu.intUserID = p_userId ORDER BY g.strName;
$$ LANGUAGE sql;

CREATE FUNCTION spLormeVexServerCommonGetParentGroups(p_groupId integer)
RETURNS SETOF vwLormeVexServerCommonGroup AS $$
    SELECT g.* FROM vwLormeVexServerCommonGroup g
    JOIN tblLormeVexServerCommonGroupGroup gg ON gg.intParentGroupID = g.intID
    WHERE gg.intChildGroupID = p_groupId ORDER BY g.strName;
$$ LANGUAGE sql;

CREATE FUNCTION spLormeVexServerCommonGetChildGroups(p_groupId integer)
RETURNS SETOF vwLormeVexServerCommonGroup AS $$
    SELECT g.* FROM vwLormeVexServerCommonGroup g
    JOIN tblLormeVexServerCommonGroupGroup gg ON gg.intChildGroupID = g.intID
    WHERE gg.intParentGroupID = p_groupId ORDER BY g.strName;
$$ LANGUAGE sql;

CREATE FUNCTION spLormeVexServerCommonGetModuleGroups(p_module text)
RETURNS SETOF vwLormeVexServerCommonGroup AS $$
    SELECT g.* FROM vwLormeVexServerCommonGroup g
    JOIN tblLormeVexServerCommonModuleAccessRightGroup m ON m.intGroupID = g.intID
    WHERE m.strModule = p_module ORDER BY g.strName;
$$ LANGUAGE sql;

CREATE FUNCTION spLormeVexServerCommonGetModuleUsers(p_module text)
RETURNS SETOF vwLormeVexServerCommonUser AS $$
    SELECT u.* FROM vwLormeVexServerCommonUser u
    JOIN tblLormeVexServerCommonModuleAccessRightUser m ON m.intUserID = u.intID
    WHERE m.strModule = p_module ORDER BY u.strUserName;
$$ LANGUAGE sql;

CREATE FUNCTION spLormeVexServerCommonGetSiteGroups(p_siteId integer)
RETURNS SETOF vwLormeVexServerCommonGroup AS $$
    SELECT g.* FROM vwLormeVexServerCommonGroup g
    JOIN tblLormeVexServerCommonSiteAccessRightGroup s ON s.intGroupID = g.intID
    WHERE s.intSiteID = p_siteId ORDER BY g.strName;
$$ LANGUAGE sql;

CREATE FUNCTION spLormeVexServerCommonGetSiteUsers(p_siteId integer)
RETURNS SETOF vwLormeVexServerCommonUser AS $$
    SELECT u.* FROM vwLormeVexServerCommonUser u
    JOIN tblLormeVexServerCommonSiteAccessRightUser s ON s.intUserID = u.intID
    WHERE s.intSiteID = p_siteId ORDER BY u.strUserName;
$$ LANGUAGE sql;

CREATE FUNCTION spLormeVexServerCommonFindGroup(p_pattern text)
RETURNS SETOF vwLormeVexServerCommonGroup AS $$
    SELECT * FROM vwLormeVexServerCommonGroup WHERE strName ILIKE p_pattern ORDER BY strName;
$$ LANGUAGE sql;

CREATE FUNCTION spLormeVexServerCommonFindUser(p_pattern text)
RETURNS SETOF vwLormeVexServerCommonUser AS $$
    SELECT * FROM vwLormeVexServerCommonUser WHERE strUserName ILIKE p_pattern AND NOT blnRemoved ORDER BY strUserName;
$$ LANGUAGE sql;

CREATE FUNCTION spLormeVexServerCommonGetAdministrativeAccessRightGroups(p_sectionId integer)
RETURNS SETOF vwLormeVexServerCommonGroup AS $$
    SELECT g.* FROM vwLormeVexServerCommonGroup g
    JOIN tblLormeVexServerCommonAdministrativeAccessRightGroup a ON a.intGroupID = g.intID
    WHERE a.intSectionID = p_sectionId ORDER BY g.strName;
$$ LANGUAGE sql;

CREATE FUNCTION spLormeVexServerCommonGetAdministrativeAccessRightUsers(p_sectionId integer)
RETURNS SETOF vwLormeVexServerCommonUser AS $$
    SELECT u.* FROM vwLormeVexServerCommonUser u
    JOIN tblLormeVexServerCommonAdministrativeAccessRightUser a ON a.intUserID = u.intID
    WHERE a.intSectionID = p_sectionId ORDER BY u.strUserName;
$$ LANGUAGE sql;

CREATE FUNCTION spLormeVexServerCommonGetLatestActivatedUsers(p_count integer)
RETURNS TABLE (intID integer) AS $$
    SELECT intID FROM tblLormeVexServerCommonUser
    WHERE datActivateDate IS NOT NULL AND NOT blnRemoved
    ORDER BY datActivateDate DESC, intID DESC LIMIT p_count;
$$ LANGUAGE sql;

CREATE FUNCTION spLormeVexServerCommonGetUserToActivate(p_activationGuid uuid)
RETURNS SETOF vwLormeVexServerCommonUserToActivate AS $$
    SELECT * FROM vwLormeVexServerCommonUserToActivate WHERE unqActivationGuid = p_activationGuid;
$$ LANGUAGE sql;

CREATE FUNCTION spLormeVexServerCommonGetUserToActivateByUserName(p_userName text)
RETURNS SETOF vwLormeVexServerCommonUserToActivate AS $$
    SELECT * FROM vwLormeVexServerCommonUserToActivate WHERE lower(strUserName) = lower(p_userName)
    ORDER BY intID DESC LIMIT 1;
$$ LANGUAGE sql;

-- Writes

CREATE FUNCTION spLormeVexServerCommonAddGroup(p_name text)
RETURNS TABLE (intID integer) AS $$
    INSERT INTO tblLormeVexServerCommonGroup (strName) VALUES (p_name) RETURNING intID;
$$ LANGUAGE sql;

CREATE FUNCTION spLormeVexServerCommonAddChildGroup(p_parentGroupId integer, p_childGroupId integer)
RETURNS void AS $$
    INSERT INTO tblLormeVexServerCommonGroupGroup (intParentGroupID, intChildGroupID) VALUES (p_parentGroupId, p_childGroupId)
    ON CONFLICT DO NOTHING;
$$ LANGUAGE sql;

CREATE FUNCTION spLormeVexServerCommonAddGroupUsers(p_groupId integer, p_userId integer)
RETURNS void AS $$
    INSERT INTO tblLormeVexServerCommonGroupUser (intGroupID, intUserID) VALUES (p_groupId, p_userId)
    ON CONFLICT DO NOTHING;
$$ LANGUAGE sql;

CREATE FUNCTION spLormeVexServerCommonAddUser(p_givenName text, p_surName text, p_birthDate timestamp, p_email text,
    p_culture text, p_userName text, p_password bytea, p_passwordProvider text, p_alias text)
RETURNS TABLE (intID integer) AS $$
    INSERT INTO tblLormeVexServerCommonUser (strGivenName, strSurName, datBirthDate, strEMail, strCulture, strUserName,
        binPassword, strPasswordProvider, strAlias)
    VALUES (p_givenName, p_surName, p_birthDate, p_email, p_culture, p_userName, p_password, p_passwordProvider, p_alias)
    RETURNING intID;
$$ LANGUAGE sql;

CREATE FUNCTION spLormeVexServerCommonUpdateGroup(p_groupId integer, p_name text)
RETURNS void AS $$
    UPDATE tblLormeVexServerCommonGroup SET strName = p_name WHERE intID = p_groupId;
$$ LANGUAGE sql;

CREATE FUNCTION spLormeVexServerCommonUpdateUser(p_userId integer, p_givenName text, p_surName text, p_email text,
    p_birthDate timestamp, p_culture text, p_userName text, p_password bytea, p_passwordProvider text, p_removed boolean, p_alias text)
RETURNS void AS $$
    UPDATE tblLormeVexServerCommonUser
    SET strGivenName = p_givenName, strSurName = p_surName, strEMail = p_email, datBirthDate = p_birthDate,
        strCulture = p_culture, strUserName = p_userName, binPassword = p_password, strPasswordProvider = p_passwordProvider,
        datRemoveDate = CASE WHEN p_removed AND NOT blnRemoved THEN now() WHEN p_removed THEN datRemoveDate END,
        blnRemoved = p_removed, strAlias = p_alias
    WHERE intID = p_userId;
$$ LANGUAGE sql;

CREATE FUNCTION spLormeVexServerCommonRemoveGroup(p_groupId integer)
RETURNS void AS $$
    DELETE FROM tblLormeVexServerCommonAdministrativeAccessRightGroup WHERE intGroupID = p_groupId;
    DELETE FROM tblLormeVexServerCommonModuleAccessRightGroup WHERE intGroupID = p_groupId;
    DELETE FROM tblLormeVexServerCommonSiteAccessRightGroup WHERE intGroupID = p_groupId;
    DELETE FROM tblLormeVexServerCommonGroup WHERE intID = p_groupId;
$$ LANGUAGE sql;

-- The links to the group's parents (the group as child).
CREATE FUNCTION spLormeVexServerCommonRemoveParentGroups(p_groupId integer)
RETURNS void AS $$
    DELETE FROM tblLormeVexServerCommonGroupGroup WHERE intChildGroupID = p_groupId;
$$ LANGUAGE sql;

-- The links to the group's children (the group as parent).
CREATE FUNCTION spLormeVexServerCommonRemoveChildGroups(p_groupId integer)
RETURNS void AS $$
    DELETE FROM tblLormeVexServerCommonGroupGroup WHERE intParentGroupID = p_groupId;
$$ LANGUAGE sql;

CREATE FUNCTION spLormeVexServerCommonRemoveGroupUsers(p_groupId integer)
RETURNS void AS $$
    DELETE FROM tblLormeVexServerCommonGroupUser WHERE intGroupID = p_groupId;
$$ LANGUAGE sql;

-- Soft removal marks the user removed; permanent removal deletes the user and its rights.
CREATE FUNCTION spLormeVexServerCommonRemoveUser(p_userId integer, p_permanent boolean)
RETURNS void AS $$
    UPDATE tblLormeVexServerCommonUser SET blnRemoved = true, datRemoveDate = now()
    WHERE intID = p_userId AND NOT p_permanent AND NOT blnRemoved;
    DELETE FROM tblLormeVexServerCommonAdministrativeAccessRightUser WHERE intUserID = p_userId AND p_permanent;
    DELETE FROM tblLormeVexServerCommonModuleAccessRightUser WHERE intUserID = p_userId AND p_permanent;
    DELETE FROM tblLormeVexServerCommonSiteAccessRightUser WHERE intUserID = p_userId AND p_permanent;
    DELETE FROM tblLormeVexServerCommonUser WHERE intID = p_userId AND p_permanent;
$$ LANGUAGE sql;

CREATE FUNCTION spLormeVexServerCommonRemoveUserGroups(p_userId integer)
RETURNS void AS $$
    DELETE FROM tblLormeVexServerCommonGroupUser WHERE intUserID = p_userId;
$$ LANGUAGE sql;

CREATE FUNCTION spLormeVexServerCommonRemoveGroupAdministrativeAccessRightSection(p_sectionId integer, p_groupId integer)
RETURNS void AS $$
    DELETE FROM tblLormeVexServerCommonAdministrativeAccessRightGroup WHERE intSectionID = p_sectionId AND intGroupID = p_groupId;
$$ LANGUAGE sql;

CREATE FUNCTION spLormeVexServerCommonRemoveUserAdministrativeAccessRightSection(p_sectionId integer, p_userId integer)
RETURNS void AS $$
    DELETE FROM tblLormeVexServerCommonAdministrativeAccessRightUser WHERE intSectionID = p_sectionId AND intUserID = p_userId;
$$ LANGUAGE sql;

CREATE FUNCTION spLormeVexServerCommonAddUserToActivate(p_givenName text, p_surName text, p_birthDate timestamp, p_email text,
    p_culture text, p_userName text, p_password bytea, p_passwordProvider text, p_alias text)
RETURNS TABLE (unqActivationGuid uuid) AS $$
    INSERT INTO tblLormeVexServerCommonUserToActivate (unqActivationGuid, strGivenName, strSurName, datBirthDate, strEMail,
        strCulture, strUserName, binPassword, strPasswordProvider, strAlias)
    VALUES (gen_random_uuid(), p_givenName, p_surName, p_birthDate, p_email, p_culture, p_userName, p_password,
        p_passwordProvider, p_alias)
    RETURNING unqActivationGuid;
$$ LANGUAGE sql;

-- Makes the pending user a user and returns its new ID (-1 when the GUID is unknown). The pending
-- row stays: the create handler removes it.
CREATE FUNCTION spLormeVexServerCommonActivateUser(p_activationGuid uuid)
RETURNS TABLE (intID integer) AS $$
#variable_conflict use_column
DECLARE
    v_id integer;
BEGIN
    INSERT INTO tblLormeVexServerCommonUser (strUserName, binPassword, strPasswordProvider, strGivenName, strSurName,
        strEMail, datBirthDate, strCulture, strAlias, datActivateDate)
    SELECT strUserName, binPassword, strPasswordProvider, strGivenName, strSurName, strEMail, datBirthDate,
        strCulture, strAlias, now()
    FROM tblLormeVexServerCommonUserToActivate WHERE unqActivationGuid = p_activationGuid
    RETURNING tblLormeVexServerCommonUser.intID INTO v_id;
    RETURN QUERY SELECT coalesce(v_id, -1);
END;
$$ LANGUAGE plpgsql;

CREATE FUNCTION spLormeVexServerCommonRemoveUserToActivate(p_activationGuid uuid)
RETURNS void AS $$
    DELETE FROM tblLormeVexServerCommonUserToActivate WHERE unqActivationGuid = p_activationGuid;
$$ LANGUAGE sql;
