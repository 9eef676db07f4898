# Shows the new database wizard (SQL Server page, summary), then creates the database and gives the
# product's login access to it.
param(
    [string]$databaseName = "LormeVexServer",
    [int]$uiLevel = 5
)

Add-PSSnapin LormeVexServer.Install.SnapIn.6.0.0.0

$wizard = New-Object LormeVexServer.Install.Wizard.Wizards.NewSqlServerDatabaseWizard
$wizard.DatabaseName = $databaseName
$wizard.LormeVexDbUserName = "$($databaseName)User"
$shown = $wizard.Show()

$database = $wizard.Database
Set-LormeVexProgressStatus -Status "Creating the database $($wizard.DatabaseName)"
Begin-LormeVexBulkInstall
New-LormeVexSqlSvrDB -SqlServerName $database.DatabaseServerName -SqlServerPort $database.DatabaseServerPort -DatabaseName $database.DatabaseName -LoginName $database.InstallerDatabaseLoginName -LoginPassword $database.InstallerDatabaseLoginPassword
Add-LormeVexSqlSvrUser -SqlServerName $database.DatabaseServerName -SqlServerPort $database.DatabaseServerPort -DatabaseName $database.DatabaseName -LoginName $database.InstallerDatabaseLoginName -LoginPassword $database.InstallerDatabaseLoginPassword -UserName $database.ProductDatabaseLoginName -UserPassword $database.ProductDatabaseLoginPassword
Commit-LormeVexBulkInstall
Write-Host "Database $($wizard.DatabaseName) created"
