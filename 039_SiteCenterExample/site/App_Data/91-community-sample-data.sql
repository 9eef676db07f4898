-- The sample data of the Common framework: the site's users admin, editor and visitor (password = user
-- name), admin with the right to the system settings (section 1), and the site of the installation.
-- Applied at every start: adds only what is missing.
INSERT INTO tblLormeVexServerCommonUser (strUserName, binPassword, strPasswordProvider, strGivenName, strSurName,
        strEMail, datBirthDate, strCulture, strAlias)
    SELECT n, '\x00000000000000000000000000000000'::bytea || sha256('\x00000000000000000000000000000000'::bytea || convert_to(n, 'UTF8')),
        'LormeVexServer.Common.Security.PasswordProvider, LormeVexServer.Common', g, 'Sample', n || '@example.org',
        '1980-01-01', 'en-US', n
    FROM (VALUES ('admin', 'Ada'), ('editor', 'Edith'), ('visitor', 'Victor')) AS u (n, g)
    WHERE NOT EXISTS (SELECT 1 FROM tblLormeVexServerCommonUser WHERE strUserName = n);
INSERT INTO tblLormeVexServerCommonAdministrativeAccessRightUser (intSectionID, intUserID)
    SELECT 1, intID FROM tblLormeVexServerCommonUser WHERE strUserName = 'admin'
    ON CONFLICT DO NOTHING;
INSERT INTO tblLormeVexServerCommonSite (strName)
    SELECT 'Sample Site' WHERE NOT EXISTS (SELECT 1 FROM tblLormeVexServerCommonSite WHERE strName = 'Sample Site');
