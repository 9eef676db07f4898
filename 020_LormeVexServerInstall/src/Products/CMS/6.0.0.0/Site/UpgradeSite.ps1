# Shows the upgrade site wizard, which asks for the site and the installer's database login, then
# unloads the site and puts this version's assemblies into its bin folder.
param(
    [int]$uiLevel = 5
)

Add-PSSnapin LormeVexServer.Install.SnapIn.6.0.0.0

$wizard = New-Object LormeVexServer.Install.UI.Wizards.UpgradeSiteWizard
$null = $wizard.Show()

$scriptFolder = Split-Path $MyInvocation.MyCommand.Path
$app = $wizard.SelectedApplication
$bin = Join-Path $app.PhysicalPath "bin"

Set-LormeVexProgressStatus -Status "Upgrading the site's assemblies"
Unload-LormeVexSite -SiteName $app.SiteName
# The CMS engine of this version is the one beside the program.
Copy-LormeVexFile -SourceFilePath (Join-Path ([System.AppDomain]::CurrentDomain.BaseDirectory) "LormeVexServer.dll") -DestinationFilePath (Join-Path $bin "LormeVexServer.dll") -OverwriteExistingFile
Copy-LormeVexFile -SourceFilePath (Join-Path $scriptFolder "AssemblyMarker.txt") -DestinationFilePath (Join-Path $bin "LormeVexServer.Framework.dll") -OverwriteExistingFile
Write-Host "Site $($app.SiteName) upgraded on database $($wizard.DatabaseName) at $($wizard.DatabaseServerName)"
