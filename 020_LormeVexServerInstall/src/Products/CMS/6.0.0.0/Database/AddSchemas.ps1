# Adds the ASP.NET application services schema and the workflow persistence schema to an existing
# database on a SQL Server ("server" or "server,port").
param(
    [Parameter(Mandatory=$true)][string]$sqlServer,
    [Parameter(Mandatory=$true)][string]$database,
    [Parameter(Mandatory=$true)][string]$loginName,
    [Parameter(Mandatory=$true)][string]$loginPassword,
    [int]$uiLevel = 5
)

Add-PSSnapin LormeVexServer.Install.SnapIn.6.0.0.0

Set-LormeVexProgressStatus -Status "Adding the ASP.NET and workflow schemas to $database"
Add-LormeVexSqlSvrKnownSchema -SqlServerName $sqlServer -DatabaseName $database -LoginName $loginName -LoginPassword $loginPassword -InstallAspNetSchema -InstallWFSchema
Write-Host "ASP.NET and workflow schemas added to $database"
