# Shows the upgrade wizard of Community 7.0 sites on CMS 7 (one site in their configuration), which
# asks for the site and the installer's login for its database, then upgrades it in one bulk
# install: the Community tables of the site's Community database (made where missing) and the
# versions recorded in them, this version's Community assemblies, and the Community settings of
# its web.config with the file store (the site's App_Data where it has one).
param(
    [int]$uiLevel = 5
)

Add-PSSnapin LormeVexServer.Install.SnapIn.6.0.0.0
Add-PSSnapin LormeVexServer.Community.Install.6.0.0.0

$scriptFolder = Split-Path $MyInvocation.MyCommand.Path
$productFolder = Split-Path $scriptFolder
$databaseFolder = Join-Path $productFolder "Database"
$version = "6.0.0.0"

$wizard = New-Object LormeVexServer.Community.Install.Wizards.UpgradeSiteWizard
$null = $wizard.Show()

$app = $wizard.SelectedApplication
$webConfig = Join-Path $app.PhysicalPath "web.config"
$database = New-Object LormeVexServer.Install.SqlServer.SqlServerConnectionFactory $app.GetConnectionString("LormeVexServerCommon")

Set-LormeVexProgressStatus -Status "Upgrading the site $($app.SiteName) to Community $version"
Begin-LormeVexBulkInstall
Execute-LormeVexSqlSvrScript -SqlServerName $database.ServerName -SqlServerPort $database.ServerPort -DatabaseName $database.DatabaseName -LoginName $wizard.InstallerDatabaseLoginName -LoginPassword $wizard.InstallerDatabaseLoginPassword -ScriptPath (Join-Path $databaseFolder "Community.sql")
Execute-LormeVexSqlSvrScript -SqlServerName $database.ServerName -SqlServerPort $database.ServerPort -DatabaseName $database.DatabaseName -LoginName $wizard.InstallerDatabaseLoginName -LoginPassword $wizard.InstallerDatabaseLoginPassword -ScriptPath (Join-Path $databaseFolder "SetVersion.sql") -ScriptParameters @{ "@version" = $version }
Copy-LormeVexFiles -SourceDirectoryPath (Join-Path $productFolder "Application") -DestinationDirectoryPath $app.PhysicalPath -Recursive
Update-LormeVexXmlFile -TargetFilePath $webConfig -ModificationFilePath (Join-Path $scriptFolder "CommunitySettings.xml")
if ($wizard.Site.ExternalFilesPath)
{
    Set-LormeVexXmlAttribute -TargetFilePath $webConfig -ElementXPath "/configuration/lormeVexServerCommunity/documentArchive" -AttributeName "physicalPath" -AttributeValue $wizard.Site.ExternalFilesPath
}
Commit-LormeVexBulkInstall
Write-Host "Site $($app.SiteName) upgraded to Community $version"
