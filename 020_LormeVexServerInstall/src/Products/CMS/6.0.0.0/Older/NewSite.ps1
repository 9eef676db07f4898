# Shows the new site wizard (site, files folder, licence, summary), then creates what it collected
# in one bulk install: the site folder with its web.config and address, the files folder, and the
# web application with its pool and bindings.
param(
    [string]$siteName = "LormeVexSite",
    [string]$sitesPath = "/srv/LormeVexServer",
    [int]$uiLevel = 5
)

Add-PSSnapin LormeVexServer.Install.SnapIn.6.0.0.0

$scriptFolder = Split-Path $MyInvocation.MyCommand.Path

$wizard = New-Object LormeVexServer.Install.CMS.UI.Wizards.NewSiteWizard
$wizard.SeedName = $siteName
$wizard.SiteName = "#seedname#"
$wizard.SitePath = Join-Path $sitesPath "#seedname#"
$wizard.VppPath = Join-Path (Join-Path $sitesPath "VPP") "#seedname#"
$wizard.AppPoolName = "#seedname#"
$wizard.LormeVexUIPath = "/lvui/"
$wizard.UseSeedNameUpdating = $true
$wizard.GenerateUniqueValues()
$shown = $wizard.Show()

$webConfig = Join-Path $wizard.SitePath "web.config"
Set-LormeVexProgressStatus -Status "Creating the site $($wizard.SiteName)"
Begin-LormeVexBulkInstall
New-LormeVexDirectory -DirectoryPath $wizard.SitePath
Copy-LormeVexFile -SourceFilePath (Join-Path $scriptFolder "web.config") -DestinationFilePath $webConfig
Add-LormeVexXmlBlock -TargetFilePath $webConfig -ElementXPath "/configuration/appSettings" -XmlBlock "<add __keyAttributes=""key"" key=""siteUrl"" value=""$($wizard.LormeVexSiteUrl)"" />"
New-LormeVexDirectory -DirectoryPath $wizard.VppPath
New-LormeVexWebApp -SiteName $wizard.SiteName -ApplicationName $wizard.ApplicationName -SitePath $wizard.SitePath -AppPoolName $wizard.AppPoolName -Bindings $wizard.SiteBindings
Commit-LormeVexBulkInstall
Write-Host "Site $($wizard.SiteName) created at $($wizard.LormeVexSiteUrl)"
