-- Stand-in for InstallProfile.sql of the .NET Framework 2.0 folder, which aspnet_regsql applies for the profile
-- feature: the users' stored profile properties, as the SQL Server stand-in runs it.
CREATE TABLE aspnet_Profile (
    UserId uniqueidentifier NOT NULL PRIMARY KEY REFERENCES aspnet_Users (UserId),
    PropertyNames ntext NOT NULL,
    PropertyValuesString ntext NOT NULL,
    PropertyValuesBinary image NOT NULL,
    LastUpdatedDate datetime NOT NULL
)
GO
INSERT INTO aspnet_SchemaVersions (Feature, CompatibleSchemaVersion, IsCurrentVersion) VALUES ('profile', '1', 1)
GO
