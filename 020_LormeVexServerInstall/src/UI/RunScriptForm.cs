/*
 * Lets the user pick an installation script and run it. Two views lead to the same ExecuteAction:
 * a product tree on the script page, and a tree of web server sites whose selection fills a list
 * of quick links and a right-click menu. Products are read once into _installedProducts and
 * _matrix by InitDataSources and then shared by both views. Script nodes are filled lazily: each
 * version node holds a "Loading..." placeholder until it is first expanded. Each run goes to a
 * ScriptRunner in its own AppDomain, and ScriptIsExecuting blocks a second run and stops the form
 * from closing.
 */
using LormeVexServer.Install.Configuration;
using LormeVexServer.Install.MetaData;
using LormeVexServer.Install.Properties;
using LormeVexServer.Install.UI.Controls;
using LormeVexServer.Install.WebServer;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace LormeVexServer.Install.UI
{
    public partial class RunScriptForm : Form
    {
        /// <summary>
        /// These indexes follow the key order in TreeIconImageList: 0 is form_green.png, 1 is
        /// folder_closed.png and 2 is folder.png.
        /// </summary>
        private const int _scriptImageIndex = 0;
        private const int _folderImageIndex = 1;
        private const int _folderSelectedImageIndex = 2;
        /// <summary>
        /// Guards _scriptIsExecuting, because the flag can be read and written from threads other
        /// than the UI thread.
        /// </summary>
        private object _scriptIsExecutingLock = new object();
        private bool _scriptIsExecuting = false;
        /// <summary>
        /// Read by ExecuteAction to refuse a second run and by RunScriptForm_FormClosing to cancel
        /// closing.
        /// </summary>
        internal bool ScriptIsExecuting
        {
            get
            {
                lock (_scriptIsExecutingLock)
                {
                    return _scriptIsExecuting;
                }
            }
            set
            {
                lock (_scriptIsExecutingLock)
                {
                    _scriptIsExecuting = value;
                }
            }
        }
        /// <summary>
        /// Maps each unexpanded version node to the code that fills it. An entry is removed before
        /// it runs, so it runs at most once, and PopulateProductScritps clears the map along with
        /// the nodes.
        /// </summary>
        private Dictionary<TreeNode, Action> _lazyTreeInitializers = new Dictionary<TreeNode, Action>();

        private MelmeRenSection _config;
        private IProductFinder _productFinder;
        private InstalledProduct[] _installedProducts;
        private CompatibilityMatrix _matrix;

        public RunScriptForm(MelmeRenSection config)
        {
            _config = config;
            InitializeComponent();
            FactorySettings.SetOnForm(this);
        }

        private void RunScriptForm_Load(object sender, EventArgs e)
        {
            Logger.Log(LogType.Information, "Initializing... ");
            // The data sources must be loaded first, because every population step below reads
            // _installedProducts or _matrix.
            InitDataSources();

            Logger.Log(LogType.Information, "Popuplating sites... ");
            PopulateSiteActions();

            Logger.Log(LogType.Information, "Populating products... ");
            // Attached before the first population, whose expand of each product's newest version
            // loads that version's scripts.
            InstallationTreeView.AfterExpand += InstallationTreeView_AfterExpand;
            PopulateProductScritps();
            Logger.Log(LogType.Information, "Populating actions... ");

            // Fills the quick links for whatever site node is selected after the tree is
            // populated.
            LoadActions();

            Logger.Log(LogType.Information, "Updating compatibility information... ");
            UpdateCompatibilities();

            // These handlers are attached only after the first LoadActions call. From here on,
            // each selection change or resize queues a new LoadActions, and a resize rebuilds the
            // links at the new panel width.
            webApplications.AfterSelect += (sender2, e2) => LoadActions();
            webApplications.Resize += (sender2, e2) => LoadActions();
            webApplications.MouseClick += webApplications_MouseClick;
        }

        private void InitDataSources()
        {
            // Combines products found from the startup path and configuration with those listed
            // under HKLM\Software\LormeVexServer.
            _productFinder = new ProductFinder(
                new ProductDiscovery.ConfigurationProductFinder(Application.StartupPath, _config),
                new RegistryProductFinder(Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\LormeVexServer")
            ));
            // Sorted by DisplayName, which sets the order of product nodes and the search order in
            // GetDisplayNameWithVersion.
            _installedProducts = _productFinder.GetProducts().OrderBy(p => p.DisplayName).ToArray();
            _matrix = new CompatibilityMatrix(_productFinder, new XmlCompatibilityMatrixData(MetaDataUtility.CompatibilityMatrixFilePath));

        }

        private void UpdateCompatibilities()
        {
            CompatibilityMatrixUpdater updater = new CompatibilityMatrixUpdater(MetaDataUtility.CompatibilityMatrixFilePath, _config.CompatibilityMatrixUri);
            // The updater's callback is marshalled to the UI thread (with BeginInvoke, as it may
            // come while Load runs, see LoadActions). Data and trees are rebuilt
            // only when new compatibilities arrived, but the label is hidden whatever the result.
            updater.Begin(r => BeginInvoke((MethodInvoker)delegate
            {
                if(r.IsSuccess && r.CompatibilitiesUpdated)
                {
                    InitDataSources();
                    PopulateProductScritps();
                    PopulateSiteActions();
                }
                CompatibilityLabel.Hide();
            }));
        }

        private void PopulateProductScritps()
        {
            // The root node comes from the designer resources, so only its children are rebuilt
            // here.
            var rootNode = InstallationTreeView.Nodes[0];
            rootNode.Nodes.Clear();
            // Old initializers refer to nodes that were just removed, so they are dropped too.
            _lazyTreeInitializers.Clear();

            foreach (InstalledProduct product in _installedProducts)
            {
                PopulateProductTree(rootNode, product);
            }
            InstallationTreeView.Nodes[0].Expand();
        }

        void InstallationTreeView_AfterExpand(object sender, TreeViewEventArgs e)
        {
            Action initializer;
            if (_lazyTreeInitializers.TryGetValue(e.Node, out initializer))
            {
                // Removed before it is called, so a later collapse and expand of the same node
                // does not load its scripts a second time.
                _lazyTreeInitializers.Remove(e.Node);
                initializer();
            }
        }

        private void PopulateSiteActions()
        {
            webApplications.Nodes.Clear();
            // Show the server node (null) and only those sites that deploy
            // LormeVexServer.Framework.dll.
            webApplications.PopulateTree(wa => wa == null || wa.IsSiteWithAssembly("LormeVexServer.Framework.dll"));
        }

        void webApplications_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Right)
                return;

            // GetNodeAt returns null when the click lands on empty space below the nodes, and then
            // no menu is built.
            TreeNode clickedNode = webApplications.GetNodeAt(e.Location);
            if (clickedNode == null)
                return;

            // Setting SelectedNode also raises AfterSelect, which queues LoadActions. The actions
            // are still computed and bound here, synchronously, so the menu matches the node that
            // was clicked.
            webApplications.SelectedNode = clickedNode;
            ActionList actions = GetActions(webApplications.SelectedWebApplication);
            BindActions(webApplications.SelectedNodeText, webApplications.SelectedWebApplication, actions);

            ContextMenu.Items.Clear();
            var app = webApplications.SelectedWebApplication;
            ContextMenu.Items.AddRange(actions.Select(a => CreateToolStripButton(a, app)).ToArray());

            // The menu is at least 100 wide. The extra 100 also keeps Max from throwing when there
            // are no actions. For example, item widths 80 and 140 give 140, and no items gives
            // 100.
            ContextMenu.Width = ContextMenu.Items.OfType<ToolStripItem>().Select(tsi => tsi.Width).Union(new[] { 100 }).Max(w => w);
        }

        private ToolStripButton CreateToolStripButton(InstallationAction a, WebServer.WebApplication app)
        {
            ToolStripButton button = new ToolStripButton(GetDisplayNameWithVersion(a), TreeIconImageList.Images["form_green.png"]);
            button.Tag = a;
            // Built once when the button is created. For the server node, where app is null, the
            // dictionary stays empty rather than being null.
            var parameters = new Dictionary<string, object>();
            if(app != null)
            {
                parameters["siteName"] = app.SiteName;
                parameters["applicationName"] = app.ApplicationName;
            }
            button.Click += (sender, e) => ExecuteAction(a, parameters);
            return button;
        }

        private string GetDisplayNameWithVersion(InstallationAction a)
        {
            // Takes the first product version, in DisplayName order, whose path is a
            // case-insensitive prefix of the script path. For example, a script under the path of
            // CMS version 5.1 would show as "Name (CMS 5.1)".
            var package = _installedProducts
                .SelectMany(p => p.Versions.Select(v => new { Product = p, Version = v })).FirstOrDefault(pv => a.ScriptPath.StartsWith(pv.Version.Path, StringComparison.OrdinalIgnoreCase));
            if (package == null)
                return a.DisplayName;
            return string.Format("{0} ({1} {2})", a.DisplayName, package.Product.Name, package.Version.Version);
        }

        private void LoadActions()
        {
            // Both values are read on the UI thread before queueing, because the worker must not
            // touch the control.
            string nodeText = webApplications.SelectedNodeText;
            WebServer.WebApplication app = webApplications.SelectedWebApplication;

            // GetActions can be slow, so it runs on the thread pool to keep the UI responsive.
            // Binding must return to the UI thread through BeginInvoke: while the form's Load
            // handler runs, Mono's Invoke runs the delegate on the calling thread.
            ThreadPool.QueueUserWorkItem(wi =>
            {
                ActionList actions = GetActions(app);
                BeginInvoke((MethodInvoker)delegate
                {
                    // The selection is compared by node text only, so a result is still bound if
                    // another node with the same text was selected in the meantime.
                    if (webApplications.SelectedNodeText != nodeText)
                    {
                        return; // ongoing calculation of actions made on outdated selection
                    }
                    BindActions(nodeText, app, actions);
                });
            });
        }

        /// <summary>
        /// A null application stands for the web server node, which gets the latest WebServer
        /// products. Sites with LormeVexServer.dll get modules matching their deployed version. Any
        /// other site gets an empty list.
        /// </summary>
        private ActionList GetActions(WebServer.WebApplication app)
        {
            if (app == null)
            {
                return _matrix.GetLatestProducts("WebServer");
            }
            if (app.IsSiteWithAssembly("LormeVexServer.dll"))
            {
                var items = _matrix.GetCompatibleModules("CMS", app.GetDeployedAssemblyVersion("LormeVexServer.dll").ToString()).ToList();
                return new ActionList(items);
            }
            return new ActionList();
        }

        private void BindActions(string nodeText, WebServer.WebApplication app, IList<InstallationAction> compatibleActions)
        {
            // The label stays empty when there are no actions, so an empty panel shows no heading.
            ActionListLabel.Text = "";

            if (compatibleActions.Count > 0)
            {
                ActionListLabel.Text = "Available quick links for " + nodeText + ".\r\nFor more actions, see 'All Actions'.";
            }

            actionPanel.Controls.Clear();
            actionPanel.RowCount = compatibleActions.Count;
            // Row styles are only ever added, never removed. After a shorter list, the extra
            // styles stay but are not used, because RowCount limits the rows.
            for (int i = actionPanel.RowStyles.Count; i < actionPanel.RowCount; i++)
                actionPanel.RowStyles.Add(new RowStyle());

            for (int i = 0; i < compatibleActions.Count; i++)
            {
                var action = compatibleActions[i];

                LinkLabel compatibleActionButton = new LinkLabel();
                compatibleActionButton.Text = GetDisplayNameWithVersion(action);
                compatibleActionButton.Tag = action;
                compatibleActionButton.Click += (sender, e) =>
                {
                    // The parameters are built at click time from the app captured when the list
                    // was bound.
                    var optionalParameters = new Dictionary<string, object>();
                    if(app != null)
                    {
                        optionalParameters["siteName"] = app.SiteName;
                        optionalParameters["applicationName"] = app.ApplicationName;
                    }
                    ExecuteAction(action, optionalParameters);
                };
                compatibleActionButton.MouseHover += (sender, e) => toolTip1.Show(action.Description + Environment.NewLine + action.ScriptPath, compatibleActionButton, 0, 20);
                compatibleActionButton.MouseLeave += (sender, e) => toolTip1.Hide(compatibleActionButton);
                compatibleActionButton.ImageAlign = System.Drawing.ContentAlignment.TopLeft;
                compatibleActionButton.ImageList = TreeIconImageList;
                compatibleActionButton.ImageKey = "form_green.png";
                compatibleActionButton.Padding = new Padding(20, 0, 0, 0);
                // The Size is set before the row height is copied from the link, so each row is an
                // absolute 20 pixels high.
                compatibleActionButton.Size = new System.Drawing.Size(actionPanel.Size.Width, 20);
                actionPanel.RowStyles[i].SizeType = SizeType.Absolute;
                actionPanel.RowStyles[i].Height = compatibleActionButton.Height;
                actionPanel.Controls.Add(compatibleActionButton, 0, i);
            }
        }

        private void RunScriptForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closing is refused while a script runs, so the user must wait until
            // ScriptIsExecuting is cleared.
            if (ScriptIsExecuting)
            {
                e.Cancel = true;
                MessageBox.Show(Resources.ScriptsStillExecutingMessage, Resources.Information, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        void PopulateProductTree(TreeNode rootNode, InstalledProduct product)
        {
            TreeNode productNode = new TreeNode(product.DisplayName, _folderImageIndex, _folderSelectedImageIndex);
            rootNode.Nodes.Add(productNode);
            productNode.Expand();

            foreach (var version in product.Versions)
            {
                TreeNode versionNode = new TreeNode(version.DisplayName, _folderImageIndex, _folderSelectedImageIndex);
                productNode.Nodes.Add(versionNode);
                // The placeholder child gives the version node an expand glyph before any scripts
                // are loaded.
                versionNode.Nodes.Add("Loading...");
                _lazyTreeInitializers[versionNode] = () =>
                {
                    // Repaints the form now, so the expanded node is visible before the loading
                    // below, which may take a while.
                    Refresh(); // give the user feedback before loading items that might take a while
                    // Removes the "Loading..." placeholder, which is always the first child at
                    // this point.
                    versionNode.Nodes.RemoveAt(0);
                    Logger.Log(LogType.Information, "Getting scripts for " + product.Name + " " + version.Version);
                    var compatibleModules = _matrix.GetCompatibleModules(product.Name, version.Version).ToList();

                    // Modules reported by the matrix are left out here and shown under their own
                    // node. Except also removes duplicate actions. Actions that apply to
                    // "WebServer" come first, then the rest by display name.
                    var actions = MetaDataFinder.GetPackagesRecursive(version.Path)
                        .SelectMany(p => p.Actions)
                        .Except(compatibleModules)
                        .OrderBy(a => a.AppliesTo == "WebServer" ? 0 : 1)
                        .ThenBy(a => a.DisplayName)
                        .ToList();
                    foreach (var a in actions)
                    {
                        TreeNode actionNode = CreateActionNode(a);
                        versionNode.Nodes.Add(actionNode);
                    }
                    if (compatibleModules.Count > 0)
                    {
                        TreeNode modulesNode = new TreeNode("Modules", _folderImageIndex, _folderSelectedImageIndex);
                        versionNode.Nodes.Add(modulesNode);
                        foreach (var a in compatibleModules)
                        {
                            TreeNode actionNode = CreateActionNode(a);
                            modulesNode.Nodes.Add(actionNode);
                        }
                    }
                };
            }
            // Expanding the last version raises AfterExpand, which was attached in Load, so that
            // version's scripts load at once. The other versions wait until the user expands them.
            if(productNode.Nodes.Count > 0)
                productNode.Nodes[productNode.Nodes.Count - 1].Expand();
        }

        private static TreeNode CreateActionNode(InstallationAction action)
        {
            // The same script icon is used whether or not the node is selected.
            TreeNode actionNode = new TreeNode(action.DisplayName, _scriptImageIndex, _scriptImageIndex);
            actionNode.ToolTipText = action.Description + Environment.NewLine + action.ScriptPath;
            // RunButton_Click reads the action back from Tag. Folder and version nodes have no
            // Tag, so they run nothing.
            actionNode.Tag = action;
            return actionNode;
        }

        void RunButton_Click(object sender, EventArgs e)
        {
            // This handler is also wired to the tree's DoubleClick, where no node may be selected.
            if (InstallationTreeView.SelectedNode == null)
                return;

            // Scripts run from the product tree get null parameters, whereas the site views pass
            // site and application names.
            ExecuteAction(InstallationTreeView.SelectedNode.Tag as InstallationAction, null);
        }

        private void ExecuteAction(InstallationAction installAction, IDictionary<string, object> optionalParameters)
        {
            if (installAction == null)
                return;

            if (ScriptIsExecuting)
            {
                MessageBox.Show(Resources.ErrorAnotherScriptIsExecuting, Resources.Information, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // Each run gets a new AppDomain that shares this domain's base directory and
            // configuration file. It is named after the entry executable plus the script file
            // name.
            var scriptInfo = new PowerShellScriptInfo(installAction.ScriptPath);

            AppDomainSetup newDomainSetup = new AppDomainSetup();
            newDomainSetup.ApplicationBase = AppDomain.CurrentDomain.BaseDirectory;
            newDomainSetup.DisallowBindingRedirects = false;
            newDomainSetup.DisallowCodeDownload = true;
            newDomainSetup.ConfigurationFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
            var newDomain = AppDomain.CreateDomain("MelmeRen.exe." + System.IO.Path.GetFileNameWithoutExtension(scriptInfo.ScriptFile.Name), null, newDomainSetup);
            // The ScriptRunner is created inside the new domain and used through the proxy that
            // CreateInstanceAndUnwrap returns.
            var runner = (ScriptRunner)newDomain.CreateInstanceAndUnwrap(Assembly.GetEntryAssembly().FullName, typeof(ScriptRunner).FullName);
            new ScriptRunnerCallbackProxy(this, runner, newDomain);
            // Invoke marshals the change to the UI thread. The refresh link lets the user reload
            // the site data after a script finishes.
            runner.Finished += (s, a) => Invoke((MethodInvoker)delegate
            {
                refreshLabel.Visible = true;
            });
            // Run is called after the Finished handler is attached.
            runner.Run(scriptInfo, optionalParameters, ScriptRunMode.MultiRunAsync);
        }

        private void refreshLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // The link reloads the data and the site tree but not the product tree. F5 reloads
            // both.
            refreshLabel.Visible = false;
            InitDataSources();
            PopulateSiteActions();
        }

        private void InstallationTreeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Run is enabled only for script nodes. Folder and version nodes have a null Tag, so
            // the test is false for them.
            RunButton.Enabled = InstallationTreeView.SelectedNode.Tag is InstallationAction;
        }

        private void RunScriptForm_KeyDown(object sender, KeyEventArgs e)
        {
            // This handler is wired to the form, the product tree and the site tree, so F5 works
            // whichever of them has focus.
            if (e.KeyCode == Keys.F5)
            {
                InitDataSources();
                PopulateProductScritps();
                PopulateSiteActions();
            }
        }

        private void ContextMenu_Closed(object sender, ToolStripDropDownClosedEventArgs e)
        {
            // Emptied on close so that the next right-click rebuilds the items for the node it
            // lands on.
            ContextMenu.Items.Clear();
        }
    }
}
