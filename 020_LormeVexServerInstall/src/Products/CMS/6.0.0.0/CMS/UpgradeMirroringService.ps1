# Shows the upgrade mirroring service wizard (an application running the mirroring service), then
# unloads it and records in its web.config the version it now runs with.
param(
    [int]$uiLevel = 5
)

Add-PSSnapin LormeVexServer.Install.SnapIn.6.0.0.0
Add-PSSnapin LormeVexServer.Install.CMS.6.0.0.0

$wizard = New-LormeVexCMSWizard -WizardName UpgradeMirroringServiceWizard
$null = $wizard.Show()

$app = $wizard.SelectedApplication
$version = Get-LormeVexVersion
$webConfig = Join-Path $app.PhysicalPath "web.config"
Unload-LormeVexSite -SiteName $app.SiteName
Add-LormeVexXmlBlock -TargetFilePath $webConfig -ElementXPath "/configuration" -XmlBlock "<appSettings><add __keyAttributes=""key"" key=""lormevexVersion"" value=""$version"" /></appSettings>"
Write-Host "Mirroring service $($app.SiteName)$($app.ApplicationName) upgraded to $version"
