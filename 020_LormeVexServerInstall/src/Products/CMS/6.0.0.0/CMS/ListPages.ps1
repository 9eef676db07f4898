# Lists the pages of the CMS site picked in Site Actions (or named by -siteName) that have the page
# name and the page type given (each only when given), in the language given or else in their
# master language; with -reportPath, also writes the list to that file.
param(
    [string]$siteName,
    [string]$applicationName,
    $selectedWebApplication,
    [string]$pageName = "",
    [string]$pageTypeName = "",
    [string]$language = "",
    [string]$reportPath = "",
    [int]$uiLevel = 5
)

Add-PSSnapin LormeVexServer.Install.SnapIn.6.0.0.0
Add-PSSnapin LormeVexServer.Install.CMS.6.0.0.0

if ($selectedWebApplication -eq $null)
{
    $selectedWebApplication = Get-LormeVexWebApp -SiteName $siteName -ApplicationName $applicationName
}

$lines = @()
$pages = Get-LormeVexCMSPages -SelectedSite $selectedWebApplication -PageName $pageName -PageTypeName $pageTypeName -Language $language
foreach ($page in $pages)
{
    $lines += "$($page.ID) $($page.PageName) ($($page.PageTypeName), $($page.LanguageBranch)) under $($page.ParentID)"
}

foreach ($line in $lines)
{
    Write-Host $line
}
if ($reportPath -ne "")
{
    [System.IO.File]::WriteAllLines($reportPath, [string[]]$lines)
}
