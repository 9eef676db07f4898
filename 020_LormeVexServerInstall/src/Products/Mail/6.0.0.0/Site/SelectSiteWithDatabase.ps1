# Shows the wizard that picks a CMS 7.5 site without Mail with the installer's login for the site's
# database (site, database, mail administrator, mail editor and SMTP settings, modules, summary),
# then installs Mail on it in one bulk install: the Mail tables and the mail administrator in the
# site's database, the Mail core assembly, and the mail settings and the LormeVexServerMail
# connection string of its web.config.
param(
    [int]$uiLevel = 5
)

Add-PSSnapin LormeVexServer.Install.SnapIn.6.0.0.0

$scriptFolder = Split-Path $MyInvocation.MyCommand.Path
$productFolder = Split-Path $scriptFolder
$databaseFolder = Join-Path $productFolder "Database"

$wizard = New-Object LormeVexServer.Mail.Install.Wizards.SelectSiteUsingSqlServerWizard
$wizard.AdminUserName = "MailAdmin"
$null = $wizard.Show()

$site = $wizard.Site
$mail = $wizard.Mail
$database = $wizard.Database
$webConfig = Join-Path $site.SitePath "web.config"

Set-LormeVexProgressStatus -Status "Installing Mail on the site $($site.SiteName) and its database $($database.DatabaseName)"
Begin-LormeVexBulkInstall
Execute-LormeVexSqlSvrScript -SqlServerName $database.DatabaseServerName -SqlServerPort $database.DatabaseServerPort -DatabaseName $database.DatabaseName -LoginName $database.InstallerDatabaseLoginName -LoginPassword $database.InstallerDatabaseLoginPassword -ScriptPath (Join-Path $databaseFolder "Mail.sql")
if ($wizard.AdminPassword)
{
    $passwordHash = [System.Security.Cryptography.SHA256]::Create().ComputeHash([System.Text.Encoding]::UTF8.GetBytes($wizard.AdminPassword))
    Execute-LormeVexSqlSvrScript -SqlServerName $database.DatabaseServerName -SqlServerPort $database.DatabaseServerPort -DatabaseName $database.DatabaseName -LoginName $database.InstallerDatabaseLoginName -LoginPassword $database.InstallerDatabaseLoginPassword -ScriptPath (Join-Path $databaseFolder "AddAdminUser.sql") -ScriptParameters @{ "@userName" = $wizard.AdminUserName; "@passwordHash" = $passwordHash }
}
Copy-LormeVexFiles -SourceDirectoryPath (Join-Path $productFolder "Application") -DestinationDirectoryPath $site.SitePath -Recursive
. (Join-Path $scriptFolder "MailSettings.ps1")
Add-LormeVexXmlBlock -TargetFilePath $webConfig -ElementXPath "/configuration/connectionStrings" -XmlBlock "<add __keyAttributes=""name"" name=""LormeVexServerMail"" providerName=""System.Data.SqlClient"" />"
Set-LormeVexXmlAttribute -TargetFilePath $webConfig -ElementXPath "/configuration/connectionStrings/add[@name='LormeVexServerMail']" -AttributeName "connectionString" -AttributeValue $database.ProductDatabaseConnectionString
Commit-LormeVexBulkInstall
Write-Host "Mail installed on the site $($site.SiteName) with the database $($database.DatabaseName)"
