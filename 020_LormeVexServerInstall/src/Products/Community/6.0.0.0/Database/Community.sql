-- The database of LormeVexServer Community 6.0.0.0: the Common framework's settings, which record
-- the versions of the Common framework and of Community, and its users. Each step is skipped
-- where the database already has it, so the script also completes the database of a site that has
-- the Common framework or an older Community.
IF OBJECT_ID('tblLormeVexServerCommonSetting') IS NULL
    CREATE TABLE tblLormeVexServerCommonSetting (
        strKey nvarchar(255) NOT NULL PRIMARY KEY,
        strValue nvarchar(255) NULL
    )
GO
IF OBJECT_ID('tblLormeVexServerCommonUser') IS NULL
    CREATE TABLE tblLormeVexServerCommonUser (
        intID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
        strUserName nvarchar(255) NOT NULL UNIQUE,
        binPasswordHash varbinary(32) NOT NULL
    )
GO
IF NOT EXISTS (SELECT * FROM tblLormeVexServerCommonSetting WHERE strKey = 'LormeVexServerCommon_version')
    INSERT INTO tblLormeVexServerCommonSetting (strKey, strValue) VALUES ('LormeVexServerCommon_version', '6.0.0.0')
GO
IF NOT EXISTS (SELECT * FROM tblLormeVexServerCommonSetting WHERE strKey = 'LormeVexServerCommunity_version')
    INSERT INTO tblLormeVexServerCommonSetting (strKey, strValue) VALUES ('LormeVexServerCommunity_version', '6.0.0.0')
GO
