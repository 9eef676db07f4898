# Shows the upgrade site wizard of the CMS (the CMS site, the installer's database login, the
# application data folder and the search choices), then unloads the site and upgrades its content:
# the language files to content types and groups, the names of its forms, and its forms to the
# current layout; makes the application data folder when it is missing.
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
Write-Host "Site $($app.SiteName) upgraded"
