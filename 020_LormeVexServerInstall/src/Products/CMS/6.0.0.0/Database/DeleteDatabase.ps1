# Removes the site's login (its user in the database and the login on the server) when one is
# named, then the database, from a SQL Server ("server" or "server,port").
param(
    [Parameter(Mandatory=$true)][string]$sqlServer,
    [Parameter(Mandatory=$true)][string]$database,
    [Parameter(Mandatory=$true)][string]$loginName,
    [Parameter(Mandatory=$true)][string]$loginPassword,
    [string]$userName = "",
    [int]$uiLevel = 5
)

Add-PSSnapin LormeVexServer.Install.SnapIn.6.0.0.0

if ($userName)
{
    Set-LormeVexProgressStatus -Status "Removing the login $userName"
    Remove-LormeVexSqlSvrUser -SqlServerName $sqlServer -DatabaseName $database -LoginName $loginName -LoginPassword $loginPassword -UserName $userName -RemoveLogin -IgnoreMissingDatabaseUser
}
Set-LormeVexProgressStatus -Status "Removing the database $database"
Remove-LormeVexSqlSvrDB -SqlServerName $sqlServer -DatabaseName $database -LoginName $loginName -LoginPassword $loginPassword
Write-Host "Database $database removed from $sqlServer"
