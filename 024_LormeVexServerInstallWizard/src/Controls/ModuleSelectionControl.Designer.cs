namespace LormeVexServer.Install.Wizard.Controls {
	using System.ComponentModel;
	using System.Windows.Forms;

	partial class ModuleSelectionControl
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
			this.moduleBox = new System.Windows.Forms.GroupBox();
			this.modulesPanel = new System.Windows.Forms.FlowLayoutPanel();
			this.moduleBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// moduleBox
			// 
			this.moduleBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
						| System.Windows.Forms.AnchorStyles.Right)));
			this.moduleBox.Controls.Add(this.modulesPanel);
			this.moduleBox.Location = new System.Drawing.Point(6, 6);
			this.moduleBox.Name = "moduleBox";
			this.moduleBox.Size = new System.Drawing.Size(585, 441);
			this.moduleBox.TabIndex = 0;
			this.moduleBox.TabStop = false;
			this.moduleBox.Text = "Optional Modules to Install with LormeVexServer";
			// 
			// modulesPanel
			// 
			this.modulesPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
						| System.Windows.Forms.AnchorStyles.Left) 
						| System.Windows.Forms.AnchorStyles.Right)));
			this.modulesPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.modulesPanel.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
			this.modulesPanel.Location = new System.Drawing.Point(6, 19);
			this.modulesPanel.Name = "modulesPanel";
			this.modulesPanel.Size = new System.Drawing.Size(573, 416);
			this.modulesPanel.TabIndex = 0;
			// 
			// ModuleSelectionControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.moduleBox);
			this.Name = "ModuleSelectionControl";
			this.Size = new System.Drawing.Size(606, 450);
			this.moduleBox.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion

		private GroupBox moduleBox;
		private FlowLayoutPanel modulesPanel;
	}
}
