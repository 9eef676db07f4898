# Shows the Community module wizard (the modules of this action, then a Community site of this
# version), then turns on each chosen module in the site's web.config.
param(
    [int]$uiLevel = 5
)

Add-PSSnapin LormeVexServer.Install.SnapIn.6.0.0.0
Add-PSSnapin LormeVexServer.Community.Install.6.0.0.0

$wizard = New-Object LormeVexServer.Community.Install.Wizards.InstallCommunityModuleWizard $MyInvocation.MyCommand.Path
$wizard.CommunityVersions = New-Object LormeVexServer.Install.Common.VersionRange "6.0.0.0", "6.0.65535.65535"
$wizard.Features = @{}
$null = $wizard.Show()

$app = $wizard.SelectedApplication
$webConfig = Join-Path $app.PhysicalPath "web.config"

Set-LormeVexProgressStatus -Status "Turning on the chosen modules of the site $($app.SiteName)"
foreach ($module in $wizard.Features.Keys)
{
    if ($wizard.Features[$module])
    {
        Add-LormeVexXmlBlock -TargetFilePath $webConfig -ElementXPath "/configuration" -XmlBlock "<lormeVexServerCommunity><modules><add __keyAttributes=""type"" type=""LormeVexServer.Community.$module.$($module)Module, LormeVexServer.Community"" /></modules></lormeVexServerCommunity>"
        Write-Host "Module $module turned on"
    }
}
