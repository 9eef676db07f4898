/*
 * Pairs a version's display label with the filesystem path where it is installed.
 */
namespace LormeVexServer.Install.ProductDiscovery
{
    public class InstalledVersion
    {
        public InstalledVersion(string displayName, string path)
        {
            DisplayName = displayName;
            Path = path;
        }

        public string DisplayName { get; set; }
        public string Path { get; set; }
    }
}
