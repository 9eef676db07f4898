using System.ComponentModel;
namespace LormeVexServer.Install.UI.Controls
{
    partial class SqlServerControl
    {
        private IContainer components = null;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SqlServerControl));
            this.DatabaseNameComboBox = new System.Windows.Forms.ComboBox();
            this.InstallerLoginGroupBox = new System.Windows.Forms.GroupBox();
            this.InstallerSQLLoginTextBox = new System.Windows.Forms.TextBox();
            this.InstallerSQLAuthRadioButton = new System.Windows.Forms.RadioButton();
            this.InstallerWindowsAuthRadioButton = new System.Windows.Forms.RadioButton();
            this.InstallerSQLPasswordTextBox = new System.Windows.Forms.TextBox();
            this.InstallerSQLPasswordLabel = new System.Windows.Forms.Label();
            this.InstallerSQLLoginLabel = new System.Windows.Forms.Label();
            this.SQLServerGroupBox = new System.Windows.Forms.GroupBox();
            this.SQLServerPortLabel = new System.Windows.Forms.Label();
            this.SQLServerPortTextBox = new System.Windows.Forms.TextBox();
            this.SQLServerComboBox = new System.Windows.Forms.ComboBox();
            this.DatabaseGroupBox = new System.Windows.Forms.GroupBox();
            this.ErrorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.ProductLoginGroupBox = new System.Windows.Forms.GroupBox();
            this.ProductSQLLoginComboBox = new System.Windows.Forms.ComboBox();
            this.ProductSQLAuthRadioButton = new System.Windows.Forms.RadioButton();
            this.ProductWindowsAuthRadioButton = new System.Windows.Forms.RadioButton();
            this.ProductSQLPasswordTextBox = new System.Windows.Forms.TextBox();
            this.ProductSQLPasswordLabel = new System.Windows.Forms.Label();
            this.ProductSQLLoginLabel = new System.Windows.Forms.Label();
            this.InstallerLoginGroupBox.SuspendLayout();
            this.SQLServerGroupBox.SuspendLayout();
            this.DatabaseGroupBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ErrorProvider)).BeginInit();
            this.ProductLoginGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // DatabaseNameComboBox
            // 
            resources.ApplyResources(this.DatabaseNameComboBox, "DatabaseNameComboBox");
            this.DatabaseNameComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.Simple;
            this.DatabaseNameComboBox.FormattingEnabled = true;
            this.DatabaseNameComboBox.Name = "DatabaseNameComboBox";
            this.DatabaseNameComboBox.SelectedIndexChanged += new System.EventHandler(this.DatabaseSelectionChanged);
            this.DatabaseNameComboBox.DropDown += new System.EventHandler(this.DatabaseNameComboBox_DropDown);
            this.DatabaseNameComboBox.TextChanged += new System.EventHandler(this.DatabaseSelectionChanged);
            // 
            // InstallerLoginGroupBox
            // 
            resources.ApplyResources(this.InstallerLoginGroupBox, "InstallerLoginGroupBox");
            this.InstallerLoginGroupBox.Controls.Add(this.InstallerSQLLoginTextBox);
            this.InstallerLoginGroupBox.Controls.Add(this.InstallerSQLAuthRadioButton);
            this.InstallerLoginGroupBox.Controls.Add(this.InstallerWindowsAuthRadioButton);
            this.InstallerLoginGroupBox.Controls.Add(this.InstallerSQLPasswordTextBox);
            this.InstallerLoginGroupBox.Controls.Add(this.InstallerSQLPasswordLabel);
            this.InstallerLoginGroupBox.Controls.Add(this.InstallerSQLLoginLabel);
            this.InstallerLoginGroupBox.Name = "InstallerLoginGroupBox";
            this.InstallerLoginGroupBox.TabStop = false;
            // 
            // InstallerSQLLoginTextBox
            // 
            resources.ApplyResources(this.InstallerSQLLoginTextBox, "InstallerSQLLoginTextBox");
            this.InstallerSQLLoginTextBox.Name = "InstallerSQLLoginTextBox";
            this.InstallerSQLLoginTextBox.Leave += new System.EventHandler(this.InstallerSQLLoginTextBox_Leave);
            // 
            // InstallerSQLAuthRadioButton
            // 
            resources.ApplyResources(this.InstallerSQLAuthRadioButton, "InstallerSQLAuthRadioButton");
            this.InstallerSQLAuthRadioButton.Name = "InstallerSQLAuthRadioButton";
            this.InstallerSQLAuthRadioButton.TabStop = true;
            this.InstallerSQLAuthRadioButton.UseVisualStyleBackColor = true;
            this.InstallerSQLAuthRadioButton.CheckedChanged += new System.EventHandler(this.AuthRadioButton_CheckedChanged);
            // 
            // InstallerWindowsAuthRadioButton
            // 
            resources.ApplyResources(this.InstallerWindowsAuthRadioButton, "InstallerWindowsAuthRadioButton");
            this.InstallerWindowsAuthRadioButton.Checked = true;
            this.InstallerWindowsAuthRadioButton.Name = "InstallerWindowsAuthRadioButton";
            this.InstallerWindowsAuthRadioButton.TabStop = true;
            this.InstallerWindowsAuthRadioButton.UseVisualStyleBackColor = true;
            this.InstallerWindowsAuthRadioButton.CheckedChanged += new System.EventHandler(this.AuthRadioButton_CheckedChanged);
            // 
            // InstallerSQLPasswordTextBox
            // 
            resources.ApplyResources(this.InstallerSQLPasswordTextBox, "InstallerSQLPasswordTextBox");
            this.InstallerSQLPasswordTextBox.Name = "InstallerSQLPasswordTextBox";
            this.InstallerSQLPasswordTextBox.UseSystemPasswordChar = true;
            this.InstallerSQLPasswordTextBox.Leave += new System.EventHandler(this.SQLPasswordTextBox_Leave);
            // 
            // InstallerSQLPasswordLabel
            // 
            resources.ApplyResources(this.InstallerSQLPasswordLabel, "InstallerSQLPasswordLabel");
            this.InstallerSQLPasswordLabel.Name = "InstallerSQLPasswordLabel";
            // 
            // InstallerSQLLoginLabel
            // 
            resources.ApplyResources(this.InstallerSQLLoginLabel, "InstallerSQLLoginLabel");
            this.InstallerSQLLoginLabel.Name = "InstallerSQLLoginLabel";
            // 
            // SQLServerGroupBox
            // 
            resources.ApplyResources(this.SQLServerGroupBox, "SQLServerGroupBox");
            this.SQLServerGroupBox.Controls.Add(this.SQLServerPortLabel);
            this.SQLServerGroupBox.Controls.Add(this.SQLServerPortTextBox);
            this.SQLServerGroupBox.Controls.Add(this.SQLServerComboBox);
            this.SQLServerGroupBox.Name = "SQLServerGroupBox";
            this.SQLServerGroupBox.TabStop = false;
            // 
            // SQLServerPortLabel
            // 
            resources.ApplyResources(this.SQLServerPortLabel, "SQLServerPortLabel");
            this.SQLServerPortLabel.Name = "SQLServerPortLabel";
            // 
            // SQLServerPortTextBox
            // 
            resources.ApplyResources(this.SQLServerPortTextBox, "SQLServerPortTextBox");
            this.SQLServerPortTextBox.Name = "SQLServerPortTextBox";
            this.SQLServerPortTextBox.TextChanged += new System.EventHandler(this.SQLServerPortTextBox_TextChanged);
            this.SQLServerPortTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.SQLServerPortTextBox_KeyDown);
            this.SQLServerPortTextBox.Leave += new System.EventHandler(this.SQLServerPortTextBox_Leave);
            this.SQLServerPortTextBox.MouseDown += new System.Windows.Forms.MouseEventHandler(this.SQLServerPortTextBox_MouseDown);
            this.SQLServerPortTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.SQLServerPortTextBox_KeyPress);
            this.SQLServerPortTextBox.Enter += new System.EventHandler(this.SQLServerPortTextBox_Enter);
            // 
            // SQLServerComboBox
            // 
            resources.ApplyResources(this.SQLServerComboBox, "SQLServerComboBox");
            this.SQLServerComboBox.FormattingEnabled = true;
            this.SQLServerComboBox.Name = "SQLServerComboBox";
            this.SQLServerComboBox.Tag = "0";
            this.SQLServerComboBox.SelectedIndexChanged += new System.EventHandler(this.SQLServerComboBox_Changed);
            this.SQLServerComboBox.Leave += new System.EventHandler(this.SQLServerComboBox_Changed);
            this.SQLServerComboBox.DropDown += new System.EventHandler(this.SQLServerComboBox_DropDown);
            // 
            // DatabaseGroupBox
            // 
            resources.ApplyResources(this.DatabaseGroupBox, "DatabaseGroupBox");
            this.DatabaseGroupBox.Controls.Add(this.DatabaseNameComboBox);
            this.DatabaseGroupBox.Name = "DatabaseGroupBox";
            this.DatabaseGroupBox.TabStop = false;
            // 
            // ErrorProvider
            // 
            this.ErrorProvider.ContainerControl = this;
            // 
            // ProductLoginGroupBox
            // 
            resources.ApplyResources(this.ProductLoginGroupBox, "ProductLoginGroupBox");
            this.ProductLoginGroupBox.Controls.Add(this.ProductSQLLoginComboBox);
            this.ProductLoginGroupBox.Controls.Add(this.ProductSQLAuthRadioButton);
            this.ProductLoginGroupBox.Controls.Add(this.ProductWindowsAuthRadioButton);
            this.ProductLoginGroupBox.Controls.Add(this.ProductSQLPasswordTextBox);
            this.ProductLoginGroupBox.Controls.Add(this.ProductSQLPasswordLabel);
            this.ProductLoginGroupBox.Controls.Add(this.ProductSQLLoginLabel);
            this.ProductLoginGroupBox.Name = "ProductLoginGroupBox";
            this.ProductLoginGroupBox.TabStop = false;
            // 
            // ProductSQLLoginComboBox
            // 
            resources.ApplyResources(this.ProductSQLLoginComboBox, "ProductSQLLoginComboBox");
            this.ProductSQLLoginComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.Simple;
            this.ProductSQLLoginComboBox.FormattingEnabled = true;
            this.ProductSQLLoginComboBox.Name = "ProductSQLLoginComboBox";
            this.ProductSQLLoginComboBox.DropDown += new System.EventHandler(this.SQLLoginComboBox_DropDown);
            // 
            // ProductSQLAuthRadioButton
            // 
            resources.ApplyResources(this.ProductSQLAuthRadioButton, "ProductSQLAuthRadioButton");
            this.ProductSQLAuthRadioButton.Name = "ProductSQLAuthRadioButton";
            this.ProductSQLAuthRadioButton.TabStop = true;
            this.ProductSQLAuthRadioButton.UseVisualStyleBackColor = true;
            // 
            // ProductWindowsAuthRadioButton
            // 
            resources.ApplyResources(this.ProductWindowsAuthRadioButton, "ProductWindowsAuthRadioButton");
            this.ProductWindowsAuthRadioButton.Checked = true;
            this.ProductWindowsAuthRadioButton.Name = "ProductWindowsAuthRadioButton";
            this.ProductWindowsAuthRadioButton.TabStop = true;
            this.ProductWindowsAuthRadioButton.UseVisualStyleBackColor = true;
            // 
            // ProductSQLPasswordTextBox
            // 
            resources.ApplyResources(this.ProductSQLPasswordTextBox, "ProductSQLPasswordTextBox");
            this.ProductSQLPasswordTextBox.Name = "ProductSQLPasswordTextBox";
            this.ProductSQLPasswordTextBox.UseSystemPasswordChar = true;
            // 
            // ProductSQLPasswordLabel
            // 
            resources.ApplyResources(this.ProductSQLPasswordLabel, "ProductSQLPasswordLabel");
            this.ProductSQLPasswordLabel.Name = "ProductSQLPasswordLabel";
            // 
            // ProductSQLLoginLabel
            // 
            resources.ApplyResources(this.ProductSQLLoginLabel, "ProductSQLLoginLabel");
            this.ProductSQLLoginLabel.Name = "ProductSQLLoginLabel";
            // 
            // SqlServerControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.ProductLoginGroupBox);
            this.Controls.Add(this.DatabaseGroupBox);
            this.Controls.Add(this.SQLServerGroupBox);
            this.Controls.Add(this.InstallerLoginGroupBox);
            this.Name = "SqlServerControl";
            this.Load += new System.EventHandler(this.SqlServerControl_Load);
            this.InstallerLoginGroupBox.ResumeLayout(false);
            this.InstallerLoginGroupBox.PerformLayout();
            this.SQLServerGroupBox.ResumeLayout(false);
            this.SQLServerGroupBox.PerformLayout();
            this.DatabaseGroupBox.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.ErrorProvider)).EndInit();
            this.ProductLoginGroupBox.ResumeLayout(false);
            this.ProductLoginGroupBox.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.ComboBox DatabaseNameComboBox;
        private System.Windows.Forms.GroupBox InstallerLoginGroupBox;
        private System.Windows.Forms.GroupBox SQLServerGroupBox;
        private System.Windows.Forms.ComboBox SQLServerComboBox;
        private System.Windows.Forms.GroupBox DatabaseGroupBox;
        private System.Windows.Forms.TextBox InstallerSQLPasswordTextBox;
        private System.Windows.Forms.Label InstallerSQLPasswordLabel;
        private System.Windows.Forms.Label InstallerSQLLoginLabel;
        private System.Windows.Forms.RadioButton InstallerWindowsAuthRadioButton;
        private System.Windows.Forms.RadioButton InstallerSQLAuthRadioButton;
        private System.Windows.Forms.ErrorProvider ErrorProvider;
        private System.Windows.Forms.Label SQLServerPortLabel;
        private System.Windows.Forms.TextBox SQLServerPortTextBox;
        private System.Windows.Forms.GroupBox ProductLoginGroupBox;
        private System.Windows.Forms.RadioButton ProductSQLAuthRadioButton;
        private System.Windows.Forms.RadioButton ProductWindowsAuthRadioButton;
        private System.Windows.Forms.TextBox ProductSQLPasswordTextBox;
        private System.Windows.Forms.Label ProductSQLPasswordLabel;
        private System.Windows.Forms.Label ProductSQLLoginLabel;
        private System.Windows.Forms.ComboBox ProductSQLLoginComboBox;
        private System.Windows.Forms.TextBox InstallerSQLLoginTextBox;
    }
}
