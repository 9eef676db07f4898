/*
 * Lets the user pick one web application from a tree of web servers and, when asked, checks that
 * its site database can be reached before the wizard moves on. ShouldListApplication filters which
 * applications the tree lists; it defaults to listing all, and the Show All Sites checkbox
 * bypasses it after a one-time warning. OnLoad fills the tree and formats the description with
 * ProductName, so both the filter and the name must be set before the control loads. On step
 * validation for this page a missing selection fails with a message, and only a present selection
 * goes on to the database test when ValidateDatabaseConnection is set.
 */
using System;
using System.Windows.Forms;
using LormeVexServer.Install.Database;
using LormeVexServer.Install.Properties;
using LormeVexServer.Install.WebServer;

namespace LormeVexServer.Install.UI.Controls
{
    public class SelectSiteControl : UserControl
    {
        /// <summary>
        /// Set after the incompatible-sites warning is first shown, so checking Show All again does
        /// not repeat it.
        /// </summary>
        private bool _alertShown;

        public SelectSiteControl(WizardBase wizard)
        {
            InitializeComponent();
            wizard.ValidatingStep += new EventHandler<StepValidationEventArgs>(Wizard_ValidatingStep);
            // The designer text holds a {0} placeholder; keeping it in Tag lets OnLoad format from
            // the template instead of from already formatted text.
            DisplayDescriptionLabel.Tag = DisplayDescriptionLabel.Text;
            // Default filter that lists every application until a caller replaces it.
            this.ShouldListApplication = delegate(WebApplication a) { return true; };
        }

        #region Properties

        public string ProductName { get; set; }

        /// <summary>
        /// Gets or sets a delegate for which WebApplications that should be listed
        /// </summary>
        public Func<WebApplication, bool> ShouldListApplication { get; set; }

        /// <summary>
        /// Gets or sets whether the selection requires a valid databse connection
        /// </summary>
        public bool ValidateDatabaseConnection { get; set; }


        public WebApplication SelectedApplication
        {
            get
            {
                return webServerTreeView.SelectedWebApplication;
            }
        }

        #endregion


        #region Control events

        /// <summary>
        /// Virtual so subclasses can change how the tree is filled; this version applies the
        /// current filter and expands every node.
        /// </summary>
        protected virtual void PopulateSiteTree(WebServerTreeView tree)
        {
            tree.PopulateTree(ShouldListApplication);
            tree.ExpandAll();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            PopulateSiteTree(webServerTreeView);
            // With ProductName "Demo" the text reads "Select one of the listed Demo sites below.";
            // a null ProductName formats as an empty string.
            DisplayDescriptionLabel.Text = string.Format(DisplayDescriptionLabel.Tag.ToString(), ProductName);
        }

        #endregion

        #region Step validation

        private void Wizard_ValidatingStep(object sender, StepValidationEventArgs e)
        {
            if (this == e.CurrentPage)
            {
                if (webServerTreeView.SelectedWebApplication == null)
                {
                    // Fails the step and moves focus to the tree so the user can pick a site.
                    MessageBox.Show(string.Format(Resources.ApplicationSelectionError, ProductName), Resources.ApplicationSelectionErrorCaption, MessageBoxButtons.OK, MessageBoxIcon.Stop, MessageBoxDefaultButton.Button1);
                    e.Error = true;
                    webServerTreeView.Focus();
                }

                // Testing e.Error first keeps SelectedApplication from being read when nothing is
                // selected.
                if (!e.Error && ValidateDatabaseConnection)
                {
                    // The step fails exactly when IsValidConnection returns false for the selected
                    // site's connection string and provider.
                    e.Error = !DatabaseConnectionFactory.IsValidConnection(SelectedApplication.SiteDbConnectionString, SelectedApplication.SiteDbProvider);
                    if(e.Error)
                    {
                        MessageBox.Show(Resources.InvalidDatabaseConnection, Resources.ErrorCaption, MessageBoxButtons.OK, MessageBoxIcon.Stop);
                    }
                }
            }
        }

        #endregion

        #region Event handlers

        private void ShowAllCheckedChanged(object sender, EventArgs e)
        {
            if (checkBoxShowAll.Checked && !_alertShown)
            {
                MessageBox.Show(Resources.WarningIncompatibleWebApplicationsShown, LormeVexServer.Install.Properties.Resources.WarningCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                _alertShown = true;
            }

            // Clearing before refilling avoids duplicate nodes; unchecking the box restores the
            // ShouldListApplication filter.
            webServerTreeView.Nodes.Clear();
            webServerTreeView.PopulateTree(checkBoxShowAll.Checked ? delegate(WebApplication app) { return true; } : this.ShouldListApplication);
            webServerTreeView.ExpandAll();
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.webServerTreeView = new WebServerTreeView();
            this.DisplayDescriptionLabel = new System.Windows.Forms.TextBox();
            this.checkBoxShowAll = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // webServerTreeView
            // 
            this.webServerTreeView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.webServerTreeView.ImageIndex = 0;
            this.webServerTreeView.Location = new System.Drawing.Point(0, 39);
            this.webServerTreeView.Name = "webServerTreeView";
            this.webServerTreeView.SelectedImageIndex = 0;
            this.webServerTreeView.Size = new System.Drawing.Size(571, 207);
            this.webServerTreeView.TabIndex = 0;
            this.webServerTreeView.Text = "button1";
            // 
            // DisplayDescriptionLabel
            // 
            this.DisplayDescriptionLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.DisplayDescriptionLabel.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.DisplayDescriptionLabel.Location = new System.Drawing.Point(3, 3);
            this.DisplayDescriptionLabel.Multiline = true;
            this.DisplayDescriptionLabel.Name = "DisplayDescriptionLabel";
            this.DisplayDescriptionLabel.ReadOnly = true;
            this.DisplayDescriptionLabel.Size = new System.Drawing.Size(318, 30);
            this.DisplayDescriptionLabel.TabIndex = 2;
            this.DisplayDescriptionLabel.Text = "Select one of the listed {0} sites below.";
            // 
            // checkBoxShowAll
            // 
            this.checkBoxShowAll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.checkBoxShowAll.AutoSize = true;
            this.checkBoxShowAll.Location = new System.Drawing.Point(478, 3);
            this.checkBoxShowAll.Name = "checkBoxShowAll";
            this.checkBoxShowAll.Size = new System.Drawing.Size(93, 17);
            this.checkBoxShowAll.TabIndex = 3;
            this.checkBoxShowAll.Text = "Show All Sites";
            this.checkBoxShowAll.UseVisualStyleBackColor = true;
            this.checkBoxShowAll.CheckedChanged += new System.EventHandler(this.ShowAllCheckedChanged);
            // 
            // SelectSiteControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.checkBoxShowAll);
            this.Controls.Add(this.DisplayDescriptionLabel);
            this.Controls.Add(this.webServerTreeView);
            this.Name = "SelectSiteControl";
            this.Size = new System.Drawing.Size(574, 246);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.ComponentModel.IContainer components = null;
        private WebServerTreeView webServerTreeView;
        private System.Windows.Forms.TextBox DisplayDescriptionLabel;
        private System.Windows.Forms.CheckBox checkBoxShowAll;
    }
}
