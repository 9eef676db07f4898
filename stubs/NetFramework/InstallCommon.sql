-- Stand-in for InstallCommon.sql of the .NET Framework 2.0 folder, which aspnet_regsql applies first: the tables
-- every ASP.NET application service shares (schema versions, applications, users), as the SQL Server stand-in runs them.
CREATE TABLE aspnet_SchemaVersions (
    Feature nvarchar(128) NOT NULL,
    CompatibleSchemaVersion nvarchar(128) NOT NULL,
    IsCurrentVersion bit NOT NULL,
    PRIMARY KEY (Feature, CompatibleSchemaVersion)
)
GO
CREATE TABLE aspnet_Applications (
    ApplicationId uniqueidentifier NOT NULL PRIMARY KEY DEFAULT NEWID(),
    ApplicationName nvarchar(256) NOT NULL UNIQUE,
    LoweredApplicationName nvarchar(256) NOT NULL UNIQUE,
    Description nvarchar(256) NULL
)
GO
CREATE TABLE aspnet_Users (
    UserId uniqueidentifier NOT NULL PRIMARY KEY DEFAULT NEWID(),
    ApplicationId uniqueidentifier NOT NULL REFERENCES aspnet_Applications (ApplicationId),
    UserName nvarchar(256) NOT NULL,
    LoweredUserName nvarchar(256) NOT NULL,
    MobileAlias nvarchar(16) NULL,
    IsAnonymous bit NOT NULL DEFAULT 0,
    LastActivityDate datetime NOT NULL
)
GO
INSERT INTO aspnet_SchemaVersions (Feature, CompatibleSchemaVersion, IsCurrentVersion) VALUES ('common', '1', 1)
GO
