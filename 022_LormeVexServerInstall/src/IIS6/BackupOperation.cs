/*
 * Declares BackupOperation, an enum with the values Modify, Delete and Create.
 */
using System.DirectoryServices;

namespace LormeVexServer.Install.IIS6
{
    public enum BackupOperation{Modify, Delete, Create}
}
