# Shows the delete site wizard, then removes what the user chose there: the web application, its
# application pool when no other application uses it, the site's folder and its page files folder,
# and the related sites.
Add-PSSnapin LormeVexServer.Install.SnapIn.6.0.0.0

$wizard = New-Object LormeVexServer.Install.UI.Wizards.DeleteSiteWizard
$null = $wizard.Show()

$app = $wizard.SelectedWebApplication
$tryRemoveAppPool = $wizard.DeleteApplicationPoolIfEmpty
# Read from the site's web.config before its folder goes.
$pageFilesPath = $app.GetVppPhysicalPath("Page Files")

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
Write-Host "Site $($app.SiteName) deleted"
