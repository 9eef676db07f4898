# Shows the wizard that picks a CMS 7.5 site without Mail (site, mail editor and SMTP settings,
# modules, summary), then installs Mail on it in one bulk install: the Mail core assembly and the
# mail settings of its web.config.
param(
    [int]$uiLevel = 5
)

Add-PSSnapin LormeVexServer.Install.SnapIn.6.0.0.0

$scriptFolder = Split-Path $MyInvocation.MyCommand.Path
$productFolder = Split-Path $scriptFolder

$wizard = New-Object LormeVexServer.Mail.Install.Wizards.SelectSiteWizard
$null = $wizard.Show()

$site = $wizard.Site
$mail = $wizard.Mail
$webConfig = Join-Path $site.SitePath "web.config"

Set-LormeVexProgressStatus -Status "Installing Mail on the site $($site.SiteName)"
Begin-LormeVexBulkInstall
Copy-LormeVexFiles -SourceDirectoryPath (Join-Path $productFolder "Application") -DestinationDirectoryPath $site.SitePath -Recursive
. (Join-Path $scriptFolder "MailSettings.ps1")
Commit-LormeVexBulkInstall
Write-Host "Mail installed on the site $($site.SiteName), sending through $($mail.SmtpServerAddress)"
