-- Stand-in for the Community modules the code calls (contacts, image gallery, document archive,
-- MyPage): their tables and functions in PostgreSQL. Applied by setup-db.sh before the modules' schemas.

CREATE TABLE tblLormeVexServerCommunityContactRelation (
    intID serial PRIMARY KEY,
    intContainerUserID integer NOT NULL,
    intContactUserID integer NOT NULL,
    intContactType integer NOT NULL
);

CREATE TABLE tblLormeVexServerCommunityImageGallery (
    intID serial PRIMARY KEY,
    strName text NOT NULL
);

CREATE TABLE tblLormeVexServerCommunityImage (
    intID serial PRIMARY KEY,
    intImageGalleryID integer NOT NULL,
    strName text NOT NULL,
    strDescription text,
    binData bytea NOT NULL
);

CREATE TABLE tblLormeVexServerCommunityDocumentArchive (
    intID serial PRIMARY KEY,
    strName text NOT NULL
);

CREATE TABLE tblLormeVexServerCommunityDocument (
    intID serial PRIMARY KEY,
    intDocumentArchiveID integer NOT NULL,
    strName text NOT NULL,
    strDescription text,
    binData bytea NOT NULL
);

CREATE TABLE tblLormeVexServerCommunityMyPage (
    intID serial PRIMARY KEY,
    intUserID integer NOT NULL UNIQUE,
    intImageGalleryID integer NOT NULL,
    intDocumentArchiveID integer NOT NULL
);

CREATE FUNCTION spLormeVexServerCommunityContactAddRelation(p_containerUserId integer, p_contactUserId integer, p_type integer)
RETURNS TABLE (intID integer) AS $$
    INSERT INTO tblLormeVexServerCommunityContactRelation (intContainerUserID, intContactUserID, intContactType)
        VALUES (p_containerUserId, p_contactUserId, p_type) RETURNING intID;
$$ LANGUAGE sql;

CREATE FUNCTION spLormeVexServerCommunityContactUpdateRelation(p_id integer, p_type integer)
RETURNS void AS $$
    UPDATE tblLormeVexServerCommunityContactRelation SET intContactType = p_type WHERE intID = p_id;
$$ LANGUAGE sql;

CREATE FUNCTION spLormeVexServerCommunityContactRemoveRelation(p_id integer)
RETURNS void AS $$
    DELETE FROM tblLormeVexServerCommunityContactRelation WHERE intID = p_id;
$$ LANGUAGE sql;

-- p_perspective 0: the user's own relations; 1: other users' relations to the user.
CREATE FUNCTION spLormeVexServerCommunityContactGetRelations(p_userId integer, p_type integer, p_perspective integer, p_skip integer, p_take integer)
RETURNS TABLE (intID integer, intContainerUserID integer, intContactUserID integer, intContactType integer) AS $$
    SELECT r.intID, r.intContainerUserID, r.intContactUserID, r.intContactType
    FROM tblLormeVexServerCommunityContactRelation r
    WHERE r.intContactType = p_type
      AND ((p_perspective = 0 AND r.intContainerUserID = p_userId) OR (p_perspective = 1 AND r.intContactUserID = p_userId))
    ORDER BY r.intID
    OFFSET p_skip LIMIT p_take;
$$ LANGUAGE sql;

CREATE FUNCTION spLormeVexServerCommunityAddImageGallery(p_name text)
RETURNS TABLE (intID integer) AS $$
    INSERT INTO tblLormeVexServerCommunityImageGallery (strName) VALUES (p_name) RETURNING intID;
$$ LANGUAGE sql;

CREATE FUNCTION spLormeVexServerCommunityGetImageGallery(p_id integer)
RETURNS TABLE (intID integer, strName text) AS $$
    SELECT intID, strName FROM tblLormeVexServerCommunityImageGallery WHERE intID = p_id;
$$ LANGUAGE sql;

CREATE FUNCTION spLormeVexServerCommunityAddImage(p_galleryId integer, p_name text, p_description text, p_data bytea)
RETURNS TABLE (intID integer) AS $$
    INSERT INTO tblLormeVexServerCommunityImage (intImageGalleryID, strName, strDescription, binData)
        VALUES (p_galleryId, p_name, p_description, p_data) RETURNING intID;
$$ LANGUAGE sql;

CREATE FUNCTION spLormeVexServerCommunityGetImage(p_id integer)
RETURNS TABLE (intID integer, strName text, strDescription text, intImageGalleryID integer, binData bytea) AS $$
    SELECT intID, strName, strDescription, intImageGalleryID, binData FROM tblLormeVexServerCommunityImage WHERE intID = p_id;
$$ LANGUAGE sql;

CREATE FUNCTION spLormeVexServerCommunityGetImages(p_galleryId integer)
RETURNS TABLE (intID integer, strName text, strDescription text, intImageGalleryID integer, binData bytea) AS $$
    SELECT intID, strName, strDescription, intImageGalleryID, binData FROM tblLormeVexServerCommunityImage
    WHERE intImageGalleryID = p_galleryId ORDER BY intID;
$$ LANGUAGE sql;

CREATE FUNCTION spLormeVexServerCommunityRemoveImage(p_id integer)
RETURNS void AS $$
    DELETE FROM tblLormeVexServerCommunityImage WHERE intID = p_id;
$$ LANGUAGE sql;

CREATE FUNCTION spLormeVexServerCommunityAddDocumentArchive(p_name text)
RETURNS TABLE (intID integer) AS $$
    INSERT INTO tblLormeVexServerCommunityDocumentArchive (strName) VALUES (p_name) RETURNING intID;
$$ LANGUAGE sql;

CREATE FUNCTION spLormeVexServerCommunityGetDocumentArchive(p_id integer)
RETURNS TABLE (intID integer, strName text) AS $$
    SELECT intID, strName FROM tblLormeVexServerCommunityDocumentArchive WHERE intID = p_id;
$$ LANGUAGE sql;

CREATE FUNCTION spLormeVexServerCommunityAddDocument(p_archiveId integer, p_name text, p_description text, p_data bytea)
RETURNS TABLE (intID integer) AS $$
    INSERT INTO tblLormeVexServerCommunityDocument (intDocumentArchiveID, strName, strDescription, binData)
        VALUES (p_archiveId, p_name, p_description, p_data) RETURNING intID;
$$ LANGUAGE sql;

CREATE FUNCTION spLormeVexServerCommunityGetDocument(p_id integer)
RETURNS TABLE (intID integer, strName text, strDescription text, intDocumentArchiveID integer, binData bytea) AS $$
    SELECT intID, strName, strDescription, intDocumentArchiveID, binData FROM tblLormeVexServerCommunityDocument WHERE intID = p_id;
$$ LANGUAGE sql;

CREATE FUNCTION spLormeVexServerCommunityGetDocuments(p_archiveId integer)
RETURNS TABLE (intID integer, strName text, strDescription text, intDocumentArchiveID integer, binData bytea) AS $$
    SELECT intID, strName, strDescription, intDocumentArchiveID, binData FROM tblLormeVexServerCommunityDocument
    WHERE intDocumentArchiveID = p_archiveId ORDER BY intID;
$$ LANGUAGE sql;

CREATE FUNCTION spLormeVexServerCommunityRemoveDocument(p_id integer)
RETURNS void AS $$
    DELETE FROM tblLormeVexServerCommunityDocument WHERE intID = p_id;
$$ LANGUAGE sql;

CREATE FUNCTION spLormeVexServerCommunityGetMyPage(p_userId integer)
RETURNS TABLE (intID integer, intUserID integer, intImageGalleryID integer, intDocumentArchiveID integer) AS $$
    SELECT intID, intUserID, intImageGalleryID, intDocumentArchiveID FROM tblLormeVexServerCommunityMyPage WHERE intUserID = p_userId;
$$ LANGUAGE sql;

CREATE FUNCTION spLormeVexServerCommunityAddMyPage(p_userId integer, p_galleryId integer, p_archiveId integer)
RETURNS TABLE (intID integer) AS $$
    INSERT INTO tblLormeVexServerCommunityMyPage (intUserID, intImageGalleryID, intDocumentArchiveID)
        VALUES (p_userId, p_galleryId, p_archiveId) RETURNING intID;
$$ LANGUAGE sql;
