/*
 * Extends the base web-site creation page with a group box for the CMS user-interface path and
 * adds CMS rules to its checks. It adds a "default" and a "uiBinding" column to the bindings grid
 * and shrinks the grid's panel to make room for the group. The overrides validate the input: the
 * UI path is normalised to "/segment/" form, a new site needs a default binding, and a site that
 * already holds LormeVexServer.dll is refused.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using LormeVexServer.Install.WebServer;
using LormeVexServer.Install.UI;
using LormeVexServer.Install.UI.Controls;

namespace LormeVexServer.Install.CMS.UI.Controls
{
	public class CreateCMSWebSiteControl : CreateWebSiteControl
	{
		private System.ComponentModel.IContainer components;
		private GroupBox LormeVexUIGroupBox;
		private TextBox UIPathTextBox;
		private Label UIPathLabel;

		public CreateCMSWebSiteControl(WizardBase wizard)
			: base(wizard)
		{
			InitializeComponent();
			// The bindings of the base page reach its bottom; they make room for the user interface
			// group below them.
			BindingsDataGridViewControl.Parent.Height -= LormeVexUIGroupBox.Height + 6;

			// The column key "default" is the one that OnSiteNameChanged and ValidateBindings
			// read.
			AddBindingsSwitch("default", Install.CMS.Properties.Resources.DefaultBindingHeaderText);
			AddBindingsSwitch("uiBinding", Install.CMS.Properties.Resources.UIBindingHeaderText);
		}

		protected override void OnSiteNameChanged()
		{
			// For an existing site, the first binding row is ticked as the default.
			if (!IsNewSite()) 
			{
				BindingsDataGridViewControl.Rows[0].Cells["default"].Value = true;
			}	
		}

		protected override bool ValidateInput()
		{
			// The flag holds "invalid" here. Because |= does not short-circuit, ValidateUIPath
			// runs even when the base check fails, so errors from both checks are set in one pass.
			bool valid = !base.ValidateInput();
			valid |= !this.ValidateUIPath();

			return !valid;
		}

		protected override bool ValidateSiteAndApplication(bool validateUniqueSiteAndApp)
		{
			bool valid = base.ValidateSiteAndApplication(validateUniqueSiteAndApp);

			if (valid)
			{
				if (validateUniqueSiteAndApp)
				{
					// Refuses to create the application under a site that already contains
					// LormeVexServer.dll.
					WebApplication webApp = new IIS().GetWebApplication(SiteName, null);

					if (webApp != null && webApp.IsSiteWithAssembly("LormeVexServer.dll"))
					{
						ErrorProviderControl.SetError(SiteNameComboBoxControl,
							Install.CMS.Properties.Resources.CannotCreateLormeVexServerAppUnderSite);

						valid = false;
					}
				}
			}

			return valid;
		}

		protected override bool ValidateBindings()
		{
			bool valid = base.ValidateBindings();

			if (valid)
			{
				// The index stays -1 when no row is ticked. A null cell counts as unticked, and
				// the first ticked row wins.
				int defaultBinding = -1;
				foreach (DataGridViewRow binding in this.BindingsDataGridViewControl.Rows)
				{
					if (binding.Cells["default"].Value != null &&
						(bool)((DataGridViewCheckBoxCell)binding.Cells["default"]).Value)
					{
						defaultBinding = binding.Index;
						break;
					}
				}

				// Only a new site must have a default binding. An existing site passes with none
				// ticked.
				if ((defaultBinding == -1) && 
					(this.IsNewSite()))
				{
					ErrorProviderControl.SetError(BindingsDataGridViewControl,
						Install.CMS.Properties.Resources.DefaultBindingRequired);
					valid = false;
				}
			}

			return valid;
		}

		protected virtual bool ValidateUIPath()
		{
			// The empty check comes first, which keeps the Substring calls below safe on a blank
			// value.
			if (LormeVexUIRelativePath.Trim().Length == 0)
			{
				ErrorProviderControl.SetError(UIPathTextBox, Install.CMS.Properties.Resources.ValueRequired);
				return false;
			}

			// UI relative path have to start with '/'
			if (LormeVexUIRelativePath.Trim().Substring(0, 1) != "/")
			{
				// Writing the property updates the text box, so the user sees the corrected value.
				// For example, "myui" becomes "/myui", and the next step makes it "/myui/".
				LormeVexUIRelativePath = "/" + LormeVexUIRelativePath;
			}
			// and end with '/';
			if (LormeVexUIRelativePath.Trim().Substring(LormeVexUIRelativePath.Trim().Length - 1, 1) != "/")
			{
				LormeVexUIRelativePath += "/";
			}

			// The pattern accepts one or more letter-or-digit segments, each preceded by "/" and
			// with a closing "/". For example, "/a/b1/" passes, while "/my ui/" and "//" fail.
			Regex relativePathRegex = new Regex(@"^(?:/[A-Za-z0-9]+)+/$");
			if (!relativePathRegex.IsMatch(LormeVexUIRelativePath))
			{
				ErrorProviderControl.SetError(UIPathTextBox, Install.CMS.Properties.Resources.RelativePathInvalid);
				return false;
			}

			// The case-insensitive comparison also rejects "/ui/".
			if (LormeVexUIRelativePath.Equals("/your/relative/path/to/UI/", StringComparison.InvariantCultureIgnoreCase) ||
				LormeVexUIRelativePath.Equals("/UI/", StringComparison.InvariantCultureIgnoreCase))
			{
				ErrorProviderControl.SetError(UIPathTextBox, Install.CMS.Properties.Resources.RelativePathInsecure);
				return false;
			}

			return true;
		}

		public string LormeVexUIRelativePath
		{
			get
			{
				// The getter trims, so every check above sees the value without surrounding
				// spaces.
				return UIPathTextBox.Text.Trim();
			}
			set
			{
				UIPathTextBox.Text = value;
			}
		}

		/// <summary>
		/// Disposes the designer container created in InitializeComponent, then hands off to the
		/// base class.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}

			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources =
				new System.ComponentModel.ComponentResourceManager(typeof (CreateCMSWebSiteControl));
			this.LormeVexUIGroupBox = new System.Windows.Forms.GroupBox();
			this.UIPathTextBox = new System.Windows.Forms.TextBox();
			this.UIPathLabel = new System.Windows.Forms.Label();
			this.LormeVexUIGroupBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// LormeVexUIGroupBox
			// 
			resources.ApplyResources(this.LormeVexUIGroupBox, "LormeVexUIGroupBox");
			this.LormeVexUIGroupBox.Controls.Add(this.UIPathTextBox);
			this.LormeVexUIGroupBox.Controls.Add(this.UIPathLabel);
			this.LormeVexUIGroupBox.Name = "LormeVexUIGroupBox";
			this.LormeVexUIGroupBox.TabStop = false;
			// 
			// UIPathTextBox
			// 
			resources.ApplyResources(this.UIPathTextBox, "UIPathTextBox");
			this.UIPathTextBox.Name = "UIPathTextBox";
			// 
			// UIPathLabel
			// 
			resources.ApplyResources(this.UIPathLabel, "UIPathLabel");
			this.UIPathLabel.Name = "UIPathLabel";
			// 
			// CreateCMSWebSiteControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.LormeVexUIGroupBox);
			this.Name = "CreateWebSiteControl";
			this.LormeVexUIGroupBox.ResumeLayout(false);
			this.LormeVexUIGroupBox.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion
	}
}
