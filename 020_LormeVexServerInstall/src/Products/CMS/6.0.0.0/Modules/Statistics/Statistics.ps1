# Turns on the statistics module in the web.config of the site picked in Site Actions. The Deployment
# Center passes the picked site and application, and the web application they name.
param(
    [string]$siteName,
    [string]$applicationName,
    $selectedWebApplication,
    [int]$uiLevel = 5
)

Add-PSSnapin LormeVexServer.Install.SnapIn.6.0.0.0

if ($selectedWebApplication -eq $null)
{
    throw "No site was picked: run this module from the quick links of a site in Site Actions."
}

$scriptFolder = Split-Path $MyInvocation.MyCommand.Path
$webConfig = Join-Path $selectedWebApplication.PhysicalPath "web.config"

Set-LormeVexProgressStatus -Status "Turning on the statistics module"
Update-LormeVexXmlFile -TargetFilePath $webConfig -ModificationFilePath (Join-Path $scriptFolder "Statistics.xml") -Replaces "#siteName#=$siteName;#applicationName#=$applicationName"
Write-Host "Statistics module turned on for $siteName$applicationName"
