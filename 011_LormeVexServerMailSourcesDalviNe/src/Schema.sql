-- The saved-search recipient store (DalviNexSource.cs) in PostgreSQL: its recipient lists, their
-- recipients (Community users, tblLormeVexServerCommonUser) and bounced addresses, and one function
-- for each stored procedure it calls (SELECT * FROM spName(...)). A list is saved for a site, or for
-- all sites (-1); asking for the lists of site -1 gives every list. A recipient row: recipient ID,
-- e-mail address, unsubscribed, list ID, given name, surname, alias, user ID, user name. NEWID()
-- gives a random sort key, as the code's sort orders use it.

CREATE TABLE tblLormeVexServerMailDalviNexRecipientList (
    unqID uuid PRIMARY KEY DEFAULT gen_random_uuid(),
    strName text NOT NULL,
    intSiteID integer NOT NULL,
    intSearchType integer NOT NULL,
    intListType integer NOT NULL,
    binQuery bytea,
    intRecipients integer NOT NULL DEFAULT 0,
    datTimeStamp timestamp NOT NULL DEFAULT now()
);

CREATE TABLE tblLormeVexServerMailDalviNexRecipient (
    unqID uuid PRIMARY KEY DEFAULT gen_random_uuid(),
    unqRecipientListID uuid NOT NULL,
    intUserID integer NOT NULL,
    blnUnsubscribed boolean NOT NULL DEFAULT false,
    unqGeneration uuid NOT NULL,
    UNIQUE (unqRecipientListID, intUserID)
);

CREATE TABLE tblLormeVexServerMailDalviNexBouncedAddress (
    unqRecipientListID uuid NOT NULL,
    strAddress text NOT NULL,
    datTimeStamp timestamp NOT NULL DEFAULT now()
);

CREATE OR REPLACE FUNCTION NEWID()
RETURNS uuid AS $$
    SELECT gen_random_uuid();
$$ LANGUAGE sql;

CREATE FUNCTION spLormeVexServerMailDalviNexGetRecipient(p_recipientId uuid)
RETURNS TABLE (unqID uuid, strEMail text, blnUnsubscribed boolean, unqRecipientListID uuid, strGivenName text,
    strSurName text, strAlias text, intUserID integer, strUserName text) AS $$
    SELECT r.unqID, u.strEMail, r.blnUnsubscribed, r.unqRecipientListID, u.strGivenName, u.strSurName, u.strAlias, u.intID, u.strUserName
    FROM tblLormeVexServerMailDalviNexRecipient r JOIN tblLormeVexServerCommonUser u ON u.intID = r.intUserID
    WHERE r.unqID = p_recipientId;
$$ LANGUAGE sql;

CREATE FUNCTION spLormeVexServerMailDalviNexGetRecipients(p_recipientListId uuid)
RETURNS TABLE (unqID uuid, strEMail text, blnUnsubscribed boolean, unqRecipientListID uuid, strGivenName text,
    strSurName text, strAlias text, intUserID integer, strUserName text) AS $$
    SELECT r.unqID, u.strEMail, r.blnUnsubscribed, r.unqRecipientListID, u.strGivenName, u.strSurName, u.strAlias, u.intID, u.strUserName
    FROM tblLormeVexServerMailDalviNexRecipient r JOIN tblLormeVexServerCommonUser u ON u.intID = r.intUserID
    WHERE r.unqRecipientListID = p_recipientListId ORDER BY u.strUserName;
$$ LANGUAGE sql;

CREATE FUNCTION spLormeVexServerMailDalviNexSetRecipientUnsubscribed(p_recipientId uuid, p_unsubscribed boolean)
RETURNS void AS $$
    UPDATE tblLormeVexServerMailDalviNexRecipient SET blnUnsubscribed = p_unsubscribed WHERE unqID = p_recipientId;
$$ LANGUAGE sql;

CREATE FUNCTION spLormeVexServerMailDalviNexGetRecipientList(p_recipientListId uuid)
RETURNS TABLE (unqID uuid, strName text, datTimeStamp timestamp, intSearchType integer, intListType integer,
    binQuery bytea, intRecipients integer) AS $$
    SELECT unqID, strName, datTimeStamp, intSearchType, intListType, binQuery, intRecipients
    FROM tblLormeVexServerMailDalviNexRecipientList WHERE unqID = p_recipientListId;
$$ LANGUAGE sql;

CREATE FUNCTION spLormeVexServerMailDalviNexGetRecipientListByName(p_name text)
RETURNS TABLE (unqID uuid, strName text, datTimeStamp timestamp, intSearchType integer, intListType integer,
    binQuery bytea, intRecipients integer) AS $$
    SELECT unqID, strName, datTimeStamp, intSearchType, intListType, binQuery, intRecipients
    FROM tblLormeVexServerMailDalviNexRecipientList WHERE strName = p_name;
$$ LANGUAGE sql;

-- p_sortOrder: the ORDER BY list the code builds (empty: by name); pages count from 1.
CREATE FUNCTION spLormeVexServerMailDalviNexGetRecipientLists(p_siteId integer, p_page integer, p_pageSize integer, p_sortOrder text)
RETURNS TABLE (unqID uuid, strName text, datTimeStamp timestamp, intSearchType integer, intListType integer,
    binQuery bytea, intRecipients integer, intTotal integer) AS $$
BEGIN
    RETURN QUERY EXECUTE
        'SELECT unqID, strName, datTimeStamp, intSearchType, intListType, binQuery, intRecipients, (count(*) OVER ())::integer'
        || ' FROM tblLormeVexServerMailDalviNexRecipientList WHERE $1 = -1 OR intSiteID = $1'
        || ' ORDER BY ' || coalesce(nullif(p_sortOrder, ''), 'strName')
        || ' OFFSET $2 LIMIT $3'
        USING p_siteId, (p_page - 1)::bigint * p_pageSize, p_pageSize;
END
$$ LANGUAGE plpgsql;

CREATE FUNCTION spLormeVexServerMailDalviNexAddBouncedAddress(p_recipientListId uuid, p_address text)
RETURNS void AS $$
    INSERT INTO tblLormeVexServerMailDalviNexBouncedAddress (unqRecipientListID, strAddress) VALUES (p_recipientListId, p_address);
$$ LANGUAGE sql;

CREATE FUNCTION spLormeVexServerMailDalviNexAddRecipient(p_recipientListId uuid, p_userId integer, p_generation uuid)
RETURNS void AS $$
    INSERT INTO tblLormeVexServerMailDalviNexRecipient (unqRecipientListID, intUserID, unqGeneration)
        VALUES (p_recipientListId, p_userId, p_generation)
        ON CONFLICT (unqRecipientListID, intUserID) DO UPDATE SET unqGeneration = p_generation;
$$ LANGUAGE sql;

-- Drops the list's recipients not added in this generation and keeps the list's recipient count.
CREATE FUNCTION spLormeVexServerMailDalviNexPostAddRecipients(p_recipientListId uuid, p_generation uuid)
RETURNS void AS $$
    DELETE FROM tblLormeVexServerMailDalviNexRecipient WHERE unqRecipientListID = p_recipientListId AND unqGeneration <> p_generation;
    UPDATE tblLormeVexServerMailDalviNexRecipientList SET intRecipients =
        (SELECT count(*) FROM tblLormeVexServerMailDalviNexRecipient WHERE unqRecipientListID = p_recipientListId)
    WHERE unqID = p_recipientListId;
$$ LANGUAGE sql;

CREATE FUNCTION spLormeVexServerMailDalviNexAddRecipientList(p_name text, p_siteId integer, p_searchType integer, p_listType integer, p_query bytea)
RETURNS TABLE (unqID uuid) AS $$
    INSERT INTO tblLormeVexServerMailDalviNexRecipientList (strName, intSiteID, intSearchType, intListType, binQuery)
        VALUES (p_name, p_siteId, p_searchType, p_listType, p_query) RETURNING unqID;
$$ LANGUAGE sql;

CREATE FUNCTION spLormeVexServerMailDalviNexRemoveRecipientList(p_recipientListId uuid)
RETURNS void AS $$
    DELETE FROM tblLormeVexServerMailDalviNexRecipient WHERE unqRecipientListID = p_recipientListId;
    DELETE FROM tblLormeVexServerMailDalviNexBouncedAddress WHERE unqRecipientListID = p_recipientListId;
    DELETE FROM tblLormeVexServerMailDalviNexRecipientList WHERE unqID = p_recipientListId;
$$ LANGUAGE sql;
