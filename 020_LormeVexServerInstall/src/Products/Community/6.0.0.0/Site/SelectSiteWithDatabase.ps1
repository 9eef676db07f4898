# Shows the wizard that picks an existing CMS 7.5 site without Community, with the installer's login
# for the site's database and the Community admin page (site, database, admin user, file store,
# modules, licence, summary), then installs Community into it in one bulk install: the Community
# tables and the admin user in the site's database, the Community assemblies, the Community
# settings of its web.config with the connection string of the site's database, the file store and
# the licence.
param(
    [int]$uiLevel = 5
)

Add-PSSnapin LormeVexServer.Install.SnapIn.6.0.0.0
Add-PSSnapin LormeVexServer.Community.Install.6.0.0.0

$scriptFolder = Split-Path $MyInvocation.MyCommand.Path
$productFolder = Split-Path $scriptFolder
$databaseFolder = Join-Path $productFolder "Database"

$wizard = New-Object LormeVexServer.Community.Install.Wizards.SelectSiteUsingSqlServerWizard
$wizard.AdminUserName = "CommunityAdmin"
$null = $wizard.Show()

$site = $wizard.Site
$database = $wizard.Database
$webConfig = Join-Path $site.SitePath "web.config"
$passwordHash = [System.Security.Cryptography.SHA256]::Create().ComputeHash([System.Text.Encoding]::UTF8.GetBytes($wizard.AdminPassword))

Set-LormeVexProgressStatus -Status "Installing Community on the site $($site.SiteName) and its database $($database.DatabaseName)"
Begin-LormeVexBulkInstall
Execute-LormeVexSqlSvrScript -SqlServerName $database.DatabaseServerName -SqlServerPort $database.DatabaseServerPort -DatabaseName $database.DatabaseName -LoginName $database.InstallerDatabaseLoginName -LoginPassword $database.InstallerDatabaseLoginPassword -ScriptPath (Join-Path $databaseFolder "Community.sql")
Execute-LormeVexSqlSvrScript -SqlServerName $database.DatabaseServerName -SqlServerPort $database.DatabaseServerPort -DatabaseName $database.DatabaseName -LoginName $database.InstallerDatabaseLoginName -LoginPassword $database.InstallerDatabaseLoginPassword -ScriptPath (Join-Path $databaseFolder "AddAdminUser.sql") -ScriptParameters @{ "@userName" = $wizard.AdminUserName; "@passwordHash" = $passwordHash }
Copy-LormeVexFiles -SourceDirectoryPath (Join-Path $productFolder "Application") -DestinationDirectoryPath $site.SitePath -Recursive
Update-LormeVexXmlFile -TargetFilePath $webConfig -ModificationFilePath (Join-Path $scriptFolder "CommunitySettings.xml")
Set-LormeVexXmlAttribute -TargetFilePath $webConfig -ElementXPath "/configuration/lormeVexServerCommunity/documentArchive" -AttributeName "physicalPath" -AttributeValue $site.ExternalFilesPath
Set-LormeVexXmlAttribute -TargetFilePath $webConfig -ElementXPath "/configuration/connectionStrings/add[@name='LormeVexServerCommon']" -AttributeName "connectionString" -AttributeValue $database.ProductDatabaseConnectionString
New-LormeVexDirectory -DirectoryPath $site.ExternalFilesPath
if ($site.LicenseFilePath)
{
    Copy-LormeVexFile -SourceFilePath $site.LicenseFilePath -DestinationFilePath (Join-Path $site.SitePath "LormeVexServerCommunityLicense.config")
}
Commit-LormeVexBulkInstall
Write-Host "Community installed on the site $($site.SiteName) with the admin user $($wizard.AdminUserName) in the database $($database.DatabaseName)"
