/*
 * Draws one node of a site tree as a Silverlight control on a canvas, lays its children out around
 * it with connecting lines, and places visitor balls on the nearest visible node. Setting Node
 * subscribes to the view model's PropertyChanged and InitalizationCompleted events and calls
 * Initalize. Property changes other than IsSelected, on a node with children, queue DrawChildren
 * on the dispatcher. DrawChildren creates child shapes and lines on first use and registers them
 * with the shared ISiteTree. The first shape built against a tree whose Root is null becomes the
 * root, and later layout angles are measured against it.
 */
namespace LormeVexServer.Modules.ZensaRex.Silverlight.Controls
{
    using LormeVexServer.Modules.ZensaRex.Silverlight.Models;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Shapes;
    using System.Windows.Threading;

    /// <summary>
    /// These parts are looked up by name in OnApplyTemplate; the ellipse is used unguarded by the
    /// IsSelected setter.
    /// </summary>
    [TemplatePart(Name = PART_TopCanvas, Type = typeof(Canvas))]
    [TemplatePart(Name = PART_Border, Type = typeof(Border))]
    [TemplatePart(Name = PART_SelectionEllipse, Type = typeof(Ellipse))]
    [TemplatePart(Name = PART_NodeNameTextBlock, Type = typeof(TextBlock))]
    public class NodeShape : Control, INotifyPropertyChanged
    {

        #region Dependency properties

        /// <summary>
        /// Identifies the 
        /// <see cref="LormeVexServer.Modules.ZensaRex.Silverlight.Controls.NodeShape.Node"/> 
        /// dependency property.
        /// </summary>
        public static readonly DependencyProperty NodeProperty = DependencyProperty.Register(
            "Node",
            typeof(NodeViewModel),
            typeof(NodeShape),
            new PropertyMetadata(OnNodeChanged));

        #endregion

        #region Constants

        private const string PART_TopCanvas = "PART_TopCanvas";
        private const string PART_Border = "PART_Border";
        private const string PART_SelectionEllipse = "PART_SelectionEllipse";
        private const string PART_NodeNameTextBlock = "PART_NodeNameTextBlock";

        #endregion

        #region Instance fields and properties

        /// <summary>
        /// Created only by the three-argument constructor; a second click while it is still running
        /// counts as a double click.
        /// </summary>
        private DispatcherTimer doubleClickTimer;
        /// <summary>
        /// Null for the root shape; read by the layout angle in DrawChildren and by
        /// FindLastVisible.
        /// </summary>
        private NodeShape parent;
        private ISiteTree siteTree;

        private Ellipse selectionEllipse;
        private TextBlock nodeNameTextBlock;

        /// <summary>
        /// Gets or sets the node shown by this shape.
        /// </summary>
        public NodeViewModel Node
        {
            get { return (NodeViewModel)GetValue(NodeProperty); }
            set { SetValue(NodeProperty, value); }
        }

        /// <summary>
        /// The line drawn from the parent to this shape. Its X2/Y2 end sits on this shape's center,
        /// which is why Move shifts only that end.
        /// </summary>
        private Line ConnectedLine
        {
            get;
            set;
        }

        /// <summary>
        /// Balls owned by this shape. MoveVisitorTo takes a ball out of this map and puts it in the
        /// target's map.
        /// </summary>
        private Dictionary<VisitorViewModel, UserBall> Visitors
        {
            get;
            set;
        }

        /// <summary>
        /// Caches child shapes by view model so that repeated DrawChildren calls reuse shapes
        /// instead of creating new ones.
        /// </summary>
        private Dictionary<NodeViewModel, NodeShape> ChildNodes
        {
            get;
            set;
        }

        private NodeShape ParentNode
        {
            get { return this.parent; }
        }

        /// <summary>
        /// Lines from this shape to its direct children; their X1/Y1 end sits on this shape's
        /// center.
        /// </summary>
        private List<Line> Lines
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the position of the node.
        /// </summary>
        public Point Position
        {
            get
            {
                // The Canvas.Left/Top attached values are the shape's top-left corner.
                Point position = new Point((double)GetValue(Canvas.LeftProperty), (double)GetValue(Canvas.TopProperty));
                return position;
            }
            set
            {
                SetValue(Canvas.LeftProperty, value.X);
                SetValue(Canvas.TopProperty, value.Y);

                RaisePropertyChanged("Position");
            }
        }

        /// <summary>
        /// Gets the center of the Node.
        /// </summary>
        public Point Center
        {
            get
            {
                Point position = this.Position;
                // Assumes a 40 by 40 shape: Position (100,60) gives Center (120,80).
                return new Point(position.X + 20, Position.Y + 20);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the Node is expanded.
        /// </summary>
        public bool IsExpanded
        {
            get
            {
                // Reads through to the view model, so Node must be set.
                return Node.IsExpanded;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the Node is selected.
        /// </summary>
        public bool IsSelected
        {
            get { return Node.IsSelected; }
            set
            {
                Node.IsSelected = value;

                // The ellipse follows the view model's value after assignment.
                if (Node.IsSelected)
                {
                    this.selectionEllipse.Visibility = Visibility.Visible;
                }
                else
                {
                    this.selectionEllipse.Visibility = Visibility.Collapsed;
                }
            }
        }

        #endregion

        #region Construction

        /// <summary>
        /// Constructor usable for inheriting classes
        /// </summary>
        public NodeShape() : base()
        {
            // Selects the default template for this type.
            this.DefaultStyleKey = typeof(NodeShape);
        }

        /// <summary>
        /// Initializes a new instance of the 
        /// <see cref="LormeVexServer.Modules.ZensaRex.Silverlight.Controls.NodeShape"/> class.
        /// </summary>
        public NodeShape(NodeViewModel node, NodeShape parent, ISiteTree siteTree) : this()
        {
            if (siteTree == null)
            {
                throw new ArgumentNullException("siteTree");
            }

            // Opens a 200 ms window after a first click; the Tick handler closes it.
            this.doubleClickTimer = new DispatcherTimer();
            this.doubleClickTimer.Interval = new TimeSpan(0, 0, 0, 0, 200);
            this.doubleClickTimer.Tick += new EventHandler(doubleClickTimer_Tick);

            this.Visitors = new Dictionary<VisitorViewModel, UserBall>();
            this.Lines = new List<Line>();
            this.ChildNodes = new Dictionary<NodeViewModel, NodeShape>();
            this.Node = node;
            this.parent = parent;
            this.siteTree = siteTree;

            // The first shape registered with an empty tree becomes the reference point for the
            // layout in DrawChildren and for where new balls start.
            if (siteTree.Root == null)
            {
                siteTree.Root = this;
            }
            DrawVisitors();
        }

        private static void OnNodeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            NodeShape nodeShape = sender as NodeShape;
            if (nodeShape != null)
            {
                nodeShape.OnNodeChanged(
                    e.OldValue as NodeViewModel,
                    e.NewValue as NodeViewModel);
            }
        }

        private void OnNodeChanged(NodeViewModel oldValue, NodeViewModel newValue)
        {
            // Template bindings resolve against the view model.
            this.DataContext = newValue;

            if (oldValue != null)
            {
                oldValue.PropertyChanged -= Node_PropertyChanged;
            }

            if (newValue != null)
            {
                newValue.PropertyChanged += Node_PropertyChanged;
            }

            // Subscriptions move from the old view model to the new one so that a replaced node
            // stops driving this shape.
            if (oldValue != null)
            {
                oldValue.InitalizationCompleted -= Node_InitalizationCompleted;
            }
            if (newValue != null)
            {
                newValue.InitalizationCompleted += Node_InitalizationCompleted;
                // Called after subscribing so that the completion event is not missed.
                newValue.Initalize();
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// The empty delegate lets RaisePropertyChanged invoke the event without a null check.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        #endregion

        #region Apply template

        /// <summary>
        /// Called when the control template is applied.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            this.selectionEllipse = GetTemplateChild(PART_SelectionEllipse) as Ellipse;
            this.nodeNameTextBlock = GetTemplateChild(PART_NodeNameTextBlock) as TextBlock;
            if (nodeNameTextBlock != null)
            {
                // Centers the name in the 40-unit-wide shape: a text width of 30 gives a left
                // offset of 5.
                nodeNameTextBlock.SetValue(Canvas.LeftProperty, (40 - nodeNameTextBlock.ActualWidth)/2);
            }

            Border border = GetTemplateChild(PART_Border) as Border;

            if (border != null)
            {
                border.MouseEnter += new MouseEventHandler(Border_MouseEnter);
                border.MouseLeave += new MouseEventHandler(Border_MouseLeave);
            }

            Canvas topCanvas = GetTemplateChild(PART_TopCanvas) as Canvas;

            if (topCanvas != null)
            {
                topCanvas.MouseLeftButtonDown += new MouseButtonEventHandler(Canvas_MouseLeftButtonDown);
            }
        }

        private void Canvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Runs on every click, single or double.
            this.Node.Initalize();

            // A click inside the timer window toggles expansion. The view model's change then
            // reaches Node_PropertyChanged, which redraws the children.
            if (this.doubleClickTimer.IsEnabled)
            {
                this.doubleClickTimer.Stop();
                this.Node.IsExpanded = !this.Node.IsExpanded;
            }
            else
            {
                this.doubleClickTimer.Start();
            }

        }

        private void Border_MouseEnter(object sender, MouseEventArgs e)
        {
            VisualStateManager.GoToState(this, "MouseOver", true);
        }

        private void Border_MouseLeave(object sender, MouseEventArgs e)
        {
            VisualStateManager.GoToState(this, "Normal", true);
        }

        private void doubleClickTimer_Tick(object sender, EventArgs e)
        {
            // Closes the double-click window when the interval elapses.
            this.doubleClickTimer.Stop();
        }

        #endregion

        #region Connected Event Handlers

        private void Node_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            NodeViewModel node = sender as NodeViewModel;

            // Leaf nodes have nothing to lay out, so their changes are ignored.
            if (node == null || node.Children.Count == 0)
            {
                return;
            }

            // Selection changes leave the layout unchanged.
            if (e.PropertyName == "IsSelected")
            {
                return;
            }

            if (node.IsExpanded)
            {
                // BeginInvoke defers the drawing to a later dispatcher pass instead of running it
                // inside the view model's notification.
                this.Dispatcher.BeginInvoke(() => { this.DrawChildren(Visibility.Visible); });

            }
            else
            {
                this.Dispatcher.BeginInvoke(() => { this.DrawChildren(Visibility.Collapsed); });
            }

            this.DrawVisitors();

            // Re-raised so that listeners of this shape, not only of the view model, see expansion
            // changes.
            if (e.PropertyName == "IsExpanded")
            {
                RaisePropertyChanged("IsExpanded");
            }
        }

        void Node_InitalizationCompleted(object sender, EventArgs e)
        {
            // Restores a saved layout. Move is used instead of setting Position so that lines,
            // children and visitors follow. For example, saved (300,200) and current (250,180)
            // give a difference of (50,20).
            if (this.siteTree.UseSavedLayout && Node.HasDefaultSettings)
            {
                Node.IsExpanded = Node.Settings.IsExpanded;

                Point difference;
                difference = new Point(Node.Settings.Position.X - this.Position.X, Node.Settings.Position.Y - this.Position.Y);
                this.Move(difference);
            }
        }

        #endregion

        #region Drawing methods

        private void DrawChildren(Visibility visibility)
        {
            Point position = this.Position;
            // For the root this is Atan(X/X): π/4 when X is nonzero, and NaN when X is 0, because
            // 0/0 is NaN.
            double angle = Math.Atan(position.X / this.Position.X);

            if (this.parent != null)
            {
                double x = parent.Position.X - this.Position.X;
                double y = parent.Position.Y - this.Position.Y;

                // Measures the direction toward the parent. When y is 0, x/y is ±infinity and Atan
                // returns ±π/2; when both are 0 the result is NaN.
                angle = Math.Atan(x / y);
            }

            // Turns the ±π/2 case by half a turn.
            if (Math.Abs(angle) == (Math.PI / 2))
            {
                angle += Math.PI;
            }
            // Atan covers only -π/2..π/2, so shapes above the root's center are turned by π to
            // point outward.
            if (this.Center.Y < siteTree.Root.Center.Y)
            {
                angle += Math.PI;
            }

            double distance = 0;

            double step;
            // The root, or an undefined angle, spreads children over a full circle: 4 children
            // give a step of π/2. Other nodes use a half circle centered on the angle. For angle 0
            // and 2 children, step is π/2 and distance is -π/4, so the children sit at -π/4 and
            // +π/4.
            if (double.IsNaN(angle) || this.Node.Parent == null)
            {
                step = (2 * Math.PI) / this.Node.Children.Count;
            }
            else
            {
                step = Math.PI / this.Node.Children.Count;
                distance = angle - (Math.PI / 2) + (step / 2);
            }

            double x2;
            double y2;

            for (int index = 0; index < this.Node.Children.Count; index++)
            {
                NodeViewModel childViewModel = this.Node.Children[index];
                NodeShape child = null;
                Line line = null;
                // An existing child keeps its shape and line and is only repositioned.
                if (this.ChildNodes.TryGetValue(childViewModel, out child))
                {
                    line = child.ConnectedLine;
                }
                else
                {
                    // A new child shape and its line are registered with the tree and cached. The
                    // line is stored in both this shape's Lines and the child's ConnectedLine, so
                    // Move shifts each end exactly once.
                    child = new NodeShape(childViewModel, this, this.siteTree);
                    this.siteTree.Add(child);
                    this.ChildNodes.Add(childViewModel, child);
                    line = new Line();
                    line.Stroke = new SolidColorBrush(Color.FromArgb(255, 71, 71, 71));
                    this.Lines.Add(line);
                    child.ConnectedLine = line;
                    this.siteTree.Add(line);
                }

                // Uses radius 100 from this shape's Position, rounded. With Position (200,200) and
                // an angle of π/2, the child lands at (300,200) because 100·cos(π/2) rounds to 0.
                x2 = (Math.Round(100 * Math.Sin(step * index + distance))) + Position.X;
                y2 = (Math.Round(100 * Math.Cos(step * index + distance))) + Position.Y;

                Point position2 = new Point(x2, y2);

                child.Position = position2;

                // Runs from this center to the child's center after the child has moved.
                line.X1 = this.Center.X;
                line.Y1 = this.Center.Y;
                line.X2 = child.Center.X;
                line.Y2 = child.Center.Y;
                // Keeps lines behind the node shapes.
                line.SetValue(Canvas.ZIndexProperty, -10);

                // Only direct children are shown or hidden here.
                child.Visibility = visibility;

                child.RaisePropertyChanged("Visibility");

                // Balls on the child and its descendants are re-seated, since their nearest
                // visible node may have changed.
                UpdateVisitorsPosition(child);
            }

            // Only the lines to direct children are in this list.
            foreach (Line line in this.Lines)
            {
                line.Visibility = visibility;
            }
        }

        /// <summary>
        /// Moves the node, its lines, its children and its visitors by the given distance.
        /// </summary>
        /// <param name="distance"></param>
        public void Move(Point distance)
        {
            // Shifts this shape's own end of the parent line.
            if (ConnectedLine != null)
            {
                ConnectedLine.X2 += distance.X;
                ConnectedLine.Y2 += distance.Y;
            }

            // Shifts this shape's end of each line to its children. Each child's recursive Move
            // shifts the other end.
            foreach (Line line in Lines)
            {
                line.X1 += distance.X;
                line.Y1 += distance.Y;
            }

            this.Position = new Point(Position.X + distance.X, Position.Y + distance.Y);

            // Recursion moves the whole subtree by the same distance.
            foreach (NodeShape child in this.ChildNodes.Values)
            {
                child.Move(distance);
            }

            foreach (UserBall visitor in this.Visitors.Values)
            {
                // Each ball goes to the center of the nearest visible shape found by
                // FindLastVisible, with this shape's center as the fallback.
                Point position = Center;
                NodeShape shape = FindLastVisible(visitor.Visitor, this);
                if (shape != null)
                {
                    position = shape.Center;
                }
                visitor.Move(position);
            }
        }

        /// <summary>
        /// Places an element at once by setting its top-left corner, unlike UserBall.Move.
        /// </summary>
        private void MoveTo(UIElement element, Point position)
        {
            element.SetValue(Canvas.LeftProperty, position.X);
            element.SetValue(Canvas.TopProperty, position.Y);
        }

        private void UpdateVisitorsPosition(NodeShape shape)
        {
            foreach (UserBall ball in shape.Visitors.Values)
            {
                NodeShape ns = FindLastVisible(ball.Visitor, shape);
                // The fallback is the center of the shape this method runs on, not of the shape
                // passed in.
                Point position = Center;
                if (ns != null)
                {
                    position = ns.Center;
                }

                ball.Move(position);
            }

            // Recurses through the passed shape's whole cached subtree.
            if (shape.ChildNodes.Count > 0)
            {
                foreach (NodeShape child in shape.ChildNodes.Values)
                {
                    UpdateVisitorsPosition(child);
                }
            }
            // Refreshes visibility for this shape's own balls, once per recursion level.
            UpdateVisitorsVisibility();

        }

        /// <summary>
        /// Does nothing for a visitor this shape already owns, apart from the visibility refresh.
        /// </summary>
        public void AddVisitor(VisitorViewModel visitor)
        {
            UserBall ball = null;
            if (!this.Visitors.TryGetValue(visitor, out ball))
            {
                ball = new UserBall();
                // A 90 by 90 ball, which is why 45 is subtracted below to center it on a point.
                ball.Width = 90;
                ball.Height = 90;
                ball.SetValue(UserBall.VisitorProperty, visitor);
                this.Visitors.Add(visitor, ball);
                this.siteTree.Add(ball);

                Point position = Center;

                NodeShape shape = FindLastVisible(visitor, this);
                if (shape != null)
                {
                    position = shape.Center;
                }

                Point rootPos = Center;
                if (siteTree.Root != null)
                {
                    rootPos = siteTree.Root.Center;
                }

                rootPos.X -= 45;
                rootPos.Y -= 45;

                // The ball first appears centered on the root, then UserBall.Move takes it to its
                // target.
                MoveTo(ball, rootPos);

                ball.Move(position);
            }

            UpdateVisitorsVisibility();
        }

        /// <summary>
        /// Acts only if this shape owns the ball. The same UserBall object passes to the target,
        /// and the target keeps any ball it already has for that visitor.
        /// </summary>
        public void MoveVisitorTo(VisitorViewModel visitor, NodeShape nodeShape)
        {
            UserBall ball = null;
            if (this.Visitors.TryGetValue(visitor, out ball))
            {
                this.Visitors.Remove(visitor);
                if (!nodeShape.Visitors.ContainsKey(visitor))
                {
                    nodeShape.Visitors.Add(visitor, ball);
                }

                nodeShape.UpdateVisitorsVisibility();

                Point position = nodeShape.Center;

                NodeShape shape = FindLastVisible(visitor, nodeShape);
                if (shape != null)
                {
                    position = shape.Center;
                }

                ball.Move(position);
            }
        }

        /// <summary>
        /// Unknown visitors are ignored; a known ball is also removed from the tree.
        /// </summary>
        public void RemoveVisitor(VisitorViewModel visitor)
        {
            UserBall ball = null;
            if (this.Visitors.TryGetValue(visitor, out ball))
            {
                this.Visitors.Remove(visitor);
                this.siteTree.Remove(ball);
            }
        }

        public void UpdateVisitorsVisibility()
        {
            foreach (VisitorViewModel visitor in this.Visitors.Keys)
            {
                // With filtering on, a ball is shown only while this shape's node is highlighted.
                if (siteTree.FilterVisitors)
                {
                    visitor.IsVisible = Node.IsHighlighted;
                }
                else
                {
                    visitor.IsVisible = true;
                }
            }
        }

        private void DrawVisitors()
        {
            // Adds a ball for each online visitor currently on this shape's node, matched by Id.
            foreach (VisitorViewModel visitor in siteTree.Visitors.Online.Where(v => v.CurrentNode != null && v.CurrentNode.Id == this.Node.Id))
            {
                AddVisitor(visitor);
            }
        }

        /// <summary>
        /// Returns the shape itself if it is the visitor's node and visible. Otherwise it returns
        /// the parent if the parent is visible, climbs past hidden parents, and at the root returns
        /// the root. For a visitor on hidden C under visible B, the result is B. The visitor's
        /// CurrentNode must be non-null.
        /// </summary>
        private NodeShape FindLastVisible(VisitorViewModel visitor, NodeShape shape)
        {
            if (shape.Node.Id == visitor.CurrentNode.Id && shape.Visibility == Visibility.Visible)
            {
                return shape;
            }
            else
            {
                if (shape.ParentNode != null && shape.ParentNode.Visibility == Visibility.Visible)
                {
                    return shape.ParentNode;
                }
                else
                {
                    if (shape.ParentNode != null)
                        return FindLastVisible(visitor, shape.ParentNode);
                }
            }

            return shape;
        }

        #endregion

        #region INotifyPropertyChanged members

        private void RaisePropertyChanged(string propertyName)
        {
            // Sender is this shape, not the view model.
            this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

    }
}
