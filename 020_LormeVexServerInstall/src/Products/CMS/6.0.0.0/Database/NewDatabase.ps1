# Creates the site's database on a SQL Server ("server" or "server,port"), runs the product script
# LormeVexServer.sql in it (its header keeps it from running twice), adds the ASP.NET and workflow
# schemas when asked, and adds the site's login as the database's owner. Given a site folder, it
# writes the connection string of that login into the site's web.config.
param(
    [Parameter(Mandatory=$true)][string]$sqlServer,
    [Parameter(Mandatory=$true)][string]$database,
    [Parameter(Mandatory=$true)][string]$loginName,
    [Parameter(Mandatory=$true)][string]$loginPassword,
    [Parameter(Mandatory=$true)][string]$userName,
    [Parameter(Mandatory=$true)][string]$userPassword,
    [string]$sitePath = "",
    [switch]$aspNetSchema,
    [switch]$wfSchema,
    [int]$uiLevel = 5
)

Add-PSSnapin LormeVexServer.Install.SnapIn.6.0.0.0

$scriptFolder = Split-Path $MyInvocation.MyCommand.Path

Set-LormeVexProgressStatus -Status "Creating the database $database"
New-LormeVexSqlSvrDB -SqlServerName $sqlServer -DatabaseName $database -LoginName $loginName -LoginPassword $loginPassword -LormeVexScriptPath (Join-Path $scriptFolder "LormeVexServer.sql") -LormeVexServerScript -InstallAspNetSchema:$aspNetSchema -InstallWFSchema:$wfSchema

Set-LormeVexProgressStatus -Status "Adding the login $userName"
Add-LormeVexSqlSvrUser -SqlServerName $sqlServer -DatabaseName $database -LoginName $loginName -LoginPassword $loginPassword -UserName $userName -UserPassword $userPassword

if ($sitePath)
{
    Set-LormeVexProgressStatus -Status "Writing the connection string into the site's web.config"
    Set-LormeVexXmlAttribute -TargetFilePath (Join-Path $sitePath "web.config") -ElementXPath "/configuration/connectionStrings/add[@name='LormeVexServerDB']" -AttributeName "connectionString" -AttributeValue "Data Source=$sqlServer;Initial Catalog=$database;User ID=$userName;Password=$userPassword"
}
Write-Host "Database $database created on $sqlServer with the login $userName"
