# Shows the install module wizard of the sample content module (its features, then the CMS site to
# install it on), then imports the data package of each feature chosen under the site's start page.
param(
    [int]$uiLevel = 5
)

Add-PSSnapin LormeVexServer.Install.SnapIn.6.0.0.0
Add-PSSnapin LormeVexServer.Install.CMS.6.0.0.0

$scriptPath = $MyInvocation.MyCommand.Path
$scriptFolder = Split-Path $scriptPath

$wizard = New-LormeVexCMSWizard -WizardName InstallModuleWizard -Args $scriptPath
$wizard.CMSVersions = New-Object LormeVexServer.Install.Common.VersionRange("6.0.0.0", "6.0.65535.65535")
$wizard.Features = @{}
$wizard.ValidateDatabaseConnection = $true
$null = $wizard.Show()

$app = $wizard.SelectedApplication
foreach ($feature in @("SamplePages", "NewsArchive"))
{
    if ($wizard.Features[$feature])
    {
        Set-LormeVexProgressStatus -Status "Importing $feature into $($app.SiteName)"
        $root = Add-LormeVexServerData -ImportSource (Join-Path $scriptFolder "$feature.lvdata") -DestinationDirectory $app.PhysicalPath -DestinationType StartPage
        Write-Host "$feature imported into $($app.SiteName) as page $root"
    }
}
