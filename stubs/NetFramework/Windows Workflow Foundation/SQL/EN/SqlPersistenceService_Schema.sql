-- Stand-in for SqlPersistenceService_Schema.sql of the .NET Framework 3.0 folder (Windows Workflow Foundation\SQL\EN):
-- the tables in which the SQL workflow persistence service keeps workflow instances and completed scopes, as the
-- SQL Server stand-in runs them.
CREATE TABLE InstanceState (
    uidInstanceID uniqueidentifier NOT NULL PRIMARY KEY,
    state image NULL,
    status int NULL,
    unlocked int NULL,
    blocked int NULL,
    info ntext NULL,
    modified datetime NOT NULL,
    ownerID uniqueidentifier NULL,
    ownedUntil datetime NULL,
    nextTimer datetime NULL
)
GO
CREATE TABLE CompletedScope (
    uidInstanceID uniqueidentifier NOT NULL,
    completedScopeID uniqueidentifier NOT NULL PRIMARY KEY,
    state image NOT NULL,
    modified datetime NOT NULL
)
GO
