# Shows the Search upgrade wizard, which lists the sites running an earlier indexing service, then
# unloads the chosen site and puts this version's indexing service in its bin folder.
param(
    [int]$uiLevel = 5
)

Add-PSSnapin LormeVexServer.Install.SnapIn.6.0.0.0

$service = Join-Path ([System.AppDomain]::CurrentDomain.BaseDirectory) "LormeVexServer.Search.IndexingService.dll"

$wizard = New-Object LormeVexServer.Search.Install.Wizards.UpgradeSiteWizard
$null = $wizard.Show()

$site = $wizard.Site

Set-LormeVexProgressStatus -Status "Upgrading Search on $($site.SiteName)"
Unload-LormeVexSite -SiteName $site.SiteName
Copy-LormeVexFile -SourceFilePath $service -DestinationFilePath (Join-Path $site.SitePath "bin/LormeVexServer.Search.IndexingService.dll") -OverwriteExistingFile
Write-Host "Search on $($site.SiteName) upgraded to $(Get-LormeVexVersion)"
