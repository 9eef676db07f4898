/*
 * Wraps one trace Node for the tree view and loads its children on demand. Initialize subscribes
 * to the trace client's GetChildNodesCompleted and sends an asynchronous request tagged with this
 * view model. The completion handler ignores replies meant for other nodes, unsubscribes, and then
 * builds the child view models through the dispatcher. Children shallower than App.PreloadDepth
 * are initialized straight away, so loading cascades down from the node that started it. Setting
 * IsExpanded to true calls Initialize.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Threading;
using LormeVexServer.Trace.Models;
using LormeVexServer.Trace.Silverlight.Settings;
using LormeVexServer.Trace.Silverlight.TraceService;

namespace LormeVexServer.Trace.Silverlight.Models
{
    /// <summary>
    /// A page on the tree. Initialize loads its children from the trace service; pages down to
    /// App.PreloadDepth levels below the root are loaded ahead, deeper ones when their parent is
    /// expanded.
    /// </summary>
    public class NodeViewModel : ViewModelBase
    {
        private readonly Node node;
        /// <summary>
        /// The same client is handed to every child, so its completion event fires in every
        /// subscribed node for each reply; the handler uses the user state to tell the replies
        /// apart.
        /// </summary>
        private readonly TraceServiceClient traceClient;
        private readonly Dispatcher dispatcher;
        /// <summary>
        /// True while a request is outstanding, so a second call, such as expanding a node that is
        /// already preloading, sends no duplicate request.
        /// </summary>
        private bool isInitializing;
        private bool isExpanded;
        private bool isSelected;
        private Visibility nameVisibility = Visibility.Visible;

        public NodeViewModel(Node node, NodeSettings settings, TraceServiceClient traceClient, Dispatcher dispatcher)
        {
            this.node = node;
            this.traceClient = traceClient;
            this.dispatcher = dispatcher;
            Settings = settings;
            Children = new ObservableCollection<NodeViewModel>();
        }

        /// <summary>
        /// Raised once the children are loaded.
        /// </summary>
        public event EventHandler InitalizationCompleted;

        public Node Node
        {
            get { return node; }
        }

        public string Id
        {
            get { return node.Id; }
        }

        public string Name
        {
            get { return node.Name; }
        }

        public bool IsHighlighted
        {
            get { return node.IsHighlighted; }
        }

        public NodeViewModel Parent { get; private set; }

        public ObservableCollection<NodeViewModel> Children { get; private set; }

        public NodeSettings Settings { get; private set; }

        public bool HasDefaultSettings
        {
            get { return Settings != null; }
        }

        public bool IsInitialized { get; private set; }

        public bool IsExpanded
        {
            get { return isExpanded; }
            set
            {
                isExpanded = value;
                // Collapsing keeps the loaded children; only expanding can start a load, and a
                // load that has already run is not repeated.
                if (value)
                {
                    Initialize();
                }
                RaisePropertyChanged("IsExpanded");
            }
        }

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                isSelected = value;
                RaisePropertyChanged("IsSelected");
            }
        }

        public Visibility NameVisibility
        {
            get { return nameVisibility; }
            set
            {
                nameVisibility = value;
                RaisePropertyChanged("NameVisibility");
            }
        }

        private int Depth
        {
            // The root is 0 and its children are 1. With PreloadDepth 2, the handler initializes
            // the depth-1 children, but their depth-2 children wait until they are expanded.
            get { return Parent == null ? 0 : Parent.Depth + 1; }
        }

        /// <summary>
        /// Asks for the children once; later calls do nothing.
        /// </summary>
        public void Initialize()
        {
            if (IsInitialized || isInitializing)
            {
                return;
            }
            isInitializing = true;
            traceClient.GetChildNodesCompleted += traceClient_GetChildNodesCompleted;
            traceClient.GetChildNodesAsync(App.ClientId, Id, null, this);
        }

        private void traceClient_GetChildNodesCompleted(object sender, GetChildNodesCompletedEventArgs e)
        {
            // A reply for another node leaves this handler subscribed, so the node still receives
            // its own reply later.
            if (e.UserState != this)
            {
                return;
            }
            // This comes before the error check, so a failed or cancelled request clears
            // isInitializing while IsInitialized stays false, and a later Initialize sends the
            // request again.
            traceClient.GetChildNodesCompleted -= traceClient_GetChildNodesCompleted;
            isInitializing = false;
            if (e.Error != null || e.Cancelled)
            {
                return;
            }
            dispatcher.BeginInvoke(() =>
                                       {
                                           foreach (Node child in e.Result)
                                           {
                                               var childModel = new NodeViewModel(child, NodeSettings.GetSettings(child.Id), traceClient, dispatcher);
                                               // Parent must be set before Depth is read below,
                                               // because Depth walks up the Parent chain.
                                               childModel.Parent = this;
                                               Children.Add(childModel);
                                               if (childModel.Depth < App.PreloadDepth)
                                               {
                                                   childModel.Initialize();
                                               }
                                           }
                                           // This is set only after all children are added, so
                                           // handlers of the completion event see the full
                                           // Children collection.
                                           IsInitialized = true;
                                           RaisePropertyChanged("Children");
                                           if (InitalizationCompleted != null)
                                           {
                                               InitalizationCompleted(this, EventArgs.Empty);
                                           }
                                       });
        }
    }
}
