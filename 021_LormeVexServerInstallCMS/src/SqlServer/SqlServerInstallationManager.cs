using System.Data.SqlClient;
using System.Security.Principal;
using LormeVexServer.Install.Common;
using LormeVexServer.Install.SqlServer;


namespace LormeVexServer.Install.CMS.SqlServer
{
	public class SqlServerInstallationManager : LormeVexServer.Install.SqlServer.SqlServerInstallationManager
	{
		private InstallationManager _installationManager;
		
		/// <summary>
		/// The manager is kept for use by members of this class.
		/// </summary>
		public SqlServerInstallationManager(InstallationManager installationManager)
			: base(installationManager)
		{
			_installationManager = installationManager;
		}
		
		/// <summary>
		/// Takes connection details and the UI path; avoidDbTransaction is part of the signature.
		/// </summary>
		public void SetBuiltInPageTypePaths(
			string sqlServerName,
			int? sqlServerPort,
			string databaseName,
			string loginName,
			string loginPassword,
			string uiPath,
			bool avoidDbTransaction)
		{
		}

	}
}
