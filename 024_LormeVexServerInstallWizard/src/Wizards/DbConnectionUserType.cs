/*
 * Chooses whether GetSqlDiscovery connects with installer credentials or the server's SQL login.
 */
namespace LormeVexServer.Install.Wizard.Wizards
{
    public enum DbConnectionUserType
    {
        Installer,
        LormeVexServer
    }
}
