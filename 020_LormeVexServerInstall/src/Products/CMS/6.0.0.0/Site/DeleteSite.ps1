# Shows the delete site wizard, then removes what the user chose there: the web application, its
# application pool when no other application uses it, the site's folder and its page files folder,
# the related sites, and the site's database and its login.
param(
    [int]$uiLevel = 5
)

Add-PSSnapin LormeVexServer.Install.SnapIn.6.0.0.0

$wizard = New-Object LormeVexServer.Install.UI.Wizards.DeleteSiteWizard
$null = $wizard.Show()

$app = $wizard.SelectedWebApplication
$tryRemoveAppPool = $wizard.DeleteApplicationPoolIfEmpty
# Read from the site's web.config before its folder goes.
$pageFilesPath = $app.GetVppPhysicalPath("Page Files")
$database = New-Object LormeVexServer.Install.SqlServer.SqlServerConnectionFactory $app.SiteDbConnectionString

Set-LormeVexProgressStatus -Status "Removing the web application"
Remove-LormeVexWebApp -SiteName $app.SiteName -ApplicationName $app.ApplicationName -TryRemoveAppPool:$tryRemoveAppPool
foreach ($related in $wizard.RelatedWebSitesToDelete)
{
    Remove-LormeVexWebApp -SiteName $related.SiteName -ApplicationName $related.ApplicationName -TryRemoveAppPool:$tryRemoveAppPool
}

if ($wizard.DeleteApplicationFilesFolder)
{
    $force = $wizard.ForceDeleteReadOnlyApplicationFiles
    Set-LormeVexProgressStatus -Status "Removing the site's folder"
    Remove-LormeVexDirectory -DirectoryPath $app.PhysicalPath -ForceDelete:$force
}
if ($wizard.DeleteExternalFiles -and $pageFilesPath)
{
    $force = $wizard.ForceDeleteReadOnlyExternalFiles
    Set-LormeVexProgressStatus -Status "Removing the page files folder"
    Remove-LormeVexDirectory -DirectoryPath $pageFilesPath -ForceDelete:$force
}
# The login and the database are dropped by commands of their own, each committed by itself.
if ($wizard.DeleteDatabase)
{
    $loginName = ""
    if (-not $wizard.UseWindowsAuthentication) { $loginName = $wizard.DatabaseLoginName }
    Set-LormeVexProgressStatus -Status "Removing the database"
    if ($wizard.DeleteDatabaseLogin -and $database.SQLServerLoginName)
    {
        Remove-LormeVexSqlSvrUser -SqlServerName $database.ServerName -SqlServerPort $database.ServerPort -DatabaseName $database.DatabaseName -LoginName $loginName -LoginPassword $wizard.DatabasePassword -UserName $database.SQLServerLoginName -RemoveLogin -IgnoreMissingDatabaseUser
    }
    Remove-LormeVexSqlSvrDB -SqlServerName $database.ServerName -SqlServerPort $database.ServerPort -DatabaseName $database.DatabaseName -LoginName $loginName -LoginPassword $wizard.DatabasePassword
}
Write-Host "Site $($app.SiteName) deleted"
