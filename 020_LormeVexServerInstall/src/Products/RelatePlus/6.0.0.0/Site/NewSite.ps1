# Shows the Relate+ new site wizard (the web site with the path of its user interface, SQL Server,
# page files folder, licence, Community administrator, mail server, summary), then creates what it
# collected in one bulk install: the database with the CMS and Community tables, the site's login
# and the administrator; the site folder with its web.config (site settings, connection strings,
# mail server) and the CMS and Community assemblies in its bin; the page files folder; and the web
# application with its pool and bindings.
param(
    [string]$siteName = "RelatePlus",
    [string]$sitesPath = "/srv/LormeVexServer",
    [string]$uiPath = "/lvui/",
    [int]$port = 17400,
    [int]$uiLevel = 5
)

Add-PSSnapin LormeVexServer.Install.SnapIn.6.0.0.0

$scriptFolder = Split-Path $MyInvocation.MyCommand.Path
$products = Split-Path (Split-Path (Split-Path $scriptFolder))
$cms = Join-Path $products "CMS/6.0.0.0/CMS"
$community = Join-Path $products "Community/6.0.0.0"

$wizard = New-Object RelatePlus.Wizard.Wizards.NewSiteUsingSqlServerWizard
$wizard.SiteName = $siteName
$wizard.SitePath = Join-Path $sitesPath $siteName
$wizard.VppPath = Join-Path (Join-Path $sitesPath "VPP") $siteName
$wizard.AppPoolName = $siteName
$wizard.SiteBindings = "http:*:$($port):default"
$wizard.LormeVexUIPath = $uiPath
$wizard.Database.DatabaseName = $siteName
$wizard.Database.ProductDatabaseLoginName = "$($siteName)User"
$wizard.AdminAccountUserName = "$($siteName)Admin"
$null = $wizard.Show()

$db = $wizard.Database
$mail = $wizard.Mail
$webConfig = Join-Path $wizard.SitePath "web.config"
$bin = Join-Path $wizard.SitePath "bin"
$namespaces = "lv=http://LormeVexServer.Configuration.LormeVexServerSection"
$siteSettings = "/configuration/lv:lormevex/lv:sites/lv:site/lv:siteSettings"
$passwordHash = [System.Security.Cryptography.SHA256]::Create().ComputeHash([System.Text.Encoding]::UTF8.GetBytes($wizard.AdminAccountPassword))

Set-LormeVexProgressStatus -Status "Creating the Relate+ site $($wizard.SiteName) and its database $($db.DatabaseName)"
Begin-LormeVexBulkInstall
New-LormeVexSqlSvrDB -SqlServerName $db.DatabaseServerName -SqlServerPort $db.DatabaseServerPort -DatabaseName $db.DatabaseName -LoginName $db.InstallerDatabaseLoginName -LoginPassword $db.InstallerDatabaseLoginPassword -LormeVexScriptPath (Join-Path $cms "CMSDatabase.sql") -LormeVexServerScript
Execute-LormeVexSqlSvrScript -SqlServerName $db.DatabaseServerName -SqlServerPort $db.DatabaseServerPort -DatabaseName $db.DatabaseName -LoginName $db.InstallerDatabaseLoginName -LoginPassword $db.InstallerDatabaseLoginPassword -ScriptPath (Join-Path $community "Database/Community.sql")
Add-LormeVexSqlSvrUser -SqlServerName $db.DatabaseServerName -SqlServerPort $db.DatabaseServerPort -DatabaseName $db.DatabaseName -LoginName $db.InstallerDatabaseLoginName -LoginPassword $db.InstallerDatabaseLoginPassword -UserName $db.ProductDatabaseLoginName -UserPassword $db.ProductDatabaseLoginPassword
Execute-LormeVexSqlSvrScript -SqlServerName $db.DatabaseServerName -SqlServerPort $db.DatabaseServerPort -DatabaseName $db.DatabaseName -LoginName $db.InstallerDatabaseLoginName -LoginPassword $db.InstallerDatabaseLoginPassword -ScriptPath (Join-Path $community "Database/AddAdminUser.sql") -ScriptParameters @{ "@userName" = $wizard.AdminAccountUserName; "@passwordHash" = $passwordHash }

New-LormeVexDirectory -DirectoryPath $bin
Copy-LormeVexFile -SourceFilePath (Join-Path $cms "web.config") -DestinationFilePath $webConfig
Copy-LormeVexFiles -SourceDirectoryPath (Join-Path $cms "bin") -DestinationDirectoryPath $bin
Copy-LormeVexFiles -SourceDirectoryPath (Join-Path $community "Application/bin") -DestinationDirectoryPath $bin
Set-LormeVexXmlAttribute -TargetFilePath $webConfig -Namespaces $namespaces -ElementXPath $siteSettings -AttributeName "siteDisplayName" -AttributeValue $wizard.SiteName
Set-LormeVexXmlAttribute -TargetFilePath $webConfig -Namespaces $namespaces -ElementXPath $siteSettings -AttributeName "siteUrl" -AttributeValue $wizard.LormeVexSiteUrl
Set-LormeVexXmlAttribute -TargetFilePath $webConfig -Namespaces $namespaces -ElementXPath $siteSettings -AttributeName "uiUrl" -AttributeValue $wizard.LormeVexUiUrl
Set-LormeVexXmlAttribute -TargetFilePath $webConfig -Namespaces $namespaces -ElementXPath "/configuration/lv:lormevex/lv:virtualPath/lv:providers/lv:add[@virtualName='Page Files']" -AttributeName "physicalPath" -AttributeValue $wizard.VppPath
Set-LormeVexXmlAttribute -TargetFilePath $webConfig -ElementXPath "/configuration/connectionStrings/add[@name='LormeVexServerDB']" -AttributeName "connectionString" -AttributeValue $db.ProductDatabaseConnectionString
Add-LormeVexXmlBlock -TargetFilePath $webConfig -ElementXPath "/configuration/connectionStrings" -XmlBlock "<add __keyAttributes=""name"" name=""LormeVexServerCommon"" connectionString=""$($db.ProductDatabaseConnectionString)"" providerName=""System.Data.SqlClient"" />"
Add-LormeVexXmlBlock -TargetFilePath $webConfig -ElementXPath "/configuration" -XmlBlock "<system.net><mailSettings><smtp from=""$($mail.DefaultFromAddress)""><network host=""$($mail.SmtpServerAddress)"" port=""$($mail.SmtpServerPort)"" /></smtp></mailSettings></system.net>"
if ($mail.SmtpServerAuthMode -ne "None")
{
    Set-LormeVexXmlAttribute -TargetFilePath $webConfig -ElementXPath "/configuration/system.net/mailSettings/smtp/network" -AttributeName "userName" -AttributeValue $mail.SmtpAccount
    Set-LormeVexXmlAttribute -TargetFilePath $webConfig -ElementXPath "/configuration/system.net/mailSettings/smtp/network" -AttributeName "password" -AttributeValue $mail.SmtpPassword
}
if ($wizard.LicenseFilePath)
{
    Copy-LormeVexFile -SourceFilePath $wizard.LicenseFilePath -DestinationFilePath (Join-Path $wizard.SitePath "License.config")
}
New-LormeVexDirectory -DirectoryPath $wizard.VppPath
New-LormeVexWebApp -SiteName $wizard.SiteName -ApplicationName $wizard.ApplicationName -SitePath $wizard.SitePath -AppPoolName $wizard.AppPoolName -Bindings $wizard.SiteBindings
Commit-LormeVexBulkInstall
Write-Host "Relate+ site $($wizard.SiteName) created at $($wizard.LormeVexSiteUrl) with the database $($db.DatabaseName) and the administrator $($wizard.AdminAccountUserName)"
