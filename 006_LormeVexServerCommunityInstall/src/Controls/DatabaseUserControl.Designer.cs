namespace LormeVexServer.Community.Install.Controls
{
    partial class DatabaseUserControl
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
			this.components = new System.ComponentModel.Container();
			this.gbDboUser = new System.Windows.Forms.GroupBox();
			this.txtDatabaseUserPasswordValidate = new System.Windows.Forms.TextBox();
			this.lblDatabaseUserPasswordValidate = new System.Windows.Forms.Label();
			this.lblDatabaseUserInfo = new System.Windows.Forms.Label();
			this.lblDatabaseUserName = new System.Windows.Forms.Label();
			this.lblDatabaseUserPassword = new System.Windows.Forms.Label();
			this.txtDatabaseUserName = new System.Windows.Forms.TextBox();
			this.txtDatabaseUserPassword = new System.Windows.Forms.TextBox();
			this.ErrorProvider = new System.Windows.Forms.ErrorProvider(this.components);
			this.gbDboUser.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.ErrorProvider)).BeginInit();
			this.SuspendLayout();
			// 
			// gbDboUser
			// 
			this.gbDboUser.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.gbDboUser.Controls.Add(this.txtDatabaseUserPasswordValidate);
			this.gbDboUser.Controls.Add(this.lblDatabaseUserPasswordValidate);
			this.gbDboUser.Controls.Add(this.lblDatabaseUserInfo);
			this.gbDboUser.Controls.Add(this.lblDatabaseUserName);
			this.gbDboUser.Controls.Add(this.lblDatabaseUserPassword);
			this.gbDboUser.Controls.Add(this.txtDatabaseUserName);
			this.gbDboUser.Controls.Add(this.txtDatabaseUserPassword);
			this.gbDboUser.Location = new System.Drawing.Point(3, 3);
			this.gbDboUser.Name = "gbDboUser";
			this.gbDboUser.Size = new System.Drawing.Size(327, 191);
			this.gbDboUser.TabIndex = 5;
			this.gbDboUser.TabStop = false;
			this.gbDboUser.Text = "Add a dbo-user for the database";
			// 
			// txtDatabaseUserPasswordValidate
			// 
			this.txtDatabaseUserPasswordValidate.Location = new System.Drawing.Point(152, 78);
			this.txtDatabaseUserPasswordValidate.Name = "txtDatabaseUserPasswordValidate";
			this.txtDatabaseUserPasswordValidate.PasswordChar = '*';
			this.txtDatabaseUserPasswordValidate.Size = new System.Drawing.Size(150, 20);
			this.txtDatabaseUserPasswordValidate.TabIndex = 6;
			// 
			// lblDatabaseUserPasswordValidate
			// 
			this.lblDatabaseUserPasswordValidate.AutoSize = true;
			this.lblDatabaseUserPasswordValidate.Location = new System.Drawing.Point(19, 81);
			this.lblDatabaseUserPasswordValidate.Name = "lblDatabaseUserPasswordValidate";
			this.lblDatabaseUserPasswordValidate.Size = new System.Drawing.Size(84, 13);
			this.lblDatabaseUserPasswordValidate.TabIndex = 5;
			this.lblDatabaseUserPasswordValidate.Text = "Verify password:";
			// 
			// lblDatabaseUserInfo
			// 
			this.lblDatabaseUserInfo.AutoSize = true;
			this.lblDatabaseUserInfo.Location = new System.Drawing.Point(19, 108);
			this.lblDatabaseUserInfo.MaximumSize = new System.Drawing.Size(296, 0);
			this.lblDatabaseUserInfo.Name = "lblDatabaseUserInfo";
			this.lblDatabaseUserInfo.Size = new System.Drawing.Size(42, 13);
			this.lblDatabaseUserInfo.TabIndex = 4;
			this.lblDatabaseUserInfo.Text = "Infotext";
			this.lblDatabaseUserInfo.Visible = false;
			// 
			// lblDatabaseUserName
			// 
			this.lblDatabaseUserName.AutoSize = true;
			this.lblDatabaseUserName.Location = new System.Drawing.Point(19, 29);
			this.lblDatabaseUserName.Name = "lblDatabaseUserName";
			this.lblDatabaseUserName.Size = new System.Drawing.Size(61, 13);
			this.lblDatabaseUserName.TabIndex = 1;
			this.lblDatabaseUserName.Text = "User name:";
			// 
			// lblDatabaseUserPassword
			// 
			this.lblDatabaseUserPassword.AutoSize = true;
			this.lblDatabaseUserPassword.Location = new System.Drawing.Point(19, 55);
			this.lblDatabaseUserPassword.Name = "lblDatabaseUserPassword";
			this.lblDatabaseUserPassword.Size = new System.Drawing.Size(56, 13);
			this.lblDatabaseUserPassword.TabIndex = 3;
			this.lblDatabaseUserPassword.Text = "Password:";
			// 
			// txtDatabaseUserName
			// 
			this.txtDatabaseUserName.Location = new System.Drawing.Point(152, 26);
			this.txtDatabaseUserName.Name = "txtDatabaseUserName";
			this.txtDatabaseUserName.Size = new System.Drawing.Size(150, 20);
			this.txtDatabaseUserName.TabIndex = 0;
			// 
			// txtDatabaseUserPassword
			// 
			this.txtDatabaseUserPassword.Location = new System.Drawing.Point(152, 52);
			this.txtDatabaseUserPassword.Name = "txtDatabaseUserPassword";
			this.txtDatabaseUserPassword.PasswordChar = '*';
			this.txtDatabaseUserPassword.Size = new System.Drawing.Size(150, 20);
			this.txtDatabaseUserPassword.TabIndex = 2;
			// 
			// ErrorProvider
			// 
			this.ErrorProvider.ContainerControl = this;
			// 
			// DatabaseUserControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.gbDboUser);
			this.Name = "DatabaseUserControl";
			this.Size = new System.Drawing.Size(341, 197);
			this.gbDboUser.ResumeLayout(false);
			this.gbDboUser.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.ErrorProvider)).EndInit();
			this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.GroupBox gbDboUser;
		private System.Windows.Forms.Label lblDatabaseUserName;
		private System.Windows.Forms.Label lblDatabaseUserPassword;
		private System.Windows.Forms.TextBox txtDatabaseUserName;
		private System.Windows.Forms.TextBox txtDatabaseUserPassword;
		private System.Windows.Forms.ErrorProvider ErrorProvider;
		private System.Windows.Forms.Label lblDatabaseUserInfo;
		private System.Windows.Forms.Label lblDatabaseUserPasswordValidate;
		private System.Windows.Forms.TextBox txtDatabaseUserPasswordValidate;
	}
}
