-- Adds the mail administrator to the Common framework's users: its name, and its password as a
-- SHA-256 hash.
INSERT INTO tblLormeVexServerCommonUser (strUserName, binPasswordHash) VALUES (@userName, @passwordHash)
GO
