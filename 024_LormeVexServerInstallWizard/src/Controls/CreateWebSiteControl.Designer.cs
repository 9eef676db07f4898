namespace LormeVexServer.Install.Wizard.Controls
{
    partial class CreateWebSiteControl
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CreateWebSiteControl));
            this.ErrorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.BindingsGroupBox = new System.Windows.Forms.GroupBox();
            this.BindingsDataGridView = new System.Windows.Forms.DataGridView();
            this.Protocol = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.HostAddress = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Port = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.DefaultBinding = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.UIBinding = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.LormeVexUIGroupBox = new System.Windows.Forms.GroupBox();
            this.UIPathTextBox = new System.Windows.Forms.TextBox();
            this.UIPathLabel = new System.Windows.Forms.Label();
            this.SiteGroupBox = new System.Windows.Forms.GroupBox();
            this.ApplicationNameComboBox = new System.Windows.Forms.ComboBox();
            this.ApplicationPoolComboBox = new System.Windows.Forms.ComboBox();
            this.SiteNameComboBox = new System.Windows.Forms.ComboBox();
            this.ApplicationNameLabel = new System.Windows.Forms.Label();
            this.BrowseButton = new System.Windows.Forms.Button();
            this.SitePathTextBox = new System.Windows.Forms.TextBox();
            this.AppPoolNameLabel = new System.Windows.Forms.Label();
            this.SitePathLabel = new System.Windows.Forms.Label();
            this.SiteNameLabel = new System.Windows.Forms.Label();
            this.FolderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            ((System.ComponentModel.ISupportInitialize)(this.ErrorProvider)).BeginInit();
            this.BindingsGroupBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.BindingsDataGridView)).BeginInit();
            this.LormeVexUIGroupBox.SuspendLayout();
            this.SiteGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // ErrorProvider
            // 
            this.ErrorProvider.ContainerControl = this;
            // 
            // BindingsGroupBox
            // 
            resources.ApplyResources(this.BindingsGroupBox, "BindingsGroupBox");
            this.BindingsGroupBox.Controls.Add(this.BindingsDataGridView);
            this.BindingsGroupBox.Name = "BindingsGroupBox";
            this.BindingsGroupBox.TabStop = false;
            // 
            // BindingsDataGridView
            // 
            resources.ApplyResources(this.BindingsDataGridView, "BindingsDataGridView");
            this.BindingsDataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.BindingsDataGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Protocol,
            this.HostAddress,
            this.Port,
            this.DefaultBinding,
            this.UIBinding});
            this.BindingsDataGridView.Name = "BindingsDataGridView";
            this.BindingsDataGridView.RowTemplate.Height = 24;
            this.BindingsDataGridView.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.BindingsDataGridView_CellContentClick);
            // 
            // Protocol
            // 
            this.Protocol.DisplayStyle = System.Windows.Forms.DataGridViewComboBoxDisplayStyle.ComboBox;
            this.Protocol.DropDownWidth = 150;
            this.Protocol.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            resources.ApplyResources(this.Protocol, "Protocol");
            this.Protocol.Name = "Protocol";
            this.Protocol.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.Protocol.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            // 
            // HostAddress
            // 
            resources.ApplyResources(this.HostAddress, "HostAddress");
            this.HostAddress.Name = "HostAddress";
            // 
            // Port
            // 
            resources.ApplyResources(this.Port, "Port");
            this.Port.Name = "Port";
            // 
            // DefaultBinding
            // 
            resources.ApplyResources(this.DefaultBinding, "DefaultBinding");
            this.DefaultBinding.Name = "DefaultBinding";
            this.DefaultBinding.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            // 
            // UIBinding
            // 
            resources.ApplyResources(this.UIBinding, "UIBinding");
            this.UIBinding.Name = "UIBinding";
            // 
            // LormeVexUIGroupBox
            // 
            resources.ApplyResources(this.LormeVexUIGroupBox, "LormeVexUIGroupBox");
            this.LormeVexUIGroupBox.Controls.Add(this.UIPathTextBox);
            this.LormeVexUIGroupBox.Controls.Add(this.UIPathLabel);
            this.LormeVexUIGroupBox.Name = "LormeVexUIGroupBox";
            this.LormeVexUIGroupBox.TabStop = false;
            // 
            // UIPathTextBox
            // 
            resources.ApplyResources(this.UIPathTextBox, "UIPathTextBox");
            this.UIPathTextBox.Name = "UIPathTextBox";
            // 
            // UIPathLabel
            // 
            resources.ApplyResources(this.UIPathLabel, "UIPathLabel");
            this.UIPathLabel.Name = "UIPathLabel";
            // 
            // SiteGroupBox
            // 
            resources.ApplyResources(this.SiteGroupBox, "SiteGroupBox");
            this.SiteGroupBox.Controls.Add(this.ApplicationNameComboBox);
            this.SiteGroupBox.Controls.Add(this.ApplicationPoolComboBox);
            this.SiteGroupBox.Controls.Add(this.SiteNameComboBox);
            this.SiteGroupBox.Controls.Add(this.ApplicationNameLabel);
            this.SiteGroupBox.Controls.Add(this.BrowseButton);
            this.SiteGroupBox.Controls.Add(this.SitePathTextBox);
            this.SiteGroupBox.Controls.Add(this.AppPoolNameLabel);
            this.SiteGroupBox.Controls.Add(this.SitePathLabel);
            this.SiteGroupBox.Controls.Add(this.SiteNameLabel);
            this.SiteGroupBox.Name = "SiteGroupBox";
            this.SiteGroupBox.TabStop = false;
            // 
            // ApplicationNameComboBox
            // 
            this.ApplicationNameComboBox.FormattingEnabled = true;
            resources.ApplyResources(this.ApplicationNameComboBox, "ApplicationNameComboBox");
            this.ApplicationNameComboBox.Name = "ApplicationNameComboBox";
            this.ApplicationNameComboBox.SelectedIndexChanged += new System.EventHandler(this.ApplicationNameComboBox_SelectedIndexChanged);
            this.ApplicationNameComboBox.Leave += new System.EventHandler(this.ApplicationNameComboBox_Leave);
            this.ApplicationNameComboBox.TextUpdate += new System.EventHandler(this.ApplicationNameComboBox_TextUpdate);
            this.ApplicationNameComboBox.DropDown += new System.EventHandler(this.ApplicationNameComboBox_DropDown);
            // 
            // ApplicationPoolComboBox
            // 
            resources.ApplyResources(this.ApplicationPoolComboBox, "ApplicationPoolComboBox");
            this.ApplicationPoolComboBox.FormattingEnabled = true;
            this.ApplicationPoolComboBox.Name = "ApplicationPoolComboBox";
            this.ApplicationPoolComboBox.DropDown += new System.EventHandler(this.ApplicationPoolComboBox_DropDown);
            // 
            // SiteNameComboBox
            // 
            resources.ApplyResources(this.SiteNameComboBox, "SiteNameComboBox");
            this.SiteNameComboBox.FormattingEnabled = true;
            this.SiteNameComboBox.Name = "SiteNameComboBox";
            this.SiteNameComboBox.SelectedIndexChanged += new System.EventHandler(this.SiteNameComboBox_SelectedIndexChanged);
            this.SiteNameComboBox.Leave += new System.EventHandler(this.SiteNameComboBox_Leave);
            this.SiteNameComboBox.TextUpdate += new System.EventHandler(this.SiteNameComboBox_TextUpdate);
            this.SiteNameComboBox.DropDown += new System.EventHandler(this.SiteNameComboBox_DropDown);
            // 
            // ApplicationNameLabel
            // 
            resources.ApplyResources(this.ApplicationNameLabel, "ApplicationNameLabel");
            this.ApplicationNameLabel.Name = "ApplicationNameLabel";
            // 
            // BrowseButton
            // 
            resources.ApplyResources(this.BrowseButton, "BrowseButton");
            this.BrowseButton.CausesValidation = false;
            this.BrowseButton.Name = "BrowseButton";
            this.BrowseButton.UseVisualStyleBackColor = true;
            this.BrowseButton.Click += new System.EventHandler(this.BrowseButton_Click);
            // 
            // SitePathTextBox
            // 
            resources.ApplyResources(this.SitePathTextBox, "SitePathTextBox");
            this.SitePathTextBox.Name = "SitePathTextBox";
            this.SitePathTextBox.TextChanged += new System.EventHandler(this.SitePathTextBox_TextChanged);
            // 
            // AppPoolNameLabel
            // 
            resources.ApplyResources(this.AppPoolNameLabel, "AppPoolNameLabel");
            this.AppPoolNameLabel.Name = "AppPoolNameLabel";
            // 
            // SitePathLabel
            // 
            resources.ApplyResources(this.SitePathLabel, "SitePathLabel");
            this.SitePathLabel.Name = "SitePathLabel";
            // 
            // SiteNameLabel
            // 
            resources.ApplyResources(this.SiteNameLabel, "SiteNameLabel");
            this.SiteNameLabel.Name = "SiteNameLabel";
            // 
            // FolderBrowserDialog
            // 
            this.FolderBrowserDialog.RootFolder = System.Environment.SpecialFolder.MyComputer;
            // 
            // CreateWebSiteControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.SiteGroupBox);
            this.Controls.Add(this.LormeVexUIGroupBox);
            this.Controls.Add(this.BindingsGroupBox);
            this.Name = "CreateWebSiteControl";
            ((System.ComponentModel.ISupportInitialize)(this.ErrorProvider)).EndInit();
            this.BindingsGroupBox.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.BindingsDataGridView)).EndInit();
            this.LormeVexUIGroupBox.ResumeLayout(false);
            this.LormeVexUIGroupBox.PerformLayout();
            this.SiteGroupBox.ResumeLayout(false);
            this.SiteGroupBox.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.ErrorProvider ErrorProvider;
        private System.Windows.Forms.GroupBox BindingsGroupBox;
        private System.Windows.Forms.DataGridView BindingsDataGridView;
        private System.Windows.Forms.GroupBox SiteGroupBox;
        private System.Windows.Forms.Button BrowseButton;
        private System.Windows.Forms.TextBox SitePathTextBox;
        private System.Windows.Forms.Label AppPoolNameLabel;
        private System.Windows.Forms.Label SitePathLabel;
        private System.Windows.Forms.Label SiteNameLabel;
        private System.Windows.Forms.GroupBox LormeVexUIGroupBox;
        private System.Windows.Forms.TextBox UIPathTextBox;
        private System.Windows.Forms.Label UIPathLabel;
        private System.Windows.Forms.FolderBrowserDialog FolderBrowserDialog;
        private System.Windows.Forms.ComboBox SiteNameComboBox;
        private System.Windows.Forms.Label ApplicationNameLabel;
        private System.Windows.Forms.ComboBox ApplicationPoolComboBox;
        private System.Windows.Forms.ComboBox ApplicationNameComboBox;
        private System.Windows.Forms.DataGridViewComboBoxColumn Protocol;
        private System.Windows.Forms.DataGridViewTextBoxColumn HostAddress;
        private System.Windows.Forms.DataGridViewTextBoxColumn Port;
        private System.Windows.Forms.DataGridViewCheckBoxColumn DefaultBinding;
        private System.Windows.Forms.DataGridViewCheckBoxColumn UIBinding;
    }
}
