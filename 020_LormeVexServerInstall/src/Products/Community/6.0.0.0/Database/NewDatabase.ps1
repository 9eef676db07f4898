# Shows the new Community database wizard (SQL Server page, then the Community admin page), then
# creates what it collected in one bulk install: the database with the Community tables, the
# product's login as its owner, and the admin user.
param(
    [string]$databaseName = "LormeVexCommunity",
    [int]$uiLevel = 5
)

Add-PSSnapin LormeVexServer.Install.SnapIn.6.0.0.0
Add-PSSnapin LormeVexServer.Community.Install.6.0.0.0

$scriptFolder = Split-Path $MyInvocation.MyCommand.Path

$wizard = New-Object LormeVexServer.Community.Install.Wizards.NewSqlServerDatabaseWizard
$wizard.SeedName = $databaseName
$wizard.Database.DatabaseName = "#seedname#"
$wizard.Database.ProductDatabaseLoginName = "#seedname#User"
$wizard.AdminUserName = "#seedname#Admin"
$null = $wizard.Show()

$database = $wizard.Database
$passwordHash = [System.Security.Cryptography.SHA256]::Create().ComputeHash([System.Text.Encoding]::UTF8.GetBytes($wizard.AdminPassword))

Set-LormeVexProgressStatus -Status "Creating the database $($database.DatabaseName)"
Begin-LormeVexBulkInstall
New-LormeVexSqlSvrDB -SqlServerName $database.DatabaseServerName -SqlServerPort $database.DatabaseServerPort -DatabaseName $database.DatabaseName -LoginName $database.InstallerDatabaseLoginName -LoginPassword $database.InstallerDatabaseLoginPassword -LormeVexScriptPath (Join-Path $scriptFolder "Community.sql")
Add-LormeVexSqlSvrUser -SqlServerName $database.DatabaseServerName -SqlServerPort $database.DatabaseServerPort -DatabaseName $database.DatabaseName -LoginName $database.InstallerDatabaseLoginName -LoginPassword $database.InstallerDatabaseLoginPassword -UserName $database.ProductDatabaseLoginName -UserPassword $database.ProductDatabaseLoginPassword
Execute-LormeVexSqlSvrScript -SqlServerName $database.DatabaseServerName -SqlServerPort $database.DatabaseServerPort -DatabaseName $database.DatabaseName -LoginName $database.InstallerDatabaseLoginName -LoginPassword $database.InstallerDatabaseLoginPassword -ScriptPath (Join-Path $scriptFolder "AddAdminUser.sql") -ScriptParameters @{ "@userName" = $wizard.AdminUserName; "@passwordHash" = $passwordHash }
Commit-LormeVexBulkInstall
Write-Host "Database $($database.DatabaseName) created on $($database.DatabaseServerName) with the login $($database.ProductDatabaseLoginName) and the admin user $($wizard.AdminUserName)"
