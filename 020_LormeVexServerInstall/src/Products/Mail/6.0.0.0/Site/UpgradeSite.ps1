# Shows the upgrade wizard of Mail 7.0 sites (one site in their configuration), which asks for the
# site and the installer's login for its database, then upgrades it in one bulk install: the Mail
# tables of the site's database (made where missing) and the version recorded in them, and this
# version's Mail core assembly.
param(
    [int]$uiLevel = 5
)

Add-PSSnapin LormeVexServer.Install.SnapIn.6.0.0.0

$scriptFolder = Split-Path $MyInvocation.MyCommand.Path
$productFolder = Split-Path $scriptFolder
$databaseFolder = Join-Path $productFolder "Database"
$version = "6.0.0.0"

$wizard = New-Object LormeVexServer.Mail.Install.Wizards.UpgradeSiteWizard
$null = $wizard.Show()

$app = $wizard.SelectedApplication
$database = New-Object LormeVexServer.Install.SqlServer.SqlServerConnectionFactory $wizard.DatabaseConnection.ConnectionString

Set-LormeVexProgressStatus -Status "Upgrading the site $($app.SiteName) to Mail $version"
Begin-LormeVexBulkInstall
Execute-LormeVexSqlSvrScript -SqlServerName $database.ServerName -SqlServerPort $database.ServerPort -DatabaseName $database.DatabaseName -LoginName $wizard.InstallerDatabaseLoginName -LoginPassword $wizard.InstallerDatabaseLoginPassword -ScriptPath (Join-Path $databaseFolder "Mail.sql")
Execute-LormeVexSqlSvrScript -SqlServerName $database.ServerName -SqlServerPort $database.ServerPort -DatabaseName $database.DatabaseName -LoginName $wizard.InstallerDatabaseLoginName -LoginPassword $wizard.InstallerDatabaseLoginPassword -ScriptPath (Join-Path $databaseFolder "SetVersion.sql") -ScriptParameters @{ "@version" = $version }
Copy-LormeVexFiles -SourceDirectoryPath (Join-Path $productFolder "Application") -DestinationDirectoryPath $app.PhysicalPath -Recursive
Commit-LormeVexBulkInstall
Write-Host "Site $($app.SiteName) upgraded to Mail $version"
