# Shows the wizard that picks an existing LormeVexServer web application, then records in the chosen
# application's web.config the installed version its site now runs with.
param(
    [int]$uiLevel = 5
)

Add-PSSnapin LormeVexServer.Install.SnapIn.6.0.0.0

$wizard = New-Object LormeVexServer.Install.Wizard.Wizards.SelectWebApplicationWizard
$wizard.Title = "Record the Installed Version in a Site"
$wizard.AllApplicationsSelectable = $false
$wizard.UserInstructions = "Select the LormeVexServer web application to record the installed version in."
$shown = $wizard.Show()

$application = $wizard.SelectedApplication
$version = Get-LormeVexVersion
$webConfig = Join-Path $application.PhysicalPath "web.config"
Add-LormeVexXmlBlock -TargetFilePath $webConfig -ElementXPath "/configuration" -XmlBlock "<appSettings><add __keyAttributes=""key"" key=""lormevexVersion"" value=""$version"" /></appSettings>"
Write-Host "Version $version recorded in $webConfig"
