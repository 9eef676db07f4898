# Installs an add-on on a site with the site's own add-on engine: a package file, or the add-on of
# the given id and version from the site's feeds. Then lists the add-ons installed on the site.
param(
    [Parameter(Mandatory=$true)][string]$applicationPath,
    [string]$packagePath = "",
    [string]$id = "",
    [string]$version = "",
    [int]$uiLevel = 5
)

Add-PSSnapin LormeVexServer.Install.Packaging.6.0.0.0

if ($packagePath -ne "")
{
    Add-LormeVexAddOn -ApplicationPath $applicationPath -Files $packagePath
}
else
{
    Add-LormeVexAddOn -ApplicationPath $applicationPath -Id $id -Version $version
}

$installed = @(Get-LormeVexAddOns -ApplicationPath $applicationPath)
foreach ($addOn in $installed)
{
    Write-Host "Installed: $addOn"
}
