/*
 * Offers the choices for removing a web application: its files folder and application pool, its
 * database and database login, and its VPP folders. Each public property reads and writes one
 * checkbox, radio button or text box directly. InitializeForm probes the physical path, the
 * database connection and the "Page Files" VPP folder. For each one not found it clears the main
 * option and disables that group, then shows the group. Clearing database deletion also clears and
 * locks login deletion and the credentials.
 */
using LormeVexServer.Install.WebServer;
using LormeVexServer.Install.SqlServer;
using System;
using System.IO;
using System.Windows.Forms;

namespace LormeVexServer.Install.Wizard.Controls {
	public partial class DeleteWebSiteControl : UserControl {
		public DeleteWebSiteControl() {
			InitializeComponent();
		}

		public bool DeleteApplicationPoolIfEmpty {
			get { return DeleteApplicationPoolIfEmptyCheckBox.Checked; }
			set { DeleteApplicationPoolIfEmptyCheckBox.Checked = value; }
		}

		public bool DeleteApplicationFilesFolder {
			get { return DeleteApplicationFilesFolderCheckBox.Checked; }
			set { DeleteApplicationFilesFolderCheckBox.Checked = value; }
		}

		public bool DeleteDatabase {
			get { return DeleteDatabaseCheckBox.Checked; }
			set { DeleteDatabaseCheckBox.Checked = value; }
		}

		public bool DeleteDatabaseLogin {
			get { return DeleteDatabaseLoginCheckBox.Checked; }
			set { DeleteDatabaseLoginCheckBox.Checked = value; }
		}

		public bool DeleteVppFolders {
			get { return DeleteVppFoldersCheckBox.Checked; }
			set { DeleteVppFoldersCheckBox.Checked = value; }
		}

		public bool UseWindowsAuthentication {
			get { return WindowsAuthRadioButton.Checked; }
			set { WindowsAuthRadioButton.Checked = value; }
		}

		public string DatabaseLoginName {
			get { return DbLoginTextBox.Text; }
			set { DbLoginTextBox.Text = value; }
		}

		public string DatabasePassword {
			get { return DbPasswordTextBox.Text; }
			set { DbPasswordTextBox.Text = value; }
		}

		/// <summary>
		/// Keeps login deletion tied to database deletion. Clearing the database box clears and
		/// disables the login box and the credentials group. Checking it again re-enables them but
		/// leaves the login box unchecked.
		/// </summary>
		private void DeleteDatabaseCheckBox_CheckedChanged(object sender, EventArgs e) {
			if (!DeleteDatabaseCheckBox.Checked)
				DeleteDatabaseLoginCheckBox.Checked = false;

			DeleteDatabaseLoginCheckBox.Enabled = DeleteDatabaseCheckBox.Checked;
			LoginGroupBox.Enabled = DeleteDatabaseCheckBox.Checked;
		}

		public void InitializeForm(WebApplication webApplication) {
			// Refresh repaints the loading label at once, before the checks below run on this
			// thread.
			LoadingLabel.Refresh();

			// When the folder is missing, the whole site group is disabled. The application pool
			// option keeps its current value but can no longer be changed.
			var virtualFolderFound = Directory.Exists(webApplication.PhysicalPath);
			if (!virtualFolderFound) {
				DeleteApplicationFilesFolderCheckBox.Checked = false;
				SiteOptionsGroupBox.Enabled = false;
			}
			SiteOptionsGroupBox.Visible = true;

			// When the box was checked, clearing it here fires
			// DeleteDatabaseCheckBox_CheckedChanged, which also clears login deletion.
			var databaseFound = SqlServerDiscovery.TestConnection(webApplication.SiteDbConnectionString);
			if (!databaseFound) {
				DeleteDatabaseCheckBox.Checked = false;
				DatabaseOptionsGroupBox.Enabled = false;
			}
			DatabaseOptionsGroupBox.Visible = true;

			// Only the "Page Files" VPP path is probed to decide whether the VPP option is
			// offered.
			var pageFilesFolderFound = Directory.Exists(webApplication.GetVppPhysicalPath("Page Files"));
			if (!pageFilesFolderFound) {
				DeleteVppFoldersCheckBox.Checked = false;
				VppOptionsGroupBox.Enabled = false;
			}
			VppOptionsGroupBox.Visible = true;

			LoadingLabel.Visible = false;
		}
	}
}
