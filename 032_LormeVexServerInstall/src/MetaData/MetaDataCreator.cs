using System.IO;

namespace LormeVexServer.Install.MetaData
{
    /// <summary>
    /// Builds a package for a script that has no metadata file, so that every script can be offered
    /// as a package.
    /// </summary>
    public class MetaDataCreator
    {
        /// <summary>
        /// Constructs an instance of an IntallationPackage from a powershell script file on disk.
        /// </summary>
        /// <remarks>Used by the MetaDataFinder when it cannot find any .metadata file along side 
        /// the .ps1 file.</remarks>
        /// <param name="scriptPath"></param>
        /// <returns></returns>
        public static InstallationPackage GenerateFromScript(string scriptPath)
        {
            // The script path doubles as the package ID, which keeps generated packages unique per
            // script.
            var package = new InstallationPackage();
            package.ID = scriptPath;
            package.Actions.Add(CreateAction(package, scriptPath));
            return package;
        }

        private static InstallationAction CreateAction(InstallationPackage package, string scriptPath)
        {
            // Empty Type, no features and no description; the display name is the file name
            // without extension, so "C:\x\Setup.ps1" becomes "Setup".
            return new InstallationAction(package){DisplayName = Path.GetFileNameWithoutExtension(scriptPath), Type = "", ScriptPath = scriptPath};
        }
    }
}
