# Shows the versions of a Community site: of the Common framework and of Community, both as the
# assemblies in the site's bin folder and as recorded in the site's database (read through the
# site's LormeVexServerCommon connection string).
param(
    [string]$siteName,
    [string]$applicationName,
    $selectedWebApplication,
    [int]$uiLevel = 5
)

Add-PSSnapin LormeVexServer.Install.SnapIn.6.0.0.0
Add-PSSnapin LormeVexServer.Community.Install.6.0.0.0

$app = $selectedWebApplication
if ($app -eq $null)
{
    $app = Get-LormeVexWebApp -SiteName $siteName -ApplicationName $applicationName
}

$webRoot = $app.PhysicalPath
$commonApplicationVersion = Get-LormeVexCommonApplicationVersion -WebRoot $webRoot
$communityApplicationVersion = Get-LormeVexCommunityApplicationVersion -WebRoot $webRoot

$database = New-Object LormeVexServer.Install.SqlServer.SqlServerConnectionFactory $app.GetConnectionString("LormeVexServerCommon")
$commonDbVersion = Get-LormeVexCommonDbVersion -SqlServerName $database.ServerName -SqlServerPort $database.ServerPort -DatabaseName $database.DatabaseName -LoginName $database.SQLServerLoginName -LoginPassword $database.SQLServerLoginPassword
$communityDbVersion = Get-LormeVexCommunityDbVersion -SqlServerName $database.ServerName -SqlServerPort $database.ServerPort -DatabaseName $database.DatabaseName -LoginName $database.SQLServerLoginName -LoginPassword $database.SQLServerLoginPassword

Write-Host "Common framework: application $commonApplicationVersion, database $commonDbVersion"
Write-Host "Community: application $communityApplicationVersion, database $communityDbVersion"
