/*
 * Adds a page for choosing the search index folder to the module-install wizard. When
 * ShouldSelectApplication is false, the site page is skipped and only feature selection is set up.
 * In either case the folder page is added last. PostShow stores the chosen path in IndexDirectory.
 */
using LormeVexServer.Install.Common;
using LormeVexServer.Install.UI;
using LormeVexServer.Install.UI.Controls;
using LormeVexServer.Install.UI.Wizards;
using LormeVexServer.Install.WebServer;
using System;
using System.IO;
using System.Windows.Forms;

namespace LormeVexServer.Install.CMS.UI.Wizards
{
    public class InstallSearchModuleWizard : InstallModuleWizard
    {
        public InstallSearchModuleWizard(string scriptPath) : base(scriptPath) { }

        protected override void PreShow()
        {
            if (this.ShouldSelectApplication)
            {
                base.PreShow();
            }
            else
            {
                this.InitializeFeatureSelection();
            }

            this.AddFileStoreControl();
        }

        protected override void PostShow()
        {
            base.PostShow();
            this.ReadFileStoreControl();
        }

        /// <summary>
        /// Must be set before the wizard is shown, because PreShow reads it to decide whether to
        /// add the site page.
        /// </summary>
        public bool ShouldSelectApplication { get; set; }
        public string IndexDirectory { get; set; }

        private FolderPathControl _indexFolderSelection;
        protected void AddFileStoreControl()
        {
            // The Lazy default reads SelectedApplication.PhysicalPath only when its Value is
            // requested. Without a site page, it depends on SelectedApplication having been
            // assigned by the caller.
            this._indexFolderSelection = new FolderPathControl(this, new Lazy<string>(() => this.SelectedApplication.PhysicalPath));
            this._indexFolderSelection.FolderDisplayName = Properties.Resources.SearchModuleIndexFolderDisplayName;

            this.Pages.Add(this._indexFolderSelection);
        }

        protected void ReadFileStoreControl()
        {
            // Read after the base PostShow has stored the selected application.
            this.IndexDirectory = this._indexFolderSelection.Path;
        }
    }
}
