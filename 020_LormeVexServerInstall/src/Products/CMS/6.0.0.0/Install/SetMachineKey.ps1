# Gives a site a machine key of its own: new random validation and decryption keys in the
# machineKey element of its web.config.
param(
    [Parameter(Mandatory=$true)][string]$siteName,
    [string]$applicationName = "",
    [int]$uiLevel = 5
)

Add-PSSnapin LormeVexServer.Install.SnapIn.6.0.0.0

$scriptFolder = Split-Path $MyInvocation.MyCommand.Path
$app = Get-LormeVexWebApp -SiteName $siteName -ApplicationName $applicationName
if ($app -eq $null)
{
    throw "The site $siteName has no application '$applicationName'"
}
$webConfig = Join-Path $app.PhysicalPath "web.config"

Set-LormeVexProgressStatus -Status "Setting the machine key"
$key = Get-LormeVexUniqueMachineKey -ValidationLength 128 -DecryptionLength 48
Update-LormeVexXmlFile -TargetFilePath $webConfig -ModificationFilePath (Join-Path $scriptFolder "MachineKey.xml") -Replaces "#validationKey#=$($key.ValidationKey);#decryptionKey#=$($key.DecryptionKey)"
Write-Host "New machine key set in $webConfig"
