-- Sample data of the mail site, applied by the web host's start script at every start (it adds only
-- what is missing; the tables are made by stubs/LormeVexServer.Mail/setup-db.sh). Two sites, North and
-- South; the users admin, anna, bert and carl (password = user name); admin may administrate the Mail
-- module and both sites; anna is a user of North, bert of South. The user attributes City and
-- MailSubscriber (the subscription attribute of the Community users source); the club Chess with
-- anna and carl as full members and bert asking to join; two mailing lists of the sample source.

INSERT INTO tblLormeVexServerCommonSite (strName)
    SELECT n FROM (VALUES ('North'), ('South')) AS s (n)
    WHERE NOT EXISTS (SELECT 1 FROM tblLormeVexServerCommonSite WHERE strName = n);

INSERT INTO tblLormeVexServerCommonUser (strUserName, binPassword, strPasswordProvider, strGivenName, strSurName,
        strEMail, datBirthDate, strCulture, strAlias)
    SELECT n, '\x00000000000000000000000000000000'::bytea || sha256('\x00000000000000000000000000000000'::bytea || convert_to(n, 'UTF8')),
        'LormeVexServer.Common.Security.PasswordProvider, LormeVexServer.Common', g, 'Sample', n || '@example.org',
        '1980-01-01', 'en-US', n
    FROM (VALUES ('admin', 'Ada'), ('anna', 'Anna'), ('bert', 'Bert'), ('carl', 'Carl')) AS u (n, g)
    WHERE NOT EXISTS (SELECT 1 FROM tblLormeVexServerCommonUser WHERE strUserName = n);

INSERT INTO tblLormeVexServerCommonModuleAccessRightUser (strModule, intUserID)
    SELECT 'LormeVexServerMail', intID FROM tblLormeVexServerCommonUser WHERE strUserName = 'admin'
    ON CONFLICT DO NOTHING;

INSERT INTO tblLormeVexServerCommonSiteAccessRightUser (intSiteID, intUserID)
    SELECT s.intID, u.intID FROM tblLormeVexServerCommonSite s, tblLormeVexServerCommonUser u
    WHERE u.strUserName = 'admin' OR (u.strUserName = 'anna' AND s.strName = 'North') OR (u.strUserName = 'bert' AND s.strName = 'South')
    ON CONFLICT DO NOTHING;

INSERT INTO tblLormeVexServerCommonAttribute (strEntityType, strName, strValueType, blnHidden)
    VALUES ('LormeVexServer.Common.Security.IUser', 'City', 'System.String', false),
           ('LormeVexServer.Common.Security.IUser', 'MailSubscriber', 'System.Boolean', false)
    ON CONFLICT DO NOTHING;

INSERT INTO tblLormeVexServerCommonUserAttribute (intUserID, strName, strValue)
    SELECT u.intID, a.name, a.value FROM tblLormeVexServerCommonUser u
    JOIN (VALUES ('anna', 'City', 'Oslo'), ('bert', 'City', 'Oslo'), ('carl', 'City', 'Bergen'),
                 ('anna', 'MailSubscriber', 'True'), ('bert', 'MailSubscriber', 'True'), ('carl', 'MailSubscriber', 'False'))
        AS a (userName, name, value) ON a.userName = u.strUserName
    ON CONFLICT DO NOTHING;

INSERT INTO tblLormeVexServerMailLormeVexServerCommunitySiteSource (intSiteID, strSubscriptionAttributeName)
    SELECT intID, 'MailSubscriber' FROM tblLormeVexServerCommonSite
    ON CONFLICT DO NOTHING;

INSERT INTO tblLormeVexServerCommunityClub (strName)
    SELECT 'Chess' WHERE NOT EXISTS (SELECT 1 FROM tblLormeVexServerCommunityClub WHERE strName = 'Chess');

INSERT INTO tblLormeVexServerCommunityClubMembership (intClubID, intUserID, intMembershipType)
    SELECT c.intID, u.intID, m.type FROM tblLormeVexServerCommunityClub c, tblLormeVexServerCommonUser u
    JOIN (VALUES ('anna', 0), ('carl', 0), ('bert', 1)) AS m (userName, type) ON m.userName = u.strUserName
    WHERE c.strName = 'Chess'
    ON CONFLICT DO NOTHING;

INSERT INTO tblLormeVexServerMailSampleRecipientSourceMailingLists (strName, datCreateDate)
    SELECT n, d FROM (VALUES ('Newsletter', timestamp '2009-03-01'), ('Offers', timestamp '2009-05-01')) AS l (n, d)
    WHERE NOT EXISTS (SELECT 1 FROM tblLormeVexServerMailSampleRecipientSourceMailingLists WHERE strName = n);

INSERT INTO tblLormeVexServerMailSampleRecipientSourcePersons (strGivenName, strSurName, strEMail)
    SELECT g, s, e FROM (VALUES ('Dora', 'Hansen', 'dora@example.org'), ('Erik', 'Berg', 'erik@example.org')) AS p (g, s, e)
    WHERE NOT EXISTS (SELECT 1 FROM tblLormeVexServerMailSampleRecipientSourcePersons WHERE strEMail = e);

INSERT INTO tblLormeVexServerMailSampleRecipientSourceSubscriptions (unqMailingListID, unqPersonID)
    SELECT l.unqID, p.unqID FROM tblLormeVexServerMailSampleRecipientSourceMailingLists l, tblLormeVexServerMailSampleRecipientSourcePersons p
    WHERE (l.strName = 'Newsletter' OR p.strEMail = 'dora@example.org')
      AND NOT EXISTS (SELECT 1 FROM tblLormeVexServerMailSampleRecipientSourceSubscriptions s
                      WHERE s.unqMailingListID = l.unqID AND s.unqPersonID = p.unqID);
