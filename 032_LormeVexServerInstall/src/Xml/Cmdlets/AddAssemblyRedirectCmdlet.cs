/*
 * Defines an Add-LormeVexAssemblyRedirect cmdlet that adds an assembly redirect to the target file
 * through XmlInstallationManager.AddAssemblyRedirect. The source assembly is given either as a
 * file path or as an assembly name, each in its own parameter set, and ProcessRecord branches on
 * the set PowerShell bound.
 */
using System;
using System.Management.Automation;
using LormeVexServer.Install.Common;
using LormeVexServer.Install.Common.Cmdlets;

namespace LormeVexServer.Install.Xml.Cmdlets
{
    [Cmdlet(VerbsCommon.Add, "LormeVexAssemblyRedirect", SupportsShouldProcess = true)]
    public class AddAssemblyRedirectCmdlet : InstallationPSCmdlet
    {
        /// <summary>
        /// Belongs to no named set, so it is accepted in both.
        /// </summary>
        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true, HelpMessage="The path to the file that should be modified.")]
        [ValidateNotNullOrEmpty]
        public string TargetFilePath { get; set; }

        [ValidateNotNullOrEmpty]
        [Parameter(ParameterSetName="SourceAssemblyPath", ValueFromPipelineByPropertyName = true, HelpMessage = "The path to the assembly that will be the target of the redirect.")]
        public string SourceAssemblyPath { get; set; }


        [ValidateNotNullOrEmpty]
        [Parameter(ParameterSetName = "SourceAssemblyName", ValueFromPipelineByPropertyName = true, HelpMessage = "The assembly name of the assembly that will be the target of the redirect.")]
        public string SourceAssemblyName { get; set; }

        /// <summary>
        /// Optional in both sets; may reach AddAssemblyRedirect as null.
        /// </summary>
        [Parameter(ValueFromPipelineByPropertyName = true, HelpMessage = "The version or version span of the old assembly that will redirected.")]
        public string OldVersion { get; set; }

        protected override void ProcessRecord()
        {
            // ParameterSetName holds the name of the bound set, which matches the ParameterSetName
            // values on the two source parameters.
            switch(ParameterSetName)
            {
                case "SourceAssemblyPath":
                    new XmlInstallationManager(InstallationManager).AddAssemblyRedirect(
                        TargetFilePath,
                        SourceAssemblyPath,
                        OldVersion);
                    break;

                case "SourceAssemblyName":
                    new XmlInstallationManager(InstallationManager).AddAssemblyRedirect(
                        TargetFilePath,
                        new System.Reflection.AssemblyName(SourceAssemblyName),
                        OldVersion);
                    break;
                // Reached only when the bound set is neither of the two named sets.
                default:
                    throw new ArgumentException("Either SourceAssemblyPath or SourceAssemblyName must be provided.");
            }

        }
        
    }
}
