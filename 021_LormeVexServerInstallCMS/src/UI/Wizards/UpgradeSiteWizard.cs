/*
 * Extends the shared upgrade wizard with a folder page, a search page and a product-specific check
 * of the chosen site. PreShow adds both pages and the step validation handler, and it limits the
 * site list by the version of LormeVexServer.dll. When the site page is validated, the handler
 * checks the site's configuration and deployed version and fills in the folder page. PostShow
 * copies the folder path into Site.ExternalFilesPath. That needs AddVppControl to have run in
 * PreShow, because _vppControl is null before then. BeforeShowSummary turns the recompile flag and
 * the search choices into summary categories.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using LormeVexServer.Install.Common;
using LormeVexServer.Install.CMS.Properties;
using LormeVexServer.Install.WebServer;
using LormeVexServer.Install.UI.Controls;
using System.IO;
using System.Management.Automation;
using LormeVexServer.Install.UI;
using LormeVexServer.Install.CMS.UI.Controls;
using CmsResources = LormeVexServer.Install.CMS.Properties.Resources;

namespace LormeVexServer.Install.CMS.UI.Wizards
{
    public class UpgradeSiteWizard : LormeVexServer.Install.UI.Wizards.UpgradeSiteWizard
	{
		private System.Resources.ResourceManager _resources;
		private FolderPathControl _vppControl;
        private InstallSearchControl InstallSearchControl { get; set; }
		public UpgradeSiteWizard()
		{
			Title = CmsResources.UpgradeSiteWizardTitle;
            // Only a start version is given here, while ShouldListApplication reads both
            // StartVersion and EndVersion from this range.
            CMSVersions = new VersionRange("6.0.530.0");
			SetBannerImage(CmsResources.wizardTitleBar);
		}

		protected override void PreShow()
		{
			base.PreShow();
			// The checks of the site page fill the folder page, so they come with the pages.
			ValidatingStep += UpgradeSiteWizard_ValidatingStep;
			AddVppControl(base.SelectSiteControl);

            // Passes a delegate rather than an application, so the search page reads the selection
            // when it needs it and not in PreShow, when no site is chosen yet.
            InstallSearchControl = new InstallSearchControl(() => SelectSiteControl.SelectedApplication);
            Pages.Add(InstallSearchControl);

			base.SelectSiteControl.ProductName = CmsResources.ProductName;
			base.DbControl.ProductName = CmsResources.ProductName;

			// Only applications whose bin\LormeVexServer.dll lies within CMSVersions are listed for
			// upgrade.
			base.SelectSiteControl.ShouldListApplication = (app) =>
				WebServerTreeView.MatchAssembly(Path.Combine(app.PhysicalPath, "bin\\LormeVexServer.dll"), CMSVersions.StartVersion, CMSVersions.EndVersion);
		}

		protected override void PostShow()
		{
			base.PostShow();
			ReadVppControl();
		}

		public override void BeforeShowSummary(Dictionary<string, List<SummaryItem>> categorizedSummaryItems)
		{
			if (ShouldApplicationBeRecompiled)
			{
				var summary = new SummaryItem();
				summary.Description = CmsResources.ApplicationShouldBeRecompiled;
				summary.Importance = Importance.Warning;
				List<SummaryItem> summaryItems = new List<SummaryItem>();
				summaryItems.Add(summary);

				// Dictionary.Add throws if this category key is already present.
				categorizedSummaryItems.Add(CmsResources.ProjectSetting, summaryItems);
			}

            List<SummaryItem> searchSummaryItems = new List<SummaryItem>();
            if (InstallSearch)
            {
                searchSummaryItems.Add(new SummaryItem
                                         {
                                             Description = CmsResources.InstallLormeVexServerSearch,
                                             Value = bool.TrueString
                                         });
            }
            if (UpgradeSearchService)
            {
                searchSummaryItems.Add(new SummaryItem
                                         {
                                             Description = CmsResources.UpgradeLormeVexServerSearch,
                                             Value = bool.TrueString
                                         });
            }

            // The search category is added only when it has items. With InstallSearch true and
            // UpgradeSearchService false, it holds one item.
            if (searchSummaryItems.Any())
                categorizedSummaryItems.Add(CmsResources.InstallLormeVexServerSearch, searchSummaryItems);
		}

        public override void OnStepChanged(int previousStepIndex, int currentStepIndex)
        {
            base.OnStepChanged(previousStepIndex, currentStepIndex);

            // Refreshes each time the search page becomes current, so it reflects the site chosen
            // on the earlier page.
            if (Pages[currentStepIndex] == this.InstallSearchControl)
            {
                this.InstallSearchControl.UpdateInformation();
            }
        }

		public VersionRange CMSVersions { get; set; }
		public System.Resources.ResourceManager Resources
		{
			get
			{
				if (_resources == null)
				{
					_resources = new System.Resources.ResourceManager(typeof(CmsResources));
				}
				return _resources;
			}
		}

		public bool ShouldApplicationBeRecompiled { get; protected set; }
        public bool InstallSearch
        {
            get
            {
                // False until PreShow has created the search page.
                return this.InstallSearchControl != null && this.InstallSearchControl.InstallSearch;
            }
        }
        public bool UpgradeSearchService
        {
            get
            {
                return this.InstallSearchControl != null && this.InstallSearchControl.UpgradeSearch;
            }
        }
		#region VirtualPathReader
		protected FolderPathControl AddVppControl(SelectSiteControl siteControl)
		{
			// Lazy defers reading PhysicalPath until Value is first used, after a site is
			// selected. From then on it keeps that first value.
			_vppControl = new FolderPathControl(this, new Lazy<string>(() => siteControl.SelectedApplication.PhysicalPath));
			_vppControl.FolderDisplayName = CmsResources.AppDataFolder;
			// Lets a folder that already has contents be accepted.
			_vppControl.AllowNonEmptyDirectory = true;

			Pages.Add(_vppControl);
			return _vppControl;
		}

		protected void ReadVppControl()
		{
			Site.ExternalFilesPath = _vppControl.Path;
		}
		#endregion

		#region eventHandling
		void UpgradeSiteWizard_ValidatingStep(object sender, StepValidationEventArgs e)
		{
			
			// Runs on each step validation but acts only on the site page, and only when an
			// application is selected.
			if (e.CurrentPage == SelectSiteControl && SelectSiteControl.SelectedApplication != null)
			{
				var app = SelectSiteControl.SelectedApplication;
			    // A site without a configSections entry whose type contains
			    // LormeVexServer.Configuration.LormeVexServerSection is refused, so the step fails and a
			    // warning is shown.
			    if (app.Configuration.SelectSingleNode(
			                    "/configuration/configSections/section[contains(@type, 'LormeVexServer.Configuration.LormeVexServerSection')]") == null)
			    {
			        // The later checks still run when the configuration check fails.
			        e.Error = true;
			        MessageBox.Show(CmsResources.ApplicationSelectionError, CmsResources.WarningCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
			    }

                // Cleared on every validation, so choosing a newer site after an older one removes
                // the earlier warning flag.
                ShouldApplicationBeRecompiled = false;
				// A deployed LormeVexServer.dll with major version 6 or lower sets the flag, which
				// later adds a warning to the summary.
				if (app.GetDeployedAssemblyVersion("LormeVexServer.dll").Major <= 6)
				{

                    ShouldApplicationBeRecompiled = true;
    				MessageBox.Show(CmsResources.ApplicationShouldBeRecompiled, CmsResources.WarningCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}

				string vppPath = app.GetVppPhysicalPath("ProtectedAddons");
				// Prefills the folder with the parent of the ProtectedAddons path. For example,
				// C:\site\AppData\ProtectedAddons gives C:\site\AppData, and a null or empty path
				// gives an empty string.
				_vppControl.Path = (string.IsNullOrEmpty(vppPath)) ? String.Empty : Directory.GetParent(vppPath).ToString();
			}
		}
		#endregion
	}
}
