/*
 * Builds the list of optional modules the user may install with the product and reports which ones
 * were chosen. On construction it asks a compatibility matrix, built from the product's registry
 * root key and an XML data file, for the modules compatible in the probing directory. It adds one
 * ModuleFeatureSelectionControl per remaining action to a scrolling panel, leaving out actions
 * whose type parses to a known wizard type. GetSelectedActions later walks those child controls,
 * copies each checked control's feature choices into its action, and returns the chosen actions
 * sorted by execution order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using LormeVexServer.Install.MetaData;
using Microsoft.Win32;

namespace LormeVexServer.Install.UI.Controls
{
    public class ModuleSelectionControl : UserControl
    {
        /// <summary>
        /// A list of paths whose text is each file name without directory or extension, each
        /// preceded by a line break; paths "a\x.dll" and "b\y.xml" give a line break, "x", a line
        /// break, "y".
        /// </summary>
        private class FileList : List<string>
        {
            public override string ToString()
            {
                StringBuilder sb = new StringBuilder();
                foreach(string p in this)
                {
                    sb.AppendLine().Append(Path.GetFileNameWithoutExtension(p));
                }
                return sb.ToString();
            }
        }

        private Dictionary<CheckBox, string> _scriptPaths = new Dictionary<CheckBox,string>();

        public ModuleSelectionControl(string moduleProbingPath)
        {
            InitializeComponent();
            InitializeSelectableModules(moduleProbingPath);
        }

        private void InitializeSelectableModules(string moduleProbingPath)
        {
            // A missing probing directory leaves HasSelectableModules false and the panel empty.
            if(!Directory.Exists(moduleProbingPath))
            {
                HasSelectableModules = false;
                return;
            }

            // The using block disposes the registry key once the matrix has been queried.
            using (RegistryKey rootKey = MetaDataUtility.RegistryProductRootKey)
            {
                var matrix = new CompatibilityMatrix(new RegistryProductFinder(rootKey), new XmlCompatibilityMatrixData(MetaDataUtility.CompatibilityMatrixFilePath));
                ActionList list = matrix.GetCompatibleModules(moduleProbingPath);

                ModuleFeatureSelectionControl selector;
                foreach (InstallationAction action in list)
                {
                    try
                    {
                        // Enum.Parse ignores case here; an action whose type parses to any value
                        // other than Unknown is skipped, while a type that fails to parse throws
                        // into the empty catch and the action is listed.
                        WizardBase.WizardType type = (WizardBase.WizardType)Enum.Parse(typeof(WizardBase.WizardType), action.Type, true);
                        if (type != WizardBase.WizardType.Unknown)
                        {
                            continue;
                        }
                    }
                    catch { }

                    // Uses the one-argument constructor, so every module gets its own install
                    // checkbox.
                    selector = new ModuleFeatureSelectionControl(action);
                    modulesPanel.Controls.Add(selector);

                    // Becomes true with the first control added and stays false if every action
                    // was skipped or none was found.
                    HasSelectableModules = true;
                }
            }
        }

        #region Properties

        public bool HasSelectableModules { get; protected set; }

        #endregion


        #region methods

        public IList<InstallationAction> GetSelectedActions()
        {
            List<InstallationAction> selection = new List<InstallationAction>();
            foreach(Control c in modulesPanel.Controls)
            {
                // The cast relies on the panel holding only ModuleFeatureSelectionControl
                // children, which is all that InitializeSelectableModules adds.
                if(((ModuleFeatureSelectionControl)c).ActionSelected)
                {
                    ((ModuleFeatureSelectionControl)c).UpdateSelectedFeatures();
                    selection.Add(((ModuleFeatureSelectionControl)c).Action);
                }
            }

            // The order comes from each action's package, not from panel position; actions with
            // orders 20 and 10 come back with the 10 first, and OrderBy keeps panel order for
            // ties.
            return new ActionList(System.Linq.Enumerable.OrderBy(selection, (a) => a.Package.ExecutionOrder));
        }

        #endregion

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
            this.moduleBox.Size = new System.Drawing.Size(597, 441);
            this.moduleBox.TabIndex = 0;
            this.moduleBox.TabStop = false;
            this.moduleBox.Text = "Optional Modules to Install with LormeVexServer";
            // 
            // modulesPanel
            // 
            this.modulesPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.modulesPanel.AutoScroll = true;
            this.modulesPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.modulesPanel.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.modulesPanel.Location = new System.Drawing.Point(6, 19);
            this.modulesPanel.Name = "modulesPanel";
            this.modulesPanel.Size = new System.Drawing.Size(585, 416);
            this.modulesPanel.TabIndex = 0;
            this.modulesPanel.WrapContents = false;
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

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.GroupBox moduleBox;
        private System.Windows.Forms.FlowLayoutPanel modulesPanel;
    }
}
