-- Stand-in for InstallMembership.sql of the .NET Framework 2.0 folder, which aspnet_regsql applies for the membership
-- feature: the table of the users' passwords and account state, as the SQL Server stand-in runs it.
CREATE TABLE aspnet_Membership (
    UserId uniqueidentifier NOT NULL PRIMARY KEY REFERENCES aspnet_Users (UserId),
    ApplicationId uniqueidentifier NOT NULL REFERENCES aspnet_Applications (ApplicationId),
    Password nvarchar(128) NOT NULL,
    PasswordFormat int NOT NULL DEFAULT 0,
    PasswordSalt nvarchar(128) NOT NULL,
    Email nvarchar(256) NULL,
    LoweredEmail nvarchar(256) NULL,
    PasswordQuestion nvarchar(256) NULL,
    PasswordAnswer nvarchar(128) NULL,
    IsApproved bit NOT NULL,
    IsLockedOut bit NOT NULL,
    CreateDate datetime NOT NULL,
    LastLoginDate datetime NOT NULL,
    LastPasswordChangedDate datetime NOT NULL,
    LastLockoutDate datetime NOT NULL,
    FailedPasswordAttemptCount int NOT NULL,
    Comment ntext NULL
)
GO
INSERT INTO aspnet_SchemaVersions (Feature, CompatibleSchemaVersion, IsCurrentVersion) VALUES ('membership', '1', 1)
GO
