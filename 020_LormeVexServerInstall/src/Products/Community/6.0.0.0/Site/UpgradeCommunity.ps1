# Shows the upgrade wizard of Community 4.0 sites (site, then its Community database, the SQL Server
# page starting from the site's LormeVexServerCommon connection string), then upgrades the site in
# one bulk install: the Community tables of the database (made where missing) and the versions
# recorded in them, this version's Community assemblies, and the Community settings of its
# web.config with the database's connection string.
param(
    [int]$uiLevel = 5
)

Add-PSSnapin LormeVexServer.Install.SnapIn.6.0.0.0
Add-PSSnapin LormeVexServer.Community.Install.6.0.0.0

$scriptFolder = Split-Path $MyInvocation.MyCommand.Path
$productFolder = Split-Path $scriptFolder
$databaseFolder = Join-Path $productFolder "Database"
$version = "6.0.0.0"

$wizard = New-Object LormeVexServer.Community.Install.Wizards.UpgradeCommunityWizard
$null = $wizard.Show()

$site = $wizard.Site
$database = $wizard.Database
$webConfig = Join-Path $site.SitePath "web.config"

Set-LormeVexProgressStatus -Status "Upgrading the site $($site.SiteName) to Community $version"
Begin-LormeVexBulkInstall
Execute-LormeVexSqlSvrScript -SqlServerName $database.DatabaseServerName -SqlServerPort $database.DatabaseServerPort -DatabaseName $database.DatabaseName -LoginName $database.InstallerDatabaseLoginName -LoginPassword $database.InstallerDatabaseLoginPassword -ScriptPath (Join-Path $databaseFolder "Community.sql")
Execute-LormeVexSqlSvrScript -SqlServerName $database.DatabaseServerName -SqlServerPort $database.DatabaseServerPort -DatabaseName $database.DatabaseName -LoginName $database.InstallerDatabaseLoginName -LoginPassword $database.InstallerDatabaseLoginPassword -ScriptPath (Join-Path $databaseFolder "SetVersion.sql") -ScriptParameters @{ "@version" = $version }
Copy-LormeVexFiles -SourceDirectoryPath (Join-Path $productFolder "Application") -DestinationDirectoryPath $site.SitePath -Recursive
Update-LormeVexXmlFile -TargetFilePath $webConfig -ModificationFilePath (Join-Path $scriptFolder "CommunitySettings.xml")
Set-LormeVexXmlAttribute -TargetFilePath $webConfig -ElementXPath "/configuration/connectionStrings/add[@name='LormeVexServerCommon']" -AttributeName "connectionString" -AttributeValue $database.ProductDatabaseConnectionString
Commit-LormeVexBulkInstall
Write-Host "Site $($site.SiteName) upgraded to Community $version"
