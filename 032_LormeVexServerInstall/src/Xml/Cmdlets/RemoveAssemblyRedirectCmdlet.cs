/*
 * Remove-LormeVexAssemblyRedirect cmdlet. It removes binding redirects for one assembly from a
 * configuration file, identifying the assembly either by the path of its file or by its assembly
 * name. The two ways are separate parameter sets, and ProcessRecord chooses the matching
 * XmlInstallationManager.RemoveAssemblyRedirect overload by the set PowerShell bound.
 */
using System;
using System.Management.Automation;
using System.Reflection;
using LormeVexServer.Install.Common.Cmdlets;

namespace LormeVexServer.Install.Xml.Cmdlets
{
    /// <summary>
    /// Removes an assembly redirect from the targeted configuration files bindingRedirects configuration.
    /// </summary>
    /// <example>
    /// Remove-LormeVexAssemblyRedirect -TargetFilePath web.config -SourceAssemblyPath bin/episerver.pagelanguages.dll
    /// </example>
    [Cmdlet(VerbsCommon.Remove, "LormeVexAssemblyRedirect", SupportsShouldProcess = true)]
    public class RemoveAssemblyRedirectCmdlet : InstallationPSCmdlet
    {
        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true, HelpMessage = "The path to the file that should be modified.")]
        [ValidateNotNullOrEmpty()]
        public string TargetFilePath { get; set; }

        /// <summary>
        /// Belongs only to the SourceAssemblyPath set, so it cannot be combined with
        /// SourceAssemblyName in one call.
        /// </summary>
        [Parameter(ParameterSetName = "SourceAssemblyPath", ValueFromPipelineByPropertyName = true, HelpMessage = "The path to the assembly that is the target of the redirect and should be removed.")]
        [ValidateNotNullOrEmpty()]
        public string SourceAssemblyPath { get; set; }

        [Parameter(ParameterSetName = "SourceAssemblyName", ValueFromPipelineByPropertyName = true, HelpMessage = "The assembly name of the assembly that is the target of the redirect and should be removed.")]
        [ValidateNotNullOrEmpty()]
        public string SourceAssemblyName { get; set; }

        protected override void ProcessRecord()
        {
            switch (ParameterSetName)
            {
                case "SourceAssemblyPath":
                    XmlInstallationManager xmlInstallationManager = new XmlInstallationManager(InstallationManager);
                    xmlInstallationManager.RemoveAssemblyRedirect(TargetFilePath, SourceAssemblyPath);
                    break;
                case "SourceAssemblyName":
                    xmlInstallationManager = new XmlInstallationManager(InstallationManager);
                    // The string is parsed as an assembly display name, such as a bare simple name
                    // or one with Version and PublicKeyToken parts. A malformed name throws here,
                    // before the manager is called.
                    xmlInstallationManager.RemoveAssemblyRedirect(TargetFilePath, new AssemblyName(SourceAssemblyName));
                    break;
                default:
                    // Reached for any other bound set name; the exception stops the record.
                    throw new ArgumentException("Either SourceAssemblyPath or SourceAssemblyName must be provided.");
            }
        }
    }
}
