# Upgrades the store of a type in the data store of the CMS site picked in Site Actions (or named by
# -siteName): renames its stored properties ("old1=new1&old2=new2") and maps the store to the type
# as it is now. The step runs inside the site's application domain.
param(
    [string]$siteName,
    [string]$applicationName,
    $selectedWebApplication,
    [Parameter(Mandatory=$true)][string]$type,
    [string]$properties = "",
    [int]$uiLevel = 5
)

Add-PSSnapin LormeVexServer.Install.SnapIn.6.0.0.0

if ($selectedWebApplication -eq $null)
{
    $selectedWebApplication = Get-LormeVexWebApp -SiteName $siteName -ApplicationName $applicationName
}

Set-LormeVexProgressStatus -Status "Upgrading the store of $type"
$manager = [LormeVexServer.Install.InstallationManager]::Create()
$runner = New-Object LormeVexServer.Install.Common.AppDomains.RunInAppDomainInstaller($true, $manager, $selectedWebApplication)
$create = [LormeVexServer.Install.Common.AppDomains.RunInAppDomainInstaller].GetMethod("CreateAndAddInstaller").MakeGenericMethod([LormeVexServer.Framework.Install.Upgrade.RemapDDSType])
$arguments = [System.Array]::CreateInstance([object], 1)
$arguments.SetValue([object[]]@($type, $properties), 0)
$remap = $create.Invoke($runner, $arguments)
$remap.ProgressWrapper = New-Object LormeVexServer.Install.Common.AppDomains.CrossDomainProgressWrapper($manager)
$manager.Install($runner)
$runner.Dispose()
Write-Host "Store of $type upgraded in $($selectedWebApplication.SiteName)"
