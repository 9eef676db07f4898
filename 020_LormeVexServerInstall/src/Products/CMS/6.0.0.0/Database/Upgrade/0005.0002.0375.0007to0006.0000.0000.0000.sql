---<settings>
---  <validatingquery>SELECT CASE (SELECT Version FROM tblVersion) WHEN '5.2.375.7' THEN 1 WHEN '6.0.0.0' THEN 0 ELSE -1 END, 'Only a CMS 5.2.375.7 database can be upgraded to 6.0.0.0'</validatingquery>
---  <postquery>SELECT CASE WHEN EXISTS (SELECT * FROM tblSite WHERE SiteUrl IS NULL OR SiteUrl = '') THEN -1 ELSE 1 END, 'Every site needs its address: give the upgrade the site''s URL'</postquery>
---</settings>
-- Upgrades a CMS 5.2.375.7 database to 6.0.0.0: the sites get their address (@SiteUrl, from the
-- script's parameters). The header skips it on a 6.0.0.0 database and refuses other versions.
ALTER TABLE tblSite ADD SiteUrl nvarchar(255) NULL
GO
UPDATE tblSite SET SiteUrl = @SiteUrl
GO
