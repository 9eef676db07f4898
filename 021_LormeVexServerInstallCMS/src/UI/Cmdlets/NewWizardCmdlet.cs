/*
 * Implements the PowerShell cmdlet New-LormeVexCMSWizard, which builds a wizard object from a
 * class name and writes it to the pipeline.
 */
using System;
using System.Management.Automation;
using LormeVexServer.Install.Common.Cmdlets;

namespace LormeVexServer.Install.CMS.UI.Cmdlets
{
	[Cmdlet(VerbsCommon.New, "LormeVexCMSWizard", SupportsShouldProcess = true)]
	public class NewWizardCmdlet : InstallationCmdlet
	{
		private const string Namespace = "LormeVexServer.Install.CMS.UI.Wizards.";

		[ValidateNotNullOrEmpty]
		[Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true, ValueFromPipeline = true, Position = 0)]
		public string WizardName { get; set; }

		[ValidateNotNullOrEmpty]
		[Parameter(Mandatory = false, ValueFromPipelineByPropertyName = true, ValueFromPipeline = true, Position = 1)]
		public object[] Args { get; set; }

		protected override void ProcessRecord()
		{
			// The name is namespace-qualified but not assembly-qualified, so only this assembly
			// and mscorlib are searched. For example, WizardName "Foo" resolves
			// "LormeVexServer.Install.CMS.UI.Wizards.Foo".
			Type wizardType = Type.GetType(Namespace + WizardName);
			if (wizardType == null)
				throw new ApplicationException(string.Format("A class of type {0}{1} could not be found in this assembly", Namespace, WizardName));

			// Args selects the constructor by its argument types.
			object wizardTypeInstance = Activator.CreateInstance(wizardType, Args);
			// The type check runs after construction, so a class that is then rejected still has
			// its constructor run.
			if (!(wizardTypeInstance is LormeVexServer.Install.UI.WizardBase))
				throw new ApplicationException(string.Format("The class of type {0}{1} does not derive from {2}", Namespace, WizardName, typeof(LormeVexServer.Install.UI.WizardBase).FullName));

			WriteObject(wizardTypeInstance);
		}
	}
}
