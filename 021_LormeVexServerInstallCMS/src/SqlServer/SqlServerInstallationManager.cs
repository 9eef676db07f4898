using System.Data.SqlClient;
using System.Security.Principal;
using LormeVexServer.Install.Common;
using LormeVexServer.Install.SqlServer;
using LormeVexServer.Install.SqlServer.Installers;


namespace LormeVexServer.Install.CMS.SqlServer
{
	public class SqlServerInstallationManager : LormeVexServer.Install.SqlServer.SqlServerInstallationManager
	{
		private InstallationManager _installationManager;
		
		/// <summary>
		/// The manager runs the installers of this class.
		/// </summary>
		public SqlServerInstallationManager(InstallationManager installationManager)
			: base(installationManager)
		{
			_installationManager = installationManager;
		}
		
		/// <summary>
		/// Points the built-in page types of the root page and the recycle bin at their pages in the
		/// UI folder, e.g. "~/myui/edit/workspace.aspx" for the UI path "~/myui/".
		/// </summary>
		/// <param name="sqlServerPort">The port of the server or null to take it from the server name</param>
		/// <param name="avoidDbTransaction">True to run the updates outside the database transaction of a bulk installation</param>
		public void SetBuiltInPageTypePaths(
			string sqlServerName,
			int? sqlServerPort,
			string databaseName,
			string loginName,
			string loginPassword,
			string uiPath,
			bool avoidDbTransaction)
		{
			int port = sqlServerPort ?? 0;
			AdjustServerAndPort(ref sqlServerName, ref port);

			// Single quotes in the combined path are doubled so the path can sit inside the SQL
			// string literal. A null path becomes an empty Filename.
			string updateRootCommand = string.Format(@"update [tblPageType] set [Filename] = '{0}' where [Name] = 'SysRoot'", (UriSupport.Combine(uiPath, @"edit/workspace.aspx") ?? string.Empty).Replace("'", "''"));
			string updateWasteCommand = string.Format(@"update [tblPageType] set [Filename] = '{0}' where [Name] = 'SysRecycleBin'", (UriSupport.Combine(uiPath, @"/edit/wastebasketpage.aspx") ?? string.Empty).Replace("'", "''"));

			// Each update is given to the manager, which runs it in the bulk installation; an
			// installer nested in another is not run on every runtime.
			_installationManager.Install(new SqlQueryInstaller(_installationManager, sqlServerName, port, databaseName, loginName, loginPassword, updateRootCommand, avoidDbTransaction));
			_installationManager.Install(new SqlQueryInstaller(_installationManager, sqlServerName, port, databaseName, loginName, loginPassword, updateWasteCommand, avoidDbTransaction));
		}

	}
}
