# Shows the new site wizard of the CMS (the web site with the path of its user interface, the page
# files folder and the licence), then the new database wizard, and creates what they collected in
# one bulk install: the database with the CMS tables and the site's login, the built-in page types
# pointed at the user interface, the site folder with its web.config (recording the folder this CMS
# version is installed in) and the CMS engine in its bin, the page files folder, and the web
# application with its pool and bindings.
param(
    [string]$siteName = "LormeVexCMS",
    [string]$sitesPath = "/srv/LormeVexServer",
    [string]$uiPath = "/lvui/",
    # Where the CMS engine reaches the database the SQL Server holds.
    [string]$engineDatabaseHost = "127.0.0.1",
    [int]$engineDatabasePort = 5432,
    [int]$uiLevel = 5
)

Add-PSSnapin LormeVexServer.Install.SnapIn.6.0.0.0
Add-PSSnapin LormeVexServer.Install.CMS.6.0.0.0

$scriptFolder = Split-Path $MyInvocation.MyCommand.Path
$versionPath = Get-LormeVexCMSVersionPath

$site = New-LormeVexCMSWizard -WizardName NewSiteWizard
$site.SeedName = $siteName
$site.SiteName = "#seedname#"
$site.SitePath = Join-Path $sitesPath "#seedname#"
$site.VppPath = Join-Path (Join-Path $sitesPath "VPP") "#seedname#"
$site.AppPoolName = "#seedname#"
$site.LormeVexUIPath = $uiPath
$site.UseSeedNameUpdating = $true
$site.GenerateUniqueValues()
$null = $site.Show()

$wizard = New-LormeVexCMSWizard -WizardName NewSqlServerDatabaseWizard
$wizard.SeedName = $site.SiteName
$wizard.Database.DatabaseName = "#seedname#"
$wizard.Database.ProductDatabaseLoginName = "#seedname#User"
$wizard.UseSeedNameUpdating = $true
$wizard.GenerateUniqueValues()
$null = $wizard.Show()
$db = $wizard.Database

$webConfig = Join-Path $site.SitePath "web.config"
$bin = Join-Path $site.SitePath "bin"
$namespaces = "lv=http://LormeVexServer.Configuration.LormeVexServerSection"
$siteSettings = "/configuration/lv:lormevex/lv:sites/lv:site/lv:siteSettings"

Set-LormeVexProgressStatus -Status "Creating the site $($site.SiteName) and its database $($db.DatabaseName)"
Begin-LormeVexBulkInstall
if ($db.ExistingDatabase)
{
    Execute-LormeVexSqlSvrScript -SqlServerName $db.DatabaseServerName -SqlServerPort $db.DatabaseServerPort -DatabaseName $db.DatabaseName -LoginName $db.InstallerDatabaseLoginName -LoginPassword $db.InstallerDatabaseLoginPassword -ScriptPath (Join-Path $scriptFolder "CMSDatabase.sql") -LormeVexServerScript
}
else
{
    New-LormeVexSqlSvrDB -SqlServerName $db.DatabaseServerName -SqlServerPort $db.DatabaseServerPort -DatabaseName $db.DatabaseName -LoginName $db.InstallerDatabaseLoginName -LoginPassword $db.InstallerDatabaseLoginPassword -LormeVexScriptPath (Join-Path $scriptFolder "CMSDatabase.sql") -LormeVexServerScript
}
if (-not $db.UserExistsInDatabase)
{
    Add-LormeVexSqlSvrUser -SqlServerName $db.DatabaseServerName -SqlServerPort $db.DatabaseServerPort -DatabaseName $db.DatabaseName -LoginName $db.InstallerDatabaseLoginName -LoginPassword $db.InstallerDatabaseLoginPassword -UserName $db.ProductDatabaseLoginName -UserPassword $db.ProductDatabaseLoginPassword
}
Set-LormeVexBuiltInPageTypePaths -SqlServerName $db.DatabaseServerName -SqlServerPort $db.DatabaseServerPort -DatabaseName $db.DatabaseName -LoginName $db.InstallerDatabaseLoginName -LoginPassword $db.InstallerDatabaseLoginPassword -UiPath "~$($site.LormeVexUIPath)"

New-LormeVexDirectory -DirectoryPath $bin
Copy-LormeVexFile -SourceFilePath (Join-Path $scriptFolder "web.config") -DestinationFilePath $webConfig
Copy-LormeVexFiles -SourceDirectoryPath (Join-Path $scriptFolder "bin") -DestinationDirectoryPath $bin
Set-LormeVexXmlAttribute -TargetFilePath $webConfig -Namespaces $namespaces -ElementXPath $siteSettings -AttributeName "siteDisplayName" -AttributeValue $site.SiteName
Set-LormeVexXmlAttribute -TargetFilePath $webConfig -Namespaces $namespaces -ElementXPath $siteSettings -AttributeName "siteUrl" -AttributeValue $site.LormeVexSiteUrl
Set-LormeVexXmlAttribute -TargetFilePath $webConfig -Namespaces $namespaces -ElementXPath $siteSettings -AttributeName "uiUrl" -AttributeValue $site.LormeVexUiUrl
Set-LormeVexXmlAttribute -TargetFilePath $webConfig -Namespaces $namespaces -ElementXPath "/configuration/lv:lormevex/lv:virtualPath/lv:providers/lv:add[@virtualName='Page Files']" -AttributeName "physicalPath" -AttributeValue $site.VppPath
Add-LormeVexXmlBlock -TargetFilePath $webConfig -ElementXPath "/configuration/appSettings" -XmlBlock "<add __keyAttributes=""key"" key=""lormevexCMSInstallPath"" value=""$versionPath"" />"
Set-LormeVexXmlAttribute -TargetFilePath $webConfig -ElementXPath "/configuration/connectionStrings/add[@name='LormeVexServerDB']" -AttributeName "connectionString" -AttributeValue $db.ProductDatabaseConnectionString
Set-LormeVexXmlAttribute -TargetFilePath $webConfig -ElementXPath "/configuration/connectionStrings/add[@name='LormeVexServer']" -AttributeName "connectionString" -AttributeValue "Host=$engineDatabaseHost;Port=$engineDatabasePort;Database=$($db.DatabaseName);Username=$($db.ProductDatabaseLoginName);Password=$($db.ProductDatabaseLoginPassword);Pooling=false"
New-LormeVexDirectory -DirectoryPath $site.VppPath

New-LormeVexWebApp -SiteName $site.SiteName -ApplicationName $site.ApplicationName -SitePath $site.SitePath -AppPoolName $site.AppPoolName -Bindings $site.SiteBindings
Commit-LormeVexBulkInstall
Write-Host "Site $($site.SiteName) created at $($site.LormeVexSiteUrl) with the database $($db.DatabaseName)"
