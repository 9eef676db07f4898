/*
 * Adds the -Id parameter for cmdlets that act on a single add-on. The public set name lets derived
 * cmdlets join that set.
 */
using System.Management.Automation;

namespace LormeVexServer.Install.Packaging.Cmdlets
{
    public abstract class PackagingOperationCmdLet : PackagingCmdLet
    {
        #region Constants

        public const string PackageByIdParameterSetName = "PackageId";

        #endregion

        #region Properties

        [Parameter(Mandatory = true, ParameterSetName = PackageByIdParameterSetName, HelpMessage = "Add-On ID.")]
        [ValidateNotNullOrEmpty]
        public string Id { get; set; }

        #endregion
    }
}
