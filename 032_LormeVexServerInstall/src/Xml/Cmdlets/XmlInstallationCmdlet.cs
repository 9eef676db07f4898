/*
 * Base for XML-editing cmdlets. It holds the target file, optional condition and namespace
 * parameters they share, and its ProcessRecord builds one XmlInstallationManager per record before
 * handing it to the subclass's abstract overload.
 */
using System.Management.Automation;
using LormeVexServer.Install.Common.Cmdlets;

namespace LormeVexServer.Install.Xml.Cmdlets
{
    public abstract class XmlInstallationCmdlet : InstallationCmdlet
    {
        #region Parameters

        [Parameter(Mandatory=true, ValueFromPipelineByPropertyName = true, HelpMessage = "The path to the file that should be modified.")]
        [ValidateNotNullOrEmpty()]
        public string TargetFilePath{ get; set;}

        [Parameter(Mandatory = false, ValueFromPipelineByPropertyName = true, HelpMessage = "Condition in XML that will be validated. Parts that do not validate will not be installed.")]
        public string Condition { get; set; }

        [Parameter(Mandatory = false, ValueFromPipelineByPropertyName = true, HelpMessage = "A semicolon separated  string of [prefix]=[url] pairs that will be used to define a namespace table for the document.")]
        [ValidateNotNullOrEmpty()]
        public string Namespaces{ get; set; }

        #endregion
    
        protected override void ProcessRecord()
        {
            // Condition may be null when omitted and goes to the manager as is, so subclasses
            // receive a ready manager and do not build their own.
            var xmlInstallationManager = new XmlInstallationManager(InstallationManager, Condition);
            ProcessRecord(xmlInstallationManager);
        }

        protected abstract void ProcessRecord(XmlInstallationManager xmlInstallationManager);
    }
}
