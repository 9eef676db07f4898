namespace LormeVexServer.Install.UI.Controls
{
	partial class SelectAspectsToDeleteControl
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.GroupBox SiteOptionsGroupBox;
		private System.Windows.Forms.CheckBox DeleteApplicationPoolIfEmptyCheckBox;
		private System.Windows.Forms.CheckBox DeleteApplicationFilesFolderCheckBox;
		private System.Windows.Forms.GroupBox DatabaseOptionsGroupBox;
		private System.Windows.Forms.GroupBox LoginGroupBox;
		private System.Windows.Forms.TextBox DbLoginTextBox;
		private System.Windows.Forms.RadioButton DbAuthRadioButton;
		private System.Windows.Forms.RadioButton WindowsAuthRadioButton;
		private System.Windows.Forms.TextBox DbPasswordTextBox;
		private System.Windows.Forms.Label SqlPasswordLabel;
		private System.Windows.Forms.Label SqlLoginLabel;
		private System.Windows.Forms.CheckBox DeleteDatabaseLoginCheckBox;
		private System.Windows.Forms.CheckBox DeleteDatabaseCheckBox;
		private System.Windows.Forms.GroupBox ExternalOptionsGroupBox;
		private System.Windows.Forms.CheckBox DeleteExternalFilesCheckBox;
		private System.Windows.Forms.Label LoadingLabel;
		private System.Windows.Forms.CheckBox ForceDeleteReadOnlyApplicationFilesCheckBox;
		private System.Windows.Forms.CheckBox ForceDeleteReadOnlyExternalFilesCheckBox;
		private System.Windows.Forms.GroupBox RelatedWebSitesGroupBox;
		private System.Windows.Forms.ListView RelatedWebSitesListView;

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

		#region Component Designer generated code

		private void InitializeComponent()
		{
			this.SiteOptionsGroupBox = new System.Windows.Forms.GroupBox();
			this.ForceDeleteReadOnlyApplicationFilesCheckBox = new System.Windows.Forms.CheckBox();
			this.DeleteApplicationPoolIfEmptyCheckBox = new System.Windows.Forms.CheckBox();
			this.DeleteApplicationFilesFolderCheckBox = new System.Windows.Forms.CheckBox();
			this.DatabaseOptionsGroupBox = new System.Windows.Forms.GroupBox();
			this.LoginGroupBox = new System.Windows.Forms.GroupBox();
			this.DbLoginTextBox = new System.Windows.Forms.TextBox();
			this.DbAuthRadioButton = new System.Windows.Forms.RadioButton();
			this.WindowsAuthRadioButton = new System.Windows.Forms.RadioButton();
			this.DbPasswordTextBox = new System.Windows.Forms.TextBox();
			this.SqlPasswordLabel = new System.Windows.Forms.Label();
			this.SqlLoginLabel = new System.Windows.Forms.Label();
			this.DeleteDatabaseLoginCheckBox = new System.Windows.Forms.CheckBox();
			this.DeleteDatabaseCheckBox = new System.Windows.Forms.CheckBox();
			this.ExternalOptionsGroupBox = new System.Windows.Forms.GroupBox();
			this.ForceDeleteReadOnlyExternalFilesCheckBox = new System.Windows.Forms.CheckBox();
			this.DeleteExternalFilesCheckBox = new System.Windows.Forms.CheckBox();
			this.LoadingLabel = new System.Windows.Forms.Label();
			this.RelatedWebSitesGroupBox = new System.Windows.Forms.GroupBox();
			this.RelatedWebSitesListView = new System.Windows.Forms.ListView();
			this.SiteOptionsGroupBox.SuspendLayout();
			this.DatabaseOptionsGroupBox.SuspendLayout();
			this.LoginGroupBox.SuspendLayout();
			this.ExternalOptionsGroupBox.SuspendLayout();
			this.RelatedWebSitesGroupBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// SiteOptionsGroupBox
			// 
			this.SiteOptionsGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.SiteOptionsGroupBox.Controls.Add(this.ForceDeleteReadOnlyApplicationFilesCheckBox);
			this.SiteOptionsGroupBox.Controls.Add(this.DeleteApplicationPoolIfEmptyCheckBox);
			this.SiteOptionsGroupBox.Controls.Add(this.DeleteApplicationFilesFolderCheckBox);
			this.SiteOptionsGroupBox.Location = new System.Drawing.Point(2, 2);
			this.SiteOptionsGroupBox.Margin = new System.Windows.Forms.Padding(2);
			this.SiteOptionsGroupBox.Name = "SiteOptionsGroupBox";
			this.SiteOptionsGroupBox.Padding = new System.Windows.Forms.Padding(2);
			this.SiteOptionsGroupBox.Size = new System.Drawing.Size(548, 81);
			this.SiteOptionsGroupBox.TabIndex = 6;
			this.SiteOptionsGroupBox.TabStop = false;
			this.SiteOptionsGroupBox.Text = "Site Options";
			this.SiteOptionsGroupBox.Visible = false;
			// 
			// ForceDeleteReadOnlyApplicationFilesCheckBox
			// 
			this.ForceDeleteReadOnlyApplicationFilesCheckBox.AutoSize = true;
			this.ForceDeleteReadOnlyApplicationFilesCheckBox.Checked = true;
			this.ForceDeleteReadOnlyApplicationFilesCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
			this.ForceDeleteReadOnlyApplicationFilesCheckBox.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.ForceDeleteReadOnlyApplicationFilesCheckBox.Location = new System.Drawing.Point(250, 24);
			this.ForceDeleteReadOnlyApplicationFilesCheckBox.Margin = new System.Windows.Forms.Padding(2);
			this.ForceDeleteReadOnlyApplicationFilesCheckBox.Name = "ForceDeleteReadOnlyApplicationFilesCheckBox";
			this.ForceDeleteReadOnlyApplicationFilesCheckBox.Size = new System.Drawing.Size(152, 17);
			this.ForceDeleteReadOnlyApplicationFilesCheckBox.TabIndex = 2;
			this.ForceDeleteReadOnlyApplicationFilesCheckBox.Text = "Force delete read only files";
			this.ForceDeleteReadOnlyApplicationFilesCheckBox.UseVisualStyleBackColor = true;
			// 
			// DeleteApplicationPoolIfEmptyCheckBox
			// 
			this.DeleteApplicationPoolIfEmptyCheckBox.AutoSize = true;
			this.DeleteApplicationPoolIfEmptyCheckBox.Checked = true;
			this.DeleteApplicationPoolIfEmptyCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
			this.DeleteApplicationPoolIfEmptyCheckBox.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.DeleteApplicationPoolIfEmptyCheckBox.Location = new System.Drawing.Point(15, 46);
			this.DeleteApplicationPoolIfEmptyCheckBox.Margin = new System.Windows.Forms.Padding(2);
			this.DeleteApplicationPoolIfEmptyCheckBox.Name = "DeleteApplicationPoolIfEmptyCheckBox";
			this.DeleteApplicationPoolIfEmptyCheckBox.Size = new System.Drawing.Size(377, 17);
			this.DeleteApplicationPoolIfEmptyCheckBox.TabIndex = 1;
			this.DeleteApplicationPoolIfEmptyCheckBox.Text = "Delete the IIS Application Pool used (if not used by other web applications)";
			this.DeleteApplicationPoolIfEmptyCheckBox.UseVisualStyleBackColor = true;
			// 
			// DeleteApplicationFilesFolderCheckBox
			// 
			this.DeleteApplicationFilesFolderCheckBox.AutoSize = true;
			this.DeleteApplicationFilesFolderCheckBox.Checked = true;
			this.DeleteApplicationFilesFolderCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
			this.DeleteApplicationFilesFolderCheckBox.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.DeleteApplicationFilesFolderCheckBox.Location = new System.Drawing.Point(15, 24);
			this.DeleteApplicationFilesFolderCheckBox.Margin = new System.Windows.Forms.Padding(2);
			this.DeleteApplicationFilesFolderCheckBox.Name = "DeleteApplicationFilesFolderCheckBox";
			this.DeleteApplicationFilesFolderCheckBox.Size = new System.Drawing.Size(179, 17);
			this.DeleteApplicationFilesFolderCheckBox.TabIndex = 0;
			this.DeleteApplicationFilesFolderCheckBox.Text = "Delete the application files folder";
			this.DeleteApplicationFilesFolderCheckBox.UseVisualStyleBackColor = true;
			// 
			// DatabaseOptionsGroupBox
			// 
			this.DatabaseOptionsGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.DatabaseOptionsGroupBox.Controls.Add(this.LoginGroupBox);
			this.DatabaseOptionsGroupBox.Controls.Add(this.DeleteDatabaseLoginCheckBox);
			this.DatabaseOptionsGroupBox.Controls.Add(this.DeleteDatabaseCheckBox);
			this.DatabaseOptionsGroupBox.Location = new System.Drawing.Point(2, 87);
			this.DatabaseOptionsGroupBox.Margin = new System.Windows.Forms.Padding(2);
			this.DatabaseOptionsGroupBox.Name = "DatabaseOptionsGroupBox";
			this.DatabaseOptionsGroupBox.Padding = new System.Windows.Forms.Padding(2);
			this.DatabaseOptionsGroupBox.Size = new System.Drawing.Size(548, 241);
			this.DatabaseOptionsGroupBox.TabIndex = 7;
			this.DatabaseOptionsGroupBox.TabStop = false;
			this.DatabaseOptionsGroupBox.Text = "Database Options";
			this.DatabaseOptionsGroupBox.Visible = false;
			// 
			// LoginGroupBox
			// 
			this.LoginGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.LoginGroupBox.AutoSize = true;
			this.LoginGroupBox.Controls.Add(this.DbLoginTextBox);
			this.LoginGroupBox.Controls.Add(this.DbAuthRadioButton);
			this.LoginGroupBox.Controls.Add(this.WindowsAuthRadioButton);
			this.LoginGroupBox.Controls.Add(this.DbPasswordTextBox);
			this.LoginGroupBox.Controls.Add(this.SqlPasswordLabel);
			this.LoginGroupBox.Controls.Add(this.SqlLoginLabel);
			this.LoginGroupBox.Location = new System.Drawing.Point(15, 77);
			this.LoginGroupBox.Name = "LoginGroupBox";
			this.LoginGroupBox.Size = new System.Drawing.Size(513, 146);
			this.LoginGroupBox.TabIndex = 5;
			this.LoginGroupBox.TabStop = false;
			this.LoginGroupBox.Text = "Select the authentication mechanism to use when accessing the database server";
			// 
			// DbLoginTextBox
			// 
			this.DbLoginTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.DbLoginTextBox.Location = new System.Drawing.Point(137, 82);
			this.DbLoginTextBox.Name = "DbLoginTextBox";
			this.DbLoginTextBox.Size = new System.Drawing.Size(337, 20);
			this.DbLoginTextBox.TabIndex = 6;
			// 
			// DbAuthRadioButton
			// 
			this.DbAuthRadioButton.AutoSize = true;
			this.DbAuthRadioButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.DbAuthRadioButton.Location = new System.Drawing.Point(22, 51);
			this.DbAuthRadioButton.Name = "DbAuthRadioButton";
			this.DbAuthRadioButton.Size = new System.Drawing.Size(179, 17);
			this.DbAuthRadioButton.TabIndex = 5;
			this.DbAuthRadioButton.TabStop = true;
			this.DbAuthRadioButton.Text = "Database Server  Authentication";
			this.DbAuthRadioButton.UseVisualStyleBackColor = true;
			// 
			// WindowsAuthRadioButton
			// 
			this.WindowsAuthRadioButton.AutoSize = true;
			this.WindowsAuthRadioButton.Checked = true;
			this.WindowsAuthRadioButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.WindowsAuthRadioButton.Location = new System.Drawing.Point(22, 28);
			this.WindowsAuthRadioButton.Name = "WindowsAuthRadioButton";
			this.WindowsAuthRadioButton.Size = new System.Drawing.Size(140, 17);
			this.WindowsAuthRadioButton.TabIndex = 4;
			this.WindowsAuthRadioButton.TabStop = true;
			this.WindowsAuthRadioButton.Text = "Windows Authentication";
			this.WindowsAuthRadioButton.UseVisualStyleBackColor = true;
			// 
			// DbPasswordTextBox
			// 
			this.DbPasswordTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.DbPasswordTextBox.Location = new System.Drawing.Point(137, 107);
			this.DbPasswordTextBox.Name = "DbPasswordTextBox";
			this.DbPasswordTextBox.Size = new System.Drawing.Size(337, 20);
			this.DbPasswordTextBox.TabIndex = 7;
			this.DbPasswordTextBox.UseSystemPasswordChar = true;
			// 
			// SqlPasswordLabel
			// 
			this.SqlPasswordLabel.AutoSize = true;
			this.SqlPasswordLabel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.SqlPasswordLabel.Location = new System.Drawing.Point(39, 107);
			this.SqlPasswordLabel.Name = "SqlPasswordLabel";
			this.SqlPasswordLabel.Size = new System.Drawing.Size(56, 13);
			this.SqlPasswordLabel.TabIndex = 16;
			this.SqlPasswordLabel.Text = "Password:";
			// 
			// SqlLoginLabel
			// 
			this.SqlLoginLabel.AutoSize = true;
			this.SqlLoginLabel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.SqlLoginLabel.Location = new System.Drawing.Point(39, 82);
			this.SqlLoginLabel.Name = "SqlLoginLabel";
			this.SqlLoginLabel.Size = new System.Drawing.Size(36, 13);
			this.SqlLoginLabel.TabIndex = 14;
			this.SqlLoginLabel.Text = "Login:";
			// 
			// DeleteDatabaseLoginCheckBox
			// 
			this.DeleteDatabaseLoginCheckBox.AutoSize = true;
			this.DeleteDatabaseLoginCheckBox.Checked = true;
			this.DeleteDatabaseLoginCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
			this.DeleteDatabaseLoginCheckBox.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.DeleteDatabaseLoginCheckBox.Location = new System.Drawing.Point(15, 46);
			this.DeleteDatabaseLoginCheckBox.Margin = new System.Windows.Forms.Padding(2);
			this.DeleteDatabaseLoginCheckBox.Name = "DeleteDatabaseLoginCheckBox";
			this.DeleteDatabaseLoginCheckBox.Size = new System.Drawing.Size(237, 17);
			this.DeleteDatabaseLoginCheckBox.TabIndex = 1;
			this.DeleteDatabaseLoginCheckBox.Text = "Delete the database login used by LormeVexServer";
			this.DeleteDatabaseLoginCheckBox.UseVisualStyleBackColor = true;
			// 
			// DeleteDatabaseCheckBox
			// 
			this.DeleteDatabaseCheckBox.AutoSize = true;
			this.DeleteDatabaseCheckBox.Checked = true;
			this.DeleteDatabaseCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
			this.DeleteDatabaseCheckBox.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.DeleteDatabaseCheckBox.Location = new System.Drawing.Point(15, 24);
			this.DeleteDatabaseCheckBox.Margin = new System.Windows.Forms.Padding(2);
			this.DeleteDatabaseCheckBox.Name = "DeleteDatabaseCheckBox";
			this.DeleteDatabaseCheckBox.Size = new System.Drawing.Size(122, 17);
			this.DeleteDatabaseCheckBox.TabIndex = 0;
			this.DeleteDatabaseCheckBox.Text = "Delete the database";
			this.DeleteDatabaseCheckBox.UseVisualStyleBackColor = true;
			this.DeleteDatabaseCheckBox.CheckedChanged += new System.EventHandler(this.DeleteDatabaseCheckBox_CheckedChanged);
			// 
			// ExternalOptionsGroupBox
			// 
			this.ExternalOptionsGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.ExternalOptionsGroupBox.Controls.Add(this.ForceDeleteReadOnlyExternalFilesCheckBox);
			this.ExternalOptionsGroupBox.Controls.Add(this.DeleteExternalFilesCheckBox);
			this.ExternalOptionsGroupBox.Location = new System.Drawing.Point(2, 332);
			this.ExternalOptionsGroupBox.Margin = new System.Windows.Forms.Padding(2);
			this.ExternalOptionsGroupBox.Name = "ExternalOptionsGroupBox";
			this.ExternalOptionsGroupBox.Padding = new System.Windows.Forms.Padding(2);
			this.ExternalOptionsGroupBox.Size = new System.Drawing.Size(548, 62);
			this.ExternalOptionsGroupBox.TabIndex = 8;
			this.ExternalOptionsGroupBox.TabStop = false;
			this.ExternalOptionsGroupBox.Text = "External Folders and Files";
			this.ExternalOptionsGroupBox.Visible = false;
			// 
			// ForceDeleteReadOnlyExternalFilesCheckBox
			// 
			this.ForceDeleteReadOnlyExternalFilesCheckBox.AutoSize = true;
			this.ForceDeleteReadOnlyExternalFilesCheckBox.Checked = true;
			this.ForceDeleteReadOnlyExternalFilesCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
			this.ForceDeleteReadOnlyExternalFilesCheckBox.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.ForceDeleteReadOnlyExternalFilesCheckBox.Location = new System.Drawing.Point(286, 24);
			this.ForceDeleteReadOnlyExternalFilesCheckBox.Margin = new System.Windows.Forms.Padding(2);
			this.ForceDeleteReadOnlyExternalFilesCheckBox.Name = "ForceDeleteReadOnlyExternalFilesCheckBox";
			this.ForceDeleteReadOnlyExternalFilesCheckBox.Size = new System.Drawing.Size(152, 17);
			this.ForceDeleteReadOnlyExternalFilesCheckBox.TabIndex = 3;
			this.ForceDeleteReadOnlyExternalFilesCheckBox.Text = "Force delete read only files";
			this.ForceDeleteReadOnlyExternalFilesCheckBox.UseVisualStyleBackColor = true;
			// 
			// DeleteExternalFilesCheckBox
			// 
			this.DeleteExternalFilesCheckBox.AutoSize = true;
			this.DeleteExternalFilesCheckBox.Checked = true;
			this.DeleteExternalFilesCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
			this.DeleteExternalFilesCheckBox.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.DeleteExternalFilesCheckBox.Location = new System.Drawing.Point(15, 24);
			this.DeleteExternalFilesCheckBox.Margin = new System.Windows.Forms.Padding(2);
			this.DeleteExternalFilesCheckBox.Name = "DeleteExternalFilesCheckBox";
			this.DeleteExternalFilesCheckBox.Size = new System.Drawing.Size(231, 17);
			this.DeleteExternalFilesCheckBox.TabIndex = 0;
			this.DeleteExternalFilesCheckBox.Text = "Delete external files (e.g. uploaded content)";
			this.DeleteExternalFilesCheckBox.UseVisualStyleBackColor = true;
			// 
			// LoadingLabel
			// 
			this.LoadingLabel.BackColor = System.Drawing.Color.Transparent;
			this.LoadingLabel.Cursor = System.Windows.Forms.Cursors.AppStarting;
			this.LoadingLabel.Dock = System.Windows.Forms.DockStyle.Top;
			this.LoadingLabel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.LoadingLabel.Location = new System.Drawing.Point(0, 0);
			this.LoadingLabel.Margin = new System.Windows.Forms.Padding(100);
			this.LoadingLabel.Name = "LoadingLabel";
			this.LoadingLabel.Size = new System.Drawing.Size(552, 230);
			this.LoadingLabel.TabIndex = 9;
			this.LoadingLabel.Text = "Please wait - checking database connection...";
			this.LoadingLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// RelatedWebSitesGroupBox
			// 
			this.RelatedWebSitesGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.RelatedWebSitesGroupBox.Controls.Add(this.RelatedWebSitesListView);
			this.RelatedWebSitesGroupBox.Location = new System.Drawing.Point(3, 399);
			this.RelatedWebSitesGroupBox.Name = "RelatedWebSitesGroupBox";
			this.RelatedWebSitesGroupBox.Size = new System.Drawing.Size(550, 100);
			this.RelatedWebSitesGroupBox.TabIndex = 11;
			this.RelatedWebSitesGroupBox.TabStop = false;
			this.RelatedWebSitesGroupBox.Text = "Related Web Sites to delete";
			this.RelatedWebSitesGroupBox.Visible = false;
			// 
			// RelatedWebSitesListView
			// 
			this.RelatedWebSitesListView.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.RelatedWebSitesListView.CheckBoxes = true;
			this.RelatedWebSitesListView.Location = new System.Drawing.Point(16, 19);
			this.RelatedWebSitesListView.Name = "RelatedWebSitesListView";
			this.RelatedWebSitesListView.Size = new System.Drawing.Size(512, 75);
			this.RelatedWebSitesListView.TabIndex = 0;
			this.RelatedWebSitesListView.UseCompatibleStateImageBehavior = false;
			this.RelatedWebSitesListView.View = System.Windows.Forms.View.List;
			// 
			// SelectAspectsToDeleteControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.RelatedWebSitesGroupBox);
			this.Controls.Add(this.LoadingLabel);
			this.Controls.Add(this.ExternalOptionsGroupBox);
			this.Controls.Add(this.DatabaseOptionsGroupBox);
			this.Controls.Add(this.SiteOptionsGroupBox);
			this.Name = "SelectAspectsToDeleteControl";
			this.Size = new System.Drawing.Size(552, 505);
			this.SiteOptionsGroupBox.ResumeLayout(false);
			this.SiteOptionsGroupBox.PerformLayout();
			this.DatabaseOptionsGroupBox.ResumeLayout(false);
			this.DatabaseOptionsGroupBox.PerformLayout();
			this.LoginGroupBox.ResumeLayout(false);
			this.LoginGroupBox.PerformLayout();
			this.ExternalOptionsGroupBox.ResumeLayout(false);
			this.ExternalOptionsGroupBox.PerformLayout();
			this.RelatedWebSitesGroupBox.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		#endregion
	}
}
