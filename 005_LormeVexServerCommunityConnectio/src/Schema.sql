-- The PostgreSQL function for the stored procedure Data/ConnectionLinkFactory.cs calls: every friend
-- relation of the contact module (contact type 1), as (container user ID, contact user ID).

CREATE FUNCTION spLormeVexServerCommunityConnectionLinkGetContactRelations()
RETURNS TABLE (intContainerUserID integer, intContactUserID integer) AS $$
    SELECT intContainerUserID, intContactUserID FROM tblLormeVexServerCommunityContactRelation
    WHERE intContactType = 1 ORDER BY intID;
$$ LANGUAGE sql;
