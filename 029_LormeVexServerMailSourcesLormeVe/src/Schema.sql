-- The Community users recipient source (LormeVexServerCommunitySource.cs) in PostgreSQL: its
-- containers, one for all users (no site, made here) and one for each site added since (with the
-- subscription attribute it was added under), and one function for each stored procedure it calls
-- (SELECT * FROM spName(...)). Users and their attribute values are the Common framework's
-- (tblLormeVexServerCommonUser, tblLormeVexServerCommonUserAttribute).

CREATE TABLE tblLormeVexServerMailLormeVexServerCommunitySiteSource (
    unqID uuid PRIMARY KEY DEFAULT gen_random_uuid(),
    intSiteID integer UNIQUE,
    strSubscriptionAttributeName text
);

INSERT INTO tblLormeVexServerMailLormeVexServerCommunitySiteSource (intSiteID) VALUES (NULL);

CREATE FUNCTION spLormeVexServerMailGetLormeVexServerCommunitySites()
RETURNS TABLE (intSiteID integer, unqID uuid) AS $$
    SELECT intSiteID, unqID FROM tblLormeVexServerMailLormeVexServerCommunitySiteSource ORDER BY intSiteID NULLS FIRST;
$$ LANGUAGE sql;

-- Gives every user who has the subscription attribute, and no mail user GUID yet, a GUID of its own.
CREATE FUNCTION spLormeVexServerMailUpdateLormeVexServerCommunityUserGuids(p_subscriptionAttributeName text)
RETURNS void AS $$
    INSERT INTO tblLormeVexServerCommonUserAttribute (intUserID, strName, strValue)
        SELECT a.intUserID, 'LormeVexServerMailUserGuid', gen_random_uuid()::text
        FROM tblLormeVexServerCommonUserAttribute a
        WHERE a.strName = p_subscriptionAttributeName
          AND NOT EXISTS (SELECT 1 FROM tblLormeVexServerCommonUserAttribute g
                          WHERE g.intUserID = a.intUserID AND g.strName = 'LormeVexServerMailUserGuid');
$$ LANGUAGE sql;

CREATE FUNCTION spLormeVexServerMailAddLormeVexServerCommunitySiteSource(p_siteId integer, p_subscriptionAttributeName text)
RETURNS void AS $$
    INSERT INTO tblLormeVexServerMailLormeVexServerCommunitySiteSource (intSiteID, strSubscriptionAttributeName)
        VALUES (p_siteId, p_subscriptionAttributeName) ON CONFLICT (intSiteID) DO NOTHING;
$$ LANGUAGE sql;

CREATE FUNCTION spLormeVexServerMailRemoveLormeVexServerCommunitySiteSource(p_siteId integer, p_subscriptionAttributeName text)
RETURNS void AS $$
    DELETE FROM tblLormeVexServerMailLormeVexServerCommunitySiteSource WHERE intSiteID = p_siteId;
$$ LANGUAGE sql;
