# Unpacks a zip file made by BackUpSite.ps1 into a site's folder. Files of the same name are
# replaced; other files of the folder are kept.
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

Set-LormeVexProgressStatus -Status "Unpacking into the site's folder"
Unzip-LormeVexFile -ZipFilePath $zipFilePath -OutputPath $app.PhysicalPath
Write-Host "$zipFilePath unpacked into $($app.PhysicalPath)"
