/*
 * Cmdlet Get-LormeVexCommunityApplicationVersion writes the version of
 * LormeVexServer.Community.dll found under the site's bin folder.
 */
using System.Management.Automation;

namespace LormeVexServer.Community.Install.Cmdlets
{
	[Cmdlet(VerbsCommon.Get, "LormeVexCommunityApplicationVersion")]	
	public class GetCommunityApplicationVersionCmdlet : GetApplicationVersionCmdlet
	{
		public GetCommunityApplicationVersionCmdlet()
		{
			AssemblyFileName = "LormeVexServer.Community.dll";
		}
	}
}
