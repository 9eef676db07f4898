-- Stand-in for the Common and Community framework: the tables and columns of what the RelatePlus
-- templates (019) call beyond the rest of the stand-ins (Common: EntityState.cs, Tags.cs, Feedback.cs,
-- Members.cs; Community: Galleries.cs, Clubs.cs, Blogs.cs, Members.cs). Applied after the stand-ins'
-- schemas; safe to apply again. Status numbers are those of EntityStatus (Active 6, Published 7,
-- Removed 8, Deleted 4).

-- Common: entity type numbers, tags, comments, ratings, visits, OpenIDs.
CREATE TABLE IF NOT EXISTS tblLormeVexServerCommonEntityType (
    intID serial PRIMARY KEY,
    strTypeName text NOT NULL UNIQUE
);
CREATE OR REPLACE FUNCTION spLormeVexServerCommonGetEntityTypeID(p_typeName text)
RETURNS TABLE (intID integer) AS $$
    INSERT INTO tblLormeVexServerCommonEntityType (strTypeName) VALUES (p_typeName) ON CONFLICT (strTypeName) DO NOTHING;
    SELECT intID FROM tblLormeVexServerCommonEntityType WHERE strTypeName = p_typeName;
$$ LANGUAGE sql;
CREATE TABLE IF NOT EXISTS tblLormeVexServerCommonEntityTag (
    intSequence bigserial PRIMARY KEY,
    strEntityType text NOT NULL,
    intEntityID integer NOT NULL,
    strTag text NOT NULL,
    intUserID integer NOT NULL,
    datCreated timestamp NOT NULL DEFAULT now(),
    UNIQUE (strEntityType, intEntityID, strTag, intUserID)
);
CREATE TABLE IF NOT EXISTS tblLormeVexServerCommonComment (
    intID serial PRIMARY KEY,
    strEntityType text NOT NULL,
    intEntityID integer NOT NULL,
    strHeader text NOT NULL,
    strBody text NOT NULL,
    intAuthorUserID integer NOT NULL,
    intStatus integer NOT NULL,
    datCreated timestamp NOT NULL DEFAULT now()
);
CREATE TABLE IF NOT EXISTS tblLormeVexServerCommonRating (
    strEntityType text NOT NULL,
    intEntityID integer NOT NULL,
    intAuthorUserID integer NOT NULL,
    fltValue double precision NOT NULL,
    datRated timestamp NOT NULL DEFAULT now(),
    PRIMARY KEY (strEntityType, intEntityID, intAuthorUserID)
);
CREATE TABLE IF NOT EXISTS tblLormeVexServerCommonVisit (
    intID bigserial PRIMARY KEY,
    strEntityType text NOT NULL,
    intEntityID integer NOT NULL,
    intUserID integer NOT NULL,
    datVisited timestamp NOT NULL DEFAULT now()
);
CREATE TABLE IF NOT EXISTS tblLormeVexServerCommonOpenID (
    intID serial PRIMARY KEY,
    strUserName text NOT NULL,
    strClaimedIdentifier text NOT NULL,
    strFriendlyIdentifier text
);
CREATE TABLE IF NOT EXISTS tblLormeVexServerCommonOpenIDRealm (
    strRealm text NOT NULL,
    intUserID integer NOT NULL,
    PRIMARY KEY (strRealm, intUserID)
);

-- Community: galleries and images as entities, contacts' dates, clubs' details.
ALTER TABLE tblLormeVexServerCommunityImageGallery ADD COLUMN IF NOT EXISTS intAuthorUserID integer NOT NULL DEFAULT 0;
ALTER TABLE tblLormeVexServerCommunityImageGallery ADD COLUMN IF NOT EXISTS intStatus integer NOT NULL DEFAULT 7;
ALTER TABLE tblLormeVexServerCommunityImageGallery ADD COLUMN IF NOT EXISTS datCreated timestamp NOT NULL DEFAULT now();
ALTER TABLE tblLormeVexServerCommunityImageGallery ADD COLUMN IF NOT EXISTS datModified timestamp NOT NULL DEFAULT now();
ALTER TABLE tblLormeVexServerCommunityImageGallery ADD COLUMN IF NOT EXISTS intParentID integer NOT NULL DEFAULT 0;
ALTER TABLE tblLormeVexServerCommunityImageGallery ADD COLUMN IF NOT EXISTS strOwnerType text;
ALTER TABLE tblLormeVexServerCommunityImageGallery ADD COLUMN IF NOT EXISTS intOwnerID integer;
ALTER TABLE tblLormeVexServerCommunityImageGallery ADD COLUMN IF NOT EXISTS strOwnerContext text;
ALTER TABLE tblLormeVexServerCommunityImage ADD COLUMN IF NOT EXISTS intAuthorUserID integer NOT NULL DEFAULT 0;
ALTER TABLE tblLormeVexServerCommunityImage ADD COLUMN IF NOT EXISTS intStatus integer NOT NULL DEFAULT 6;
ALTER TABLE tblLormeVexServerCommunityImage ADD COLUMN IF NOT EXISTS datCreated timestamp NOT NULL DEFAULT now();
ALTER TABLE tblLormeVexServerCommunityImage ADD COLUMN IF NOT EXISTS strOwnerType text;
ALTER TABLE tblLormeVexServerCommunityImage ADD COLUMN IF NOT EXISTS intOwnerID integer;
ALTER TABLE tblLormeVexServerCommunityImage ADD COLUMN IF NOT EXISTS strOwnerContext text;
ALTER TABLE tblLormeVexServerCommunityContactRelation ADD COLUMN IF NOT EXISTS datCreated timestamp NOT NULL DEFAULT now();
ALTER TABLE tblLormeVexServerCommunityClub ADD COLUMN IF NOT EXISTS strBody text NOT NULL DEFAULT '';
ALTER TABLE tblLormeVexServerCommunityClub ADD COLUMN IF NOT EXISTS intOwnerUserID integer NOT NULL DEFAULT 0;
ALTER TABLE tblLormeVexServerCommunityClub ADD COLUMN IF NOT EXISTS intSecurityStatus integer NOT NULL DEFAULT 0;
ALTER TABLE tblLormeVexServerCommunityClub ADD COLUMN IF NOT EXISTS intStatus integer NOT NULL DEFAULT 6;
ALTER TABLE tblLormeVexServerCommunityClub ADD COLUMN IF NOT EXISTS datCreated timestamp NOT NULL DEFAULT now();

-- Community: blogs, forums, videos, the news feed, online users, the search index.
CREATE TABLE IF NOT EXISTS tblLormeVexServerCommunityBlog (
    intID serial PRIMARY KEY,
    strHeader text NOT NULL,
    intBlogType integer NOT NULL,
    intAuthorUserID integer NOT NULL,
    strOwnerType text,
    intOwnerID integer,
    strOwnerContext text,
    intStatus integer NOT NULL,
    datCreated timestamp NOT NULL DEFAULT now()
);
CREATE TABLE IF NOT EXISTS tblLormeVexServerCommunityBlogEntry (
    intID serial PRIMARY KEY,
    intBlogID integer NOT NULL,
    strHeader text NOT NULL,
    strBody text NOT NULL,
    intAuthorUserID integer NOT NULL,
    intStatus integer NOT NULL,
    datCreated timestamp NOT NULL DEFAULT now()
);
CREATE TABLE IF NOT EXISTS tblLormeVexServerCommunityBlogEntryComment (
    intID serial PRIMARY KEY,
    intEntryID integer NOT NULL,
    strHeader text NOT NULL,
    strBody text NOT NULL,
    intAuthorUserID integer NOT NULL,
    datCreated timestamp NOT NULL DEFAULT now()
);
CREATE TABLE IF NOT EXISTS tblLormeVexServerCommunityForum (
    intID serial PRIMARY KEY,
    strHeader text NOT NULL,
    strOwnerType text,
    intOwnerID integer
);
CREATE TABLE IF NOT EXISTS tblLormeVexServerCommunityForumRoom (
    intID serial PRIMARY KEY,
    intForumID integer NOT NULL,
    strHeader text NOT NULL,
    strDescription text
);
CREATE TABLE IF NOT EXISTS tblLormeVexServerCommunityForumTopic (
    intID serial PRIMARY KEY,
    intRoomID integer NOT NULL,
    strHeader text NOT NULL,
    strBody text NOT NULL,
    intAuthorUserID integer NOT NULL,
    intStatus integer NOT NULL,
    datCreated timestamp NOT NULL DEFAULT now()
);
CREATE TABLE IF NOT EXISTS tblLormeVexServerCommunityForumReply (
    intID serial PRIMARY KEY,
    intTopicID integer NOT NULL,
    strBody text NOT NULL,
    intAuthorUserID integer NOT NULL,
    datCreated timestamp NOT NULL DEFAULT now(),
    datModified timestamp NOT NULL DEFAULT now()
);
CREATE TABLE IF NOT EXISTS tblLormeVexServerCommunityVideo (
    intID serial PRIMARY KEY,
    strHeader text NOT NULL,
    strBody text,
    strUrl text NOT NULL,
    intAuthorUserID integer NOT NULL,
    intStatus integer NOT NULL,
    intProcessingStage integer NOT NULL,
    datCreated timestamp NOT NULL DEFAULT now()
);
CREATE TABLE IF NOT EXISTS tblLormeVexServerCommunityNewsFeedStory (
    intID serial PRIMARY KEY,
    strAction text NOT NULL,
    intActorUserID integer NOT NULL,
    strTargetType text,
    intTargetID integer,
    datCreated timestamp NOT NULL DEFAULT now()
);
CREATE TABLE IF NOT EXISTS tblLormeVexServerCommunityNewsFeedEntry (
    intUserID integer NOT NULL,
    intFeedType integer NOT NULL,
    intStoryID integer NOT NULL
);
CREATE TABLE IF NOT EXISTS tblLormeVexServerCommunityOnlineUser (
    intUserID integer PRIMARY KEY,
    datLastSeen timestamp NOT NULL
);
CREATE TABLE IF NOT EXISTS tblLormeVexServerCommunitySearchIndex (
    strIndexID text PRIMARY KEY,
    strItemType text NOT NULL,
    strEntityType text NOT NULL,
    intEntityID integer NOT NULL,
    strTitle text,
    strText text,
    strCategories text
);
