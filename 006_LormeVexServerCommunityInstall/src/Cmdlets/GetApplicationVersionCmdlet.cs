/*
 * Base cmdlet that writes the version of one assembly in the site's bin folder; subclasses choose
 * the file by setting AssemblyFileName in their constructors.
 */
using System.Management.Automation;
using System.IO;
using LormeVexServer.Install.Common.Cmdlets;

namespace LormeVexServer.Community.Install.Cmdlets
{
	public class GetApplicationVersionCmdlet : Cmdlet
	{
		#region Cmdlet Parameters      

			[Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true)]
			[ValidateNotNullOrEmpty]
			public string WebRoot { get; set; }

			protected internal string AssemblyFileName { get; set; }

		#endregion
        
		#region Protected/internal properties and fields
		
		protected internal GetApplicationVersionCmdlet()
		{			
		}

		#endregion
    
		#region Cmdlet methods     
		    
			protected override void ProcessRecord()
			{
				string assemblyPath = Path.Combine(WebRoot, @"bin\" + AssemblyFileName);
				
				WriteObject(Utilities.GetAssemblyVersion(assemblyPath));
			}
        
		#endregion
	}    
}
