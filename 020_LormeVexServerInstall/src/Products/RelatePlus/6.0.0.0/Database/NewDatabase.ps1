# Shows the Relate+ new database wizard (SQL Server page, summary), then creates the database with
# the CMS and Community tables and gives the product's login access to it.
param(
    [string]$databaseName = "RelatePlus",
    [int]$uiLevel = 5
)

Add-PSSnapin LormeVexServer.Install.SnapIn.6.0.0.0

$scriptFolder = Split-Path $MyInvocation.MyCommand.Path
$products = Split-Path (Split-Path (Split-Path $scriptFolder))

$wizard = New-Object RelatePlus.Wizard.Wizards.NewSqlServerDatabaseWizard
$wizard.Database.DatabaseName = $databaseName
$wizard.Database.ProductDatabaseLoginName = "$($databaseName)User"
$null = $wizard.Show()

$db = $wizard.Database
Set-LormeVexProgressStatus -Status "Creating the database $($db.DatabaseName)"
Begin-LormeVexBulkInstall
New-LormeVexSqlSvrDB -SqlServerName $db.DatabaseServerName -SqlServerPort $db.DatabaseServerPort -DatabaseName $db.DatabaseName -LoginName $db.InstallerDatabaseLoginName -LoginPassword $db.InstallerDatabaseLoginPassword -LormeVexScriptPath (Join-Path $products "CMS/6.0.0.0/CMS/CMSDatabase.sql") -LormeVexServerScript
Execute-LormeVexSqlSvrScript -SqlServerName $db.DatabaseServerName -SqlServerPort $db.DatabaseServerPort -DatabaseName $db.DatabaseName -LoginName $db.InstallerDatabaseLoginName -LoginPassword $db.InstallerDatabaseLoginPassword -ScriptPath (Join-Path $products "Community/6.0.0.0/Database/Community.sql")
Add-LormeVexSqlSvrUser -SqlServerName $db.DatabaseServerName -SqlServerPort $db.DatabaseServerPort -DatabaseName $db.DatabaseName -LoginName $db.InstallerDatabaseLoginName -LoginPassword $db.InstallerDatabaseLoginPassword -UserName $db.ProductDatabaseLoginName -UserPassword $db.ProductDatabaseLoginPassword
Commit-LormeVexBulkInstall
Write-Host "Relate+ database $($db.DatabaseName) created"
