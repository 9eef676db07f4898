/*
 * A wizard page that reads the selected web application's configuration to report whether a search
 * client and a search indexing service are set up, and lets the user opt to install or configure
 * the client and upgrade the service. The accessor passed to the constructor is invoked afresh on
 * each property read, so the status reflects whichever application is selected at call time.
 * UpdateInformation must be called after the selection changes: it runs both configuration
 * lookups, rewrites the status labels, toggles which prompts show and resets both checkboxes.
 * Callers then read InstallSearch and UpgradeSearch.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using LormeVexServer.Framework;
using LormeVexServer.Install.CMS.Properties;
using LormeVexServer.Install.WebServer;

namespace LormeVexServer.Install.CMS.UI.Controls
{
    public class InstallSearchControl : UserControl
    {
        /// <summary>
        /// Invoked on every access to SelectedApplication and never cached; a null result is
        /// treated by the lookups as nothing configured.
        /// </summary>
        private readonly Func<WebApplication> _webApplicationAccessor;

        private IContainer components;
        private Label DescriptionLabel;
        private CheckBox InstallSearchCheckbox;
        private Label InstallSearchInfoLabel;
        private Label UpgradeSearchServiceLabel;
        private CheckBox UpgradeSearchServiceCheckBox;
        private Label SearchStatusClientLabel;
        private Label SearchStatusServiceLabel;
        private Label InstallSearchLabel;
        private GroupBox SearchStatusBox;

        /// <summary>
        /// InitializeComponent must run before the resource texts are assigned, because it creates
        /// the controls they are written to. The accessor is checked before any control is built.
        /// </summary>
        public InstallSearchControl(Func<WebApplication> webApplicationAccessor)
        {
            Validator.ThrowIfNull("webApplicationAccessor", webApplicationAccessor);

            InitializeComponent();

            DescriptionLabel.Text = Resources.UpgradeSiteInstallSearchDescription;
            UpgradeSearchServiceLabel.Text = Resources.UpgradeSiteUpgradeSearchService;
            UpgradeSearchServiceCheckBox.Text = Resources.UpgradeLormeVexServerSearch;
            InstallSearchInfoLabel.Text = Resources.UpgradeSiteUpgradeServiceAdvice;
            SearchStatusBox.Text = Resources.UpgradeSiteSearchStatusDescription;

            _webApplicationAccessor = webApplicationAccessor;
        }

        /// <summary>
        /// Returns the checkbox state even while it is hidden; when a client exists,
        /// UpdateInformation hides it and sets it unchecked, so this returns false.
        /// </summary>
        public bool InstallSearch
        {
            get { return InstallSearchCheckbox.Checked; }
        }

        /// <summary>
        /// When no service is found, UpdateInformation hides this checkbox and clears it, so this
        /// returns false.
        /// </summary>
        public bool UpgradeSearch
        {
            get { return UpgradeSearchServiceCheckBox.Checked; }
        }

        protected WebApplication SelectedApplication
        {
            get { return _webApplicationAccessor.Invoke(); }
        }

        protected virtual bool SiteHasSearchClient
        {
            get { return !String.IsNullOrEmpty(ConfiguredDefaultService); }
        }

        protected virtual string ConfiguredDefaultService
        {
            get
            {
                // Each reference to SelectedApplication invokes the accessor again, so one read of
                // this property calls it up to four times.
                if (SelectedApplication != null
                    && SelectedApplication.Configuration != null)
                {
                    var searchBaseUriNode = SelectedApplication.Configuration.SelectSingleNode("configuration/episerver.search/namedIndexingServices");
                    if (searchBaseUriNode != null
                        && searchBaseUriNode.Attributes["defaultService"] != null)
                    {
                        var defaultService = searchBaseUriNode.Attributes["defaultService"].Value;
                        var namedIndexingService = SelectedApplication.Configuration.SelectSingleNode(String.Format("configuration/episerver.search/namedIndexingServices/services/add[@name='{0}']", defaultService));
                        var baseUri = namedIndexingService != null ? namedIndexingService.Attributes["baseUri"] : null;
                        return baseUri == null ? String.Empty : baseUri.Value;
                    }
                }
                return String.Empty;
            }
        }

        protected virtual bool SiteHasSearchService
        {
            get { return !String.IsNullOrEmpty(ConfiguredDefaultIndex); }
        }

        /// <summary>
        /// Same two-step lookup as ConfiguredDefaultService, applied to the indexing service
        /// section: defaultIndex names an indexes/add entry whose directoryPath is returned, or an
        /// empty string when any link in the chain is missing.
        /// </summary>
        protected virtual string ConfiguredDefaultIndex
        {
            get
            {
                if (SelectedApplication != null
                   && SelectedApplication.Configuration != null)
                {
                    var searchIndexPathNode = SelectedApplication.Configuration.SelectSingleNode("configuration/episerver.search.indexingservice/namedIndexes");
                    if (searchIndexPathNode != null
                        && searchIndexPathNode.Attributes["defaultIndex"] != null)
                    {
                        var defaultIndex = searchIndexPathNode.Attributes["defaultIndex"].Value;
                        var namedIndex = SelectedApplication.Configuration.SelectSingleNode(String.Format("configuration/episerver.search.indexingservice/namedIndexes/indexes/add[@name='{0}']", defaultIndex));
                        var directoryPath = namedIndex != null ? namedIndex.Attributes["directoryPath"] : null;

                        return directoryPath == null ? String.Empty : directoryPath.Value;
                    }
                }
                return String.Empty;
            }
        }

        /// <summary>
        /// Both flags are computed once into locals, but the configured values are read again below
        /// for the label texts.
        /// </summary>
        public virtual void UpdateInformation()
        {
            var siteHaveClient = SiteHasSearchClient;
            var siteHaveService = SiteHasSearchService;

            if (siteHaveClient)
            {
                SearchStatusClientLabel.Text = String.Format(CultureInfo.InvariantCulture, Resources.UpgradeSiteSearchStatusClientFormat, ConfiguredDefaultService);
                // With a client already configured there is nothing to install, so the install
                // prompt is hidden and the upgrade advice is shown instead.
                InstallSearchCheckbox.Visible = false;
                InstallSearchInfoLabel.Visible = true;
                InstallSearchLabel.Visible = false;
            }
            else
            {
                SearchStatusClientLabel.Text = String.Format(CultureInfo.InvariantCulture, Resources.UpgradeSiteSearchStatusClientFormat, Resources.NotConfigured);
                InstallSearchCheckbox.Visible = true;
                // Without a client, the upgrade advice appears only when a service exists that
                // could be upgraded.
                InstallSearchInfoLabel.Visible = siteHaveService;
                InstallSearchLabel.Visible = true;
            }

            if (siteHaveService)
            {
                SearchStatusServiceLabel.Text = String.Format(CultureInfo.InvariantCulture, Resources.UpgradeSiteSearchStatusServiceFormat, ConfiguredDefaultIndex);
                UpgradeSearchServiceLabel.Visible = true;
                UpgradeSearchServiceCheckBox.Visible = true;
            }
            else
            {
                SearchStatusServiceLabel.Text = String.Format(CultureInfo.InvariantCulture, Resources.UpgradeSiteSearchStatusServiceFormat, Resources.NotInstalled);
                UpgradeSearchServiceLabel.Visible = false;
                UpgradeSearchServiceCheckBox.Visible = false;
            }
            // Configure texts are used only when the client is missing but a service exists; for
            // example, client missing and service present gives the configure wording, while both
            // missing gives the install wording.
            InstallSearchLabel.Text = !siteHaveClient && siteHaveService ? Resources.UpgradeSiteConfigureSearchService : Resources.UpgradeSiteInstallSearch;
            InstallSearchCheckbox.Text = !siteHaveClient && siteHaveService ? Resources.ConfigureLormeVexServerSearch : Resources.InstallLormeVexServerSearch;

            // Both checkboxes are reset on every call, discarding any earlier user choice: upgrade
            // defaults on only when a service exists, install only when no client exists.
            UpgradeSearchServiceCheckBox.Checked = siteHaveService;
            InstallSearchCheckbox.Checked = !siteHaveClient;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Several texts set here are overwritten from resources by the constructor and the rest by
        /// UpdateInformation.
        /// </summary>
        private void InitializeComponent()
        {
            DescriptionLabel = new Label();
            InstallSearchCheckbox = new CheckBox();
            InstallSearchInfoLabel = new Label();
            UpgradeSearchServiceLabel = new Label();
            UpgradeSearchServiceCheckBox = new CheckBox();
            SearchStatusClientLabel = new Label();
            SearchStatusServiceLabel = new Label();
            InstallSearchLabel = new Label();
            SearchStatusBox = new GroupBox();
            SearchStatusBox.SuspendLayout();
            SuspendLayout();

            DescriptionLabel.AutoSize = true;
            DescriptionLabel.Location = new Point(3, 9);
            DescriptionLabel.MaximumSize = new Size(530, 0);
            DescriptionLabel.Name = "DescriptionLabel";
            DescriptionLabel.Size = new Size(478, 26);
            DescriptionLabel.TabIndex = 0;
            DescriptionLabel.Text = "By default CMS 7 uses LormeVexServer Search when searching content. A Search installation is therefore recommended in order to get the best experience.";

            InstallSearchCheckbox.AutoSize = true;
            InstallSearchCheckbox.Checked = true;
            InstallSearchCheckbox.CheckState = CheckState.Checked;
            InstallSearchCheckbox.Location = new Point(6, 242);
            InstallSearchCheckbox.Name = "InstallSearchCheckbox";
            InstallSearchCheckbox.Size = new Size(140, 17);
            InstallSearchCheckbox.TabIndex = 1;
            InstallSearchCheckbox.Text = "Install LormeVexServer Search";
            InstallSearchCheckbox.UseVisualStyleBackColor = true;

            InstallSearchInfoLabel.AutoSize = true;
            InstallSearchInfoLabel.ForeColor = Color.Red;
            InstallSearchInfoLabel.Location = new Point(6, 81);
            InstallSearchInfoLabel.Name = "InstallSearchInfoLabel";
            InstallSearchInfoLabel.Size = new Size(450, 13);
            InstallSearchInfoLabel.TabIndex = 2;
            InstallSearchInfoLabel.Text = "It is strongly advised that the used LormeVexServer Search service  is upgraded to the latest version.\r\n";
            InstallSearchInfoLabel.Visible = false;

            UpgradeSearchServiceLabel.AutoSize = true;
            UpgradeSearchServiceLabel.Location = new Point(3, 216);
            UpgradeSearchServiceLabel.Name = "UpgradeSearchServiceLabel";
            UpgradeSearchServiceLabel.Size = new Size(429, 13);
            UpgradeSearchServiceLabel.TabIndex = 3;
            UpgradeSearchServiceLabel.Text = "Do you want to upgrade to the latest version of LormeVexServer Search as part of this upgrade?";
            UpgradeSearchServiceLabel.Visible = false;

            UpgradeSearchServiceCheckBox.AutoSize = true;
            UpgradeSearchServiceCheckBox.Checked = true;
            UpgradeSearchServiceCheckBox.CheckState = CheckState.Checked;
            UpgradeSearchServiceCheckBox.Location = new Point(6, 262);
            UpgradeSearchServiceCheckBox.Name = "UpgradeSearchServiceCheckBox";
            UpgradeSearchServiceCheckBox.Size = new Size(143, 17);
            UpgradeSearchServiceCheckBox.TabIndex = 4;
            UpgradeSearchServiceCheckBox.Text = "Upgrade Search Service";
            UpgradeSearchServiceCheckBox.UseVisualStyleBackColor = true;

            SearchStatusClientLabel.AutoSize = true;
            SearchStatusClientLabel.Location = new Point(21, 25);
            SearchStatusClientLabel.Name = "SearchStatusClientLabel";
            SearchStatusClientLabel.Size = new Size(126, 13);
            SearchStatusClientLabel.TabIndex = 6;
            SearchStatusClientLabel.Text = "LormeVexServer Search Client: ";

            SearchStatusServiceLabel.AutoSize = true;
            SearchStatusServiceLabel.Location = new Point(21, 50);
            SearchStatusServiceLabel.Name = "SearchStatusServiceLabel";
            SearchStatusServiceLabel.Size = new Size(136, 13);
            SearchStatusServiceLabel.TabIndex = 7;
            SearchStatusServiceLabel.Text = "LormeVexServer Search Service: ";

            InstallSearchLabel.AutoSize = true;
            InstallSearchLabel.Location = new Point(3, 188);
            InstallSearchLabel.Name = "InstallSearchLabel";
            InstallSearchLabel.Size = new Size(257, 13);
            InstallSearchLabel.TabIndex = 8;
            InstallSearchLabel.Text = "Do you want to install search as part of this upgrade?";
            InstallSearchLabel.Visible = false;

            SearchStatusBox.Controls.Add(SearchStatusClientLabel);
            SearchStatusBox.Controls.Add(SearchStatusServiceLabel);
            SearchStatusBox.Controls.Add(InstallSearchInfoLabel);
            SearchStatusBox.Location = new Point(3, 49);
            SearchStatusBox.Name = "SearchStatusBox";
            SearchStatusBox.Size = new Size(563, 115);
            SearchStatusBox.TabIndex = 9;
            SearchStatusBox.TabStop = false;
            SearchStatusBox.Text = "The selected site have the following configuration:";

            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(SearchStatusBox);
            Controls.Add(InstallSearchLabel);
            Controls.Add(UpgradeSearchServiceCheckBox);
            Controls.Add(UpgradeSearchServiceLabel);
            Controls.Add(InstallSearchCheckbox);
            Controls.Add(DescriptionLabel);
            Name = "InstallSearchControl";
            Size = new Size(585, 432);
            SearchStatusBox.ResumeLayout(false);
            SearchStatusBox.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
