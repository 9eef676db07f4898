# Lists a site's add-on feeds, the add-ons each feed offers that are not installed, and the
# add-ons installed; with -reportPath, also writes the list to that file.
param(
    [Parameter(Mandatory=$true)][string]$applicationPath,
    [string]$reportPath = "",
    [int]$uiLevel = 5
)

Add-PSSnapin LormeVexServer.Install.Packaging.6.0.0.0

$lines = @()
$configuration = Get-LormeVexAddOnConfiguration -ApplicationPath $applicationPath
foreach ($feed in $configuration.feeds.add)
{
    $lines += "Feed $($feed.name) at $($feed.url)"
}

$feedNames = @(Get-LormeVexAddOnFeeds -ApplicationPath $applicationPath)
foreach ($feedName in $feedNames)
{
    $installable = @(Get-LormeVexAddOns -ApplicationPath $applicationPath -FeedName $feedName)
    foreach ($addOn in $installable)
    {
        $lines += "Installable from ${feedName}: $addOn"
    }
}

$installed = @(Get-LormeVexAddOns -ApplicationPath $applicationPath)
foreach ($addOn in $installed)
{
    $lines += "Installed: $addOn"
}

foreach ($line in $lines)
{
    Write-Host $line
}
if ($reportPath -ne "")
{
    [System.IO.File]::WriteAllLines($reportPath, [string[]]$lines)
}
