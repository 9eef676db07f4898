namespace LormeVexServer.Install.Wizard.Controls
{
    internal partial class SummaryControl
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
            this.SummaryLabel = new System.Windows.Forms.Label();
            this.SummaryRichTextBox = new System.Windows.Forms.RichTextBox();
            this.SuspendLayout();
            // 
            // SummaryLabel
            // 
            this.SummaryLabel.AutoSize = true;
            this.SummaryLabel.Location = new System.Drawing.Point(10, 10);
            this.SummaryLabel.Name = "SummaryLabel";
            this.SummaryLabel.Size = new System.Drawing.Size(0, 13);
            this.SummaryLabel.TabIndex = 0;
            // 
            // SummaryRichTextBox
            // 
            this.SummaryRichTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.SummaryRichTextBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.SummaryRichTextBox.DetectUrls = false;
            this.SummaryRichTextBox.Location = new System.Drawing.Point(13, 38);
            this.SummaryRichTextBox.Name = "SummaryRichTextBox";
            this.SummaryRichTextBox.ReadOnly = true;
            this.SummaryRichTextBox.Size = new System.Drawing.Size(321, 200);
            this.SummaryRichTextBox.TabIndex = 1;
            this.SummaryRichTextBox.Text = "";
            // 
            // SummaryControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.Controls.Add(this.SummaryRichTextBox);
            this.Controls.Add(this.SummaryLabel);
            this.Name = "SummaryControl";
            this.Size = new System.Drawing.Size(348, 255);
            this.VisibleChanged += new System.EventHandler(this.SummaryControl_VisibleChanged);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label SummaryLabel;
        private System.Windows.Forms.RichTextBox SummaryRichTextBox;
    }
}
