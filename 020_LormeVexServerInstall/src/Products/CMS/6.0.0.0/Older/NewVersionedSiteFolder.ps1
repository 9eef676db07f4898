# Creates the folder of a new site with its web.config in one bulk install, and records in it the
# installed version and the folder that version is installed in. A step that fails undoes the
# steps before it.
param(
    [Parameter(Mandatory=$true)][string]$sitePath,
    [string]$settingsXPath = "/configuration/appSettings",
    [int]$uiLevel = 5
)

Add-PSSnapin LormeVexServer.Install.SnapIn.6.0.0.0

$scriptFolder = Split-Path $MyInvocation.MyCommand.Path
$webConfig = Join-Path $sitePath "web.config"
$version = Get-LormeVexVersion
$versionPath = Get-LormeVexVersionPath

Set-LormeVexProgressStatus -Status "Creating the site folder"
Begin-LormeVexBulkInstall
New-LormeVexDirectory -DirectoryPath $sitePath
Copy-LormeVexFile -SourceFilePath (Join-Path $scriptFolder "web.config") -DestinationFilePath $webConfig
Add-LormeVexXmlBlock -TargetFilePath $webConfig -ElementXPath $settingsXPath -XmlBlock "<add __keyAttributes=""key"" key=""lormevexVersion"" value=""$version"" />"
Add-LormeVexXmlBlock -TargetFilePath $webConfig -ElementXPath $settingsXPath -XmlBlock "<add __keyAttributes=""key"" key=""lormevexInstallPath"" value=""$versionPath"" />"
Commit-LormeVexBulkInstall
Write-Host "Site folder for version $version created in $sitePath"
