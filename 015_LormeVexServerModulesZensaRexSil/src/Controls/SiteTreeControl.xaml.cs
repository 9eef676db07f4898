/*
 * Draws a site's page tree on a canvas as NodeShape elements, overlays HighwayControl lines for
 * visitor transfers between pages, and moves visitor markers between pages as visitors navigate.
 * Setting SiteTree rebuilds the canvas from its RootNode and subscribes to its transfer and
 * highway collections, while setting Visitors subscribes to the Online collection so that each
 * added visitor's property changes are tracked. When a visitor's CurrentNode changes, the last
 * entry in its VisitedNodes moves its marker, increments or adds a matching Transfer in
 * SiteTransfers, and triggers a redraw. HighwayMode and the node selected by clicking decide which
 * transfers are drawn, and visibleTransfers keeps drawn controls so that a redraw reuses them
 * instead of recreating them. Dragging with the left button moves the selected node, and resizing
 * the canvas recenters the root shape.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using LormeVexServer.Modules.ZensaRex.Models;
using LormeVexServer.Modules.ZensaRex.Silverlight.Models;
using LormeVexServer.Modules.ZensaRex.Silverlight.Settings;

namespace LormeVexServer.Modules.ZensaRex.Silverlight.Controls
{
    public partial class SiteTreeControl : UserControl, ISiteTree
    {
        /// <summary>
        /// True from a left button press on the canvas until its release; canvas_MouseMove only
        /// drags while this is set.
        /// </summary>
        private bool isMouseDown;
        /// <summary>
        /// Canvas-relative position of the previous press or move, so that each drag step applies
        /// only the distance moved since then.
        /// </summary>
        private Point lastMousePosition;
        /// <summary>
        /// Shape for SiteTree.RootNode, created by DrawRootPage; while it is null,
        /// canvas_SizeChanged does nothing.
        /// </summary>
        private NodeShape rootPageShape;
        /// <summary>
        /// Backing field of SelectedNode; its Node.Id filters SiteTransfers when HighwayMode is To
        /// or From.
        /// </summary>
        private NodeShape selectedPage;
        /// <summary>
        /// Maps each drawn Transfer to its HighwayControl on highwayCanvas; both DrawTransfers
        /// overloads keep it in step with that canvas's children.
        /// </summary>
        private Dictionary<Transfer, HighwayControl> visibleTransfers;

        public SiteTreeControl()
        {
            InitializeComponent();
            this.visibleTransfers = new Dictionary<Transfer, HighwayControl>();
        }

        #region Dependency properties

        /// <summary>
        /// Dependency property registration for the Site tree to visualize.
        /// </summary>
        public static readonly DependencyProperty SiteTreeProperty = DependencyProperty.Register(
            "SiteTree",
            typeof(SiteTreeViewModel),
            typeof(SiteTreeControl),
            new PropertyMetadata(OnSiteTreeChanged));

        /// <summary>
        /// Dependency property registration for the visitors on the site.
        /// </summary>
        public static readonly DependencyProperty VisitorsProperty = DependencyProperty.Register(
            "Visitors",
            typeof(VisitorsViewModel),
            typeof(SiteTreeControl),
            new PropertyMetadata(OnVisitorsChanged));

        /// <summary>
        /// Dependency property registration for type of highway to show in the tree.
        /// </summary>
        public static readonly DependencyProperty HighwayModeProperty = DependencyProperty.Register(
            "HighwayMode",
            typeof(HighwayMode),
            typeof(SiteTreeControl),
            new PropertyMetadata(HighwayMode.Off, OnHighwayModeChanged));

        /// <summary>
        /// Dependency property registration for when visitors should only be visible if they are active.
        /// </summary>
        public static readonly DependencyProperty FilterVisitorsProperty = DependencyProperty.Register(
            "FilterVisitors",
            typeof(bool),
            typeof(SiteTreeControl),
            new PropertyMetadata(OnFilterVisitorsChanged));

        public SiteTreeViewModel SiteTree
        {
            get { return (SiteTreeViewModel)GetValue(SiteTreeProperty); }
            set { SetValue(SiteTreeProperty, value); }
        }

        /// <summary>
        /// Occurs when the site tree property is changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnSiteTreeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var control = sender as SiteTreeControl;
            if (control != null)
            {
                // The static callback forwards to the instance handler, casting the old and new
                // values back to the view model type.
                control.OnSiteTreeChanged((SiteTreeViewModel)e.OldValue, (SiteTreeViewModel)e.NewValue);
            }
        }

        /// <summary>
        /// Occurs when the site tree property is changed.
        /// </summary>
        /// <param name="oldValue">The old value.</param>
        /// <param name="newValue">The new value.</param>
        private void OnSiteTreeChanged(SiteTreeViewModel oldValue, SiteTreeViewModel newValue)
        {
            // Detaching from the old tree before attaching to the new one keeps a replaced tree
            // from still triggering redraws of this control.
            if (oldValue != null)
            {
                oldValue.PropertyChanged -= this.SiteTree_PropertyChanged;
                oldValue.SiteTransfers.CollectionChanged -= this.SiteTransfers_CollectionChanged;
                // SiteTransfers and SiteHighways share one handler, which redraws according to the
                // current HighwayMode rather than according to which collection changed.
                oldValue.SiteHighways.CollectionChanged -= this.SiteTransfers_CollectionChanged;
            }

            if (newValue != null)
            {
                newValue.PropertyChanged += this.SiteTree_PropertyChanged;
                newValue.SiteTransfers.CollectionChanged += this.SiteTransfers_CollectionChanged;
                newValue.SiteHighways.CollectionChanged += this.SiteTransfers_CollectionChanged;
            }

            // Rebuilds the node shapes from scratch for the newly assigned tree.
            this.DrawRootPage();
        }

        private void SiteTransfers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.DrawTransfers();
        }

        public VisitorsViewModel Visitors
        {
            get { return (VisitorsViewModel)GetValue(VisitorsProperty); }
            set { SetValue(VisitorsProperty, value); }
        }

        private static void OnVisitorsChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var control = sender as SiteTreeControl;
            if (control != null)
            {
                control.OnVisitorsChanged((VisitorsViewModel)e.OldValue, (VisitorsViewModel)e.NewValue);
            }
        }

        private void OnVisitorsChanged(VisitorsViewModel oldValue, VisitorsViewModel newValue)
        {
            if (oldValue != null)
            {
                // Only the Online collection is observed; per-visitor PropertyChanged hooks are
                // added and removed in Visitors_CollectionChanged.
                oldValue.Online.CollectionChanged -= this.Visitors_CollectionChanged;
            }

            if (newValue != null)
            {
                newValue.Online.CollectionChanged += this.Visitors_CollectionChanged;
            }
        }

        public HighwayMode HighwayMode
        {
            get { return (HighwayMode)GetValue(HighwayModeProperty); }
            set { SetValue(HighwayModeProperty, value); }
        }

        private static void OnHighwayModeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var control = sender as SiteTreeControl;
            if (control != null)
            {
                control.OnHighwayModeChanged((HighwayMode)e.OldValue, (HighwayMode)e.NewValue);
            }
        }

        private void OnHighwayModeChanged(HighwayMode oldValue, HighwayMode newValue)
        {
            // The old and new values are ignored; the drawn set is recomputed from the current
            // mode and selection.
            this.DrawTransfers();
        }

        public bool FilterVisitors
        {
            get { return (bool)GetValue(FilterVisitorsProperty); }
            set { SetValue(FilterVisitorsProperty, value); }
        }

        private static void OnFilterVisitorsChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var control = sender as SiteTreeControl;
            if (control != null)
            {
                control.OnFilterVisitorsChanged((bool)e.OldValue, (bool)e.NewValue);
            }
        }

        private void OnFilterVisitorsChanged(bool oldValue, bool newValue)
        {
            // Each NodeShape re-evaluates the visibility of its own visitor markers, so the
            // filtering rule itself lives in NodeShape.
            foreach (NodeShape node in this.Canvas.Children.OfType<NodeShape>())
            {
                node.UpdateVisitorsVisibility();
            }
        }

        #endregion

        private void DrawRootPage()
        {
            // Removes every element on Canvas, node shapes included; highwayCanvas and
            // visibleTransfers are not touched here.
            this.Canvas.Children.Clear();

            this.rootPageShape = new NodeShape(this.SiteTree.RootNode, null, this);

            this.Add(this.rootPageShape);

            // Places the root at the canvas's current rendered center, e.g. (400,300) for an
            // 800x600 canvas; before the first layout pass RenderSize is zero, so the root starts
            // at (0,0).
            this.rootPageShape.Position = new Point(this.Canvas.RenderSize.Width / 2, this.Canvas.RenderSize.Height / 2);
        }

        /// <summary>
        /// Converts a shape's top-left Position into its center by adding half its rendered size,
        /// e.g. Position (100,50) with size 40x20 gives (120,60); a null shape yields the origin.
        /// </summary>
        private Point GetCenterPoint(NodeShape nodeShape)
        {
            if (nodeShape == null)
            {
                return new Point(0, 0);
            }
            var point = nodeShape.Position;
            point.X += nodeShape.RenderSize.Width / 2;
            point.Y += nodeShape.RenderSize.Height / 2;

            return point;
        }

        private void MoveTo(UIElement element, Point position)
        {
            element.SetValue(Canvas.LeftProperty, position.X);
            element.SetValue(Canvas.TopProperty, position.Y);
        }

        private void canvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.isMouseDown = true;

            this.lastMousePosition = e.GetPosition(this.Canvas);

            // Hit-tests the click point in host coordinates against this control's subtree; the
            // first NodeShape found becomes the selection, and a click on empty space clears it.
            var elements = VisualTreeHelper.FindElementsInHostCoordinates(e.GetPosition(null), this);
            if (elements == null)
            {
                return;
            }
            var foundSelectedNode = false;
            foreach (var element in elements)
            {
                var node = element as NodeShape;
                if (node != null)
                {
                    SelectedNode = node;
                    foundSelectedNode = true;
                    break;
                }
            }

            if (!foundSelectedNode)
            {
                SelectedNode = null;
            }

            // Redrawing is needed because the To and From modes filter by the selection that just
            // changed.
            this.DrawTransfers();
        }

        private void canvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.isMouseDown = false;
        }

        private void canvas_MouseMove(object sender, MouseEventArgs e)
        {
            // Dragging applies only the delta since the last event, e.g. a previous point (10,10)
            // and a current point (15,8) give Move((5,-2)); the stored point is then updated.
            if (this.isMouseDown && this.SelectedNode != null)
            {
                var point = e.GetPosition(this.Canvas);
                this.SelectedNode.Move(new Point(point.X - this.lastMousePosition.X, point.Y - this.lastMousePosition.Y));
                this.lastMousePosition = point;
            }
        }

        private void canvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (this.rootPageShape == null)
            {
                return;
            }

            // The root is moved by the offset between its current center and the new canvas
            // center, e.g. center (400,300) and a new size of 1000x800 give target (500,400), so
            // Move((100,100)).
            var originalPoint = this.GetCenterPoint(this.rootPageShape);
            var newRootPosition = new Point(e.NewSize.Width / 2, e.NewSize.Height / 2);

            newRootPosition.X -= originalPoint.X;
            newRootPosition.Y -= originalPoint.Y;

            this.rootPageShape.Move(newRootPosition);
        }

        private void SiteTree_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Global draws SiteHighways whenever a tree is set; To and From draw the SiteTransfers
        /// that end at or start from the selected page; any other case (Off, or To or From with
        /// nothing selected) clears all highways and the mapping.
        /// </summary>
        private void DrawTransfers()
        {
            if (this.HighwayMode == HighwayMode.Global && this.SiteTree != null)
            {
                this.DrawTransfers(this.SiteTree.SiteHighways);
            }
            else if (this.HighwayMode == HighwayMode.To && this.selectedPage != null)
            {
                // The Where is lazy, so the DrawTransfers overload below re-runs this filter each
                // time it calls Contains and when it enumerates.
                this.DrawTransfers(this.SiteTree.SiteTransfers.Where(transfer => transfer.To.Id == this.selectedPage.Node.Id));
            }
            else if (this.selectedPage != null && this.HighwayMode == HighwayMode.From)
            {
                this.DrawTransfers(this.SiteTree.SiteTransfers.Where(transfer => transfer.From.Id == this.selectedPage.Node.Id));
            }
            else
            {
                this.highwayCanvas.Children.Clear();
                this.visibleTransfers.Clear();
            }
        }

        /// <summary>
        /// Reconciles the drawn highways with the given set: stale entries are gathered into a
        /// separate list first, because a dictionary cannot be changed while it is enumerated, then
        /// removed from both the mapping and the canvas, and then new entries are added.
        /// </summary>
        private void DrawTransfers(IEnumerable<Transfer> transfers)
        {
            var itemsToRemove = new List<KeyValuePair<Transfer, HighwayControl>>();

            foreach (var transfer in this.visibleTransfers)
            {
                if (!transfers.Contains(transfer.Key))
                {
                    itemsToRemove.Add(transfer);
                }
            }

            foreach (var item in itemsToRemove)
            {
                this.visibleTransfers.Remove(item.Key);
                this.highwayCanvas.Children.Remove(item.Value);
            }

            // Add all existing transfers to the canvas
            foreach (var transfer in transfers)
            {
                // Routes that are already drawn keep their control and only get their count
                // refreshed, so existing controls are not recreated.
                if (this.visibleTransfers.ContainsKey(transfer))
                {
                    this.visibleTransfers[transfer].Visitors = transfer.Transfers;
                    continue;
                }

                HighwayControl highway = null;

                // A highway is created only when both endpoint shapes are on the canvas and
                // Visible; otherwise the transfer is left out of visibleTransfers, so a later
                // redraw tries it again.
                var fromNodeShape = this.Find(transfer.From.Id);
                var toNodeShape = this.Find(transfer.To.Id);
                if (fromNodeShape != null && toNodeShape != null && fromNodeShape.Visibility == Visibility.Visible && toNodeShape.Visibility == Visibility.Visible)
                {
                    highway = new HighwayControl(this);
                    highway.From = fromNodeShape;
                    highway.To = toNodeShape;

                    highway.Visitors = transfer.Transfers;

                    this.visibleTransfers.Add(transfer, highway);
                    this.highwayCanvas.Children.Add(highway);
                }
            }
        }

        private void Visitors_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Add and Remove actions are handled; Reset, Replace and Move actions change
            // nothing here.
            if (e.Action == NotifyCollectionChangedAction.Add && e.NewItems != null)
            {
                foreach (VisitorViewModel item in e.NewItems)
                {
                    this.AddVisitorInformation(item);
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove && e.OldItems != null)
            {
                foreach (var item in e.OldItems)
                {
                    this.RemoveVisitorInformation((VisitorViewModel)item);
                }
            }
        }

        /// <summary>
        /// The three Find overloads scan the canvas children one by one, matching by node id, by
        /// view model reference or by shape reference, and return null when nothing matches.
        /// </summary>
        private NodeShape Find(int nodeId)
        {
            return this.Canvas.Children.OfType<NodeShape>().FirstOrDefault(p => p.Node.Id == nodeId);
        }

        private NodeShape Find(NodeViewModel node)
        {
            return this.Canvas.Children.OfType<NodeShape>().FirstOrDefault(p => p.Node == node);
        }

        private NodeShape Find(NodeShape node)
        {
            return this.Canvas.Children.OfType<NodeShape>().FirstOrDefault(p => p == node);
        }

        private void AddVisitorInformation(VisitorViewModel visitor)
        {
            // The subscription comes before the null check, so a visitor with no current page is
            // still tracked when it later gets one.
            visitor.PropertyChanged += visitor_PropertyChanged;

            if (visitor.CurrentNode == null)
            {
                return;
            }

            var currentPageShape = this.Find(visitor.CurrentNode.Id);

            if (currentPageShape != null)
            {
                currentPageShape.AddVisitor(visitor);
            }
        }

        private void RemoveVisitorInformation(VisitorViewModel visitor)
        {
            // Mirrors AddVisitorInformation: detaches the handler, then removes the marker from
            // the page shape if that shape is on the canvas.
            visitor.PropertyChanged -= visitor_PropertyChanged;

            if (visitor.CurrentNode == null)
            {
                return;
            }

            var currentPageShape = this.Find(visitor.CurrentNode.Id);
            if (currentPageShape != null)
            {
                currentPageShape.RemoveVisitor(visitor);
            }
        }

        private void visitor_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only CurrentNode changes matter; the move itself is read from the last entry in
            // VisitedNodes, not from CurrentNode.
            if (e.PropertyName != "CurrentNode")
            {
                return;
            }

            var visitor = sender as VisitorViewModel;
            if (visitor == null)
            {
                return;
            }

            if (visitor.VisitedNodes.Count == 0)
            {
                return;
            }

            var visitorTransfer = visitor.VisitedNodes.Last();

            var originShape = this.Find(visitorTransfer.From.Id);
            var newShape = this.Find(visitorTransfer.To.Id);

            // The marker moves only when both page shapes exist, but the transfer is counted below
            // in any case.
            if (originShape != null && newShape != null)
            {
                originShape.MoveVisitorTo(visitor, newShape);
            }

            // A route is matched by its From and To ids; an existing route gets its count
            // incremented, otherwise a new Transfer starts at 1, and adding it also raises
            // SiteTransfers.CollectionChanged, which redraws.
            var transfer = this.SiteTree.SiteTransfers.FirstOrDefault(t => t.From.Id == visitorTransfer.From.Id && t.To.Id == visitorTransfer.To.Id);
            if (transfer != null)
            {
                transfer.Transfers += 1;
            }
            else
            {
                this.SiteTree.SiteTransfers.Add(new Transfer(visitorTransfer.From, visitorTransfer.To, 1));
            }

            // For an existing route, this call refreshes the count on its drawn highway through
            // the ContainsKey branch of DrawTransfers.
            this.DrawTransfers();
        }

        #region Implementation of ISiteTree
        
        public Canvas Canvas
        {
            get { return this.canvas; }
        }

        public NodeShape Root
        {
            get { return this.rootPageShape; }
            set { this.rootPageShape = value; }
        }

        public NodeShape SelectedNode
        {
            get
            {
                return this.selectedPage;
            }
            set
            {
                // Acts only on an actual change: the previous shape loses IsSelected and the new
                // one gains it; null clears the selection.
                if (this.selectedPage != value)
                {
                    if (this.selectedPage != null)
                    {
                        this.selectedPage.IsSelected = false;
                    }

                    this.selectedPage = value;

                    if (this.selectedPage != null)
                    {
                        this.selectedPage.IsSelected = true;
                    }
                }
            }
        }

        public bool UseSavedLayout { get; set; }

        public void Add(UIElement element)
        {
            this.Canvas.Children.Add(element);
        }

        public void Remove(UIElement element)
        {
            this.Canvas.Children.Remove(element);
        }

        public void SaveLayout()
        {
            // Captures every NodeShape currently on the canvas as a NodeSettings and hands the
            // whole list to NodeSettings.Save.
            var nodes = this.Canvas.Children.OfType<NodeShape>()
                                        .Select(node => new NodeSettings(node))
                                        .ToList();

            NodeSettings.Save(nodes);
        }

        #endregion
    }
}
