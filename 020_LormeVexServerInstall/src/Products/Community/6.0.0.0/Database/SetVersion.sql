-- Records the version of the Common framework and of Community in the settings.
UPDATE tblLormeVexServerCommonSetting SET strValue = @version WHERE strKey IN ('LormeVexServerCommon_version', 'LormeVexServerCommunity_version')
GO
