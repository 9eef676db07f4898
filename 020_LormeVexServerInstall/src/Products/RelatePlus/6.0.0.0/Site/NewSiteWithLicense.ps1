# Shows the Relate+ new site wizard of the older wizard UI (the web site with the path of its user
# interface, a new SQL Server database, page files folder, the Relate+ licence with the optional CMS
# licence, Community administrator, summary), then creates what it collected in one bulk install:
# the database with the CMS and Community tables, the site's login and the administrator; the site
# folder with its web.config (site settings, connection strings), the CMS and Community assemblies
# in its bin and the licences; the page files folder; and the web application with its pool and
# bindings.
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

$wizard = New-Object RelatePlus.Wizard.Wizards.NewRelatePlusSqlServerDatabaseWizard
$wizard.SiteName = $siteName
$wizard.SitePath = Join-Path $sitesPath $siteName
$wizard.VppPath = Join-Path (Join-Path $sitesPath "VPP") $siteName
$wizard.AppPoolName = $siteName
$wizard.SiteBindings = "http:*:$($port):default"
$wizard.LormeVexUIPath = $uiPath
$wizard.DatabaseName = $siteName
$wizard.LormeVexDbUserName = "$($siteName)User"
$wizard.AdminAccountUserName = "$($siteName)Admin"
$null = $wizard.Show()

$webConfig = Join-Path $wizard.SitePath "web.config"
$bin = Join-Path $wizard.SitePath "bin"
$namespaces = "lv=http://LormeVexServer.Configuration.LormeVexServerSection"
$siteSettings = "/configuration/lv:lormevex/lv:sites/lv:site/lv:siteSettings"
$passwordHash = [System.Security.Cryptography.SHA256]::Create().ComputeHash([System.Text.Encoding]::UTF8.GetBytes($wizard.AdminAccountPassword))

Set-LormeVexProgressStatus -Status "Creating the Relate+ site $($wizard.SiteName) and its database $($wizard.DatabaseName)"
Begin-LormeVexBulkInstall
New-LormeVexSqlSvrDB -SqlServerName $wizard.DatabaseServerName -SqlServerPort $wizard.DatabaseServerPort -DatabaseName $wizard.DatabaseName -LoginName $wizard.DatabaseLoginName -LoginPassword $wizard.DatabaseLoginPassword -LormeVexScriptPath (Join-Path $cms "CMSDatabase.sql") -LormeVexServerScript
Execute-LormeVexSqlSvrScript -SqlServerName $wizard.DatabaseServerName -SqlServerPort $wizard.DatabaseServerPort -DatabaseName $wizard.DatabaseName -LoginName $wizard.DatabaseLoginName -LoginPassword $wizard.DatabaseLoginPassword -ScriptPath (Join-Path $community "Database/Community.sql")
Add-LormeVexSqlSvrUser -SqlServerName $wizard.DatabaseServerName -SqlServerPort $wizard.DatabaseServerPort -DatabaseName $wizard.DatabaseName -LoginName $wizard.DatabaseLoginName -LoginPassword $wizard.DatabaseLoginPassword -UserName $wizard.LormeVexDbUserName -UserPassword $wizard.LormeVexDbPassword
Execute-LormeVexSqlSvrScript -SqlServerName $wizard.DatabaseServerName -SqlServerPort $wizard.DatabaseServerPort -DatabaseName $wizard.DatabaseName -LoginName $wizard.DatabaseLoginName -LoginPassword $wizard.DatabaseLoginPassword -ScriptPath (Join-Path $community "Database/AddAdminUser.sql") -ScriptParameters @{ "@userName" = $wizard.AdminAccountUserName; "@passwordHash" = $passwordHash }

New-LormeVexDirectory -DirectoryPath $bin
Copy-LormeVexFile -SourceFilePath (Join-Path $cms "web.config") -DestinationFilePath $webConfig
Copy-LormeVexFiles -SourceDirectoryPath (Join-Path $cms "bin") -DestinationDirectoryPath $bin
Copy-LormeVexFiles -SourceDirectoryPath (Join-Path $community "Application/bin") -DestinationDirectoryPath $bin
Set-LormeVexXmlAttribute -TargetFilePath $webConfig -Namespaces $namespaces -ElementXPath $siteSettings -AttributeName "siteDisplayName" -AttributeValue $wizard.SiteName
Set-LormeVexXmlAttribute -TargetFilePath $webConfig -Namespaces $namespaces -ElementXPath $siteSettings -AttributeName "siteUrl" -AttributeValue $wizard.LormeVexSiteUrl
Set-LormeVexXmlAttribute -TargetFilePath $webConfig -Namespaces $namespaces -ElementXPath $siteSettings -AttributeName "uiUrl" -AttributeValue $wizard.LormeVexUiUrl
Set-LormeVexXmlAttribute -TargetFilePath $webConfig -Namespaces $namespaces -ElementXPath "/configuration/lv:lormevex/lv:virtualPath/lv:providers/lv:add[@virtualName='Page Files']" -AttributeName "physicalPath" -AttributeValue $wizard.VppPath
Set-LormeVexXmlAttribute -TargetFilePath $webConfig -ElementXPath "/configuration/connectionStrings/add[@name='LormeVexServerDB']" -AttributeName "connectionString" -AttributeValue $wizard.DatabaseConnectionString
Add-LormeVexXmlBlock -TargetFilePath $webConfig -ElementXPath "/configuration/connectionStrings" -XmlBlock "<add __keyAttributes=""name"" name=""LormeVexServerCommon"" connectionString=""$($wizard.DatabaseConnectionString)"" providerName=""System.Data.SqlClient"" />"
if ($wizard.RelateLicenseFilePath)
{
    Copy-LormeVexFile -SourceFilePath $wizard.RelateLicenseFilePath -DestinationFilePath (Join-Path $wizard.SitePath $wizard.RelatePlusLicenseName)
}
if ($wizard.LicenseFilePath)
{
    Copy-LormeVexFile -SourceFilePath $wizard.LicenseFilePath -DestinationFilePath (Join-Path $wizard.SitePath "License.config")
}
New-LormeVexDirectory -DirectoryPath $wizard.VppPath
New-LormeVexWebApp -SiteName $wizard.SiteName -ApplicationName $wizard.ApplicationName -SitePath $wizard.SitePath -AppPoolName $wizard.AppPoolName -Bindings $wizard.SiteBindings
Commit-LormeVexBulkInstall
Write-Host "Relate+ site $($wizard.SiteName) created at $($wizard.LormeVexSiteUrl) with the database $($wizard.DatabaseName) and the administrator $($wizard.AdminAccountUserName)"
