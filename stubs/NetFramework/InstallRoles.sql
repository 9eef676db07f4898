-- Stand-in for InstallRoles.sql of the .NET Framework 2.0 folder, which aspnet_regsql applies for the role manager
-- feature: the roles and who is in them, as the SQL Server stand-in runs it.
CREATE TABLE aspnet_Roles (
    RoleId uniqueidentifier NOT NULL PRIMARY KEY DEFAULT NEWID(),
    ApplicationId uniqueidentifier NOT NULL REFERENCES aspnet_Applications (ApplicationId),
    RoleName nvarchar(256) NOT NULL,
    LoweredRoleName nvarchar(256) NOT NULL,
    Description nvarchar(256) NULL
)
GO
CREATE TABLE aspnet_UsersInRoles (
    UserId uniqueidentifier NOT NULL REFERENCES aspnet_Users (UserId),
    RoleId uniqueidentifier NOT NULL REFERENCES aspnet_Roles (RoleId),
    PRIMARY KEY (UserId, RoleId)
)
GO
INSERT INTO aspnet_SchemaVersions (Feature, CompatibleSchemaVersion, IsCurrentVersion) VALUES ('role manager', '1', 1)
GO
