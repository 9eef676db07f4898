// Stand-in for the add-on engine a managed site ships in its bin folder (LormeVexServer.Packaging):
// the commands the add-on cmdlets hand their work to. Each takes the calling cmdlet, reads its
// bound parameters and writes its results to the cmdlet's pipeline.

using System.Management.Automation;

namespace LormeVexServer.Packaging.CmdAPI
{
    public interface IPackagingCommands
    {
        /// <summary>Installs the package files of the cmdlet's Files parameter.</summary>
        void InstallFiles(PSCmdlet cmdlet);

        /// <summary>Installs the add-on of the cmdlet's Id and Version from the site's feeds.</summary>
        void Install(PSCmdlet cmdlet);

        /// <summary>Writes the site's add-on configuration.</summary>
        void GetConfiguration(PSCmdlet cmdlet);

        /// <summary>Writes the names of the site's feeds.</summary>
        void GetFeedNames(PSCmdlet cmdlet);

        /// <summary>Writes the add-ons of the feed named by FeedName that are not installed.</summary>
        void GetInstallable(PSCmdlet cmdlet);

        /// <summary>Writes the add-ons installed on the site.</summary>
        void GetInstalled(PSCmdlet cmdlet);
    }
}
