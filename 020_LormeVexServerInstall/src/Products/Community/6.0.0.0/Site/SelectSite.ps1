# Shows the wizard that picks an existing CMS 7.5 site without Community (site, file store, modules,
# licence, summary), then installs Community's files into it in one bulk install: the Community
# assemblies, the Community settings of its web.config (the LormeVexServerCommon connection string
# left empty for a database made later), the file store and the licence.
param(
    [int]$uiLevel = 5
)

Add-PSSnapin LormeVexServer.Install.SnapIn.6.0.0.0
Add-PSSnapin LormeVexServer.Community.Install.6.0.0.0

$scriptFolder = Split-Path $MyInvocation.MyCommand.Path
$productFolder = Split-Path $scriptFolder

$wizard = New-Object LormeVexServer.Community.Install.Wizards.SelectSiteWizard
$null = $wizard.Show()

$site = $wizard.Site
$webConfig = Join-Path $site.SitePath "web.config"

Set-LormeVexProgressStatus -Status "Installing Community on the site $($site.SiteName)"
Begin-LormeVexBulkInstall
Copy-LormeVexFiles -SourceDirectoryPath (Join-Path $productFolder "Application") -DestinationDirectoryPath $site.SitePath -Recursive
Update-LormeVexXmlFile -TargetFilePath $webConfig -ModificationFilePath (Join-Path $scriptFolder "CommunitySettings.xml")
Set-LormeVexXmlAttribute -TargetFilePath $webConfig -ElementXPath "/configuration/lormeVexServerCommunity/documentArchive" -AttributeName "physicalPath" -AttributeValue $site.ExternalFilesPath
New-LormeVexDirectory -DirectoryPath $site.ExternalFilesPath
if ($site.LicenseFilePath)
{
    Copy-LormeVexFile -SourceFilePath $site.LicenseFilePath -DestinationFilePath (Join-Path $site.SitePath "LormeVexServerCommunityLicense.config")
}
Commit-LormeVexBulkInstall
Write-Host "Community installed on the site $($site.SiteName) in $($site.SitePath)"
