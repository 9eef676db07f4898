/*
 * Provides the Add-LormeVexAddOn cmdlet, which installs add-ons either from local package files or
 * by ID and version. The bound parameter set decides which packaging command runs.
 */
using System.Management.Automation;

namespace LormeVexServer.Install.Packaging.Cmdlets
{
    [Cmdlet("Add", "LormeVexAddOn")]
    public class AddAddOnCmdLet : PackagingOperationCmdLet
    {
        #region Constants

        private const string FilesParameterSetName = "Files";

        #endregion Constants

        #region Properties

        [Parameter(Mandatory = true, ParameterSetName = FilesParameterSetName, HelpMessage = "A list of Add-On package files to install")]
        public string[] Files { get; set; }

        /// <summary>
        /// Version shares the inherited PackageId set with Id, so -Id and -Version must come
        /// together and cannot be mixed with -Files.
        /// </summary>
        [Parameter(Mandatory = true, ParameterSetName = PackageByIdParameterSetName, HelpMessage = "Add-On Version.")]
        public string Version { get; set; }

        #endregion

        #region Methods

        protected override void BeginProcessing()
        {
            base.BeginProcessing();
		}

        protected override void ProcessRecord()
        {
            base.ProcessRecord();

			// Any set other than Files is the PackageId set, so the else branch calls Install.
			if (ParameterSetName == FilesParameterSetName)
			{
				Commands.InstallFiles(this);
			}
			else
			{
				Commands.Install(this);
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
