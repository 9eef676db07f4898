# Packs the files of a site's folder into a zip file, the folder's contents at the root of the
# archive.
param(
    [Parameter(Mandatory=$true)][string]$siteName,
    [string]$applicationName = "",
    [Parameter(Mandatory=$true)][string]$zipFilePath,
    [int]$uiLevel = 5
)

Add-PSSnapin LormeVexServer.Install.SnapIn.6.0.0.0

$app = Get-LormeVexWebApp -SiteName $siteName -ApplicationName $applicationName
if ($app -eq $null)
{
    throw "The site $siteName has no application '$applicationName'"
}

Set-LormeVexProgressStatus -Status "Packing the site's folder"
Zip-LormeVexDirectory -InputPath $app.PhysicalPath -ZipFilepath $zipFilePath -CreateEmptyZip
Write-Host "$($app.PhysicalPath) packed into $zipFilePath"
