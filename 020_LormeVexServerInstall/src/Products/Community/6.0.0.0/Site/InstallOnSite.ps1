# Shows the wizard that installs Community on an existing site without it (site, SQL Server, admin
# user, file store, modules, licence, summary). The SQL Server page starts from the site's
# LormeVexServerCommon connection string, and the admin page is skipped where the database already
# holds the Common framework's users. Then, in one bulk install: the database with the Community
# tables (an existing one keeps its tables), the product's login, the admin user when one was
# asked for; the Community assemblies, the Community settings of the site's web.config with the
# connection string, the file store and the licence.
param(
    [int]$uiLevel = 5
)

Add-PSSnapin LormeVexServer.Install.SnapIn.6.0.0.0
Add-PSSnapin LormeVexServer.Community.Install.6.0.0.0

$scriptFolder = Split-Path $MyInvocation.MyCommand.Path
$productFolder = Split-Path $scriptFolder
$databaseFolder = Join-Path $productFolder "Database"

$wizard = New-Object LormeVexServer.Community.Install.Wizards.InstallCommunityOnExistingSiteWizard
$wizard.SeedName = "Community"
$wizard.Database.DatabaseName = "#seedname#"
$wizard.Database.ProductDatabaseLoginName = "#seedname#User"
$wizard.AdminUserName = "#seedname#Admin"
$null = $wizard.Show()

$site = $wizard.Site
$database = $wizard.Database
$webConfig = Join-Path $site.SitePath "web.config"

$existingDatabase = $database.ExistingDatabase
$existingUser = $database.UserExistsInDatabase

Set-LormeVexProgressStatus -Status "Installing Community on the site $($site.SiteName) with the database $($database.DatabaseName)"
Begin-LormeVexBulkInstall
if ($existingDatabase)
{
    Execute-LormeVexSqlSvrScript -SqlServerName $database.DatabaseServerName -SqlServerPort $database.DatabaseServerPort -DatabaseName $database.DatabaseName -LoginName $database.InstallerDatabaseLoginName -LoginPassword $database.InstallerDatabaseLoginPassword -ScriptPath (Join-Path $databaseFolder "Community.sql")
}
else
{
    New-LormeVexSqlSvrDB -SqlServerName $database.DatabaseServerName -SqlServerPort $database.DatabaseServerPort -DatabaseName $database.DatabaseName -LoginName $database.InstallerDatabaseLoginName -LoginPassword $database.InstallerDatabaseLoginPassword -LormeVexScriptPath (Join-Path $databaseFolder "Community.sql")
}
if (-not $existingUser)
{
    Add-LormeVexSqlSvrUser -SqlServerName $database.DatabaseServerName -SqlServerPort $database.DatabaseServerPort -DatabaseName $database.DatabaseName -LoginName $database.InstallerDatabaseLoginName -LoginPassword $database.InstallerDatabaseLoginPassword -UserName $database.ProductDatabaseLoginName -UserPassword $database.ProductDatabaseLoginPassword
}
if ($wizard.AdminPassword)
{
    $passwordHash = [System.Security.Cryptography.SHA256]::Create().ComputeHash([System.Text.Encoding]::UTF8.GetBytes($wizard.AdminPassword))
    Execute-LormeVexSqlSvrScript -SqlServerName $database.DatabaseServerName -SqlServerPort $database.DatabaseServerPort -DatabaseName $database.DatabaseName -LoginName $database.InstallerDatabaseLoginName -LoginPassword $database.InstallerDatabaseLoginPassword -ScriptPath (Join-Path $databaseFolder "AddAdminUser.sql") -ScriptParameters @{ "@userName" = $wizard.AdminUserName; "@passwordHash" = $passwordHash }
}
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
Write-Host "Community installed on the site $($site.SiteName) with the database $($database.DatabaseName)"
