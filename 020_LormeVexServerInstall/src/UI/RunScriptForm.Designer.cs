namespace LormeVexServer.Install.UI
{
    partial class RunScriptForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RunScriptForm));
            this.RunButton = new System.Windows.Forms.Button();
            this.InstallationTreeView = new System.Windows.Forms.TreeView();
            this.TreeIconImageList = new System.Windows.Forms.ImageList(this.components);
            this.deploymentCenterTabs = new System.Windows.Forms.TabControl();
            this.actionsPage = new System.Windows.Forms.TabPage();
            this.ActionSplitter = new System.Windows.Forms.SplitContainer();
            this.webApplications = new LormeVexServer.Install.UI.Controls.WebServerTreeView();
            this.ActionListLabel = new System.Windows.Forms.Label();
            this.actionPanel = new System.Windows.Forms.TableLayoutPanel();
            this.scriptPage = new System.Windows.Forms.TabPage();
            this.InstructionLabel = new System.Windows.Forms.Label();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.refreshLabel = new System.Windows.Forms.LinkLabel();
            this.ContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.CompatibilityLabel = new System.Windows.Forms.Label();
            this.deploymentCenterTabs.SuspendLayout();
            this.actionsPage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ActionSplitter)).BeginInit();
            this.ActionSplitter.Panel1.SuspendLayout();
            this.ActionSplitter.Panel2.SuspendLayout();
            this.ActionSplitter.SuspendLayout();
            this.scriptPage.SuspendLayout();
            this.SuspendLayout();
            // 
            // RunButton
            // 
            resources.ApplyResources(this.RunButton, "RunButton");
            this.RunButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.RunButton.Name = "RunButton";
            this.RunButton.UseVisualStyleBackColor = true;
            this.RunButton.Click += new System.EventHandler(this.RunButton_Click);
            // 
            // InstallationTreeView
            // 
            resources.ApplyResources(this.InstallationTreeView, "InstallationTreeView");
            this.InstallationTreeView.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.InstallationTreeView.ImageList = this.TreeIconImageList;
            this.InstallationTreeView.LineColor = System.Drawing.Color.FromArgb(137, 140, 149);
            this.InstallationTreeView.Name = "InstallationTreeView";
            this.InstallationTreeView.Nodes.AddRange(new System.Windows.Forms.TreeNode[] {
            ((System.Windows.Forms.TreeNode)(resources.GetObject("InstallationTreeView.Nodes")))});
            this.InstallationTreeView.ShowNodeToolTips = true;
            this.InstallationTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.InstallationTreeView_AfterSelect);
            this.InstallationTreeView.DoubleClick += new System.EventHandler(this.RunButton_Click);
            this.InstallationTreeView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.RunScriptForm_KeyDown);
            // 
            // TreeIconImageList
            // 
            this.TreeIconImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("TreeIconImageList.ImageStream")));
            this.TreeIconImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.TreeIconImageList.Images.SetKeyName(0, "form_green.png");
            this.TreeIconImageList.Images.SetKeyName(1, "folder_closed.png");
            this.TreeIconImageList.Images.SetKeyName(2, "folder.png");
            // 
            // deploymentCenterTabs
            // 
            resources.ApplyResources(this.deploymentCenterTabs, "deploymentCenterTabs");
            this.deploymentCenterTabs.Controls.Add(this.actionsPage);
            this.deploymentCenterTabs.Controls.Add(this.scriptPage);
            this.deploymentCenterTabs.Name = "deploymentCenterTabs";
            this.deploymentCenterTabs.SelectedIndex = 0;
            // 
            // actionsPage
            // 
            this.actionsPage.Controls.Add(this.ActionSplitter);
            resources.ApplyResources(this.actionsPage, "actionsPage");
            this.actionsPage.Name = "actionsPage";
            this.actionsPage.UseVisualStyleBackColor = true;
            // 
            // ActionSplitter
            // 
            this.ActionSplitter.BackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this.ActionSplitter, "ActionSplitter");
            this.ActionSplitter.Name = "ActionSplitter";
            // 
            // ActionSplitter.Panel1
            // 
            this.ActionSplitter.Panel1.Controls.Add(this.webApplications);
            // 
            // ActionSplitter.Panel2
            // 
            this.ActionSplitter.Panel2.BackColor = System.Drawing.SystemColors.Window;
            this.ActionSplitter.Panel2.Controls.Add(this.ActionListLabel);
            this.ActionSplitter.Panel2.Controls.Add(this.actionPanel);
            // 
            // webApplications
            // 
            this.webApplications.BorderStyle = System.Windows.Forms.BorderStyle.None;
            resources.ApplyResources(this.webApplications, "webApplications");
            this.webApplications.Name = "webApplications";
            this.webApplications.KeyDown += new System.Windows.Forms.KeyEventHandler(this.RunScriptForm_KeyDown);
            // 
            // ActionListLabel
            // 
            resources.ApplyResources(this.ActionListLabel, "ActionListLabel");
            this.ActionListLabel.BackColor = System.Drawing.Color.Transparent;
            this.ActionListLabel.Name = "ActionListLabel";
            // 
            // actionPanel
            // 
            resources.ApplyResources(this.actionPanel, "actionPanel");
            this.actionPanel.BackColor = System.Drawing.SystemColors.Window;
            this.actionPanel.Name = "actionPanel";
            // 
            // scriptPage
            // 
            this.scriptPage.BackColor = System.Drawing.Color.White;
            this.scriptPage.Controls.Add(this.RunButton);
            this.scriptPage.Controls.Add(this.InstructionLabel);
            this.scriptPage.Controls.Add(this.InstallationTreeView);
            resources.ApplyResources(this.scriptPage, "scriptPage");
            this.scriptPage.Name = "scriptPage";
            // 
            // InstructionLabel
            // 
            resources.ApplyResources(this.InstructionLabel, "InstructionLabel");
            this.InstructionLabel.Name = "InstructionLabel";
            // 
            // refreshLabel
            // 
            resources.ApplyResources(this.refreshLabel, "refreshLabel");
            this.refreshLabel.Name = "refreshLabel";
            this.refreshLabel.TabStop = true;
            this.toolTip1.SetToolTip(this.refreshLabel, resources.GetString("refreshLabel.ToolTip"));
            this.refreshLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.refreshLabel_LinkClicked);
            // 
            // ContextMenu
            // 
            this.ContextMenu.Name = "ActionsContextMenu";
            resources.ApplyResources(this.ContextMenu, "ContextMenu");
            this.ContextMenu.Closed += new System.Windows.Forms.ToolStripDropDownClosedEventHandler(this.ContextMenu_Closed);
            // 
            // CompatibilityLabel
            // 
            resources.ApplyResources(this.CompatibilityLabel, "CompatibilityLabel");
            this.CompatibilityLabel.Name = "CompatibilityLabel";
            // 
            // RunScriptForm
            // 
            this.AcceptButton = this.RunButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = global::LormeVexServer.Install.Properties.Resources.wizardTitleBar;
            this.ContextMenuStrip = this.ContextMenu;
            this.Controls.Add(this.CompatibilityLabel);
            this.Controls.Add(this.refreshLabel);
            this.Controls.Add(this.deploymentCenterTabs);
            this.Name = "RunScriptForm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.RunScriptForm_FormClosing);
            this.Load += new System.EventHandler(this.RunScriptForm_Load);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.RunScriptForm_KeyDown);
            this.deploymentCenterTabs.ResumeLayout(false);
            this.actionsPage.ResumeLayout(false);
            this.ActionSplitter.Panel1.ResumeLayout(false);
            this.ActionSplitter.Panel2.ResumeLayout(false);
            this.ActionSplitter.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ActionSplitter)).EndInit();
            this.ActionSplitter.ResumeLayout(false);
            this.scriptPage.ResumeLayout(false);
            this.scriptPage.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Button RunButton;
        private System.Windows.Forms.TreeView InstallationTreeView;
        private System.Windows.Forms.ImageList TreeIconImageList;
        private System.Windows.Forms.TabControl deploymentCenterTabs;
        private System.Windows.Forms.TabPage actionsPage;
        private System.Windows.Forms.TabPage scriptPage;
        private System.Windows.Forms.SplitContainer ActionSplitter;
        private LormeVexServer.Install.UI.Controls.WebServerTreeView webApplications;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.TableLayoutPanel actionPanel;
        private System.Windows.Forms.Label ActionListLabel;
        private System.Windows.Forms.Label InstructionLabel;
        private new System.Windows.Forms.ContextMenuStrip ContextMenu;
        private System.Windows.Forms.Label CompatibilityLabel;
        private System.Windows.Forms.LinkLabel refreshLabel;
    }
}
