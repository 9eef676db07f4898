using System.Windows.Forms;
using System;
namespace LormeVexServer.Install.Wizard.Controls
{
	partial class DeleteWebSiteControl
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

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

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DeleteWebSiteControl));
			this.SiteOptionsGroupBox = new System.Windows.Forms.GroupBox();
			this.DeleteApplicationPoolIfEmptyCheckBox = new System.Windows.Forms.CheckBox();
			this.DeleteApplicationFilesFolderCheckBox = new System.Windows.Forms.CheckBox();
			this.DatabaseOptionsGroupBox = new System.Windows.Forms.GroupBox();
			this.LoginGroupBox = new System.Windows.Forms.GroupBox();
			this.DbLoginTextBox = new System.Windows.Forms.TextBox();
			this.DbAuthRadioButton = new System.Windows.Forms.RadioButton();
			this.WindowsAuthRadioButton = new System.Windows.Forms.RadioButton();
			this.DbPasswordTextBox = new System.Windows.Forms.TextBox();
			this.SQLPasswordLabel = new System.Windows.Forms.Label();
			this.SQLLoginLabel = new System.Windows.Forms.Label();
			this.DeleteDatabaseLoginCheckBox = new System.Windows.Forms.CheckBox();
			this.DeleteDatabaseCheckBox = new System.Windows.Forms.CheckBox();
			this.VppOptionsGroupBox = new System.Windows.Forms.GroupBox();
			this.DeleteVppFoldersCheckBox = new System.Windows.Forms.CheckBox();
			this.LoadingLabel = new System.Windows.Forms.Label();
			this.SiteOptionsGroupBox.SuspendLayout();
			this.DatabaseOptionsGroupBox.SuspendLayout();
			this.LoginGroupBox.SuspendLayout();
			this.VppOptionsGroupBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// SiteOptionsGroupBox
			// 
			resources.ApplyResources(this.SiteOptionsGroupBox, "SiteOptionsGroupBox");
			this.SiteOptionsGroupBox.Controls.Add(this.DeleteApplicationPoolIfEmptyCheckBox);
			this.SiteOptionsGroupBox.Controls.Add(this.DeleteApplicationFilesFolderCheckBox);
			this.SiteOptionsGroupBox.Name = "SiteOptionsGroupBox";
			this.SiteOptionsGroupBox.TabStop = false;
			// 
			// DeleteApplicationPoolIfEmptyCheckBox
			// 
			resources.ApplyResources(this.DeleteApplicationPoolIfEmptyCheckBox, "DeleteApplicationPoolIfEmptyCheckBox");
			this.DeleteApplicationPoolIfEmptyCheckBox.Checked = true;
			this.DeleteApplicationPoolIfEmptyCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
			this.DeleteApplicationPoolIfEmptyCheckBox.Name = "DeleteApplicationPoolIfEmptyCheckBox";
			this.DeleteApplicationPoolIfEmptyCheckBox.UseVisualStyleBackColor = true;
			// 
			// DeleteApplicationFilesFolderCheckBox
			// 
			resources.ApplyResources(this.DeleteApplicationFilesFolderCheckBox, "DeleteApplicationFilesFolderCheckBox");
			this.DeleteApplicationFilesFolderCheckBox.Checked = true;
			this.DeleteApplicationFilesFolderCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
			this.DeleteApplicationFilesFolderCheckBox.Name = "DeleteApplicationFilesFolderCheckBox";
			this.DeleteApplicationFilesFolderCheckBox.UseVisualStyleBackColor = true;
			// 
			// DatabaseOptionsGroupBox
			// 
			resources.ApplyResources(this.DatabaseOptionsGroupBox, "DatabaseOptionsGroupBox");
			this.DatabaseOptionsGroupBox.Controls.Add(this.LoginGroupBox);
			this.DatabaseOptionsGroupBox.Controls.Add(this.DeleteDatabaseLoginCheckBox);
			this.DatabaseOptionsGroupBox.Controls.Add(this.DeleteDatabaseCheckBox);
			this.DatabaseOptionsGroupBox.Name = "DatabaseOptionsGroupBox";
			this.DatabaseOptionsGroupBox.TabStop = false;
			// 
			// LoginGroupBox
			// 
			resources.ApplyResources(this.LoginGroupBox, "LoginGroupBox");
			this.LoginGroupBox.Controls.Add(this.DbLoginTextBox);
			this.LoginGroupBox.Controls.Add(this.DbAuthRadioButton);
			this.LoginGroupBox.Controls.Add(this.WindowsAuthRadioButton);
			this.LoginGroupBox.Controls.Add(this.DbPasswordTextBox);
			this.LoginGroupBox.Controls.Add(this.SQLPasswordLabel);
			this.LoginGroupBox.Controls.Add(this.SQLLoginLabel);
			this.LoginGroupBox.Name = "LoginGroupBox";
			this.LoginGroupBox.TabStop = false;
			// 
			// DbLoginTextBox
			// 
			resources.ApplyResources(this.DbLoginTextBox, "DbLoginTextBox");
			this.DbLoginTextBox.Name = "DbLoginTextBox";
			// 
			// DbAuthRadioButton
			// 
			resources.ApplyResources(this.DbAuthRadioButton, "DbAuthRadioButton");
			this.DbAuthRadioButton.Name = "DbAuthRadioButton";
			this.DbAuthRadioButton.TabStop = true;
			this.DbAuthRadioButton.UseVisualStyleBackColor = true;
			// 
			// WindowsAuthRadioButton
			// 
			resources.ApplyResources(this.WindowsAuthRadioButton, "WindowsAuthRadioButton");
			this.WindowsAuthRadioButton.Checked = true;
			this.WindowsAuthRadioButton.Name = "WindowsAuthRadioButton";
			this.WindowsAuthRadioButton.TabStop = true;
			this.WindowsAuthRadioButton.UseVisualStyleBackColor = true;
			// 
			// DbPasswordTextBox
			// 
			resources.ApplyResources(this.DbPasswordTextBox, "DbPasswordTextBox");
			this.DbPasswordTextBox.Name = "DbPasswordTextBox";
			this.DbPasswordTextBox.UseSystemPasswordChar = true;
			// 
			// SQLPasswordLabel
			// 
			resources.ApplyResources(this.SQLPasswordLabel, "SQLPasswordLabel");
			this.SQLPasswordLabel.Name = "SQLPasswordLabel";
			// 
			// SQLLoginLabel
			// 
			resources.ApplyResources(this.SQLLoginLabel, "SQLLoginLabel");
			this.SQLLoginLabel.Name = "SQLLoginLabel";
			// 
			// DeleteDatabaseLoginCheckBox
			// 
			resources.ApplyResources(this.DeleteDatabaseLoginCheckBox, "DeleteDatabaseLoginCheckBox");
			this.DeleteDatabaseLoginCheckBox.Checked = true;
			this.DeleteDatabaseLoginCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
			this.DeleteDatabaseLoginCheckBox.Name = "DeleteDatabaseLoginCheckBox";
			this.DeleteDatabaseLoginCheckBox.UseVisualStyleBackColor = true;
			// 
			// DeleteDatabaseCheckBox
			// 
			resources.ApplyResources(this.DeleteDatabaseCheckBox, "DeleteDatabaseCheckBox");
			this.DeleteDatabaseCheckBox.Checked = true;
			this.DeleteDatabaseCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
			this.DeleteDatabaseCheckBox.Name = "DeleteDatabaseCheckBox";
			this.DeleteDatabaseCheckBox.UseVisualStyleBackColor = true;
			this.DeleteDatabaseCheckBox.CheckedChanged += new System.EventHandler(this.DeleteDatabaseCheckBox_CheckedChanged);
			// 
			// VppOptionsGroupBox
			// 
			resources.ApplyResources(this.VppOptionsGroupBox, "VppOptionsGroupBox");
			this.VppOptionsGroupBox.Controls.Add(this.DeleteVppFoldersCheckBox);
			this.VppOptionsGroupBox.Name = "VppOptionsGroupBox";
			this.VppOptionsGroupBox.TabStop = false;
			// 
			// DeleteVppFoldersCheckBox
			// 
			resources.ApplyResources(this.DeleteVppFoldersCheckBox, "DeleteVppFoldersCheckBox");
			this.DeleteVppFoldersCheckBox.Checked = true;
			this.DeleteVppFoldersCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
			this.DeleteVppFoldersCheckBox.Name = "DeleteVppFoldersCheckBox";
			this.DeleteVppFoldersCheckBox.UseVisualStyleBackColor = true;
			// 
			// LoadingLabel
			// 
			this.LoadingLabel.BackColor = System.Drawing.Color.Transparent;
			this.LoadingLabel.Cursor = System.Windows.Forms.Cursors.AppStarting;
			resources.ApplyResources(this.LoadingLabel, "LoadingLabel");
			this.LoadingLabel.Name = "LoadingLabel";
			// 
			// DeleteWebSiteControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.LoadingLabel);
			this.Controls.Add(this.VppOptionsGroupBox);
			this.Controls.Add(this.DatabaseOptionsGroupBox);
			this.Controls.Add(this.SiteOptionsGroupBox);
			this.Name = "DeleteWebSiteControl";
			this.SiteOptionsGroupBox.ResumeLayout(false);
			this.SiteOptionsGroupBox.PerformLayout();
			this.DatabaseOptionsGroupBox.ResumeLayout(false);
			this.DatabaseOptionsGroupBox.PerformLayout();
			this.LoginGroupBox.ResumeLayout(false);
			this.LoginGroupBox.PerformLayout();
			this.VppOptionsGroupBox.ResumeLayout(false);
			this.VppOptionsGroupBox.PerformLayout();
			this.ResumeLayout(false);
		}

		#endregion

		private GroupBox SiteOptionsGroupBox;
		private CheckBox DeleteApplicationFilesFolderCheckBox;
		private CheckBox DeleteApplicationPoolIfEmptyCheckBox;
		private GroupBox DatabaseOptionsGroupBox;
		private CheckBox DeleteDatabaseLoginCheckBox;
		private CheckBox DeleteDatabaseCheckBox;
		private GroupBox LoginGroupBox;
		private TextBox DbLoginTextBox;
		private RadioButton DbAuthRadioButton;
		private RadioButton WindowsAuthRadioButton;
		private TextBox DbPasswordTextBox;
		private Label SQLPasswordLabel;
		private Label SQLLoginLabel;
		private GroupBox VppOptionsGroupBox;
		private CheckBox DeleteVppFoldersCheckBox;
		private Label LoadingLabel;
	}
}
