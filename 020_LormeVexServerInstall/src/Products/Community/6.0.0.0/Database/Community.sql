---<settings>
---  <validatingquery>SELECT CASE WHEN OBJECT_ID('tblLormeVexServerCommonSetting') IS NULL THEN 1 ELSE 0 END, NULL</validatingquery>
---  <prequery>SELECT CASE WHEN DB_NAME() = 'master' THEN -1 ELSE 1 END, 'The Community tables are not made in master'</prequery>
---  <postquery>SELECT CASE WHEN EXISTS (SELECT * FROM tblLormeVexServerCommonSetting WHERE strKey = 'LormeVexServerCommunity_version') THEN 1 ELSE -1 END, 'The database version was not recorded'</postquery>
---</settings>
-- The database of LormeVexServer Community 6.0.0.0: the settings that record the versions of the
-- Common framework and of Community, and the Common framework's users. The header runs the script
-- only where there is no settings table yet.
CREATE TABLE tblLormeVexServerCommonSetting (
    strKey nvarchar(255) NOT NULL PRIMARY KEY,
    strValue nvarchar(255) NULL
)
GO
CREATE TABLE tblLormeVexServerCommonUser (
    intID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    strUserName nvarchar(255) NOT NULL UNIQUE,
    binPasswordHash varbinary(32) NOT NULL
)
GO
INSERT INTO tblLormeVexServerCommonSetting (strKey, strValue) VALUES ('LormeVexServerCommon_version', '6.0.0.0')
GO
INSERT INTO tblLormeVexServerCommonSetting (strKey, strValue) VALUES ('LormeVexServerCommunity_version', '6.0.0.0')
GO
