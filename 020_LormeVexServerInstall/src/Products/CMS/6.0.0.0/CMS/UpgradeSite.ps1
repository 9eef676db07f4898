# Shows the upgrade site wizard of the CMS (the CMS site, the installer's database login, the
# application data folder and the search choices), then unloads the site and upgrades its content:
# the language files to content types and groups, the names of its forms, and its forms to the
# current layout; makes the application data folder when it is missing; then acts on the search
# choices: Upgrade puts this version's indexing service over the site's, Install puts the indexing
# service in the site's bin folder, makes the index folder Index in the application data folder and
# records it in the site's web.config.
param(
    [int]$uiLevel = 5
)

Add-PSSnapin LormeVexServer.Install.SnapIn.6.0.0.0
Add-PSSnapin LormeVexServer.Install.CMS.6.0.0.0

$wizard = New-LormeVexCMSWizard -WizardName UpgradeSiteWizard
$wizard.CMSVersions = New-Object LormeVexServer.Install.Common.VersionRange("6.0.0.0", "6.0.65535.65535")
$null = $wizard.Show()

$app = $wizard.SelectedApplication
Set-LormeVexProgressStatus -Status "Upgrading the site $($app.SiteName)"
Unload-LormeVexSite -SiteName $app.SiteName
Upgrade-UpdateLanguageFiles -SelectedSite $app
Upgrade-LormeVexXFormNames -SelectedSite $app
Upgrade-LormeVexXFormRemap -SelectedSite $app
$appData = $wizard.Site.ExternalFilesPath
if (-not (Test-Path $appData))
{
    New-LormeVexDirectory -DirectoryPath $appData
}
$service = Join-Path ([System.AppDomain]::CurrentDomain.BaseDirectory) "LormeVexServer.Search.IndexingService.dll"
$siteService = Join-Path $app.PhysicalPath "bin/LormeVexServer.Search.IndexingService.dll"
if ($wizard.UpgradeSearchService)
{
    Set-LormeVexProgressStatus -Status "Upgrading Search on $($app.SiteName)"
    Copy-LormeVexFile -SourceFilePath $service -DestinationFilePath $siteService -OverwriteExistingFile
}
if ($wizard.InstallSearch)
{
    Set-LormeVexProgressStatus -Status "Installing Search on $($app.SiteName)"
    if (-not (Test-Path $siteService))
    {
        Copy-LormeVexFile -SourceFilePath $service -DestinationFilePath $siteService
    }
    $index = Join-Path $appData "Index"
    New-LormeVexDirectory -DirectoryPath $index
    Add-LormeVexXmlBlock -TargetFilePath (Join-Path $app.PhysicalPath "web.config") -ElementXPath "/configuration" -XmlBlock "<appSettings><add __keyAttributes=""key"" key=""searchIndexDirectory"" value=""$index"" /></appSettings>"
}
Write-Host "Site $($app.SiteName) upgraded"
