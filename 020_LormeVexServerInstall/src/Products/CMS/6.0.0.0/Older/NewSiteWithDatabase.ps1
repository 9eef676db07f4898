# Shows the new site wizard with its SQL Server page (site, database, files folder, modules,
# licence, summary), then creates what it collected in one bulk install: the database with the
# product's login, the site folder with its web.config, address and connection string, the files
# folder, and the web application with its pool and bindings.
param(
    [string]$siteName = "LormeVexSite",
    [string]$sitesPath = "/srv/LormeVexServer",
    [int]$uiLevel = 5
)

Add-PSSnapin LormeVexServer.Install.SnapIn.6.0.0.0

$scriptFolder = Split-Path $MyInvocation.MyCommand.Path

$wizard = New-Object LormeVexServer.Install.Wizard.Wizards.NewSiteUsingSqlServerWizard
$wizard.SeedName = $siteName
$wizard.SiteName = "#seedname#"
$wizard.SitePath = Join-Path $sitesPath "#seedname#"
$wizard.VppPath = Join-Path (Join-Path $sitesPath "VPP") "#seedname#"
$wizard.AppPoolName = "#seedname#"
$wizard.DatabaseName = "#seedname#"
$wizard.LormeVexDbUserName = "#seedname#User"
$wizard.LormeVexUIPath = "/lvui/"
$wizard.UseSeedNameUpdating = $true
$wizard.GenerateUniqueValues()
$shown = $wizard.Show()

$webConfig = Join-Path $wizard.SitePath "web.config"
Set-LormeVexProgressStatus -Status "Creating the site $($wizard.SiteName) and its database"
Begin-LormeVexBulkInstall
New-LormeVexSqlSvrDB -SqlServerName $wizard.DatabaseServerName -SqlServerPort $wizard.DatabaseServerPort -DatabaseName $wizard.DatabaseName -LoginName $wizard.DatabaseLoginName -LoginPassword $wizard.DatabaseLoginPassword
Add-LormeVexSqlSvrUser -SqlServerName $wizard.DatabaseServerName -SqlServerPort $wizard.DatabaseServerPort -DatabaseName $wizard.DatabaseName -LoginName $wizard.DatabaseLoginName -LoginPassword $wizard.DatabaseLoginPassword -UserName $wizard.LormeVexDbUserName -UserPassword $wizard.LormeVexDbPassword
New-LormeVexDirectory -DirectoryPath $wizard.SitePath
Copy-LormeVexFile -SourceFilePath (Join-Path $scriptFolder "web.config") -DestinationFilePath $webConfig
Add-LormeVexXmlBlock -TargetFilePath $webConfig -ElementXPath "/configuration/appSettings" -XmlBlock "<add __keyAttributes=""key"" key=""siteUrl"" value=""$($wizard.LormeVexSiteUrl)"" />"
Add-LormeVexXmlBlock -TargetFilePath $webConfig -ElementXPath "/configuration" -XmlBlock "<connectionStrings><add __keyAttributes=""name"" name=""LormeVexServerDB"" connectionString=""$($wizard.DatabaseConnectionString)"" providerName=""System.Data.SqlClient"" /></connectionStrings>"
New-LormeVexDirectory -DirectoryPath $wizard.VppPath
New-LormeVexWebApp -SiteName $wizard.SiteName -ApplicationName $wizard.ApplicationName -SitePath $wizard.SitePath -AppPoolName $wizard.AppPoolName -Bindings $wizard.SiteBindings
Commit-LormeVexBulkInstall
Write-Host "Site $($wizard.SiteName) created at $($wizard.LormeVexSiteUrl) with the database $($wizard.DatabaseName)"
