# Shows the new Community site wizard with its SQL Server and Community admin pages (site, SQL
# Server, admin user, file store, licence, summary), then creates what it collected in one bulk
# install: the database with the Community tables, the product's login and the admin user; the
# site folder with its web.config, the Community assemblies and the connection string; the file
# store; the licence; and the web application with its pool and bindings.
param(
    [string]$siteName = "CommunitySite",
    [string]$sitesPath = "/srv/LormeVexServer",
    [int]$port = 17100,
    [int]$uiLevel = 5
)

Add-PSSnapin LormeVexServer.Install.SnapIn.6.0.0.0
Add-PSSnapin LormeVexServer.Community.Install.6.0.0.0

$scriptFolder = Split-Path $MyInvocation.MyCommand.Path
$productFolder = Split-Path $scriptFolder
$databaseFolder = Join-Path $productFolder "Database"

$wizard = New-Object LormeVexServer.Community.Install.Wizards.NewSiteUsingSqlServerWizard
$wizard.SeedName = $siteName
$wizard.Site.SiteName = "#seedname#"
$wizard.Site.SitePath = Join-Path $sitesPath "#seedname#"
$wizard.Site.AppPoolName = "#seedname#"
$wizard.Site.ExternalFilesPath = Join-Path (Join-Path $sitesPath "FileStore") "#seedname#"
$wizard.Site.SiteBindings = "http:*:$port"
$wizard.Database.DatabaseName = "#seedname#"
$wizard.Database.ProductDatabaseLoginName = "#seedname#User"
$wizard.AdminUserName = "#seedname#Admin"
$wizard.UseSeedNameUpdating = $true
$null = $wizard.Show()

$site = $wizard.Site
$database = $wizard.Database
$webConfig = Join-Path $site.SitePath "web.config"
$passwordHash = [System.Security.Cryptography.SHA256]::Create().ComputeHash([System.Text.Encoding]::UTF8.GetBytes($wizard.AdminPassword))

Set-LormeVexProgressStatus -Status "Creating the site $($site.SiteName) and its database $($database.DatabaseName)"
Begin-LormeVexBulkInstall
New-LormeVexSqlSvrDB -SqlServerName $database.DatabaseServerName -SqlServerPort $database.DatabaseServerPort -DatabaseName $database.DatabaseName -LoginName $database.InstallerDatabaseLoginName -LoginPassword $database.InstallerDatabaseLoginPassword -LormeVexScriptPath (Join-Path $databaseFolder "Community.sql")
Add-LormeVexSqlSvrUser -SqlServerName $database.DatabaseServerName -SqlServerPort $database.DatabaseServerPort -DatabaseName $database.DatabaseName -LoginName $database.InstallerDatabaseLoginName -LoginPassword $database.InstallerDatabaseLoginPassword -UserName $database.ProductDatabaseLoginName -UserPassword $database.ProductDatabaseLoginPassword
Execute-LormeVexSqlSvrScript -SqlServerName $database.DatabaseServerName -SqlServerPort $database.DatabaseServerPort -DatabaseName $database.DatabaseName -LoginName $database.InstallerDatabaseLoginName -LoginPassword $database.InstallerDatabaseLoginPassword -ScriptPath (Join-Path $databaseFolder "AddAdminUser.sql") -ScriptParameters @{ "@userName" = $wizard.AdminUserName; "@passwordHash" = $passwordHash }

New-LormeVexDirectory -DirectoryPath $site.SitePath
Copy-LormeVexFile -SourceFilePath (Join-Path $scriptFolder "web.config") -DestinationFilePath $webConfig
Copy-LormeVexFiles -SourceDirectoryPath (Join-Path $productFolder "Application") -DestinationDirectoryPath $site.SitePath -Recursive
Update-LormeVexXmlFile -TargetFilePath $webConfig -ModificationFilePath (Join-Path $scriptFolder "CommunitySettings.xml")
Set-LormeVexXmlAttribute -TargetFilePath $webConfig -ElementXPath "/configuration/lormeVexServerCommunity/documentArchive" -AttributeName "physicalPath" -AttributeValue $site.ExternalFilesPath
Set-LormeVexXmlAttribute -TargetFilePath $webConfig -ElementXPath "/configuration/connectionStrings/add[@name='LormeVexServerCommon']" -AttributeName "connectionString" -AttributeValue $database.ProductDatabaseConnectionString
New-LormeVexDirectory -DirectoryPath $site.ExternalFilesPath
if ($site.LicenseFilePath)
{
    Copy-LormeVexFile -SourceFilePath $site.LicenseFilePath -DestinationFilePath (Join-Path $site.SitePath "LormeVexServerCommunityLicense.config")
}
if ($wizard.CreateIISSite)
{
    New-LormeVexWebApp -SiteName $site.SiteName -ApplicationName $site.ApplicationName -SitePath $site.SitePath -AppPoolName $site.AppPoolName -Bindings $site.SiteBindings
}
Commit-LormeVexBulkInstall
Write-Host "Community site $($site.SiteName) created in $($site.SitePath) with the database $($database.DatabaseName) and the admin user $($wizard.AdminUserName)"
