using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace LormeVexServer.Install.UI.Controls
{
	/// <summary>
	/// Fixed 620x48 banner across the top of the wizard. SetImage replaces the default title bar
	/// image.
	/// </summary>
	internal class WizardBannerControl : UserControl
	{
		internal WizardBannerControl()
		{
			InitializeComponent();
		}

		internal void SetImage(Image image)
		{
			BannerImage.Image = image;
		}
		
		protected override void Dispose(bool disposing)
		{
			// components is never assigned by the designer code, so it may be null here.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Designer Generated Code

		/// <summary>
		/// Designer variable
		/// </summary>
		private IContainer components;

		/// <summary>
		/// Required by the designer.  This is the PictureBox that holds the banner image
		/// </summary>
		private PictureBox BannerImage;

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.BannerImage = new System.Windows.Forms.PictureBox();
			((System.ComponentModel.ISupportInitialize)(this.BannerImage)).BeginInit();
			this.SuspendLayout();
			// 
			// BannerImage
			// 
			this.BannerImage.Image = global::LormeVexServer.Install.Properties.Resources.wizardTitleBar;
			this.BannerImage.Location = new System.Drawing.Point(0, 0);
			this.BannerImage.Name = "BannerImage";
			this.BannerImage.Size = new System.Drawing.Size(620, 48);
			this.BannerImage.TabIndex = 0;
			this.BannerImage.TabStop = false;
			// 
			// WizardBannerControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.BannerImage);
			this.Name = "WizardBannerControl";
			this.Size = new System.Drawing.Size(620, 48);
			((System.ComponentModel.ISupportInitialize)(this.BannerImage)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion
	}
}
