# Shows the new Mail database wizard (SQL Server page, then the mail administrator page, which is
# skipped where the database already holds the Common framework's users), then creates what it
# collected in one bulk install: the database with the Mail tables (an existing one keeps its
# tables), the product's login, and the mail administrator when one was asked for.
param(
    [string]$databaseName = "LormeVexMail",
    [int]$uiLevel = 5
)

Add-PSSnapin LormeVexServer.Install.SnapIn.6.0.0.0

$scriptFolder = Split-Path $MyInvocation.MyCommand.Path

$wizard = New-Object LormeVexServer.Mail.Install.Wizards.NewSqlServerDatabaseWizard
$wizard.SeedName = $databaseName
$wizard.Database.DatabaseName = "#seedname#"
$wizard.Database.ProductDatabaseLoginName = "#seedname#User"
$wizard.AdminUserName = "#seedname#Admin"
$null = $wizard.Show()

$database = $wizard.Database
$existingDatabase = $database.ExistingDatabase
$existingUser = $database.UserExistsInDatabase

Set-LormeVexProgressStatus -Status "Creating the Mail database $($database.DatabaseName)"
Begin-LormeVexBulkInstall
if ($existingDatabase)
{
    Execute-LormeVexSqlSvrScript -SqlServerName $database.DatabaseServerName -SqlServerPort $database.DatabaseServerPort -DatabaseName $database.DatabaseName -LoginName $database.InstallerDatabaseLoginName -LoginPassword $database.InstallerDatabaseLoginPassword -ScriptPath (Join-Path $scriptFolder "Mail.sql")
}
else
{
    New-LormeVexSqlSvrDB -SqlServerName $database.DatabaseServerName -SqlServerPort $database.DatabaseServerPort -DatabaseName $database.DatabaseName -LoginName $database.InstallerDatabaseLoginName -LoginPassword $database.InstallerDatabaseLoginPassword -LormeVexScriptPath (Join-Path $scriptFolder "Mail.sql")
}
if (-not $existingUser)
{
    Add-LormeVexSqlSvrUser -SqlServerName $database.DatabaseServerName -SqlServerPort $database.DatabaseServerPort -DatabaseName $database.DatabaseName -LoginName $database.InstallerDatabaseLoginName -LoginPassword $database.InstallerDatabaseLoginPassword -UserName $database.ProductDatabaseLoginName -UserPassword $database.ProductDatabaseLoginPassword
}
if ($wizard.AdminPassword)
{
    $passwordHash = [System.Security.Cryptography.SHA256]::Create().ComputeHash([System.Text.Encoding]::UTF8.GetBytes($wizard.AdminPassword))
    Execute-LormeVexSqlSvrScript -SqlServerName $database.DatabaseServerName -SqlServerPort $database.DatabaseServerPort -DatabaseName $database.DatabaseName -LoginName $database.InstallerDatabaseLoginName -LoginPassword $database.InstallerDatabaseLoginPassword -ScriptPath (Join-Path $scriptFolder "AddAdminUser.sql") -ScriptParameters @{ "@userName" = $wizard.AdminUserName; "@passwordHash" = $passwordHash }
}
Commit-LormeVexBulkInstall
Write-Host "Mail database $($database.DatabaseName) created on $($database.DatabaseServerName)"
