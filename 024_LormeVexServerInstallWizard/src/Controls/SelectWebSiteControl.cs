using System;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Text;
using System.Windows.Forms;

using LormeVexServer.Install.WebServer;
using LormeVexServer.Install.Common;
using LormeVexServer.Install.Database;
using LormeVexServer.Install.UI;
using LormeVexServer.Install.Wizard.Properties;

namespace LormeVexServer.Install.Wizard.Controls
{
	/// <summary>
	/// Allows the user to select a web application to install LormeVexServer onto.
	/// </summary>
	public class SelectWebSiteControl : UserControl
	{
		bool _allApplicationsSelectable = false;
		bool _validateDatabaseConnection = false;
		VersionRange _episerverVersionToDisplay = null;
		WebApplication _selectedApplication = null;


		#region Constructors
		/// <summary>
		/// Initializes a new instanceof the SelectWebSiteControl.
		/// </summary>
		public SelectWebSiteControl(WizardBase wizard)
		{
			InitializeComponent();
			// The handler is shared by all pages, so it filters on CurrentPage.
			wizard.ValidatingStep += new EventHandler<StepValidationEventArgs>(Wizard_ValidatingStep);
		}
		#endregion


		#region Overrides
		/// <summary>
		/// Responds to the load event.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad (e);
			
			// add the local machine node
			TreeNode machineNode = new TreeNode(Environment.MachineName);
			// This is the single root. Site nodes go under it and application nodes go under
			// sites.
			this.WebServerTreeView.Nodes.Add(machineNode);

			// setup the display label
			if (LormeVexServerVersionToDisplay != null)
			{
				// A version range takes precedence over AllApplicationsSelectable for this text.
				// Counts of hidden items are appended after the tree is built.
				DisplayDescriptionLabel.Text = String.Format(Resources.ApplicationDisplaySpecificVersionFormat, LormeVexServerVersionToDisplay.ToString());
			}
			else if (this.AllApplicationsSelectable)
			{
				DisplayDescriptionLabel.Text = Resources.ApplicationDisplayAll;
			}
			else
			{
				DisplayDescriptionLabel.Text = Resources.ApplicationDisplayAllLormeVexServer;
			}
			InstructionsLabel.Text = String.IsNullOrEmpty(UserInstructions) ? String.Empty : UserInstructions;

			// figure out how many apps will be hidden and why.
			int hiddenLormeVexApps = 0;
			int hiddenOtherApps = 0;
			
			// populate our tree with all sites that have LormeVexServer installed.
			foreach (WebApplication webApp in new IIS().Sites)
			{
				// An LormeVexServer site is added as one node tagged with the site itself, and its
				// child applications are not listed.
				if (webApp.IsLormeVexServer())
				{
					if (webApp.IsInVersionRange(_episerverVersionToDisplay))
					{
						TreeNode node = new TreeNode(webApp.SiteName);
						node.Tag = webApp;
						machineNode.Nodes.Add(node);
					}
					else
					{
						hiddenLormeVexApps++;
					}
				}
				else
				{
					// A non-LormeVexServer site node has no Tag. Only its child application nodes carry
					// a WebApplication.
					TreeNode node = new TreeNode(webApp.SiteName);
					foreach (WebApplication child in webApp.Applications)
					{
						if (child.IsLormeVexServer() || AllApplicationsSelectable)
						{
							if (child.IsInVersionRange(_episerverVersionToDisplay))
							{
								TreeNode childNode = new TreeNode(child.ApplicationName);
								childNode.Tag = child;
								node.Nodes.Add(childNode);
							}
							else
							{
								hiddenLormeVexApps++;
							}
						}
						else
						{
							hiddenOtherApps++;
						}
					}
					// add the site node if we added child application nodes
					// of if we are displaying all applications.
					if (node.Nodes.Count > 0 || AllApplicationsSelectable)
					{
						machineNode.Nodes.Add(node);
					}
					else
					{
						// A site that is not shown counts here as well as its hidden children. For
						// example, a site with two non-LormeVexServer applications adds 3 when not all
						// applications are selectable.
						hiddenOtherApps++;
					}
				}
			}

			machineNode.ExpandAll();

			// update the display text to include show showing more information about hidden applications
			if (hiddenLormeVexApps > 0 && hiddenOtherApps > 0)
			{
				// Exactly one suffix is appended, depending on which counts are non-zero.
				DisplayDescriptionLabel.Text += String.Format(Resources.HidingOtherAndNonLormeVexAppsFormat, hiddenLormeVexApps, hiddenOtherApps);
			}
			else if (hiddenLormeVexApps > 0)
			{
				DisplayDescriptionLabel.Text += String.Format(Resources.HidingOtherLormeVexAppsFormat, hiddenLormeVexApps);
			}
			else if (hiddenOtherApps > 0)
			{
				DisplayDescriptionLabel.Text += String.Format(Resources.HidingNonLormeVexAppsFormat, hiddenOtherApps);
			}
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets or sets a value indicating whether non LormeVexServer applications are selectable.
		/// </summary>
		public bool AllApplicationsSelectable
		{
			get { return _allApplicationsSelectable; }
			set { _allApplicationsSelectable = value; }
		}
		
		/// <summary>
		/// Gets or sets the version of LormeVexServer that web applications should be limited to. Default is null.
		/// </summary>
		public VersionRange LormeVexServerVersionToDisplay
		{
			get { return _episerverVersionToDisplay; }
			set { _episerverVersionToDisplay = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether to validate the database connection on the page.
		/// </summary>
		public bool ValidateDatabaseConnection
		{
			get { return _validateDatabaseConnection;  }
			set { _validateDatabaseConnection = value; }
		}

		/// <summary>
		/// Gets the selected application.
		/// </summary>
		public WebApplication SelectedApplication
		{
			get 
			{
				if (WebServerTreeView.SelectedNode != null)
				{
					// The machine node and site nodes without a Tag give null here.
					return WebServerTreeView.SelectedNode.Tag as WebApplication;
				}
				else
				{
					// Mono's tree view holds no selection once the dialog has closed: the
					// application kept when the page was left is given.
					return _selectedApplication;
				}
			}
		}

		/// <summary>
		/// Gets or sets instructions that will be diplayed to the end user about what they should do on this page.
		/// </summary>
		public string UserInstructions { get; set; }
		#endregion

		#region Events
		/// <summary>
		/// Makes sure that the Current control is valid before navigating away from the page.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void Wizard_ValidatingStep(object sender, StepValidationEventArgs e)
		{
			if (this == e.CurrentPage)
			{
				// When AllApplicationsSelectable is set, any node passes this check, including
				// untagged site and machine nodes.
				if (WebServerTreeView.SelectedNode == null
					|| (!_allApplicationsSelectable && !(WebServerTreeView.SelectedNode.Tag is WebApplication)))
				{
					MessageBox.Show(Resources.ApplicationSelectionError, Resources.ApplicationSelectionErrorCaption,
									MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
					e.Error = true;
					WebServerTreeView.Focus();
				}

				// The connection is tested only if the selection check passed. A failed test
				// blocks leaving the page.
				if (!e.Error && ValidateDatabaseConnection)
				{
					e.Error = !DatabaseConnectionFactory.IsValidConnection(SelectedApplication.SiteDbConnectionString, SelectedApplication.SiteDbProvider);
					if (e.Error)
					{
						MessageBox.Show(Resources.InvalidDatabaseConnection, Resources.ErrorCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
					}
				}
				_selectedApplication = SelectedApplication;
			}
		}
		#endregion

		#region Component Designer generated code
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.TreeView WebServerTreeView;
		private System.Windows.Forms.TextBox InstructionsLabel;
		private System.Windows.Forms.TextBox DisplayDescriptionLabel;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SelectWebSiteControl));
			this.WebServerTreeView = new System.Windows.Forms.TreeView();
			this.InstructionsLabel = new System.Windows.Forms.TextBox();
			this.DisplayDescriptionLabel = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// WebServerTreeView
			// 
			this.WebServerTreeView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.WebServerTreeView.Location = new System.Drawing.Point(3, 77);
			this.WebServerTreeView.Name = "WebServerTreeView";
			this.WebServerTreeView.Size = new System.Drawing.Size(571, 166);
			this.WebServerTreeView.TabIndex = 2;
			// 
			// InstructionsLabel
			// 
			this.InstructionsLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.InstructionsLabel.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.InstructionsLabel.Location = new System.Drawing.Point(3, 41);
			this.InstructionsLabel.Multiline = true;
			this.InstructionsLabel.Name = "InstructionsLabel";
			this.InstructionsLabel.ReadOnly = true;
			this.InstructionsLabel.Size = new System.Drawing.Size(565, 30);
			this.InstructionsLabel.TabIndex = 1;
			this.InstructionsLabel.Text = "Please follow the instructions here. This textbox should wrap the text as it reaches the border. jklasdf a;slj l;asd als;jdf l;kasdf kljasdfklj asdfh aslkjd askldf aklsjdflkjasdf.";
			// 
			// DisplayDescriptionLabel
			// 
			this.DisplayDescriptionLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.DisplayDescriptionLabel.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.DisplayDescriptionLabel.Location = new System.Drawing.Point(3, 5);
			this.DisplayDescriptionLabel.Multiline = true;
			this.DisplayDescriptionLabel.Name = "DisplayDescriptionLabel";
			this.DisplayDescriptionLabel.ReadOnly = true;
			this.DisplayDescriptionLabel.Size = new System.Drawing.Size(565, 30);
			this.DisplayDescriptionLabel.TabIndex = 0;
			this.DisplayDescriptionLabel.Text = resources.GetString("DisplayDescriptionLabel.Text");
			// 
			// SelectWebSiteControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoSize = true;
			this.BackColor = System.Drawing.SystemColors.Control;
			this.Controls.Add(this.DisplayDescriptionLabel);
			this.Controls.Add(this.InstructionsLabel);
			this.Controls.Add(this.WebServerTreeView);
			this.Name = "SelectWebSiteControl";
			this.Size = new System.Drawing.Size(574, 246);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
