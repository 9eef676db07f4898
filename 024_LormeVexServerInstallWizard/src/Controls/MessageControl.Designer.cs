namespace LormeVexServer.Install.Wizard.Controls {
	using System.ComponentModel;
    using System.Windows.Forms;

    partial class MessageControl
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
			this.MessageTextBox = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// MessageTextBox
			// 
			this.MessageTextBox.BackColor = System.Drawing.SystemColors.Window;
			this.MessageTextBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.MessageTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.MessageTextBox.Location = new System.Drawing.Point(0, 0);
			this.MessageTextBox.Multiline = true;
			this.MessageTextBox.Name = "MessageTextBox";
			this.MessageTextBox.ReadOnly = true;
			this.MessageTextBox.Size = new System.Drawing.Size(176, 163);
			this.MessageTextBox.TabIndex = 0;
			// 
			// MessageControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.MessageTextBox);
			this.Name = "MessageControl";
			this.Size = new System.Drawing.Size(176, 163);
			this.ResumeLayout(false);
			this.PerformLayout();

        }

        #endregion

        private TextBox MessageTextBox;
    }
}
