-- The database of LormeVexServer Mail 6.0.0.0: the settings that record its version, and the
-- Common framework's users, among them the mail administrator. Each step is skipped where the
-- database already has it, so the script also completes the database of a site.
IF OBJECT_ID('tblLormeVexServerCommonUser') IS NULL
    CREATE TABLE tblLormeVexServerCommonUser (
        intID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
        strUserName nvarchar(255) NOT NULL UNIQUE,
        binPasswordHash varbinary(32) NOT NULL
    )
GO
IF OBJECT_ID('tblLormeVexServerMailSetting') IS NULL
    CREATE TABLE tblLormeVexServerMailSetting (
        strKey nvarchar(255) NOT NULL PRIMARY KEY,
        strValue nvarchar(255) NULL
    )
GO
IF NOT EXISTS (SELECT * FROM tblLormeVexServerMailSetting WHERE strKey = 'LormeVexServerMail_version')
    INSERT INTO tblLormeVexServerMailSetting (strKey, strValue) VALUES ('LormeVexServerMail_version', '6.0.0.0')
GO
