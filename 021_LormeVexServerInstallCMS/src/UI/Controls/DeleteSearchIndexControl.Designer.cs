namespace LormeVexServer.Install.CMS.UI.Controls
{
    partial class DeleteSearchIndexControl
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
            this.DeleteIndexTitleLabel = new System.Windows.Forms.Label();
            this.DeleteIndexCheckBox = new System.Windows.Forms.CheckBox();
            this.IndexDirectories = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.DeleteIndexDescriptionLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // DeleteIndexTitleLabel
            // 
            this.DeleteIndexTitleLabel.AutoSize = true;
            this.DeleteIndexTitleLabel.Location = new System.Drawing.Point(4, 4);
            this.DeleteIndexTitleLabel.Name = "DeleteIndexTitleLabel";
            this.DeleteIndexTitleLabel.Size = new System.Drawing.Size(366, 13);
            this.DeleteIndexTitleLabel.TabIndex = 0;
            this.DeleteIndexTitleLabel.Text = "The following directories are defined as Search Indexes on the selected site.";
            // 
            // DeleteIndexCheckBox
            // 
            this.DeleteIndexCheckBox.AutoSize = true;
            this.DeleteIndexCheckBox.Checked = true;
            this.DeleteIndexCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.DeleteIndexCheckBox.Location = new System.Drawing.Point(7, 208);
            this.DeleteIndexCheckBox.Name = "DeleteIndexCheckBox";
            this.DeleteIndexCheckBox.Size = new System.Drawing.Size(109, 17);
            this.DeleteIndexCheckBox.TabIndex = 2;
            this.DeleteIndexCheckBox.Text = "Delete all indexes";
            this.DeleteIndexCheckBox.UseVisualStyleBackColor = true;
            // 
            // IndexDirectories
            // 
            this.IndexDirectories.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
            this.IndexDirectories.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.IndexDirectories.Location = new System.Drawing.Point(7, 20);
            this.IndexDirectories.Name = "IndexDirectories";
            this.IndexDirectories.Size = new System.Drawing.Size(417, 155);
            this.IndexDirectories.TabIndex = 3;
            this.IndexDirectories.UseCompatibleStateImageBehavior = false;
            this.IndexDirectories.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Index Directories";
            this.columnHeader1.Width = 370;
            // 
            // DeleteIndexDescriptionLabel
            // 
            this.DeleteIndexDescriptionLabel.AutoSize = true;
            this.DeleteIndexDescriptionLabel.Location = new System.Drawing.Point(4, 182);
            this.DeleteIndexDescriptionLabel.Name = "DeleteIndexDescriptionLabel";
            this.DeleteIndexDescriptionLabel.Size = new System.Drawing.Size(295, 13);
            this.DeleteIndexDescriptionLabel.TabIndex = 4;
            this.DeleteIndexDescriptionLabel.Text = "This action will permanently delete all directories listed above.";
            // 
            // DeleteSearchIndexControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.DeleteIndexDescriptionLabel);
            this.Controls.Add(this.IndexDirectories);
            this.Controls.Add(this.DeleteIndexCheckBox);
            this.Controls.Add(this.DeleteIndexTitleLabel);
            this.Name = "DeleteSearchIndexControl";
            this.Size = new System.Drawing.Size(497, 473);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label DeleteIndexTitleLabel;
        private System.Windows.Forms.CheckBox DeleteIndexCheckBox;
        private System.Windows.Forms.ListView IndexDirectories;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.Label DeleteIndexDescriptionLabel;
    }
}
