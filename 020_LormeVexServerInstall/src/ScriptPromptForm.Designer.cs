namespace LormeVexServer.Install
{
    partial class ScriptPromptForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ScriptPromptForm));
            this.ControlsPanel = new System.Windows.Forms.Panel();
            this.OKButton = new System.Windows.Forms.Button();
            this.ToolTipManager = new System.Windows.Forms.ToolTip(this.components);
            this.CanxButton = new System.Windows.Forms.Button();
            this.ErrorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.ErrorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // ControlsPanel
            // 
            this.ControlsPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ControlsPanel.AutoScroll = true;
            this.ControlsPanel.Location = new System.Drawing.Point(13, 74);
            this.ControlsPanel.Name = "ControlsPanel";
            this.ControlsPanel.Size = new System.Drawing.Size(619, 349);
            this.ControlsPanel.TabIndex = 0;
            // 
            // OKButton
            // 
            this.OKButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.OKButton.Location = new System.Drawing.Point(476, 429);
            this.OKButton.Name = "OKButton";
            this.OKButton.Size = new System.Drawing.Size(75, 23);
            this.OKButton.TabIndex = 1;
            this.OKButton.Text = "OK";
            this.OKButton.UseVisualStyleBackColor = true;
            this.OKButton.Click += new System.EventHandler(this.OKButton_Click);
            // 
            // CanxButton
            // 
            this.CanxButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.CanxButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.CanxButton.Location = new System.Drawing.Point(557, 429);
            this.CanxButton.Name = "CanxButton";
            this.CanxButton.Size = new System.Drawing.Size(75, 23);
            this.CanxButton.TabIndex = 2;
            this.CanxButton.Text = "Cancel";
            this.CanxButton.UseVisualStyleBackColor = true;
            // 
            // ErrorProvider
            // 
            this.ErrorProvider.ContainerControl = this;
            // 
            // ScriptPromptForm
            // 
            this.AcceptButton = this.OKButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = global::LormeVexServer.Install.Properties.Resources.wizardTitleBar;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.CancelButton = this.CanxButton;
            this.ClientSize = new System.Drawing.Size(644, 464);
            this.Controls.Add(this.CanxButton);
            this.Controls.Add(this.OKButton);
            this.Controls.Add(this.ControlsPanel);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ScriptPromptForm";
            this.Text = "LormeVexServer Deployment Center";
            this.TopMost = true;
            ((System.ComponentModel.ISupportInitialize)(this.ErrorProvider)).EndInit();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Panel ControlsPanel;
        private System.Windows.Forms.Button OKButton;
        private System.Windows.Forms.ToolTip ToolTipManager;
        private System.Windows.Forms.Button CanxButton;
        private System.Windows.Forms.ErrorProvider ErrorProvider;
    }
}
