# Creates a site on the web server: its folder with web.config and the bin assemblies the site tree
# lists a site by, an application pool of the site's name and the web application.
param(
    [Parameter(Mandatory=$true)][string]$siteName,
    [Parameter(Mandatory=$true)][string]$sitePath,
    [int]$port = 17000,
    [int]$uiLevel = 5
)

Add-PSSnapin LormeVexServer.Install.SnapIn.6.0.0.0

$scriptFolder = Split-Path $MyInvocation.MyCommand.Path
$webConfig = Join-Path $sitePath "web.config"
$bin = Join-Path $sitePath "bin"
$siteUrl = "http://localhost:$port/"

Set-LormeVexProgressStatus -Status "Creating the site folder"
New-LormeVexDirectory -DirectoryPath $bin
Copy-LormeVexFile -SourceFilePath (Join-Path $scriptFolder "web.config") -DestinationFilePath $webConfig
Update-LormeVexXmlFile -TargetFilePath $webConfig -ModificationFilePath (Join-Path $scriptFolder "SiteSettings.xml") -Namespaces "lv=http://LormeVexServer.Configuration.LormeVexServerSection" -Replaces "#siteName#=$siteName;#siteUrl#=$siteUrl"
# The CMS engine of this version is the one beside the program.
Copy-LormeVexFile -SourceFilePath (Join-Path ([System.AppDomain]::CurrentDomain.BaseDirectory) "LormeVexServer.dll") -DestinationFilePath (Join-Path $bin "LormeVexServer.dll")
Copy-LormeVexFile -SourceFilePath (Join-Path $scriptFolder "AssemblyMarker.txt") -DestinationFilePath (Join-Path $bin "LormeVexServer.Framework.dll")

Set-LormeVexProgressStatus -Status "Creating the application pool and the web application"
New-LormeVexAppPool -AppPoolName $siteName -PipelineMode "Integrated" -RuntimeVersion "v2.0"
New-LormeVexWebApp -SiteName $siteName -SitePath $sitePath -AppPoolName $siteName -Bindings "http:*:$port"
Write-Host "Site $siteName created in $sitePath on $siteUrl"
