# Moves a site's application to another application pool, and creates that pool first if there
# is none of that name.
param(
    [Parameter(Mandatory=$true)][string]$siteName,
    [string]$applicationName = "",
    [Parameter(Mandatory=$true)][string]$appPoolName,
    [string]$runtimeVersion = "v2.0",
    [string]$pipelineMode = "Integrated",
    [int]$uiLevel = 5
)

Add-PSSnapin LormeVexServer.Install.SnapIn.6.0.0.0

$pool = Get-LormeVexAppPool -AppPoolName $appPoolName
if ($pool -eq $null)
{
    Set-LormeVexProgressStatus -Status "Creating the application pool $appPoolName"
    New-LormeVexAppPool -AppPoolName $appPoolName -RuntimeVersion $runtimeVersion -PipelineMode $pipelineMode
}

Set-LormeVexProgressStatus -Status "Moving the application to $appPoolName"
Set-LormeVexWebApp -SiteName $siteName -ApplicationName $applicationName -AppPoolName $appPoolName
Write-Host "The application '$applicationName' of $siteName runs in $appPoolName"
