# Shows the Commerce install wizard (features, site, Commerce database, Commerce Manager site, its
# shared files folder, summary), then creates what it collected in one bulk install: the Commerce
# database with the product's login, its connection string in the chosen site's web.config, and,
# when Commerce Manager is chosen, the Commerce Manager site folder with its web.config, the shared
# files folder and the web application.
param(
    [string]$managerSiteName = "CommerceManager",
    [string]$sitesPath = "/srv/LormeVexServer",
    [int]$port = 17300,
    [int]$uiLevel = 5
)

Add-PSSnapin LormeVexServer.Install.SnapIn.6.0.0.0

$scriptFolder = Split-Path $MyInvocation.MyCommand.Path

$wizard = New-Object LormeVexServer.Commerce.Wizard.InstallLormeVexServerCommerceWizard -ArgumentList $MyInvocation.MyCommand.Path
$wizard.Features = @{ "core" = $true; "installMediachaseFramework" = $true }
$wizard.CommerceManagerSite.SiteName = $managerSiteName
$wizard.CommerceManagerSite.SitePath = Join-Path $sitesPath $managerSiteName
$wizard.CommerceManagerSite.ExternalFilesPath = Join-Path (Join-Path $sitesPath "SharedFiles") $managerSiteName
$wizard.CommerceManagerSite.SiteBindings = "http:*:$port"
$wizard.CommerceManagerDatabase.DatabaseName = $managerSiteName
$wizard.CommerceManagerDatabase.ProductDatabaseLoginName = "$($managerSiteName)User"
$null = $wizard.Show()

$database = $wizard.CommerceManagerDatabase
$manager = $wizard.CommerceManagerSite
$siteConfig = Join-Path $wizard.SelectedApplication.PhysicalPath "web.config"
$managerConfig = Join-Path $manager.SitePath "web.config"

Set-LormeVexProgressStatus -Status "Installing Commerce with the database $($database.DatabaseName)"
Begin-LormeVexBulkInstall
New-LormeVexSqlSvrDB -SqlServerName $database.DatabaseServerName -SqlServerPort $database.DatabaseServerPort -DatabaseName $database.DatabaseName -LoginName $database.InstallerDatabaseLoginName -LoginPassword $database.InstallerDatabaseLoginPassword
Add-LormeVexSqlSvrUser -SqlServerName $database.DatabaseServerName -SqlServerPort $database.DatabaseServerPort -DatabaseName $database.DatabaseName -LoginName $database.InstallerDatabaseLoginName -LoginPassword $database.InstallerDatabaseLoginPassword -UserName $database.ProductDatabaseLoginName -UserPassword $database.ProductDatabaseLoginPassword
Add-LormeVexXmlBlock -TargetFilePath $siteConfig -ElementXPath "/configuration" -XmlBlock "<connectionStrings><add __keyAttributes=""name"" name=""EcfSqlConnection"" connectionString=""$($wizard.EcfConnectionString)"" providerName=""System.Data.SqlClient"" /></connectionStrings>"
if ($wizard.InstallCommerceManager)
{
    New-LormeVexDirectory -DirectoryPath $manager.SitePath
    Copy-LormeVexFile -SourceFilePath (Join-Path $scriptFolder "web.config") -DestinationFilePath $managerConfig
    Add-LormeVexXmlBlock -TargetFilePath $managerConfig -ElementXPath "/configuration/connectionStrings" -XmlBlock "<add __keyAttributes=""name"" name=""EcfSqlConnection"" connectionString=""$($wizard.EcfConnectionString)"" providerName=""System.Data.SqlClient"" />"
    New-LormeVexDirectory -DirectoryPath $manager.ExternalFilesPath
    New-LormeVexWebApp -SiteName $manager.SiteName -ApplicationName $manager.ApplicationName -SitePath $manager.SitePath -AppPoolName $manager.SiteName -Bindings $manager.SiteBindings
}
Commit-LormeVexBulkInstall
Write-Host "Commerce installed on $($wizard.SelectedApplication.SiteName) with the database $($database.DatabaseName)"
