-- Tables of the Moblog module and one PostgreSQL function for each stored procedure
-- Data/MoblogFactory.cs calls. The column order of each result is the one MoblogFactory's column
-- classes give: a filter row is ID, short code, media code, site ID, then for MMS filters the image,
-- sound and video destinations (smallint) each followed by its gallery or archive ID; a message row is
-- ID, short code, media code, the sender's operator, the sender's MSISDN, page ID (no page is stored
-- with a message: -1), presentation; a content row is ID, name, content type (0 text, 1 image,
-- 2 sound, 3 video), text, image ID, document ID.

CREATE TABLE tblLormeVexServerCommunityMoblogDestinationFilter (
    intID serial PRIMARY KEY,
    intFilterType integer NOT NULL,
    strShortCode text NOT NULL,
    strMediaCode text NOT NULL,
    intSiteID integer,
    intImageDestination smallint NOT NULL,
    intImageGalleryID integer,
    intSoundDestination smallint NOT NULL,
    intSoundDocumentArchiveID integer,
    intVideoDestination smallint NOT NULL,
    intVideoDocumentArchiveID integer
);

CREATE TABLE tblLormeVexServerCommunityMoblogMessage (
    intID serial PRIMARY KEY,
    strShortCode text NOT NULL,
    strMediaCode text NOT NULL,
    strMsIsdn text NOT NULL,
    strOperator text NOT NULL,
    strPresentation text,
    datReceived timestamp NOT NULL DEFAULT now()
);

CREATE TABLE tblLormeVexServerCommunityMoblogMessageRecipient (
    intID serial PRIMARY KEY,
    intMessageID integer NOT NULL,
    strMsIsdn text NOT NULL,
    strOperator text NOT NULL
);

CREATE TABLE tblLormeVexServerCommunityMoblogMmsContent (
    intID serial PRIMARY KEY,
    intMessageID integer NOT NULL,
    strName text NOT NULL,
    intOrder integer NOT NULL,
    intContentType integer NOT NULL,
    strText text,
    intImageID integer,
    intDocumentID integer
);

CREATE VIEW vwLormeVexServerCommunityMoblogDestinationFilter AS
    SELECT intID, strShortCode, strMediaCode, intSiteID, intImageDestination, intImageGalleryID,
           intSoundDestination, intSoundDocumentArchiveID, intVideoDestination, intVideoDocumentArchiveID, intFilterType
    FROM tblLormeVexServerCommunityMoblogDestinationFilter;

CREATE FUNCTION spLormeVexServerCommunityMoblogGetMessageDestinationFilters(p_filterType integer)
RETURNS TABLE (intID integer, strShortCode text, strMediaCode text, intSiteID integer, intImageDestination smallint,
    intImageGalleryID integer, intSoundDestination smallint, intSoundDocumentArchiveID integer,
    intVideoDestination smallint, intVideoDocumentArchiveID integer) AS $$
    SELECT intID, strShortCode, strMediaCode, intSiteID, intImageDestination, intImageGalleryID, intSoundDestination,
           intSoundDocumentArchiveID, intVideoDestination, intVideoDocumentArchiveID
    FROM vwLormeVexServerCommunityMoblogDestinationFilter WHERE intFilterType = p_filterType ORDER BY intID;
$$ LANGUAGE sql;

CREATE FUNCTION spLormeVexServerCommunityMoblogGetMessageDestinationFilter(p_id integer)
RETURNS TABLE (intID integer, strShortCode text, strMediaCode text, intSiteID integer, intImageDestination smallint,
    intImageGalleryID integer, intSoundDestination smallint, intSoundDocumentArchiveID integer,
    intVideoDestination smallint, intVideoDocumentArchiveID integer) AS $$
    SELECT intID, strShortCode, strMediaCode, intSiteID, intImageDestination, intImageGalleryID, intSoundDestination,
           intSoundDocumentArchiveID, intVideoDestination, intVideoDocumentArchiveID
    FROM vwLormeVexServerCommunityMoblogDestinationFilter WHERE intID = p_id;
$$ LANGUAGE sql;

CREATE FUNCTION spLormeVexServerCommunityMoblogAddMmsDestinationFilter(p_shortCode text, p_mediaCode text, p_siteId integer,
    p_imageDestination integer, p_imageGalleryId integer, p_soundDestination integer, p_soundDocumentArchiveId integer,
    p_videoDestination integer, p_videoDocumentArchiveId integer)
RETURNS TABLE (intID integer) AS $$
    INSERT INTO tblLormeVexServerCommunityMoblogDestinationFilter (intFilterType, strShortCode, strMediaCode, intSiteID,
        intImageDestination, intImageGalleryID, intSoundDestination, intSoundDocumentArchiveID, intVideoDestination,
        intVideoDocumentArchiveID)
    VALUES (0, p_shortCode, p_mediaCode, p_siteId, p_imageDestination, p_imageGalleryId, p_soundDestination,
        p_soundDocumentArchiveId, p_videoDestination, p_videoDocumentArchiveId)
    RETURNING intID;
$$ LANGUAGE sql;

CREATE FUNCTION spLormeVexServerCommunityMoblogUpdateMmsDestinationFilter(p_id integer, p_shortCode text, p_mediaCode text,
    p_siteId integer, p_imageDestination integer, p_imageGalleryId integer, p_soundDestination integer,
    p_soundDocumentArchiveId integer, p_videoDestination integer, p_videoDocumentArchiveId integer)
RETURNS void AS $$
    UPDATE tblLormeVexServerCommunityMoblogDestinationFilter
    SET strShortCode = p_shortCode, strMediaCode = p_mediaCode, intSiteID = p_siteId,
        intImageDestination = p_imageDestination, intImageGalleryID = p_imageGalleryId,
        intSoundDestination = p_soundDestination, intSoundDocumentArchiveID = p_soundDocumentArchiveId,
        intVideoDestination = p_videoDestination, intVideoDocumentArchiveID = p_videoDocumentArchiveId
    WHERE intID = p_id;
$$ LANGUAGE sql;

CREATE FUNCTION spLormeVexServerCommunityMoblogRemoveMessageDestinationFilter(p_id integer)
RETURNS void AS $$
    DELETE FROM tblLormeVexServerCommunityMoblogDestinationFilter WHERE intID = p_id;
$$ LANGUAGE sql;

CREATE FUNCTION spLormeVexServerCommunityMoblogAddMms(p_shortCode text, p_mediaCode text, p_msIsdn text, p_operator text,
    p_presentation text)
RETURNS TABLE (intID integer) AS $$
    INSERT INTO tblLormeVexServerCommunityMoblogMessage (strShortCode, strMediaCode, strMsIsdn, strOperator, strPresentation)
    VALUES (p_shortCode, p_mediaCode, p_msIsdn, p_operator, p_presentation)
    RETURNING intID;
$$ LANGUAGE sql;

CREATE FUNCTION spLormeVexServerCommunityMoblogGetMessage(p_id integer)
RETURNS TABLE (intID integer, strShortCode text, strMediaCode text, strSenderName text, strSenderMsIsdn text,
    intPageID integer, strPresentation text) AS $$
    SELECT intID, strShortCode, strMediaCode, strOperator, strMsIsdn, -1, strPresentation
    FROM tblLormeVexServerCommunityMoblogMessage WHERE intID = p_id;
$$ LANGUAGE sql;

CREATE FUNCTION spLormeVexServerCommunityMoblogGetMessageRecipients(p_messageId integer)
RETURNS TABLE (intID integer, strMsIsdn text, strOperator text) AS $$
    SELECT intID, strMsIsdn, strOperator FROM tblLormeVexServerCommunityMoblogMessageRecipient
    WHERE intMessageID = p_messageId ORDER BY intID;
$$ LANGUAGE sql;

CREATE FUNCTION spLormeVexServerCommunityMoblogGetMmsContent(p_messageId integer)
RETURNS TABLE (intID integer, strName text, intContentType integer, strText text, intImageID integer, intDocumentID integer) AS $$
    SELECT intID, strName, intContentType, strText, intImageID, intDocumentID FROM tblLormeVexServerCommunityMoblogMmsContent
    WHERE intMessageID = p_messageId ORDER BY intOrder;
$$ LANGUAGE sql;

CREATE FUNCTION spLormeVexServerCommunityMoblogAddMmsTextContent(p_messageId integer, p_name text, p_order integer, p_text text)
RETURNS void AS $$
    INSERT INTO tblLormeVexServerCommunityMoblogMmsContent (intMessageID, strName, intOrder, intContentType, strText)
    VALUES (p_messageId, p_name, p_order, 0, p_text);
$$ LANGUAGE sql;

CREATE FUNCTION spLormeVexServerCommunityMoblogAddMmsImageContent(p_messageId integer, p_name text, p_order integer, p_imageId integer)
RETURNS void AS $$
    INSERT INTO tblLormeVexServerCommunityMoblogMmsContent (intMessageID, strName, intOrder, intContentType, intImageID)
    VALUES (p_messageId, p_name, p_order, 1, p_imageId);
$$ LANGUAGE sql;

CREATE FUNCTION spLormeVexServerCommunityMoblogAddMmsSoundContent(p_messageId integer, p_name text, p_order integer, p_documentId integer)
RETURNS void AS $$
    INSERT INTO tblLormeVexServerCommunityMoblogMmsContent (intMessageID, strName, intOrder, intContentType, intDocumentID)
    VALUES (p_messageId, p_name, p_order, 2, p_documentId);
$$ LANGUAGE sql;

CREATE FUNCTION spLormeVexServerCommunityMoblogAddMmsVideoContent(p_messageId integer, p_name text, p_order integer, p_documentId integer)
RETURNS void AS $$
    INSERT INTO tblLormeVexServerCommunityMoblogMmsContent (intMessageID, strName, intOrder, intContentType, intDocumentID)
    VALUES (p_messageId, p_name, p_order, 3, p_documentId);
$$ LANGUAGE sql;

CREATE FUNCTION spLormeVexServerCommunityMoblogRemoveMessage(p_id integer)
RETURNS void AS $$
    DELETE FROM tblLormeVexServerCommunityMoblogMmsContent WHERE intMessageID = p_id;
    DELETE FROM tblLormeVexServerCommunityMoblogMessageRecipient WHERE intMessageID = p_id;
    DELETE FROM tblLormeVexServerCommunityMoblogMessage WHERE intID = p_id;
$$ LANGUAGE sql;
