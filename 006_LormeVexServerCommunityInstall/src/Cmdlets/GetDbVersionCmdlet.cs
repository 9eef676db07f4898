/*
 * Base cmdlet that reads a product's version from a SQL Server database. ProcessRecord builds a
 * connection factory from the bound SQL parameters and passes it, with the two version keys that
 * subclasses set in their constructors, to Utilities.GetDbVersion, then writes the resulting
 * Version to the pipeline.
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
	public class GetDbVersionCmdlet : InstallationCmdlet      
	{
		#region Constructors

		protected internal GetDbVersionCmdlet()
		{
		}

		protected SqlServerConnectionFactory GetSqlConnectionFactory()
		{
					
			// A new factory is built on every call, so it always reflects the parameter values
			// bound at that moment.
			SqlServerConnectionFactory sqlFactory = new SqlServerConnectionFactory(this.InstallationManager);
			sqlFactory.ServerName = SqlServerName;
			sqlFactory.ServerPort = SqlServerPort;
			sqlFactory.SQLServerLoginName = LoginName;
			sqlFactory.SQLServerLoginPassword = LoginPassword;
			// Windows authentication is chosen only when both login name and password are null or
			// empty; a login name with an empty password still uses a SQL Server login.
			sqlFactory.UseWindowsAuthentication = (string.IsNullOrEmpty(LoginName) && string.IsNullOrEmpty(LoginPassword));
			sqlFactory.DatabaseName = DatabaseName;

			return sqlFactory;
		}
		#endregion

		#region Parameters

			[Parameter(Mandatory=true, ValueFromPipelineByPropertyName = true)]
			[ValidateNotNullOrEmpty]
			public string SqlServerName { get; set; }

			[Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true)]
            public int SqlServerPort { get; set; }						

			[Parameter(ValueFromPipelineByPropertyName = true)]
			public string LoginName { get; set; }

			[Parameter(ValueFromPipelineByPropertyName = true)]
			public string LoginPassword { get; set; }

			[Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true)]
			[ValidateNotNullOrEmpty]
			public string DatabaseName { get; set; }

			/// <summary>
			/// The first key is looked up in tblLormeVexServerCommonSetting; the old key is used only in
			/// tblStarSuiteSetting, when the newer table is absent.
			/// </summary>
			protected internal string VersionKeyName { get; set; }
            protected internal string OldVersionKeyName { get; set; }       

		#endregion 
		       
		#region Cmdlet methods    
		
			protected override void ProcessRecord()
			{
				SqlServerConnectionFactory sqlFactory = GetSqlConnectionFactory();
				
				WriteObject(Utilities.GetDbVersion(sqlFactory, VersionKeyName, OldVersionKeyName));
			}
        
		#endregion
	}
}
