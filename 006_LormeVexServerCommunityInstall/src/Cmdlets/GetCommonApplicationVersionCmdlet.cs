/*
 * Cmdlet Get-LormeVexCommonApplicationVersion writes the version of
 * LormeVexServer.Common.Framework.dll found under the site's bin folder.
 */
using System.Management.Automation;

namespace LormeVexServer.Community.Install.Cmdlets
{
	[Cmdlet(VerbsCommon.Get, "LormeVexCommonApplicationVersion")]	
	public class GetCommonApplicationVersionCmdlet : GetApplicationVersionCmdlet
	{
		public GetCommonApplicationVersionCmdlet()
		{
			AssemblyFileName = "LormeVexServer.Common.Framework.dll";
		}
	}
}
