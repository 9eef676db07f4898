namespace LormeVexServer.Install.UI.Controls
{
	partial class FolderPathControl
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
			this.FolderGroupBox = new System.Windows.Forms.GroupBox();
			this.BrowseButton = new System.Windows.Forms.Button();
			this.PathTextBox = new System.Windows.Forms.TextBox();
			this.PathLabel = new System.Windows.Forms.Label();
			this.ErrorProvider = new System.Windows.Forms.ErrorProvider(this.components);
			this.FolderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
			this.FolderGroupBox.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.ErrorProvider)).BeginInit();
			this.SuspendLayout();
			// 
			// FolderGroupBox
			// 
			this.FolderGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
			| System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right)));
			this.FolderGroupBox.Controls.Add(this.BrowseButton);
			this.FolderGroupBox.Controls.Add(this.PathTextBox);
			this.FolderGroupBox.Controls.Add(this.PathLabel);
			this.FolderGroupBox.Location = new System.Drawing.Point(4, 4);
			this.FolderGroupBox.Name = "FolderGroupBox";
			this.FolderGroupBox.Size = new System.Drawing.Size(440, 134);
			this.FolderGroupBox.TabIndex = 0;
			this.FolderGroupBox.TabStop = false;
			this.FolderGroupBox.Text = "{0} Folder";
			// 
			// BrowseButton
			// 
			this.BrowseButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.BrowseButton.CausesValidation = false;
			this.BrowseButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.BrowseButton.Location = new System.Drawing.Point(334, 25);
			this.BrowseButton.Name = "BrowseButton";
			this.BrowseButton.Size = new System.Drawing.Size(75, 23);
			this.BrowseButton.TabIndex = 9;
			this.BrowseButton.Text = "&Browse";
			this.BrowseButton.UseVisualStyleBackColor = true;
			this.BrowseButton.Click += new System.EventHandler(this.BrowseButton_Click);
			// 
			// PathTextBox
			// 
			this.PathTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right)));
			this.PathTextBox.Location = new System.Drawing.Point(73, 27);
			this.PathTextBox.Name = "PathTextBox";
			this.PathTextBox.Size = new System.Drawing.Size(242, 20);
			this.PathTextBox.TabIndex = 8;
			this.PathTextBox.TextChanged += new System.EventHandler(this.VppPathTextBox_TextChanged);
			// 
			// PathLabel
			// 
			this.PathLabel.AutoSize = true;
			this.PathLabel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.PathLabel.Location = new System.Drawing.Point(10, 30);
			this.PathLabel.Name = "PathLabel";
			this.PathLabel.Size = new System.Drawing.Size(32, 13);
			this.PathLabel.TabIndex = 10;
			this.PathLabel.Text = "Path:";
			// 
			// ErrorProvider
			// 
			this.ErrorProvider.ContainerControl = this;
			// 
			// FolderPathControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoScroll = true;
			this.AutoSize = true;
			this.Controls.Add(this.FolderGroupBox);
			this.Name = "FolderPathControl";
			this.Size = new System.Drawing.Size(447, 150);
			this.FolderGroupBox.ResumeLayout(false);
			this.FolderGroupBox.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.ErrorProvider)).EndInit();
			this.ResumeLayout(false);
		}

		#endregion

		private System.Windows.Forms.GroupBox FolderGroupBox;
		private System.Windows.Forms.Button BrowseButton;
		private System.Windows.Forms.TextBox PathTextBox;
		private System.Windows.Forms.Label PathLabel;
		private System.Windows.Forms.ErrorProvider ErrorProvider;
		private System.Windows.Forms.FolderBrowserDialog FolderBrowserDialog;
	}
}
