# Shows the wizard that picks a web application without the indexing service (site, index folder,
# summary), then puts the indexing service in the application's bin folder, creates the index folder
# and records it in the application's web.config.
param(
    [int]$uiLevel = 5
)

Add-PSSnapin LormeVexServer.Install.SnapIn.6.0.0.0

$service = Join-Path ([System.AppDomain]::CurrentDomain.BaseDirectory) "LormeVexServer.Search.IndexingService.dll"

$wizard = New-Object LormeVexServer.Search.Install.Wizards.SelectSiteWizard
$null = $wizard.Show()

$site = $wizard.Site
$webConfig = Join-Path $site.SitePath "web.config"

Set-LormeVexProgressStatus -Status "Installing Search on $($site.SiteName)"
Begin-LormeVexBulkInstall
New-LormeVexDirectory -DirectoryPath (Join-Path $site.SitePath "bin")
Copy-LormeVexFile -SourceFilePath $service -DestinationFilePath (Join-Path $site.SitePath "bin/LormeVexServer.Search.IndexingService.dll")
New-LormeVexDirectory -DirectoryPath $wizard.IndexDirectory
if (Test-Path $webConfig)
{
    Add-LormeVexXmlBlock -TargetFilePath $webConfig -ElementXPath "/configuration" -XmlBlock "<appSettings><add __keyAttributes=""key"" key=""searchIndexDirectory"" value=""$($wizard.IndexDirectory)"" /></appSettings>"
}
Commit-LormeVexBulkInstall
Write-Host "Search installed on $($site.SiteName) (LormeVexServer $($site.LormeVexServerVersion)) with the index folder $($wizard.IndexDirectory)"
