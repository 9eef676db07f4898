-- The sample recipient source (SampleSource.cs) in PostgreSQL: mailing lists, the people on them and
-- their subscriptions, and one function for each stored procedure it calls (SELECT * FROM spName(...)).
-- A mailing list row: ID, name, number of subscriptions, creation date, number of all lists. A
-- recipient row: person ID, given name, surname, e-mail address, subscribed, subscription ID (the
-- recipient's ID), mailing list ID. NEWID() gives a random sort key, as the code's sort orders use it.

CREATE TABLE tblLormeVexServerMailSampleRecipientSourceMailingLists (
    unqID uuid PRIMARY KEY DEFAULT gen_random_uuid(),
    strName text NOT NULL,
    datCreateDate timestamp NOT NULL DEFAULT now()
);

CREATE TABLE tblLormeVexServerMailSampleRecipientSourcePersons (
    unqID uuid PRIMARY KEY DEFAULT gen_random_uuid(),
    strGivenName text,
    strSurName text,
    strEMail text NOT NULL
);

CREATE TABLE tblLormeVexServerMailSampleRecipientSourceSubscriptions (
    unqID uuid PRIMARY KEY DEFAULT gen_random_uuid(),
    unqMailingListID uuid NOT NULL,
    unqPersonID uuid NOT NULL,
    blnSubscribed boolean NOT NULL DEFAULT true
);

CREATE OR REPLACE FUNCTION NEWID()
RETURNS uuid AS $$
    SELECT gen_random_uuid();
$$ LANGUAGE sql;

-- p_sortOrder: the ORDER BY list the code builds (null: by name); pages count from 1.
CREATE FUNCTION spLormeVexServerMailSampleRecipientSourceGetMailingLists(p_page integer, p_pageSize integer, p_sortOrder text)
RETURNS TABLE (unqID uuid, strName text, intCount integer, datCreateDate timestamp, intTotal integer) AS $$
BEGIN
    RETURN QUERY EXECUTE
        'SELECT unqID, strName, (SELECT count(*) FROM tblLormeVexServerMailSampleRecipientSourceSubscriptions s'
        || ' WHERE s.unqMailingListID = tblLormeVexServerMailSampleRecipientSourceMailingLists.unqID)::integer,'
        || ' datCreateDate, (count(*) OVER ())::integer FROM tblLormeVexServerMailSampleRecipientSourceMailingLists'
        || ' ORDER BY ' || coalesce(p_sortOrder, 'strName')
        || ' OFFSET $1 LIMIT $2'
        USING (p_page - 1)::bigint * p_pageSize, p_pageSize;
END
$$ LANGUAGE plpgsql;

CREATE FUNCTION spLormeVexServerMailSampleRecipientSourceGetMailingListByID(p_id uuid)
RETURNS TABLE (unqID uuid, strName text, intCount integer, datCreateDate timestamp) AS $$
    SELECT l.unqID, l.strName,
        (SELECT count(*) FROM tblLormeVexServerMailSampleRecipientSourceSubscriptions s WHERE s.unqMailingListID = l.unqID)::integer,
        l.datCreateDate
    FROM tblLormeVexServerMailSampleRecipientSourceMailingLists l WHERE l.unqID = p_id;
$$ LANGUAGE sql;

CREATE FUNCTION spLormeVexServerMailSampleRecipientSourceGetRecipientBySubscriptionID(p_id uuid)
RETURNS TABLE (unqPersonID uuid, strGivenName text, strSurName text, strEMail text, blnSubscribed boolean,
    unqSubscriptionID uuid, unqMailingListID uuid) AS $$
    SELECT p.unqID, p.strGivenName, p.strSurName, p.strEMail, s.blnSubscribed, s.unqID, s.unqMailingListID
    FROM tblLormeVexServerMailSampleRecipientSourceSubscriptions s
    JOIN tblLormeVexServerMailSampleRecipientSourcePersons p ON p.unqID = s.unqPersonID
    WHERE s.unqID = p_id;
$$ LANGUAGE sql;

CREATE FUNCTION spLormeVexServerMailSampleRecipientSourceGetRecipientsByMailingList(p_mailingListId uuid)
RETURNS TABLE (unqPersonID uuid, strGivenName text, strSurName text, strEMail text, blnSubscribed boolean,
    unqSubscriptionID uuid, unqMailingListID uuid) AS $$
    SELECT p.unqID, p.strGivenName, p.strSurName, p.strEMail, s.blnSubscribed, s.unqID, s.unqMailingListID
    FROM tblLormeVexServerMailSampleRecipientSourceSubscriptions s
    JOIN tblLormeVexServerMailSampleRecipientSourcePersons p ON p.unqID = s.unqPersonID
    WHERE s.unqMailingListID = p_mailingListId ORDER BY p.strEMail;
$$ LANGUAGE sql;

CREATE FUNCTION spLormeVexServerMailSampleRecipientSourceUpdateSubscribed(p_id uuid, p_subscribed boolean)
RETURNS void AS $$
    UPDATE tblLormeVexServerMailSampleRecipientSourceSubscriptions SET blnSubscribed = p_subscribed WHERE unqID = p_id;
$$ LANGUAGE sql;
