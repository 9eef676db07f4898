# Creates the folder of a new site with its web.config, and sets the site's address in it.
param(
    [Parameter(Mandatory=$true)][string]$sitePath,
    [string]$siteUrl = "http://localhost/",
    [int]$uiLevel = 5
)

Add-PSSnapin LormeVexServer.Install.SnapIn.6.0.0.0

$scriptFolder = Split-Path $MyInvocation.MyCommand.Path
$webConfig = Join-Path $sitePath "web.config"

Set-LormeVexProgressStatus -Status "Creating the site folder"
New-LormeVexDirectory -DirectoryPath $sitePath
Copy-LormeVexFile -SourceFilePath (Join-Path $scriptFolder "web.config") -DestinationFilePath $webConfig
Update-LormeVexXmlFile -TargetFilePath $webConfig -ModificationFilePath (Join-Path $scriptFolder "SiteSettings.xml") -Replaces "#siteUrl#=$siteUrl"
Write-Host "Site folder created in $sitePath"
