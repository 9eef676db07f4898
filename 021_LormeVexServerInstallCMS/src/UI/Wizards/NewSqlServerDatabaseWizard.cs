/*
 * Builds a wizard for creating a new SQL Server database and hands most of its work to a
 * SqlServerWizardHelper bound to this wizard. PreShow and PostShow pass straight to the helper.
 * After the helper's PreShow has run, the wizard sets product options on the SqlServerControl the
 * helper exposes. The resource manager is created on first request.
 */
using System.Windows.Forms;
using LormeVexServer.Install.UI.Controls;
using LormeVexServer.Install.CMS.Properties;
using LormeVexServer.Install.UI;
using LormeVexServer.Install.UI.Wizards;
using CmsResources = LormeVexServer.Install.CMS.Properties.Resources;

namespace LormeVexServer.Install.CMS.UI.Wizards
{
	[WizardSummary(ResourcesClass = typeof (Resources), TitleResourceId = "SummaryTitleReadyToInstall")]
	public class NewSqlServerDatabaseWizard : WizardBase
	{		
		private System.Resources.ResourceManager _resources;
		private SqlServerWizardHelper<SqlServerControl> _helper;

		public NewSqlServerDatabaseWizard()
		{
			_helper = new SqlServerWizardHelper<SqlServerControl>(this);
			Title = CmsResources.NewSqlServerDatabaseWizardTitle;
			TypeOfWizard = WizardType.NewDatabaseOptions;
			ShowSummaryPage = true;

			SetBannerImage(CmsResources.wizardTitleBar);
			Height = 680;
		}

		[WizardSummaryExtension]
		public SqlServerWizardHelper<SqlServerControl> Database
		{
			// Returns the helper created in the constructor, so every caller shares the same
			// instance and its control.
			get { return _helper; }
		}

		public System.Resources.ResourceManager Resources
		{
			get
			{
				// Lazily created on the first get, then the same ResourceManager is returned on
				// each later call.
				if (_resources == null)
				{
					_resources = new System.Resources.ResourceManager(typeof (CmsResources));
				}
				return _resources;
			}
		}

        protected override void PreShow()
		{
			Database.PreShow();
			// Set after the helper's PreShow, on the control the helper exposes at that point.
			Database.SqlServerControl.AllowSelectExistingDatabase = true;
			Database.SqlServerControl.AllowSelectExistingLoginForProduct = true;
            Database.SqlServerControl.ProductName = CmsResources.ProductName;
		}

		protected override void PostShow()
		{
			Database.PostShow();
		}
	}
}
