---<settings>
---  <validatingquery>SELECT CASE WHEN OBJECT_ID('tblVersion') IS NULL THEN 1 ELSE 0 END, NULL</validatingquery>
---  <prequery>SELECT CASE WHEN DB_NAME() = 'master' THEN -1 ELSE 1 END, 'The CMS tables are not made in master'</prequery>
---  <postquery>SELECT CASE WHEN EXISTS (SELECT * FROM tblVersion WHERE Version = '6.0.0.0') THEN 1 ELSE -1 END, 'The database version was not recorded'</postquery>
---</settings>
-- The database of LormeVexServer CMS 6.0.0.0: its version, its sites and their pages. The header
-- runs the script only where there is no tblVersion yet.
CREATE TABLE tblVersion (
    Version nvarchar(32) NOT NULL
)
GO
CREATE TABLE tblSite (
    pkID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Name nvarchar(255) NOT NULL,
    SiteUrl nvarchar(255) NULL
)
GO
CREATE TABLE tblPage (
    pkID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    fkSiteID int NOT NULL REFERENCES tblSite (pkID),
    fkParentID int NULL REFERENCES tblPage (pkID),
    Name nvarchar(255) NOT NULL,
    Changed datetime NOT NULL DEFAULT GETDATE()
)
GO
INSERT INTO tblVersion (Version) VALUES ('6.0.0.0')
GO
