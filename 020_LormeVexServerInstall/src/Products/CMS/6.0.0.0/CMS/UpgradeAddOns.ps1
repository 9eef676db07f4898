# Shows the upgrade add-ons wizard (a site of CMS 7.5), then installs the add-on packages of
# -packagePath on it with the site's own add-on engine, in place of the versions it has.
param(
    [Parameter(Mandatory=$true)][string[]]$packagePath,
    [int]$uiLevel = 5
)

Add-PSSnapin LormeVexServer.Install.CMS.6.0.0.0
Add-PSSnapin LormeVexServer.Install.Packaging.6.0.0.0

$wizard = New-LormeVexCMSWizard -WizardName UpgradeAddonsWizard
$null = $wizard.Show()

$app = $wizard.SelectedApplication
foreach ($package in $packagePath)
{
    Add-LormeVexAddOn -ApplicationPath $app.PhysicalPath -Files $package
    Write-Host "Add-on $package installed on $($app.SiteName)"
}
