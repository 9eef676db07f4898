/*
 * Cmdlet Get-LormeVexCommonDbVersion reads the common framework version stored in the database
 * with the same lookup as its base, then adjusts one version range before writing it.
 */
using System;
using System.Management.Automation;

namespace LormeVexServer.Community.Install.Cmdlets
{
	[Cmdlet(VerbsCommon.Get, "LormeVexCommonDbVersion")]	
	public class GetCommonDbVersionCmdlet : GetDbVersionCmdlet
	{
		#region Constructors
		public GetCommonDbVersionCmdlet()
		{
			VersionKeyName = "LormeVexServerCommon_version";
            OldVersionKeyName = "starsuite_version";			
		}
		#endregion

		#region Cmdlet  methods      
			
			protected override void ProcessRecord()
			{
			    var sqlFactory = GetSqlConnectionFactory();
                
                var version = Utilities.GetDbVersion(sqlFactory, VersionKeyName, OldVersionKeyName);

                if (Utilities.LormeVexServerCommonFrameworkInstalled(sqlFactory, true) && version.Major == 2 && version.Minor == 2)
                {
                    version = new Version(2, 3, version.Build, version.Revision);
                }

				WriteObject(version);
			}
			 
		#endregion
	}
}
