-- Records the version of Mail in the settings.
UPDATE tblLormeVexServerMailSetting SET strValue = @version WHERE strKey = 'LormeVexServerMail_version'
GO
