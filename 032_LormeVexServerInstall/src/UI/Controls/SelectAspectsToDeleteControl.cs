#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using LormeVexServer.Install.Database;
using LormeVexServer.Install.WebServer;

#endregion

namespace LormeVexServer.Install.UI.Controls
{
	public partial class SelectAspectsToDeleteControl : UserControl
	{
		#region Constructors

		/// <summary>
		/// The designer starts every delete and force-delete box checked, with Windows
		/// authentication selected. LoadForm unchecks what is missing.
		/// </summary>
		public SelectAspectsToDeleteControl()
		{
			this.InitializeComponent();
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets a value indicating whether to delete the application pool if empty.
		/// </summary>
		/// <value>
		///     <c>true</c> if [delete application pool if empty]; otherwise, <c>false</c>.
		/// </value>
		public bool DeleteApplicationPoolIfEmpty
		{
			get { return this.DeleteApplicationPoolIfEmptyCheckBox.Checked; }
			set { this.DeleteApplicationPoolIfEmptyCheckBox.Checked = value;}
		}

		/// <summary>
		/// Gets a value indicating whether [delete application files folder].
		/// </summary>
		/// <value>
		/// 	<c>true</c> if [delete application files folder]; otherwise, <c>false</c>.
		/// </value>
		public bool DeleteApplicationFilesFolder
		{
			get { return this.DeleteApplicationFilesFolderCheckBox.Checked; }
            set { this.DeleteApplicationFilesFolderCheckBox.Checked = value; }
		}

        /// <summary>
        /// Gets a value indicating whether [force delete read only application files].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [force delete read only application files]; otherwise, <c>false</c>.
        /// </value>
        public bool ForceDeleteReadOnlyApplicationFiles
        {
            get { return this.ForceDeleteReadOnlyApplicationFilesCheckBox.Checked; }
            set { this.ForceDeleteReadOnlyApplicationFilesCheckBox.Checked = value; }
        }

		/// <summary>
		/// Gets or sets a value indicating whether [delete database].
		/// </summary>
		/// <value><c>true</c> if [delete database]; otherwise, <c>false</c>.</value>
		public bool DeleteDatabase
		{
			get { return this.DeleteDatabaseCheckBox.Checked; }
			set { this.DeleteDatabaseCheckBox.Checked = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether [delete database login].
		/// </summary>
		/// <value>
		/// 	<c>true</c> if [delete database login]; otherwise, <c>false</c>.
		/// </value>
		public bool DeleteDatabaseLogin
		{
            get { return this.DeleteDatabaseLoginCheckBox.Checked; }
			set { this.DeleteDatabaseLoginCheckBox.Checked = value; }
		}

		/// <summary>
		/// Gets a value indicating whether [delete external files path].
		/// </summary>
		/// <value>
		/// 	<c>true</c> if [delete external files path]; otherwise, <c>false</c>.
		/// </value>
		public bool DeleteExternalFiles
		{
			get { return this.DeleteExternalFilesCheckBox.Checked; }
            set { this.DeleteExternalFilesCheckBox.Checked = value; }
		}

        /// <summary>
        /// Gets a value indicating whether [force delete read only external files].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [force delete read only external files]; otherwise, <c>false</c>.
        /// </value>
        public bool ForceDeleteReadOnlyExternalFiles
        {
            get { return this.ForceDeleteReadOnlyExternalFilesCheckBox.Checked; }
            set { this.ForceDeleteReadOnlyExternalFilesCheckBox.Checked = value; }
        }

		/// <summary>
		/// Gets or sets a value indicating whether [use windows authentication].
		/// </summary>
		/// <value>
		/// 	<c>true</c> if [use windows authentication]; otherwise, <c>false</c>.
		/// </value>
		public bool UseWindowsAuthentication
		{
			// A false result means database server authentication is selected, since both radio
			// buttons share the login group.
			get { return this.WindowsAuthRadioButton.Checked; }
			set { this.WindowsAuthRadioButton.Checked = value; }
		}

		/// <summary>
		/// Gets or sets the database login name.
		/// </summary>
		/// <value>The database login name.</value>
		public string DatabaseLoginName
		{
			get { return this.DbLoginTextBox.Text; }
			set { this.DbLoginTextBox.Text = value; }
		}

		/// <summary>
		/// Gets or sets the database password.
		/// </summary>
		/// <value>The database password.</value>
		public string DatabasePassword
		{
			get { return this.DbPasswordTextBox.Text; }
			set { this.DbPasswordTextBox.Text = value; }
		}

        /// <summary>
        /// Gets or sets the delete external files check box text.
        /// </summary>
        /// <value>The delete external files check box text.</value>
        public string DeleteExternalFilesCheckBoxText
        {
            get { return this.DeleteExternalFilesCheckBox.Text; }
            set { this.DeleteExternalFilesCheckBox.Text = value; }
        }

        /// <summary>
        /// Gets or sets the external options group box text.
        /// </summary>
        /// <value>The external options group box text.</value>
        public string ExternalOptionsGroupBoxText
        {
            get { return this.ExternalOptionsGroupBox.Text; }
            set { this.ExternalOptionsGroupBox.Text = value; }
        }

		/// <summary>
		/// Builds a new list on each read, holding only the checked entries in list order. It is
		/// empty when nothing is checked.
		/// </summary>
		public IList<WebApplication> RelatedWebSitesToDelete
		{
			get
			{
				List<WebApplication> Result = new List<WebApplication>();
				foreach (ListViewItem Item in this.RelatedWebSitesListView.Items)
				{
					if (Item.Checked)
						Result.Add(Item.Tag as WebApplication);
				}
				return Result;
			}
		}

		#endregion

		#region Event Handling

		/// <summary>
		/// Deletes the database check box_ checked changed.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        void DeleteDatabaseCheckBox_CheckedChanged(object sender, EventArgs e)
		{
            // Login deletion is only offered with database deletion. The box is cleared before it
            // is disabled, so a disabled box never reports true.
            if (!this.DeleteDatabaseCheckBox.Checked)
                this.DeleteDatabaseLoginCheckBox.Checked = false;
            this.DeleteDatabaseLoginCheckBox.Enabled = this.DeleteDatabaseCheckBox.Checked;
			this.LoginGroupBox.Enabled = this.DeleteDatabaseCheckBox.Checked;
		}
		#endregion

		#region Methods

        /// <summary>
        /// Loads the form.
        /// </summary>
        /// <param name="physicalPath">The physical path.</param>
        /// <param name="connectionString">The connection string.</param>
        /// <param name="siteDbProvider">The database provider name of the site.</param>
        /// <param name="externalFolderPath">The external folder path.</param>
		public void LoadForm(string physicalPath, string connectionString, string siteDbProvider, string externalFolderPath)
		{
			// With no related sites, the related sites group is shown with an empty list.
			this.LoadForm(physicalPath, connectionString, siteDbProvider, externalFolderPath, null);
		}

        public void LoadForm(string physicalPath, string connectionString, string siteDbProvider, string externalFolderPath, IList<WebApplication> relatedWebSitesToDelete)
        {
            // Repaints at once so the loading label shows before the checks below run on this
            // thread.
            Refresh();

            // A null or empty path, or a folder that does not exist, disables the site options and
            // unchecks folder deletion. The application pool check box keeps its value.
            bool pathExists = !string.IsNullOrEmpty(physicalPath) && Directory.Exists(physicalPath);
			if (!pathExists)
			{
				SiteOptionsGroupBox.Enabled = false;
				DeleteApplicationFilesFolderCheckBox.Checked = false;
			}

			// The designer starts every group hidden. Each one is shown here, whether or not it
			// was disabled above.
			SiteOptionsGroupBox.Visible = true;
			bool dbExists = DatabaseConnectionFactory.IsValidConnection(connectionString, siteDbProvider);
            // Database options are disabled for the Oracle.DataAccess.Client provider even when
            // the connection is valid. The name match ignores case under the current culture.
            if (!dbExists || String.Compare(siteDbProvider, "Oracle.DataAccess.Client", StringComparison.CurrentCultureIgnoreCase) == 0)
            {
                DeleteDatabaseCheckBox.Checked = false;
                DatabaseOptionsGroupBox.Enabled = false;
            }

            DatabaseOptionsGroupBox.Visible = true;

            bool extFolderExists = !string.IsNullOrEmpty(externalFolderPath) && Directory.Exists(externalFolderPath);
            if (!extFolderExists)
            {
                DeleteExternalFilesCheckBox.Checked = false;
                ExternalOptionsGroupBox.Enabled = false;
            }

			ExternalOptionsGroupBox.Visible = true;

			RelatedWebSitesGroupBox.Visible = true;
			// Clearing first keeps repeated calls from adding the same sites twice.
			RelatedWebSitesListView.Clear();
			if (relatedWebSitesToDelete != null && relatedWebSitesToDelete.Count > 0)
			{
				foreach (WebApplication Application in relatedWebSitesToDelete)
				{
					string Name = String.Format("{0} ({1})", Application.SiteName, Application.Bindings[0].ToUri().ToString());
					ListViewItem Item = new System.Windows.Forms.ListViewItem(Name);
					// Every related site starts selected for deletion.
					Item.Checked = true;
					Item.Tag = Application;
					RelatedWebSitesListView.Items.Add(Item);
				}
			}

            // The loading label is docked over the top of the control. It is hidden only once all
            // checks have finished.
            LoadingLabel.Visible = false;
		}
		#endregion
	}
}
