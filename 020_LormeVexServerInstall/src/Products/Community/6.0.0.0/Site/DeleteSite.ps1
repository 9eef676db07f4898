# Shows the delete wizard of Community sites (sites with this version's Community assembly), then
# removes what the user chose there: the web application, its application pool when no other
# application uses it, the site's folder, its file store, the login of its Community database and
# the database.
param(
    [int]$uiLevel = 5
)

Add-PSSnapin LormeVexServer.Install.SnapIn.6.0.0.0
Add-PSSnapin LormeVexServer.Community.Install.6.0.0.0

$wizard = New-Object LormeVexServer.Community.Install.Wizards.DeleteCommunitySiteWizard
$wizard.CommunityVersions = New-Object LormeVexServer.Install.Common.VersionRange "6.0.0.0", "6.0.65535.65535"
$null = $wizard.Show()

$app = $wizard.SelectedWebApplication
$tryRemoveAppPool = $wizard.DeleteApplicationPoolIfEmpty
# Read from the site's web.config before its folder goes.
$database = New-Object LormeVexServer.Install.SqlServer.SqlServerConnectionFactory $app.GetConnectionString("LormeVexServerCommon")
$fileStorePath = $null
$documentArchive = $app.Configuration.SelectSingleNode("//documentArchive")
if ($documentArchive -ne $null)
{
    $fileStorePath = $documentArchive.GetAttribute("physicalPath")
}

Set-LormeVexProgressStatus -Status "Removing the web application"
Remove-LormeVexWebApp -SiteName $app.SiteName -ApplicationName $app.ApplicationName -TryRemoveAppPool:$tryRemoveAppPool
if ($wizard.DeleteApplicationFilesFolder)
{
    $force = $wizard.ForceDeleteReadOnlyApplicationFiles
    Set-LormeVexProgressStatus -Status "Removing the site's folder"
    Remove-LormeVexDirectory -DirectoryPath $app.PhysicalPath -ForceDelete:$force
}
if ($wizard.DeleteExternalFiles -and $fileStorePath)
{
    $force = $wizard.ForceDeleteReadOnlyExternalFiles
    Set-LormeVexProgressStatus -Status "Removing the file store"
    Remove-LormeVexDirectory -DirectoryPath $fileStorePath -ForceDelete:$force
}
if ($wizard.DeleteDatabaseLogin -and $database.SQLServerLoginName)
{
    Set-LormeVexProgressStatus -Status "Removing the login $($database.SQLServerLoginName)"
    Remove-LormeVexSqlSvrUser -SqlServerName $database.ServerName -SqlServerPort $database.ServerPort -DatabaseName $database.DatabaseName -LoginName $wizard.DatabaseLoginName -LoginPassword $wizard.DatabasePassword -UserName $database.SQLServerLoginName -RemoveLogin -IgnoreMissingDatabaseUser
}
if ($wizard.DeleteDatabase)
{
    Set-LormeVexProgressStatus -Status "Removing the database $($database.DatabaseName)"
    Remove-LormeVexSqlSvrDB -SqlServerName $database.ServerName -SqlServerPort $database.ServerPort -DatabaseName $database.DatabaseName -LoginName $wizard.DatabaseLoginName -LoginPassword $wizard.DatabasePassword
}
Write-Host "Community site $($app.SiteName) deleted"
