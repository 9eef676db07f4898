using System;
using System.Linq;
using System.Management.Automation;
using LormeVexServer.Install.Common.Cmdlets;
using LormeVexServer.Install.MetaData;
using LormeVexServer.Install.Properties;

namespace LormeVexServer.Install.MetaData.Cmdlets
{
	/// <summary>Gets the compatible product versions for a module. 
	/// </summary>
	[Cmdlet(VerbsCommon.Get, "CompatibleProductVersions", SupportsShouldProcess = true)]
	public class CompatibleProductVersionsCmdlet : InstallationCmdlet
	{
		/// <summary>Gets or sets the path to the script.ps1 file of the module/framework. </summary>
		/// <value>The path to the script.ps1 file.</value>
		[Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true), ValidateNotNullOrEmpty]
		public string ModuleScriptPath { get; set; }

		/// <summary>Gets or sets the path to the directory with compatibility matrix xml files.</summary>
		/// <value>The path to compatibiliy directory.</value>
		[Parameter(Mandatory = false, ValueFromPipelineByPropertyName = true), ValidateNotNullOrEmpty]
		public string CompatibilityMatrixDirectoryPath { get; set; }

		/// <summary>Override of the Cmdlet.ProcessRecord implementation.</summary>
		protected override void ProcessRecord()
		{
			// Falls back to the default matrix directory when the parameter is omitted.
			// ValidateNotNullOrEmpty only checks values that are actually passed.
			if (CompatibilityMatrixDirectoryPath == null)
			{
				CompatibilityMatrixDirectoryPath = MetaDataUtility.CompatibilityMatrixDirectoryPath;
			}

			var matrixPath = System.IO.Path.Combine(CompatibilityMatrixDirectoryPath,
			                                        MetaDataUtility.CompatibilityMatrixFileName);

			// Only the first action of the generated metadata is used. A script that yields no
			// actions is rejected below.
			InstallationAction action =
				MetaDataCreator.GenerateFromScript(ModuleScriptPath).Actions.FirstOrDefault();

			if (action == null)
			{
				throw new ArgumentException(
					string.Format("The script path '{0}' can not be used as a module", ModuleScriptPath),
					"ModuleScriptPath");
			}

			// The registry key is disposed when this block ends, and the product finder reads from
			// it, so the result has to be written inside the block.
			using (var productKey = MetaDataUtility.RegistryProductRootKey)
			{
				var matrix = new CompatibilityMatrix(new RegistryProductFinder(productKey),
				                                     new XmlCompatibilityMatrixData(matrixPath));

				WriteObject(matrix.GetCompatibleProductVersions(action));
			}
		}
	}
}
