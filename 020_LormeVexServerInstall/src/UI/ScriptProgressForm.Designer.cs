namespace LormeVexServer.Install.UI
{
    partial class ScriptProgressForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ScriptProgressForm));
            this.CloseButton = new System.Windows.Forms.Button();
            this.InfoButton = new System.Windows.Forms.Button();
            this.ProgressRichTextBox = new System.Windows.Forms.RichTextBox();
            this.InformationLabel = new System.Windows.Forms.Label();
            this.ProgressBar = new System.Windows.Forms.ProgressBar();
            this.StatusTextBox = new System.Windows.Forms.RichTextBox();
            this.SuspendLayout();
            // 
            // CloseButton
            // 
            resources.ApplyResources(this.CloseButton, "CloseButton");
            this.CloseButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.CloseButton.Name = "CloseButton";
            this.CloseButton.UseVisualStyleBackColor = true;
            this.CloseButton.Click += new System.EventHandler(this.CloseButton_Click);
            // 
            // InfoButton
            // 
            resources.ApplyResources(this.InfoButton, "InfoButton");
            this.InfoButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.InfoButton.Name = "InfoButton";
            this.InfoButton.UseVisualStyleBackColor = true;
            this.InfoButton.Click += new System.EventHandler(this.InfoButton_Click);
            // 
            // ProgressRichTextBox
            // 
            resources.ApplyResources(this.ProgressRichTextBox, "ProgressRichTextBox");
            this.ProgressRichTextBox.Name = "ProgressRichTextBox";
            this.ProgressRichTextBox.ReadOnly = true;
            // 
            // InformationLabel
            // 
            resources.ApplyResources(this.InformationLabel, "InformationLabel");
            this.InformationLabel.Name = "InformationLabel";
            // 
            // ProgressBar
            // 
            resources.ApplyResources(this.ProgressBar, "ProgressBar");
            this.ProgressBar.Name = "ProgressBar";
            this.ProgressBar.Step = 1;
            this.ProgressBar.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            // 
            // StatusTextBox
            // 
            resources.ApplyResources(this.StatusTextBox, "StatusTextBox");
            this.StatusTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.StatusTextBox.Name = "StatusTextBox";
            this.StatusTextBox.ReadOnly = true;
            // 
            // ScriptProgressForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = global::LormeVexServer.Install.Properties.Resources.wizardTitleBar;
            this.CancelButton = this.CloseButton;
            this.Controls.Add(this.StatusTextBox);
            this.Controls.Add(this.InfoButton);
            this.Controls.Add(this.InformationLabel);
            this.Controls.Add(this.ProgressBar);
            this.Controls.Add(this.CloseButton);
            this.Controls.Add(this.ProgressRichTextBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ScriptProgressForm";
            this.ShowIcon = false;
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Button CloseButton;
        private System.Windows.Forms.Button InfoButton;
        private System.Windows.Forms.RichTextBox ProgressRichTextBox;
        private System.Windows.Forms.Label InformationLabel;
        private System.Windows.Forms.ProgressBar ProgressBar;
        private System.Windows.Forms.RichTextBox StatusTextBox;
    }
}
