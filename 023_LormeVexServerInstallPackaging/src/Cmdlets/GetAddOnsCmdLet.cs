/*
 * Provides Get-LormeVexAddOns, which lists the add-ons installed in the application or, when
 * -FeedName is given, those that can be installed from that feed. The bound parameter set picks
 * the packaging command.
 */
using System.Management.Automation;

namespace LormeVexServer.Install.Packaging.Cmdlets
{
    [Cmdlet("Get", "LormeVexAddOns", DefaultParameterSetName = "Installed")]
    public class GetAddOnsCmdLet : PackagingCmdLet
    {
        #region Constants

        private const string InstallableParameterSetName = "Installable";

        #endregion

        #region Properties

        /// <summary>
        /// FeedName is optional yet the only member of its set, so supplying it is what selects
        /// Installable; an empty value is rejected at binding.
        /// </summary>
        [Parameter(ParameterSetName = InstallableParameterSetName, Mandatory = false, HelpMessage = "The name of the feed, configured on the site. " +
            "If this parameter is specified the CmdLet returns a list of Add-Ons from the feed that can be installed on the site.")]
        [ValidateNotNullOrEmpty]
        public string FeedName { get; set; }

        #endregion

        #region Methods

        protected override void BeginProcessing()
        {
            base.BeginProcessing();
		}

        protected override void ProcessRecord()
        {
            base.ProcessRecord();

			// Without -FeedName the default Installed set binds, so a plain call lists installed
			// add-ons.
			if(ParameterSetName == InstallableParameterSetName)
			{
				Commands.GetInstallable(this);
			}
			else
			{
				Commands.GetInstalled(this);
			}
        }

        protected override void EndProcessing()
        {
            base.EndProcessing();
        }

        protected override void StopProcessing()
        {
            base.StopProcessing();
        }

        #endregion
    }
}
