/*
 * Names five progress message kinds with explicit values zero to four.
 */
namespace LormeVexServer.Install.UI
{
    public enum ProgressType
    {
        Information = 0,
        Warning = 1,
        Error = 2,
        Debug = 3,
        Verbose = 4
    }
}
