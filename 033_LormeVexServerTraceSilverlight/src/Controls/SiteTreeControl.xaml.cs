/*
 * Draws a site graph on two canvases: node shapes starting from a root placed mid-canvas, and
 * HighwayControl links for page-to-page transfers on highwayCanvas. Dependency property callbacks
 * move event subscriptions from the old view models to the new ones and trigger redraws. A click
 * hit-tests for a NodeShape to select it, dragging moves that shape by mouse deltas, and resizing
 * re-centers the root. HighwayMode and the selected node decide which transfers are drawn, and
 * visibleTransfers lets each redraw add and remove only the difference. Visitor handlers move
 * visitors between shapes when their CurrentNode changes and count each hop into SiteTransfers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using LormeVexServer.Trace.Models;
using LormeVexServer.Trace.Silverlight.Models;
using LormeVexServer.Trace.Silverlight.Settings;
using System.Collections.Specialized;

namespace LormeVexServer.Trace.Silverlight.Controls
{
    public partial class SiteTreeControl : UserControl, ISiteTree
    {
        #region Dependency properties

        /// <summary>
        /// Assigning a new SiteTree moves the change subscriptions to the new model and redraws
        /// from its root node.
        /// </summary>
        public static readonly DependencyProperty SiteTreeProperty = 
            DependencyProperty.Register(
                "SiteTree", typeof(SiteTreeViewModel), typeof(SiteTreeControl), 
                new PropertyMetadata(OnSiteTreeChanged));

        public static readonly DependencyProperty VisitorsProperty =
            DependencyProperty.Register(
                "Visitors", typeof(VisitorsViewModel), typeof(SiteTreeControl),
                new PropertyMetadata(OnVisitorsChanged));

        /// <summary>
        /// The default is Off. DrawTransfers has no branch for Off, so Off, like To or From with
        /// nothing selected, clears every highway.
        /// </summary>
        public static readonly DependencyProperty HighwayModeProperty =
            DependencyProperty.Register(
                "HighwayMode", typeof(HighwayMode), typeof(SiteTreeControl), 
                new PropertyMetadata(HighwayMode.Off, OnHighwayModeChanged));


        /// <summary>
        /// The control never reads this value itself; a change only asks each NodeShape on the
        /// canvas to refresh which of its visitors it shows.
        /// </summary>
        public static readonly DependencyProperty FilterVisitorsProperty = 
            DependencyProperty.Register(
                "FilterVisitors", typeof(bool), typeof(SiteTreeControl),
                new PropertyMetadata(OnFilterVisitorsChanged));

        #endregion

        private bool isMouseDown;
        private Point lastMousePosition;
        private NodeShape rootPageShape;
        private NodeShape selectedPage;
        /// <summary>
        /// Maps each drawn transfer to its HighwayControl on highwayCanvas. Transfers whose end
        /// shapes are missing or hidden are never added, so they are tried again on every redraw.
        /// </summary>
        private Dictionary<Transfer, HighwayControl> visibleTransfers;

        public SiteTreeControl()
        {
            InitializeComponent();
            // Must exist before the first DrawTransfers call, which reads and clears it.
            this.visibleTransfers = new Dictionary<Transfer, HighwayControl>();
        }

        public SiteTreeViewModel SiteTree
        {
            get { return (SiteTreeViewModel)GetValue(SiteTreeProperty); }
            set { SetValue(SiteTreeProperty, value); }
        }

        private static void OnSiteTreeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            SiteTreeControl siteTreeVisualizer = sender as SiteTreeControl;
            if (siteTreeVisualizer != null)
            {
                siteTreeVisualizer.OnSiteTreeChanged((SiteTreeViewModel)e.OldValue, (SiteTreeViewModel)e.NewValue);
            }
        }

        /// <summary>
        /// The old model is unhooked before the new one is hooked, so a model that has been
        /// replaced can no longer trigger redraws. Both collections go to one handler because any
        /// change to them means a full transfer redraw.
        /// </summary>
        private void OnSiteTreeChanged(SiteTreeViewModel oldValue, SiteTreeViewModel newValue)
        {
            if (oldValue != null)
            {
                oldValue.PropertyChanged -= SiteTree_PropertyChanged;
                oldValue.SiteTransfers.CollectionChanged -= SiteTransfers_CollectionChanged;
                oldValue.SiteHighways.CollectionChanged -= SiteTransfers_CollectionChanged;
            }

            if (newValue != null)
            {
                newValue.PropertyChanged += SiteTree_PropertyChanged;
                newValue.SiteTransfers.CollectionChanged += SiteTransfers_CollectionChanged;
                newValue.SiteHighways.CollectionChanged += SiteTransfers_CollectionChanged;
            }

            // Runs for every assignment and rebuilds the node canvas from the current SiteTree's
            // root.
            DrawRootPage();
        }

        /// <summary>
        /// Both SiteTransfers and SiteHighways end up here. Either change goes through the
        /// DrawTransfers path selected by the current mode.
        /// </summary>
        private void SiteTransfers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            DrawTransfers();
        }

        public VisitorsViewModel Visitors
        {
            get { return (VisitorsViewModel)GetValue(VisitorsProperty); }
            set { SetValue(VisitorsProperty, value); }
        }

        private static void OnVisitorsChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            SiteTreeControl siteTreeVisualizer = sender as SiteTreeControl;
            if (siteTreeVisualizer != null)
            {
                siteTreeVisualizer.OnVisitorsChanged((VisitorsViewModel)e.OldValue, (VisitorsViewModel)e.NewValue);
            }
        }

        /// <summary>
        /// Only later Add and Remove events on Online reach the visitor handlers. Visitors already
        /// in the collection when it is assigned are not attached by this method.
        /// </summary>
        private void OnVisitorsChanged(VisitorsViewModel oldValue, VisitorsViewModel newValue)
        {
            if (oldValue != null)
            {
                oldValue.Online.CollectionChanged -= Visitors_CollectionChanged;
            }

            if (newValue != null)
            {
                newValue.Online.CollectionChanged += Visitors_CollectionChanged;
            }
        }

        public HighwayMode HighwayMode
        {
            get { return (HighwayMode)GetValue(HighwayModeProperty); }
            set { SetValue(HighwayModeProperty, value); }
        }

        private static void OnHighwayModeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var siteTreeVisualizer = sender as SiteTreeControl;
            if (siteTreeVisualizer != null)
            {
                siteTreeVisualizer.OnHighwayModeChanged((HighwayMode)e.OldValue, (HighwayMode)e.NewValue);
            }
        }

        /// <summary>
        /// Both values are ignored; the transfers are redrawn in the new mode.
        /// </summary>
        private void OnHighwayModeChanged(HighwayMode oldValue, HighwayMode newValue)
        {
            DrawTransfers();
        }

        public bool FilterVisitors
        {
            get { return (bool)GetValue(FilterVisitorsProperty); }
            set { SetValue(FilterVisitorsProperty, value); }
        }

        private static void OnFilterVisitorsChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            SiteTreeControl siteTreeVisualizer = sender as SiteTreeControl;
            if (siteTreeVisualizer != null)
            {
                siteTreeVisualizer.OnFilterVisitorsChanged((bool)e.OldValue, (bool)e.NewValue);
            }
        }

        private void OnFilterVisitorsChanged(bool oldValue, bool newValue)
        {
            foreach (var node in Canvas.Children.OfType<NodeShape>())
            {
                node.UpdateVisitorsVisibility();
            }
        }

        /// <summary>
        /// Clearing the canvas removes every node shape. highwayCanvas and visibleTransfers are
        /// left as they are.
        /// </summary>
        private void DrawRootPage()
        {
            canvas.Children.Clear();

            rootPageShape = new NodeShape(SiteTree.RootNode, null, this);
            Add(rootPageShape);

            // This puts the root's top-left corner at the canvas midpoint. canvas_SizeChanged
            // later aligns the shape's center instead.
            rootPageShape.Position = new Point(this.canvas.RenderSize.Width / 2, this.canvas.RenderSize.Height / 2);
        }

        /// <summary>
        /// Returns the top-left Position plus half the rendered size, so Position (100,50) with
        /// size 40x20 gives (120,60). A null shape gives (0,0).
        /// </summary>
        private Point GetCenterPoint(NodeShape nodeShape)
        {
            if (nodeShape == null)
            {
                return new Point();
            }

            Point position = nodeShape.Position;
            position.X += nodeShape.RenderSize.Width / 2;
            position.Y += nodeShape.RenderSize.Height / 2;
            return position;
        }

        private void MoveTo(UIElement element, Point position)
        {
            element.SetValue(Canvas.LeftProperty, position.X);
            element.SetValue(Canvas.TopProperty, position.Y);
        }

        /// <summary>
        /// The canvas-relative point is kept as the start of a drag. Hit testing needs the point in
        /// host coordinates, so it uses GetPosition(null).
        /// </summary>
        private void canvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            isMouseDown = true;
            lastMousePosition = e.GetPosition(canvas);
            // Hit testing takes the click in host coordinates; the first NodeShape found becomes
            // the selection, and a click on empty space clears it.
            IEnumerable<UIElement> elements = HostVisualTreeHelper.FindElementsInHostCoordinates(e.GetPosition(null), this);
            // With no hit list the method returns before the selection or the highways change, but
            // isMouseDown stays true, so a drag still moves any shape already selected.
            if (elements == null)
            {
                return;
            }

            // Only the first NodeShape in hit-test order is taken. Hits on other element types are
            // skipped.
            bool found = false;
            foreach (UIElement element in elements)
            {
                var node = element as NodeShape;
                if (node != null)
                {
                    SelectedNode = node;
                    found = true;
                    break;
                }
            }

            if (!found)
            {
                SelectedNode = null;
            }

            // Redraws because To and From modes filter on the selected node.
            DrawTransfers();
        }

        private void canvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            isMouseDown = false;
        }

        /// <summary>
        /// Moves the selected shape by the step since the last event, not to an absolute point.
        /// From (10,10) to (15,12) the call is Move((5,2)), and lastMousePosition becomes (15,12).
        /// With no selection a drag does nothing.
        /// </summary>
        private void canvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (isMouseDown)
            {
                if (SelectedNode != null)
                {
                    Point currentPos = e.GetPosition(canvas);
                    SelectedNode.Move(new Point(currentPos.X - lastMousePosition.X, currentPos.Y - lastMousePosition.Y));
                    lastMousePosition = currentPos;
                }
            }
        }

        /// <summary>
        /// Shifts the root so its center reaches the new canvas midpoint. For a new size of 800x600
        /// with the root center at (300,200), the offset is (100,100). Nothing happens before the
        /// root exists.
        /// </summary>
        private void canvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (rootPageShape == null)
            {
                return;
            }

            Point center = GetCenterPoint(rootPageShape);

            Point offsetToMove = new Point(e.NewSize.Width / 2, e.NewSize.Height/ 2);
            offsetToMove.X -= center.X; ;
            offsetToMove.Y -= center.Y;
            rootPageShape.Move(offsetToMove);
        }

        private void SiteTree_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Picks the set to draw. Global uses SiteHighways. To keeps SiteTransfers whose
        /// destination id matches the selected node, and From keeps those whose origin id matches.
        /// Everything else removes all highways and empties the cache.
        /// </summary>
        private void DrawTransfers()
        {
            if (this.HighwayMode == HighwayMode.Global && SiteTree != null)
            {
                this.DrawTransfers(SiteTree.SiteHighways);
            }
            else if (this.HighwayMode == HighwayMode.To && this.selectedPage != null)
            {
                this.DrawTransfers(SiteTree.SiteTransfers.Where(transfer => transfer.To.Id == this.selectedPage.Node.Id));
            }
            else if (this.selectedPage != null && this.HighwayMode == HighwayMode.From)
            {
                this.DrawTransfers(SiteTree.SiteTransfers.Where(transfer => transfer.From.Id == this.selectedPage.Node.Id));
            }
            else
            {
                // Clear all transfers
                this.highwayCanvas.Children.Clear();
                this.visibleTransfers.Clear();
            }


        }

        /// <summary>
        /// Works in three passes. It collects stale entries, then removes them, because a
        /// Dictionary cannot be changed while it is enumerated. It then updates the counts on
        /// cached controls and creates controls for new transfers.
        /// </summary>
        private void DrawTransfers(IEnumerable<Transfer> transfers)
        {
            List<KeyValuePair<Transfer, HighwayControl>> toBeRemoved = new List<KeyValuePair<Transfer, HighwayControl>>();

            foreach (KeyValuePair<Transfer, HighwayControl> pair in this.visibleTransfers)
            {
                // transfers may be a lazy Where query, which is evaluated again for each cached
                // entry checked here.
                if (!transfers.Contains(pair.Key))
                {
                    toBeRemoved.Add(pair);
                }
            }

            foreach (KeyValuePair<Transfer, HighwayControl> pair in toBeRemoved)
            {
                this.visibleTransfers.Remove(pair.Key);
                this.highwayCanvas.Children.Remove(pair.Value);
            }

            foreach (Transfer transfer in transfers)
            {
                HighwayControl control = null;

                if (this.visibleTransfers.TryGetValue(transfer, out control))
                {
                    // A transfer that is already drawn keeps its control; only its visitor count
                    // is refreshed.
                    control.Visitors = transfer.Transfers;
                }
                else
                {
                    var @from = this.Find(transfer.From.Id);
                    var to = this.Find(transfer.To.Id);

                    // A control is created only when both end shapes are on the canvas and
                    // Visible.
                    if (@from != null && to != null && @from.Visibility == System.Windows.Visibility.Visible && to.Visibility == System.Windows.Visibility.Visible)
                    {
                        control = new HighwayControl(this);
                        control.From = @from;
                        control.To = to;
                        control.Visitors = transfer.Transfers;

                        this.visibleTransfers.Add(transfer, control);
                        this.highwayCanvas.Children.Add(control);
                    }
                }
            }
        }

        /// <summary>
        /// Only Add and Remove are handled. Other actions, such as Reset or Replace, attach or
        /// detach nothing.
        /// </summary>
        private void Visitors_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add && e.NewItems != null)
            {
                foreach (VisitorViewModel visitor in e.NewItems)
                {
                    AddVisitorInformation(visitor);
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove && e.OldItems != null)
            {
                foreach (VisitorViewModel visitor in e.OldItems)
                {
                    RemoveVisitorInformation(visitor);
                }
            }
        }

        /// <summary>
        /// Scans the canvas children in order, matching on node id. Returns null when no shape
        /// matches.
        /// </summary>
        private NodeShape Find(string nodeId)
        {
            return Canvas.Children.OfType<NodeShape>().FirstOrDefault(p => p.Node.Id == nodeId);
        }

        private NodeShape Find (NodeViewModel node)
        {
            return Canvas.Children.OfType<NodeShape>().FirstOrDefault(p => p.Node == node);
        }

        private NodeShape Find(NodeShape node)
        {
            return Canvas.Children.OfType<NodeShape>().FirstOrDefault(p => p == node);
        }

        /// <summary>
        /// The handler is attached before the CurrentNode check, so a visitor who is not yet on a
        /// node is still placed once CurrentNode is set.
        /// </summary>
        private void AddVisitorInformation(VisitorViewModel visitor)
        {
            visitor.PropertyChanged += new PropertyChangedEventHandler(visitor_PropertyChanged);

            if (visitor.CurrentNode == null)
                return; 

            NodeShape target = Find(visitor.CurrentNode.Id);

            if (target != null)
            {
                target.AddVisitor(visitor);
            }            
   
        }

        private void RemoveVisitorInformation(VisitorViewModel visitor)
        {
            // Removing a newly built delegate works because delegate equality compares target and
            // method, so this matches the handler added in AddVisitorInformation.
            visitor.PropertyChanged -= new PropertyChangedEventHandler(visitor_PropertyChanged);

            if (visitor.CurrentNode == null)
                return; 

            NodeShape target = Find(visitor.CurrentNode.Id);
            if (target != null)
            {
                target.RemoveVisitor(visitor);
            }
        }

        /// <summary>
        /// Reacts only to CurrentNode changes and treats the last VisitedNodes entry as the hop
        /// just made. Both shapes found moves the visitor, only the source found removes it, only
        /// the target found adds it, and neither changes no shape. In every case the hop is still
        /// counted below.
        /// </summary>
        private void visitor_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "CurrentNode")
                return; 

            var sourceVisitor = sender as VisitorViewModel;
            if (sourceVisitor == null)
            {
                return;
            }            

            if (sourceVisitor.VisitedNodes.Count == 0)
                return;             
          
            var visitorTransfer = sourceVisitor.VisitedNodes.Last();
            NodeShape source = Find(visitorTransfer.From.Id);
            NodeShape target = Find(visitorTransfer.To.Id);

            if (source != null && target != null)
            {
                source.MoveVisitorTo(sourceVisitor, target);
            }
            else if (source != null && target == null)
            {
                source.RemoveVisitor(sourceVisitor);
            }
            else if (source == null && target != null)
            {                
                target.AddVisitor(sourceVisitor);
            }

            // The hop is matched on From and To ids. A match has its count raised by one.
            // Otherwise a new Transfer with count 1 is appended, which raises CollectionChanged
            // and causes a redraw on its own.
            var existingTransfer = this.SiteTree.SiteTransfers.FirstOrDefault(
                t => t.From != null && t.From.Id == visitorTransfer.From.Id && t.To.Id == visitorTransfer.To.Id);
            
            if (existingTransfer != null)
            {
                existingTransfer.Transfers += 1;
            }
            else
            {
                this.SiteTree.SiteTransfers.Add(new Transfer(visitorTransfer.From, visitorTransfer.To, 1));
            }

            // Needed for the increment case: changing Transfers on an existing item raises no
            // collection event here, so without this call the HighwayControl would keep the old
            // count.
            DrawTransfers();
        }

        public Canvas Canvas
        {
            get { return this.canvas; }
        }

        public NodeShape Root
        {
            get { return rootPageShape; }
            set { rootPageShape = value;}
        }

        /// <summary>
        /// Setting the same shape again does nothing. Otherwise the old shape is cleared and the
        /// new one flagged, so at most one shape set through here has IsSelected true.
        /// </summary>
        public NodeShape SelectedNode
        {
            get
            {
                return selectedPage;
            }

            set
            {
                if (selectedPage != value)
                {
                    if (selectedPage != null)
                    {
                        selectedPage.IsSelected = false;
                    }

                    selectedPage = value;

                    if (selectedPage != null)
                    {
                        selectedPage.IsSelected = true;
                    }
                }
            }
        }

        public bool UseSavedLayout { get; set; }

        public void Add(UIElement element) { canvas.Children.Add(element); }
        public void Remove(UIElement element) { canvas.Children.Remove(element); }

        /// <summary>
        /// Takes a NodeSettings snapshot of every NodeShape on the canvas and hands the whole list
        /// to NodeSettings.Save.
        /// </summary>
        public void SaveLayout()
        {
            var nodeSettings = new List<NodeSettings>(this.Canvas.Children.OfType<NodeShape>().Select(n => new NodeSettings(n)));
            NodeSettings.Save(nodeSettings);            
        }        
    }
}
