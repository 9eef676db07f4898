/*
 * Enum of three change kinds: Modify, Delete and Create; Modify is zero.
 */
namespace LormeVexServer.Install.IIS6
{
    public enum BackupOperation
    {
        Modify,
        Delete,
        Create
    }
}
