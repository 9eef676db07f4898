namespace LormeVexServer.Install.Wizard.Controls
{
    public partial class VppControl
    {
        private System.ComponentModel.IContainer components = null;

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
            this.components = new System.ComponentModel.Container();
            this.VPPFolderGroupBox = new System.Windows.Forms.GroupBox();
            this.BrowseButton = new System.Windows.Forms.Button();
            this.VppPathTextBox = new System.Windows.Forms.TextBox();
            this.VppPathLabel = new System.Windows.Forms.Label();
            this.ErrorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.FolderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            this.VPPFolderGroupBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ErrorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // VPPFolderGroupBox
            // 
            this.VPPFolderGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.VPPFolderGroupBox.Controls.Add(this.BrowseButton);
            this.VPPFolderGroupBox.Controls.Add(this.VppPathTextBox);
            this.VPPFolderGroupBox.Controls.Add(this.VppPathLabel);
            this.VPPFolderGroupBox.Location = new System.Drawing.Point(4, 4);
            this.VPPFolderGroupBox.Name = "VPPFolderGroupBox";
            this.VPPFolderGroupBox.Size = new System.Drawing.Size(440, 134);
            this.VPPFolderGroupBox.TabIndex = 0;
            this.VPPFolderGroupBox.TabStop = false;
            this.VPPFolderGroupBox.Text = "Virtual Path Provider Folder";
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
            // VppPathTextBox
            // 
            this.VppPathTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.VppPathTextBox.Location = new System.Drawing.Point(73, 27);
            this.VppPathTextBox.Name = "VppPathTextBox";
            this.VppPathTextBox.Size = new System.Drawing.Size(242, 20);
            this.VppPathTextBox.TabIndex = 8;
            this.VppPathTextBox.TextChanged += new System.EventHandler(this.VppPathTextBox_TextChanged);
            // 
            // VppPathLabel
            // 
            this.VppPathLabel.AutoSize = true;
            this.VppPathLabel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.VppPathLabel.Location = new System.Drawing.Point(10, 30);
            this.VppPathLabel.Name = "VppPathLabel";
            this.VppPathLabel.Size = new System.Drawing.Size(32, 13);
            this.VppPathLabel.TabIndex = 10;
            this.VppPathLabel.Text = "Path:";
            // 
            // ErrorProvider
            // 
            this.ErrorProvider.ContainerControl = this;
            // 
            // VppControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.AutoSize = true;
            this.Controls.Add(this.VPPFolderGroupBox);
            this.Name = "VppControl";
            this.Size = new System.Drawing.Size(447, 150);
            this.VPPFolderGroupBox.ResumeLayout(false);
            this.VPPFolderGroupBox.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ErrorProvider)).EndInit();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.GroupBox VPPFolderGroupBox;
        private System.Windows.Forms.Button BrowseButton;
        private System.Windows.Forms.TextBox VppPathTextBox;
        private System.Windows.Forms.Label VppPathLabel;
        private System.Windows.Forms.ErrorProvider ErrorProvider;
        private System.Windows.Forms.FolderBrowserDialog FolderBrowserDialog;
    }
}
