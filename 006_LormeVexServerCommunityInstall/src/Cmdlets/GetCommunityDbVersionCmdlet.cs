/*
 * Cmdlet Get-LormeVexCommunityDbVersion reads the Community version from the database through the
 * base ProcessRecord, using the Community names for the current and old version keys.
 */
using System.Management.Automation;

using LormeVexServer.Install;
using LormeVexServer.Install.Common;
using LormeVexServer.Install.Common.Cmdlets;
using LormeVexServer.Install.SqlServer;
using LormeVexServer.Install.UI;
using System.Data.SqlClient;


namespace LormeVexServer.Community.Install.Cmdlets
{
	[Cmdlet(VerbsCommon.Get, "LormeVexCommunityDbVersion")]	
	public class GetCommunityDbVersionCmdlet : GetDbVersionCmdlet
	{
		#region Constructors
		public GetCommunityDbVersionCmdlet()
		{
		    // The second key is read only when tblLormeVexServerCommonSetting does not exist.
		    VersionKeyName = "LormeVexServerCommunity_version";
            OldVersionKeyName = "episervercommunity_version";
		}
		#endregion
	}
}
