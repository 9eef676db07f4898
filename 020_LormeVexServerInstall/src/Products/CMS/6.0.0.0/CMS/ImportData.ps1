# Imports a data package into the CMS site picked in Site Actions (or named by -siteName): under
# its root page, its start page, or the page given by -destinationPage (-destinationType
# ExplicitPage).
param(
    [string]$siteName,
    [string]$applicationName,
    $selectedWebApplication,
    [Parameter(Mandatory=$true)][string]$importSource,
    [string]$destinationType = "StartPage",
    [int]$destinationPage = 0,
    [int]$uiLevel = 5
)

Add-PSSnapin LormeVexServer.Install.SnapIn.6.0.0.0
Add-PSSnapin LormeVexServer.Install.CMS.6.0.0.0

if ($selectedWebApplication -eq $null)
{
    $selectedWebApplication = Get-LormeVexWebApp -SiteName $siteName -ApplicationName $applicationName
}

Set-LormeVexProgressStatus -Status "Importing $importSource"
$root = Add-LormeVexServerData -ImportSource $importSource -DestinationDirectory $selectedWebApplication.PhysicalPath -DestinationType $destinationType -DestinationPage $destinationPage
Write-Host "$importSource imported into $($selectedWebApplication.SiteName) as page $root"
