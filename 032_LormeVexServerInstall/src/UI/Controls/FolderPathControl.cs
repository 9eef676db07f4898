using System;
using System.Windows.Forms;
using System.IO;

using LormeVexServer.Install.Properties;
using LormeVexServer.Install.WebServer;
using LormeVexServer.Install.Extensions;

namespace LormeVexServer.Install.UI.Controls
{
	/// <summary>
	/// A control for choosing a directory to be used by the installer.
	/// </summary>
	public partial class FolderPathControl : UserControl
	{
		#region Fields
		/// <summary>
		/// Remembers that the user accepted a non-empty folder. Any text change resets it.
		/// </summary>
		private bool _acknowledgedVppPathNotEmpty = false;
		private WriteProtectedControlContainer _pathContainer;
		private string originalTitle;
		private CreateWebSiteControl _siteControl;
		private Lazy<string> _sitePath;
		#endregion

		#region Constructor (to set up initial values)
		/// <summary>
		/// Creates a folder path control.
		/// </summary>
		/// <param name="wizard">The wizard that the control should be displayed on.</param>
		/// <param name="siteControl">The control that should be used to retrieve the current target WebSite</param>
		public FolderPathControl(WizardBase wizard, CreateWebSiteControl siteControl)
		{
			InitializeComponent();

			originalTitle = FolderGroupBox.Text;
			
			_pathContainer = new WriteProtectedTextBoxContainer(PathTextBox);
			_siteControl = siteControl;
	
			// Setup event handling
			wizard.ValidatingStep += new EventHandler<StepValidationEventArgs>(Wizard_ValidatingStep);
		}

		/// <summary>
		/// Creates a folder path control.
		/// </summary>
		/// <param name="wizard">The wizard that the control should be displayed on.</param>
		/// <param name="sitePath">The path of the target web site, read when the page is validated.</param>
		public FolderPathControl(WizardBase wizard, Lazy<string> sitePath)
			: this(wizard, (CreateWebSiteControl)null)
		{
			_sitePath = sitePath;
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets or sets the path selected in the install control.
		/// </summary>
		public string Path
		{
			get
			{
				// Readers always get the trimmed text. The setter stores the value as given.
				return _pathContainer.Text.Trim();
			}
			set
			{
				_pathContainer.Text = value;
			}
		}
		/// <summary>
		/// Sets the folder display name to be used in the group box header.
		/// </summary>
		public string FolderDisplayName
		{
			set
			{
				// originalTitle is a format string. For example, "{0} Folder" with "Data" becomes
				// "Data Folder".
				FolderGroupBox.Text = string.Format(originalTitle, value);
			}
		}

		/// <summary>
		/// Gets or sets whether a folder that already holds files or folders is accepted without
		/// asking the user.
		/// </summary>
		public bool AllowNonEmptyDirectory { get; set; }
		#endregion

		#region Class event handling
		/// <summary>
		/// Checks run in this order: empty, rooted, under the chosen site, under any IIS site, then
		/// non-empty. The first failure stops the later checks.
		/// </summary>
		private void Wizard_ValidatingStep(object sender, StepValidationEventArgs e)
		{
			if (this == e.CurrentPage)
			{
				ErrorProvider.Clear();

				PathTextBox.Text = PathTextBox.Text.Trim();
				if (PathTextBox.Text.Length == 0)
				{
					ErrorProvider.SetError(PathTextBox, Resources.ValueRequired);
					e.Error = true;
					return;
				}
				// A relative path is rejected so that DirectoryInfo never resolves it against the
				// current directory.
				if (!System.IO.Path.IsPathRooted(PathTextBox.Text))
				{
					ErrorProvider.SetError(PathTextBox, Resources.InvalidPath);
					e.Error = true;
					return;
				}

				try
				{
					bool doTest = true;
					DirectoryInfo dirInfo = new DirectoryInfo(PathTextBox.Text);

					string sitePath = _siteControl != null ? _siteControl.SitePath : (_sitePath != null ? _sitePath.Value : null);
					if (sitePath != null)
					{
						DirectoryInfo siteDirInfo = new DirectoryInfo(sitePath);
						DirectoryInfo vppDirInfo = new DirectoryInfo(PathTextBox.Text);
						// The folder is rejected if it equals the site folder (ignoring case),
						// lies inside it, or its text starts with the site path text
						// (case-sensitive).
						if (string.Compare(siteDirInfo.FullName, vppDirInfo.FullName, true) == 0 || siteDirInfo.Contains(vppDirInfo) || PathTextBox.Text.StartsWith(sitePath))
						{
							ErrorProvider.SetError(PathTextBox, string.Format(Resources.PathUnderSitePathFormat, siteDirInfo.Name));
							e.Error = true;
							doTest = false;
						}
					}

					if (doTest && !ValidatePathNotUnderWebSite())
					{
						e.Error = true;
						doTest = false;
					}

					if (doTest && !AllowNonEmptyDirectory)
					{
						if (dirInfo.Exists)
						{
							if (dirInfo.GetDirectories().Length > 0
							   || dirInfo.GetFiles().Length > 0)
							{
								// The user is asked only once per path. Yes is remembered, so
								// later validations pass without a prompt until the text changes.
								if (!_acknowledgedVppPathNotEmpty)
								{
									if (MessageBox.Show(string.Format(Resources.FolderNotEmptyWarningFormat, dirInfo.FullName), Resources.WarningCaption,
										MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1) == DialogResult.Yes )
									{
										_acknowledgedVppPathNotEmpty = true;
									}
									else
									{
										ErrorProvider.SetError(PathTextBox, Resources.FolderNotEmpty);
										e.Error = true;									
									}
								}
							}
						}
					}
				}
				catch (Exception ex)
				{
					// Any exception, for example from reading IIS or listing the folder, is shown
					// on the text box and blocks the step.
					ErrorProvider.SetError(PathTextBox, ex.Message);
					e.Error = true;
				}
			}
		}

		private void BrowseButton_Click(object sender, EventArgs e)
		{
			if (FolderBrowserDialog.ShowDialog(this) == DialogResult.OK)
			{
				PathTextBox.Text = FolderBrowserDialog.SelectedPath;
			}
		}
		private void VppPathTextBox_TextChanged(object sender, EventArgs e)
		{
			_acknowledgedVppPathNotEmpty = false;
		}
		#endregion

		#region Private methods
		private bool ValidatePathNotUnderWebSite()
		{
			IIS server = new IIS();

			// Stops at the first site that contains the folder. That check has already set the
			// error text.
			foreach (WebApplication app in server.Sites)
			{
				if (!ValidatePathNotUnderWebSite(app))
				{
					return false;
				}
			}
			return true;
		}

		private bool ValidatePathNotUnderWebSite(WebApplication app)
		{
			// Environment variables are expanded so that paths such as
			// %SystemDrive%\inetpub\wwwroot compare correctly.
			DirectoryInfo siteDirInfo = new DirectoryInfo(Environment.ExpandEnvironmentVariables(app.PhysicalPath));
			DirectoryInfo vppDirInfo = new DirectoryInfo(PathTextBox.Text);
			if (string.Compare(siteDirInfo.FullName, vppDirInfo.FullName, true) == 0 || siteDirInfo.Contains(vppDirInfo))
			{
				// The error names the site, with the application appended when there is one, as in
				// "Site\App".
				string errorSitePath = app.SiteName;
				if (!string.IsNullOrEmpty(app.ApplicationName))
				{
					errorSitePath += "\\";
					errorSitePath += app.ApplicationName;
				}
				ErrorProvider.SetError(PathTextBox, string.Format(Resources.PathUnderSitePathFormat, errorSitePath));
				return false;
			}
			return true;
		}
		#endregion
	}
}
