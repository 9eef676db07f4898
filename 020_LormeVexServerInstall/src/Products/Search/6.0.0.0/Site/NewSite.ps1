# Shows the new Search site wizard (web site, index folder, summary), then creates what it collected
# in one bulk install: the site folder with its web.config and the indexing service in its bin
# folder, the index folder, and the web application with its pool and bindings.
param(
    [string]$siteName = "SearchSite",
    [string]$sitesPath = "/srv/LormeVexServer",
    [int]$port = 17200,
    [int]$uiLevel = 5
)

Add-PSSnapin LormeVexServer.Install.SnapIn.6.0.0.0

$scriptFolder = Split-Path $MyInvocation.MyCommand.Path
$service = Join-Path ([System.AppDomain]::CurrentDomain.BaseDirectory) "LormeVexServer.Search.IndexingService.dll"

$wizard = New-Object LormeVexServer.Search.Install.Wizards.NewSiteWizard
$wizard.Site.SiteName = $siteName
$wizard.Site.SitePath = Join-Path $sitesPath $siteName
$wizard.Site.AppPoolName = $siteName
$wizard.Site.ExternalFilesPath = Join-Path (Join-Path $sitesPath "Indexes") $siteName
$wizard.Site.SiteBindings = "http:*:$port"
$null = $wizard.Show()

$site = $wizard.Site
$webConfig = Join-Path $site.SitePath "web.config"

Set-LormeVexProgressStatus -Status "Creating the Search site $($site.SiteName)"
Begin-LormeVexBulkInstall
New-LormeVexDirectory -DirectoryPath (Join-Path $site.SitePath "bin")
Copy-LormeVexFile -SourceFilePath (Join-Path $scriptFolder "web.config") -DestinationFilePath $webConfig
Add-LormeVexXmlBlock -TargetFilePath $webConfig -ElementXPath "/configuration/appSettings" -XmlBlock "<add __keyAttributes=""key"" key=""searchIndexDirectory"" value=""$($wizard.IndexDirectory)"" />"
Copy-LormeVexFile -SourceFilePath $service -DestinationFilePath (Join-Path $site.SitePath "bin/LormeVexServer.Search.IndexingService.dll")
New-LormeVexDirectory -DirectoryPath $wizard.IndexDirectory
if ($wizard.CreateIISSite)
{
    New-LormeVexWebApp -SiteName $site.SiteName -ApplicationName $site.ApplicationName -SitePath $site.SitePath -AppPoolName $site.AppPoolName -Bindings $site.SiteBindings
}
Commit-LormeVexBulkInstall
Write-Host "Search site $($site.SiteName) created in $($site.SitePath) with the index folder $($wizard.IndexDirectory)"
