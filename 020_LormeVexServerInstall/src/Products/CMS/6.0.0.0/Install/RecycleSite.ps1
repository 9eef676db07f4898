# Stops and starts the application pools of a site, so that it loads its files and configuration
# again.
param(
    [Parameter(Mandatory=$true)][string]$siteName,
    [string]$applicationName = "",
    [int]$uiLevel = 5
)

Add-PSSnapin LormeVexServer.Install.SnapIn.6.0.0.0

Set-LormeVexProgressStatus -Status "Recycling $siteName"
Unload-LormeVexSite -SiteName $siteName
Write-Host "Site $siteName recycled"
