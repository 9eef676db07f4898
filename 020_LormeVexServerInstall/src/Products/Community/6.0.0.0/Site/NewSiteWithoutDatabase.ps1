# Shows the new Community site wizard without a database (site, file store, licence, summary), then
# creates what it collected in one bulk install: the site folder with its web.config and the
# Community assemblies, the file store, the licence, and the web application with its pool and
# bindings. The site's LormeVexServerCommon connection string is left empty for a database made
# later.
param(
    [string]$siteName = "CommunitySite",
    [string]$sitesPath = "/srv/LormeVexServer",
    [int]$port = 17100,
    [int]$uiLevel = 5
)

Add-PSSnapin LormeVexServer.Install.SnapIn.6.0.0.0
Add-PSSnapin LormeVexServer.Community.Install.6.0.0.0

$scriptFolder = Split-Path $MyInvocation.MyCommand.Path
$productFolder = Split-Path $scriptFolder

$wizard = New-Object LormeVexServer.Community.Install.Wizards.NewSiteWizard
$wizard.SeedName = $siteName
$wizard.Site.SiteName = "#seedname#"
$wizard.Site.SitePath = Join-Path $sitesPath "#seedname#"
$wizard.Site.AppPoolName = "#seedname#"
$wizard.Site.ExternalFilesPath = Join-Path (Join-Path $sitesPath "FileStore") "#seedname#"
$wizard.Site.SiteBindings = "http:*:$port"
$wizard.UseSeedNameUpdating = $true
$null = $wizard.Show()

$site = $wizard.Site
$webConfig = Join-Path $site.SitePath "web.config"

Set-LormeVexProgressStatus -Status "Creating the site $($site.SiteName)"
Begin-LormeVexBulkInstall
New-LormeVexDirectory -DirectoryPath $site.SitePath
Copy-LormeVexFile -SourceFilePath (Join-Path $scriptFolder "web.config") -DestinationFilePath $webConfig
Copy-LormeVexFiles -SourceDirectoryPath (Join-Path $productFolder "Application") -DestinationDirectoryPath $site.SitePath -Recursive
Update-LormeVexXmlFile -TargetFilePath $webConfig -ModificationFilePath (Join-Path $scriptFolder "CommunitySettings.xml")
Set-LormeVexXmlAttribute -TargetFilePath $webConfig -ElementXPath "/configuration/lormeVexServerCommunity/documentArchive" -AttributeName "physicalPath" -AttributeValue $site.ExternalFilesPath
New-LormeVexDirectory -DirectoryPath $site.ExternalFilesPath
if ($site.LicenseFilePath)
{
    Copy-LormeVexFile -SourceFilePath $site.LicenseFilePath -DestinationFilePath (Join-Path $site.SitePath "LormeVexServerCommunityLicense.config")
}
if ($wizard.CreateIISSite)
{
    New-LormeVexWebApp -SiteName $site.SiteName -ApplicationName $site.ApplicationName -SitePath $site.SitePath -AppPoolName $site.AppPoolName -Bindings $site.SiteBindings
}
Commit-LormeVexBulkInstall
Write-Host "Community site $($site.SiteName) created in $($site.SitePath)"
