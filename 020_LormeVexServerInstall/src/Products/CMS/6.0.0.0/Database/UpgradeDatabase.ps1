# Upgrades the site's database to this version in one bulk install: reads the database's version,
# runs the scripts of the Upgrade folder whose versions lie between it and this one (each script's
# header decides whether it runs), then records this version. All of it is one transaction on the
# database: a script that fails undoes the upgrade.
param(
    [Parameter(Mandatory=$true)][string]$sqlServer,
    [Parameter(Mandatory=$true)][string]$database,
    [Parameter(Mandatory=$true)][string]$loginName,
    [Parameter(Mandatory=$true)][string]$loginPassword,
    [string]$siteUrl = "",
    [int]$uiLevel = 5
)

Add-PSSnapin LormeVexServer.Install.SnapIn.6.0.0.0

$scriptFolder = Split-Path $MyInvocation.MyCommand.Path
$version = "6.0.0.0"
# The commands share one connection and transaction per server and database when they are given
# the same server name and port, so "server,port" is split once here.
$server = New-Object LormeVexServer.Install.SqlServer.SqlServerConnectionFactory "Data Source=$sqlServer"

Set-LormeVexProgressStatus -Status "Upgrading the database $database to $version"
Begin-LormeVexBulkInstall
$command = Get-LormeVexSqlSvrCommand -SqlServerName $server.ServerName -SqlServerPort $server.ServerPort -DatabaseName $database -LoginName $loginName -LoginPassword $loginPassword
$command.CommandText = "SELECT Version FROM tblVersion"
$fromVersion = [Version]$command.ExecuteScalar()

$scripts = Get-DatabaseUpgradeScripts -Folder (Join-Path $scriptFolder "Upgrade") -GetScriptsFromVersion $fromVersion -GetScriptsToVersion $version
$scripts.Sort()
foreach ($script in $scripts)
{
    Execute-LormeVexSqlSvrScript -SqlServerName $server.ServerName -SqlServerPort $server.ServerPort -DatabaseName $database -LoginName $loginName -LoginPassword $loginPassword -ScriptPath $script -LormeVexServerScript -ScriptParameters @{ SiteUrl = $siteUrl }
}

$command.CommandText = "UPDATE tblVersion SET Version = '$version'"
$null = $command.ExecuteNonQuery()
Commit-LormeVexBulkInstall
Write-Host "Database $database upgraded from $fromVersion to $version"
