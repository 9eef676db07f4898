using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using LormeVexServer.Install.WebServer;
using LormeVexServer.Framework;

namespace LormeVexServer.Install.CMS.UI.Controls
{
    /// <summary>
    /// A control to delete related search indexes.
    /// </summary>
    public partial class DeleteSearchIndexControl : UserControl
    {
        private Func<WebApplication> _webApplicationAccessor;

        /// <summary>
        /// Constructor for the delete search index control.
        /// </summary>
        /// <param name="webApplicationAccessor">Accessor method for the web application.</param>
        public DeleteSearchIndexControl(Func<WebApplication> webApplicationAccessor)
        {
            Validator.ThrowIfNull("webApplicationAccessor", webApplicationAccessor);

            // The accessor is stored rather than invoked so the list reflects the current web
            // application whenever it is refreshed.
            _webApplicationAccessor = webApplicationAccessor;

            InitializeComponent();

            // Localization.
            DeleteIndexTitleLabel.Text = LormeVexServer.Install.CMS.Properties.Resources.DeleteIndexControlTitle;
            DeleteIndexDescriptionLabel.Text = LormeVexServer.Install.CMS.Properties.Resources.DeleteIndexControlDescription;
            DeleteIndexCheckBox.Text = LormeVexServer.Install.CMS.Properties.Resources.DeleteIndexControlCheckBox;
        }

        /// <summary>
        /// Updates the list of directories with currently configured search index directories.
        /// </summary>
        public void UpdateIndexDirectoryList()
        {
            // Clearing first lets this be called again without duplicating entries. The list is
            // rebuilt from the current configuration each time.
            IndexDirectories.Items.Clear();
            IndexDirectories.Items.AddRange(
                IndexDirectoryPaths.Select(directoryPath => new ListViewItem(directoryPath)).ToArray());
        }

        /// <summary>
        /// Gets or sets whether to delete indexes or not.
        /// </summary>
        public bool DeleteIndexes
        {
            // The designer sets the check box to checked, so this is true until the operator
            // clears it.
            get { return DeleteIndexCheckBox.Checked; }
            set { DeleteIndexCheckBox.Checked = value; }
        }

        /// <summary>
        /// Gets the paths to the index directories.
        /// </summary>
        public IEnumerable<string> IndexDirectoryPaths
        {
            get { return GetIndexDirectoryPaths(); }
        }

        /// <summary>
        /// Gets a list of paths to configured search index directories.
        /// </summary>
        /// <returns>A list of paths to the directories.</returns>
        protected virtual IEnumerable<string> GetIndexDirectoryPaths()
        {
            // Because this is an iterator, the accessor runs only when the result is enumerated,
            // and again on every enumeration, not when the method is called.
            var webApplication = _webApplicationAccessor();
            // A missing web application or configuration yields an empty sequence rather than
            // throwing.
            if (webApplication != null && webApplication.Configuration != null)
            {
                var indexesNodes = webApplication.Configuration.SelectNodes("configuration/episerver.search.indexingservice/namedIndexes/indexes/add");
                if (indexesNodes != null)
                {
                    foreach (var indexNode in indexesNodes)
                    {
                        var indexNodeNode = (System.Xml.XmlNode)indexNode;
                        var directoryPathAttribute = indexNodeNode.Attributes["directoryPath"];
                        // Index entries without a directoryPath attribute are skipped.
                        if (directoryPathAttribute != null)
                        {
                            yield return webApplication.RebasePhysicalPath(directoryPathAttribute.Value);
                        }
                    }
                }
            }
        }
    }
}
