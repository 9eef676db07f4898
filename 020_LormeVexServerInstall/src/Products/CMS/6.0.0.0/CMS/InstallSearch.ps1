# Shows the install search module wizard (the CMS site to install search on, then the folder of its
# search index), then makes the index folder and records it in the site's web.config.
param(
    [int]$uiLevel = 5
)

Add-PSSnapin LormeVexServer.Install.SnapIn.6.0.0.0
Add-PSSnapin LormeVexServer.Install.CMS.6.0.0.0

$wizard = New-LormeVexCMSWizard -WizardName InstallSearchModuleWizard -Args $MyInvocation.MyCommand.Path
$wizard.CMSVersions = New-Object LormeVexServer.Install.Common.VersionRange("6.0.0.0", "6.0.65535.65535")
$wizard.ShouldSelectApplication = $true
$null = $wizard.Show()

$app = $wizard.SelectedApplication
$webConfig = Join-Path $app.PhysicalPath "web.config"
Set-LormeVexProgressStatus -Status "Installing search on $($app.SiteName)"
Begin-LormeVexBulkInstall
New-LormeVexDirectory -DirectoryPath $wizard.IndexDirectory
Add-LormeVexXmlBlock -TargetFilePath $webConfig -ElementXPath "/configuration" -XmlBlock "<appSettings><add __keyAttributes=""key"" key=""searchIndexDirectory"" value=""$($wizard.IndexDirectory)"" /></appSettings>"
Commit-LormeVexBulkInstall
Write-Host "Search installed on $($app.SiteName) with its index in $($wizard.IndexDirectory)"
