/*
 * Shows one installation action as a checkbox with its description and a checked list of its
 * features, and writes the user's feature choices back into the action's feature objects. The
 * constructor stores the action and the hide flag, and OnLoad later fills the label and list from
 * the action and decides which parts are visible. Toggling the action checkbox shows or hides the
 * description and feature list. Picking a list item shows that feature's description beside the
 * list. Checking items does not touch the features, so callers must call UpdateSelectedFeatures
 * before reading each feature's Selected value.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using LormeVexServer.Install.MetaData;

namespace LormeVexServer.Install.UI.Controls
{
    public class ModuleFeatureSelectionControl : UserControl
    {
        /// <summary>
        /// Set once by the constructor and read only in OnLoad; when true the checkbox is hidden
        /// and the description and feature list are shown regardless of their content.
        /// </summary>
        private bool _hideActionSelection;

        /// <summary>
        /// Leaves the action checkbox visible, so the user decides whether the action is installed.
        /// </summary>
        public ModuleFeatureSelectionControl(InstallationAction action) : this(action, false)
        { }

        /// <summary>
        /// Creates a new ModuleFeatureSelectionControl
        /// </summary>
        /// <param name="action">The action to display</param>
        /// <param name="hideActionSelection">True to hide the install selection checkbox, this the case if this module is mandatory</param>
        public ModuleFeatureSelectionControl(InstallationAction action, bool hideActionSelection)
        {
            InitializeComponent();
            _hideActionSelection = hideActionSelection;
            Action = action;
        }

        #region Properties

        /// <summary>
        /// Read in OnLoad, so assigning a different action after the control has loaded does not
        /// refresh the label or list.
        /// </summary>
        public InstallationAction Action { get; set; }

        /// <summary>
        /// Gets or sets whether the installation-control is to install the action
        /// </summary>
        public bool ActionSelected
        {
            // Reads and writes the checkbox directly; setting it raises CheckedChanged, which
            // recomputes the visibility of the description and feature list.
            get { return ActionSelectorCheckBox.Checked; }
            set { ActionSelectorCheckBox.Checked = value; }
        }

        #endregion


        #region Control events

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            ActionSelectorCheckBox.Text = Action.DisplayName;
            DescriptionLabel.Text = Action.Description;

            // Clearing first keeps features from being listed twice if the list is filled again.
            FeatureSelectorListBox.Items.Clear();
            foreach (InstallationFeature feature in Action.Features)
            {
                // Each item is the feature object itself, so UpdateSelectedFeatures can find it
                // again among the checked items with Contains.
                FeatureSelectorListBox.Items.Add(feature, feature.DefaultSelected);
            }

            if (_hideActionSelection)
            {
                ActionSelectorCheckBox.Visible = false;
                DescriptionLabel.Visible = true;
                FeatureSelectionContainer.Visible = true;
            }
            else
            {
                // The list appears only for a checked action with at least one feature; a checked
                // action with no features shows nothing below the checkbox.
                FeatureSelectionContainer.Visible = ActionSelectorCheckBox.Checked && Action.Features.Count > 0;
                // The description appears only for a checked action whose description text is not
                // null or empty.
                DescriptionLabel.Visible = ActionSelectorCheckBox.Checked && !String.IsNullOrEmpty(DescriptionLabel.Text);
            }
        }

        /// <summary>
        /// Sets every feature's Selected flag from the list, true if it is checked and false
        /// otherwise; does nothing when no action is set.
        /// </summary>
        public void UpdateSelectedFeatures()
        {
            if (Action == null)
                return;

            foreach (InstallationFeature feature in Action.Features)
            {
                feature.Selected = FeatureSelectorListBox.CheckedItems.Contains(feature);
            }
        }

        #endregion


        /// <summary>
        /// Applies the same visibility rules as OnLoad each time the user toggles the action.
        /// </summary>
        private void actionSelection_CheckedChanged(object sender, EventArgs e)
        {
            DescriptionLabel.Visible = ActionSelectorCheckBox.Checked && !String.IsNullOrEmpty(DescriptionLabel.Text);
            FeatureSelectionContainer.Visible = ActionSelectorCheckBox.Checked && Action.Features.Count > 0;
        }

        private void FeatureSelectorListBox_SelectedValueChanged(object sender, EventArgs e)
        {
            // The cast gives null when no item is selected, and the previous description text then
            // stays shown.
            InstallationFeature feature = FeatureSelectorListBox.SelectedItem as InstallationFeature;
            if (feature != null)
            {
                FeatureDescription.Text = feature.Description;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.ActionSelectorCheckBox = new System.Windows.Forms.CheckBox();
            this.modulePanel = new System.Windows.Forms.FlowLayoutPanel();
            this.DescriptionLabel = new System.Windows.Forms.Label();
            this.FeatureSelectionContainer = new System.Windows.Forms.SplitContainer();
            this.FeatureSelectorListBox = new System.Windows.Forms.CheckedListBox();
            this.FeatureDescription = new System.Windows.Forms.TextBox();
            this.modulePanel.SuspendLayout();
            this.FeatureSelectionContainer.Panel1.SuspendLayout();
            this.FeatureSelectionContainer.Panel2.SuspendLayout();
            this.FeatureSelectionContainer.SuspendLayout();
            this.SuspendLayout();
            // 
            // ActionSelectorCheckBox
            // 
            this.ActionSelectorCheckBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.ActionSelectorCheckBox.AutoSize = true;
            this.ActionSelectorCheckBox.Location = new System.Drawing.Point(3, 3);
            this.ActionSelectorCheckBox.Name = "ActionSelectorCheckBox";
            this.ActionSelectorCheckBox.Size = new System.Drawing.Size(560, 14);
            this.ActionSelectorCheckBox.TabIndex = 0;
            this.ActionSelectorCheckBox.UseVisualStyleBackColor = true;
            this.ActionSelectorCheckBox.CheckedChanged += new System.EventHandler(this.actionSelection_CheckedChanged);
            // 
            // modulePanel
            // 
            this.modulePanel.AutoSize = true;
            this.modulePanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.modulePanel.Controls.Add(this.ActionSelectorCheckBox);
            this.modulePanel.Controls.Add(this.DescriptionLabel);
            this.modulePanel.Controls.Add(this.FeatureSelectionContainer);
            this.modulePanel.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.modulePanel.Location = new System.Drawing.Point(0, 0);
            this.modulePanel.Name = "modulePanel";
            this.modulePanel.Size = new System.Drawing.Size(566, 139);
            this.modulePanel.TabIndex = 1;
            // 
            // DescriptionLabel
            // 
            this.DescriptionLabel.AutoSize = true;
            this.DescriptionLabel.Location = new System.Drawing.Point(3, 20);
            this.DescriptionLabel.Name = "DescriptionLabel";
            this.DescriptionLabel.Size = new System.Drawing.Size(0, 13);
            this.DescriptionLabel.TabIndex = 2;
            this.DescriptionLabel.Visible = false;
            // 
            // FeatureSelectionContainer
            // 
            this.FeatureSelectionContainer.Location = new System.Drawing.Point(3, 36);
            this.FeatureSelectionContainer.MinimumSize = new System.Drawing.Size(400, 80);
            this.FeatureSelectionContainer.Name = "FeatureSelectionContainer";
            // 
            // FeatureSelectionContainer.Panel1
            // 
            this.FeatureSelectionContainer.Panel1.Controls.Add(this.FeatureSelectorListBox);
            // 
            // FeatureSelectionContainer.Panel2
            // 
            this.FeatureSelectionContainer.Panel2.Controls.Add(this.FeatureDescription);
            this.FeatureSelectionContainer.Panel2.Padding = new System.Windows.Forms.Padding(0, 0, 0, 5);
            this.FeatureSelectionContainer.Size = new System.Drawing.Size(560, 100);
            this.FeatureSelectionContainer.SplitterDistance = 280;
            this.FeatureSelectionContainer.TabIndex = 3;
            this.FeatureSelectionContainer.Visible = false;
            // 
            // FeatureSelectorListBox
            // 
            this.FeatureSelectorListBox.CheckOnClick = true;
            this.FeatureSelectorListBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.FeatureSelectorListBox.FormattingEnabled = true;
            this.FeatureSelectorListBox.Location = new System.Drawing.Point(0, 0);
            this.FeatureSelectorListBox.Name = "FeatureSelectorListBox";
            this.FeatureSelectorListBox.Size = new System.Drawing.Size(280, 94);
            this.FeatureSelectorListBox.TabIndex = 1;
            this.FeatureSelectorListBox.SelectedValueChanged += new System.EventHandler(this.FeatureSelectorListBox_SelectedValueChanged);
            // 
            // FeatureDescription
            // 
            this.FeatureDescription.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.FeatureDescription.Dock = System.Windows.Forms.DockStyle.Fill;
            this.FeatureDescription.Location = new System.Drawing.Point(0, 0);
            this.FeatureDescription.Multiline = true;
            this.FeatureDescription.Name = "FeatureDescription";
            this.FeatureDescription.ReadOnly = true;
            this.FeatureDescription.Size = new System.Drawing.Size(276, 95);
            this.FeatureDescription.TabIndex = 0;
            // 
            // ModuleFeatureSelectionControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.modulePanel);
            this.Name = "ModuleFeatureSelectionControl";
            this.Size = new System.Drawing.Size(569, 142);
            this.modulePanel.ResumeLayout(false);
            this.modulePanel.PerformLayout();
            this.FeatureSelectionContainer.Panel1.ResumeLayout(false);
            this.FeatureSelectionContainer.Panel2.ResumeLayout(false);
            this.FeatureSelectionContainer.Panel2.PerformLayout();
            this.FeatureSelectionContainer.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.CheckBox ActionSelectorCheckBox;
        private System.Windows.Forms.FlowLayoutPanel modulePanel;
        private System.Windows.Forms.CheckedListBox FeatureSelectorListBox;
        private System.Windows.Forms.Label DescriptionLabel;
        private System.Windows.Forms.SplitContainer FeatureSelectionContainer;
        private System.Windows.Forms.TextBox FeatureDescription;
    }
}
