using LormeVexServer.Install.UI;
using LormeVexServer.Install.UI.Controls;
using LormeVexServer.Install.UI.Wizards;

namespace LormeVexServer.Install.Wizard.Wizards
{
	/// <summary>
	/// Wizard used to create a new SQL Server Database
	/// </summary>
	[WizardSummary(ResourcesClass = typeof(Properties.Resources), TitleResourceId = "SummaryTitleReadyToInstall")]
	public class NewSqlServerDatabaseWizard : WizardBase
	{
		/// <summary>
		/// Created on first read of Resources and null until then.
		/// </summary>
		System.Resources.ResourceManager _resources;
		/// <summary>
		/// Holds all the database settings and adds the SQL Server page. The properties below only
		/// forward to it, so the wizard keeps no copy of its own.
		/// </summary>
		SqlServerWizardHelper<SqlServerControl> _helper;

		/// <summary>
		/// Constructor
		/// </summary>
		public NewSqlServerDatabaseWizard()
		{
			// Created before anything else, because every property getter and setter goes through
			// it.
			_helper = new SqlServerWizardHelper<SqlServerControl>(this, 0);
			Title = Properties.Resources.NewSqlServerDatabaseWizardTitle;
			// Turns on the summary page. The resource ids on the properties tagged
			// WizardSummaryItem must be keys in Properties.Resources, such as DatabaseSettings and
			// DatabaseAccess.
			ShowSummaryPage = true;
		}

		/// <summary>
		/// Get Database Server Name With Detection
		/// </summary>
		/// <returns>Database Server Name</returns>
		public string GetDatabaseServerNameWithDetection()
		{
			return _helper.GetDatabaseServerNameWithDetection();
		}

		/// <summary>
		/// Gets or sets the name of the DB server name.
		/// </summary>
		/// <value>The name of the DB server name.</value>
		[WizardSummaryItem(DescriptionResourceId = "DatabaseServerName", CategoryResourceId = "DatabaseSettings")]
		public string DatabaseServerName
		{
			get { return _helper.DatabaseServerName; }
			set { _helper.DatabaseServerName = value; }
		}

		/// <summary>
		/// Gets or sets the database server port.
		/// </summary>
		/// <value>The database server port.</value>
		[WizardSummaryItem(DescriptionResourceId = "DatabaseServerPort", CategoryResourceId = "DatabaseSettings")]
		public int DatabaseServerPort
		{
			get { return _helper.DatabaseServerPort; }
			set { _helper.DatabaseServerPort = value; }
		}

		/// <summary>
		/// Gets or sets the name of the database.
		/// </summary>
		/// <value>The name of the database.</value>
		[WizardSummaryItem(DescriptionResourceId = "DatabaseName", CategoryResourceId = "DatabaseSettings")]
		public string DatabaseName
		{
			get { return _helper.DatabaseName; }
			set { _helper.DatabaseName = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether [connect to db with windows authentication].
		/// </summary>
		/// <value>
		/// 	<c>true</c> if [connect to db with windows authentication]; otherwise, <c>false</c>.
		/// </value>
		[WizardSummaryItem(DescriptionResourceId = "UseWindowsAuthentication", CategoryResourceId = "DatabaseAccess")]
		public bool ConnectToDbWithWindowsAuthentication
		{
			get { return _helper.InstallerUseWindowsAuthentication; }
			set { _helper.InstallerUseWindowsAuthentication = value; }
		}

		/// <summary>
		/// Gets or sets the name of the database login.
		/// </summary>
		/// <value>The name of the database login.</value>
		[WizardSummaryItem(DescriptionResourceId = "DatabaseLoginName", CategoryResourceId = "DatabaseAccess")]
		public string DatabaseLoginName
		{
			get { return _helper.InstallerDatabaseLoginName; }
			set { _helper.InstallerDatabaseLoginName = value; }
		}

		/// <summary>
		/// Gets or sets the database login password.
		/// </summary>
		/// <value>The database login password.</value>
		[WizardSummaryItem(DescriptionResourceId = "DatabasePassword", CategoryResourceId = "DatabaseAccess", MaskInput = true)]
		public string DatabaseLoginPassword
		{
			get { return _helper.InstallerDatabaseLoginPassword; }
			set { _helper.InstallerDatabaseLoginPassword = value; }
		}

		/// <summary>
		/// Gets or sets the name of the LormeVex database user.
		/// </summary>
		/// <value>The name of the LormeVex database user.</value>
		[WizardSummaryItem(DescriptionResourceId = "LormeVexDbUserName", CategoryResourceId = "DatabaseSettings")]
		public string LormeVexDbUserName
		{
			get { return _helper.ProductDatabaseLoginName; }
			set { _helper.ProductDatabaseLoginName = value; }
		}

		/// <summary>
		/// Gets or sets the LormeVex database password.
		/// </summary>
		/// <value>The LormeVex database password.</value>
		[WizardSummaryItem(DescriptionResourceId = "LormeVexDbPassword", CategoryResourceId = "DatabaseSettings", MaskInput = true)]
		public string LormeVexDbPassword
		{
			get { return _helper.ProductDatabaseLoginPassword; }
			set { _helper.ProductDatabaseLoginPassword = value; }
		}

		/// <summary>
		/// Determines whether [the selected database exist in database server].
		/// </summary>
		/// <value>
		/// 	<c>true</c> if [existing database]; otherwise, <c>false</c>.
		/// </value>
		[WizardSummaryItem(DescriptionResourceId = "ExistingDatabase", CategoryResourceId = "DatabaseSettings")]
		public bool ExistingDatabase
		{
			// Read-only: the value comes from the helper and cannot be set through the wizard.
			get { return _helper.ExistingDatabase; }
		}

		/// <summary>
		/// Determines whether [LormeVexServer User exists in database].
		/// </summary>
		/// <value>
		/// 	<c>true</c> if [user exists in database]; otherwise, <c>false</c>.
		/// </value>
		[WizardSummaryItem(DescriptionResourceId = "ExistingUser", CategoryResourceId = "DatabaseSettings")]
		public bool UserExistsInDatabase
		{
			get
			{
				return _helper.UserExistsInDatabase;
			}
		}

		/// <summary>
		/// Gets the database connection string.
		/// </summary>
		/// <value>The database connection string.</value>
		public string DatabaseConnectionString
		{
			get { return _helper.ProductDatabaseConnectionString; }
		}

		public global::System.Resources.ResourceManager Resources
		{
			get
			{
				if (object.ReferenceEquals(_resources, null))
				{
					// The Type overload takes the type's full name and assembly. It reads the same
					// resources as Properties.Resources, but through a separate ResourceManager
					// instance.
					_resources = new global::System.Resources.ResourceManager(typeof(Properties.Resources));
				}
				return _resources;
			}
		}

		/// <summary>
		/// The database values and the SQL Server page.
		/// </summary>
		public SqlServerWizardHelper<SqlServerControl> Database
		{
			get { return _helper; }
		}

		/// <summary>
		/// Pres the show.
		/// </summary>
		protected override void PreShow()
		{
			// create page control; the helper fills it and adds it to the wizard
			_helper.PreShow();
			// This wizard only creates a new database, so the page must not offer an existing one.
			_helper.SqlServerControl.AllowSelectExistingDatabase = false;
		}

		/// <summary>
		/// Posts the show.
		/// </summary>
		protected override void PostShow()
		{
			// Copies every page field back into the helper. Values chosen on the page replace
			// those set in PreShow or derived from the seed name.
			_helper.PostShow();
		}
	}
}
