-- Stand-in for the Community framework (LormeVexServer.Community): the clubs and memberships that
-- MailSearch.cs reads (membership type: 0 full member, 1 request for membership).

CREATE TABLE tblLormeVexServerCommunityClub (
    intID serial PRIMARY KEY,
    strName text NOT NULL
);

CREATE TABLE tblLormeVexServerCommunityClubMembership (
    intClubID integer NOT NULL,
    intUserID integer NOT NULL,
    intMembershipType integer NOT NULL,
    PRIMARY KEY (intClubID, intUserID)
);

CREATE FUNCTION spLormeVexServerCommunityGetClubs()
RETURNS TABLE (intID integer, strName text) AS $$
    SELECT intID, strName FROM tblLormeVexServerCommunityClub ORDER BY intID;
$$ LANGUAGE sql;

CREATE FUNCTION spLormeVexServerCommunityGetClubMembers(p_clubId integer)
RETURNS TABLE (intUserID integer, intMembershipType integer) AS $$
    SELECT intUserID, intMembershipType FROM tblLormeVexServerCommunityClubMembership
    WHERE intClubID = p_clubId ORDER BY intUserID;
$$ LANGUAGE sql;
