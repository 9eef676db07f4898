/*
 * Draws one node of a site tree on a canvas as a templated control, lays out its children around
 * it, and places and moves balls for the visitors currently on that node. The three-argument
 * constructor binds a NodeViewModel, registers with the shared ISiteTree, and claims the tree's
 * Root if it is still empty. When the node's properties change, DrawChildren places child shapes
 * on a circle or half-circle around this shape and creates their connecting lines on first use.
 * Move shifts a whole subtree rigidly. The visitor methods keep each visitor's ball in one shape's
 * Visitors dictionary and send it to the nearest visible shape.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using LormeVexServer.Trace.Silverlight.Models;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace LormeVexServer.Trace.Silverlight.Controls
{
    /// <summary>
    /// Displays a <see cref="NodeShape"/> with node data
    /// </summary>
    [TemplatePart(Name = PART_SelectionEllipse, Type = typeof(Ellipse))]
    [TemplatePart(Name = PART_NodeNameTextBlock, Type = typeof(TextBlock))]
    [TemplatePart(Name = PART_TopCanvas, Type = typeof(Canvas))]
    [TemplatePart(Name = PART_Border, Type = typeof(Border))]

    public class NodeShape : Control, INotifyPropertyChanged
    {
        /// <summary>
        /// Template part names looked up in OnApplyTemplate; a missing part is skipped there.
        /// </summary>
        private const string PART_TopCanvas = "PART_TopCanvas";
        private const string PART_Border = "PART_Border";
        private const string PART_SelectionEllipse = "PART_SelectionEllipse";
        private const string PART_NodeNameTextBlock = "PART_NodeNameTextBlock";

        public static readonly DependencyProperty NodeProperty =
            DependencyProperty.Register("Node", typeof(NodeViewModel), typeof(NodeShape), new PropertyMetadata(OnNodeChanged));

        /// <summary>
        /// Runs for 200 ms after a first click; a second click while it is enabled counts as a
        /// double click.
        /// </summary>
        DispatcherTimer doubleClickTimer;
        private NodeShape parent;
        private ISiteTree siteTree;
        private Ellipse selectionEllipse;
        private TextBlock nodeNameTextBlock;
        /// <summary>
        /// Z-index captured when the shape is added to the tree, restored by OnMouseLeave after
        /// hover raises it to 100.
        /// </summary>
        private int defaultZIndex;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Sets only the default style key. The timer and the Visitors, Lines and ChildNodes
        /// collections are created only by the three-argument constructor.
        /// </summary>
        public NodeShape()
        {
            DefaultStyleKey = typeof(NodeShape);
        }

        /// <summary>
        /// Order matters: the collections must exist and siteTree must be set before DrawVisitors
        /// runs. Setting Node hooks the view model's events through OnNodeChanged.
        /// </summary>
        public NodeShape(NodeViewModel node, NodeShape parent, ISiteTree siteTree): this()
        {
            if (siteTree == null)
                throw new ArgumentNullException("siteTree");

            doubleClickTimer = new DispatcherTimer();
            doubleClickTimer.Interval = new TimeSpan(0, 0, 0, 0, 200);
            doubleClickTimer.Tick += new EventHandler(doubleClickTimer_Tick);
            Visitors = new Dictionary<VisitorViewModel, UserBall>();
            Lines = new List<Line>();
            ChildNodes = new Dictionary<NodeViewModel, NodeShape>();
            Node = node;
            this.parent = parent;
            this.siteTree = siteTree;
            // The first shape built against an empty tree becomes its root, which DrawChildren and
            // AddVisitor use as a reference point.
            if (siteTree.Root == null)
            {
                siteTree.Root = this;
            }
            DrawVisitors();
        }

        public NodeViewModel Node
        {
            get { return (NodeViewModel)GetValue(NodeProperty); }
            set { SetValue(NodeProperty, value); }
        }

        private static void OnNodeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            NodeShape shape = sender as NodeShape;
            if (shape != null)
            {
                shape.OnNodeChanged(e.OldValue as NodeViewModel, e.NewValue as NodeViewModel);
            }
        }

        /// <summary>
        /// Moves the event subscriptions from the old view model to the new one, so a replaced node
        /// no longer drives this shape. Either value may be null.
        /// </summary>
        private void OnNodeChanged(NodeViewModel oldValue, NodeViewModel newValue)
        {
            DataContext = newValue;
            if (oldValue != null)
            {
                oldValue.PropertyChanged -= Node_PropertyChanged;
            }

            if (newValue != null)
            {
                newValue.PropertyChanged += Node_PropertyChanged;
            }

            if (oldValue != null)
            {
                oldValue.InitalizationCompleted -= Node_InitalizationCompleted;
            }

            if (newValue != null)
            {
                newValue.InitalizationCompleted += Node_InitalizationCompleted;
            }
        }

        /// <summary>
        /// Line from the parent's center to this shape's center; null for the root. Move shifts its
        /// X2/Y2 end.
        /// </summary>
        Line ConnectedLine { get; set; }
        Dictionary<VisitorViewModel, UserBall> Visitors { get; set; }
        Dictionary<NodeViewModel, NodeShape> ChildNodes { get; set; }
        NodeShape ParentNode { get { return this.parent; } }

        List<Line> Lines { get; set; }
        /// <summary>
        /// Stored in the Canvas.Left and Canvas.Top attached properties, so it is the top-left
        /// corner on the hosting canvas.
        /// </summary>
        public Point Position
        {
            get
            {
                var result = new Point((double)GetValue(Canvas.LeftProperty), (double)GetValue(Canvas.TopProperty));
                return result;
            }
            set
            {
                SetValue(Canvas.LeftProperty, value.X);
                SetValue(Canvas.TopProperty, value.Y);
                RaisePropertyChanged("Position");
            }
        }

        /// <summary>
        /// 40 / 2 is integer division, giving 20: for Position (100, 50) the center is (120, 70).
        /// </summary>
        public Point Center
        {
            get
            {
                var result = Position;

                return new Point(result.X + 40 / 2, Position.Y + 40 / 2);
            }
        }

        public bool IsExpanded
        {
            get
            {
                return Node.IsExpanded;
            }
        }

        public bool IsSelected
        {
            get
            {
                return Node.IsSelected;
            }
            // Needs OnApplyTemplate to have found the selection ellipse before it is called.
            set
            {
                Node.IsSelected = value;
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

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            this.selectionEllipse = GetTemplateChild(PART_SelectionEllipse) as Ellipse;
            this.nodeNameTextBlock = GetTemplateChild(PART_NodeNameTextBlock) as TextBlock;
            // Centers the name horizontally over the 40-pixel-wide node: a width of 30 gives Left
            // = 5.
            if (nodeNameTextBlock != null)
                nodeNameTextBlock.SetValue(Canvas.LeftProperty, (40.0 - nodeNameTextBlock.ActualWidth) / 2.0);
            var border = GetTemplateChild(PART_Border) as Border;
            if (border != null)
            {
                border.MouseEnter += Border_MouseEnter;
                border.MouseLeave += Border_MouseLeave;
            }
            var canvas = GetTemplateChild(PART_TopCanvas) as Canvas;
            if (canvas != null)
            {
                canvas.MouseLeftButtonDown += Canvas_MouseLeftButtonDown;
            }
        }
        /// <summary>
        /// First click starts the timer; a second click before it ticks stops it and toggles
        /// IsExpanded, which reaches Node_PropertyChanged and redraws the children.
        /// </summary>
        void Canvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (doubleClickTimer.IsEnabled)
            {
                doubleClickTimer.Stop();
                Node.IsExpanded = !Node.IsExpanded;
            }
            else
            {
                doubleClickTimer.Start();
            }
        }

        void Border_MouseEnter(object sender, MouseEventArgs e)
        {
            VisualStateManager.GoToState(this, "MouseOver", true);
        }

        void Border_MouseLeave(object sender, MouseEventArgs e)
        {
            VisualStateManager.GoToState(this, "Normal", true);
        }

        /// <summary>
        /// Ends the double-click window, so the next click starts a new one.
        /// </summary>
        void doubleClickTimer_Tick(object sender, EventArgs e)
        {
            doubleClickTimer.Stop();
        }

        /// <summary>
        /// Leaves nodes without children and selection changes alone. Any other property change
        /// redraws the children, visible or collapsed after IsExpanded, and re-adds the node's
        /// visitors.
        /// </summary>
        private void Node_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var node = sender as NodeViewModel;

            if (node == null || node.Children.Count == 0)
            {
                return;
            }

            if (e.PropertyName == "IsSelected")
            {
                return;
            }
            if (node.IsExpanded)
            {
                // Deferred through the dispatcher, so the layout runs after the current
                // property-change notification has finished.
                Dispatcher.BeginInvoke(() => { DrawChildren(Visibility.Visible); });
            }
            else
            {
                Dispatcher.BeginInvoke(() => { DrawChildren(Visibility.Collapsed); });
            }
            DrawVisitors();
            // Forwards the expansion change to listeners on this shape.
            if (e.PropertyName == "IsExpanded")
            {
                RaisePropertyChanged("IsExpanded");
            }

        }

        /// <summary>
        /// Restores a saved layout. Moving by the difference shifts the whole subtree: saved (300,
        /// 200) and current (250, 180) give delta (50, 20).
        /// </summary>
        private void Node_InitalizationCompleted(object sender, EventArgs e)
        {
            if (this.siteTree.UseSavedLayout && Node.HasDefaultSettings)
            {
                //Set expanded state
                Node.IsExpanded = Node.Settings.IsExpanded;

                //Move
                var delta = new Point(Node.Settings.Position.X - this.Position.X, Node.Settings.Position.Y - this.Position.Y);

                Move(delta);
            }
        }

        /// <summary>
        /// Places each child 100 pixels from this shape. The root, or any case where the direction
        /// angle is NaN, uses a full circle; other shapes use a half-circle facing away from their
        /// parent.
        /// </summary>
        private void DrawChildren(Visibility visibility)
        {
            var currentPosition = Position;
            // For a non-zero X this is atan(1) = PI/4; at X = 0 it is NaN, which selects the
            // full-circle layout below.
            var relativeX = Math.Atan(currentPosition.X / Position.X);
            if (parent != null)
            {
                var parentPosition = parent.Position;
                var fX = parentPosition.X - Position.X;
                var fY = parent.Position.Y - Position.Y;
                // Direction toward the parent. When fY is 0 the ratio is infinite and atan gives
                // ±PI/2, which the next check turns around by PI.
                relativeX = Math.Atan(fX / fY);
            }
            if (Math.Abs(relativeX) == Math.PI / 2)
            {
                relativeX += Math.PI;
            }
            var rootCenterY = siteTree.Root.Center.Y;
            if (parent != null)
            {
                var parentCenter = parent.Center;
                rootCenterY = parentCenter.Y;
            }
            var selfCenter = Center;
            // Shapes above their parent's center, or above the root's center when there is no
            // parent, flip the direction by PI so the fan still opens away from the parent.
            if (selfCenter.Y < rootCenterY)
            {
                relativeX += Math.PI;
            }
            var relativePosition = 0.0;
            double angle;
            if (double.IsNaN(relativeX) || Node.Parent == null)
            {
                // Full circle: 4 children get angle PI/2 and sit below, right, above and left of
                // this shape, since sin drives X and cos drives Y.
                angle = 2 * Math.PI / Node.Children.Count;
            }
            else
            {
                // Half-circle: 4 children get angle PI/4 and start at relativeX - PI/2 + PI/8,
                // spreading them evenly over the half-circle.
                angle = Math.PI / Node.Children.Count;
                relativePosition = relativeX - Math.PI / 2 + angle / 2;
            }
            // Names are hidden when there are more than 20 children; OnMouseEnter shows them again
            // while hovering.
            var nameVisibility = Node.Children.Count > 20 ? Visibility.Collapsed : Visibility.Visible;
            uint radius = 100;
            for (int i = 0; i < Node.Children.Count; i++)
            {
                var childNode = Node.Children[i];
                childNode.NameVisibility = nameVisibility;
                NodeShape childShape = null;
                Line newLine = null;

                // Existing child shapes and their lines are reused, so repeated redraws only
                // reposition them.
                if (this.ChildNodes.TryGetValue(childNode, out childShape))
                {
                    newLine = childShape.ConnectedLine;
                }
                else
                {
                    childShape = new NodeShape(childNode, this, siteTree);
                    siteTree.Add(childShape);
                    // Read only after the child is added to the tree.
                    childShape.defaultZIndex = (int)childShape.GetValue(Canvas.ZIndexProperty);
                    this.ChildNodes.Add(childNode, childShape);
                    newLine = new Line();
                    newLine.Stroke = new SolidColorBrush(Color.FromArgb(255, 71, 71, 71));
                    this.Lines.Add(newLine);
                    childShape.ConnectedLine = newLine;
                    siteTree.Add(newLine);

                }

                // Both positions are top-left corners at the same 20-pixel offset from their
                // centers, so the center-to-center distance is also about 100.
                var newPosition = new Point(Math.Round(radius * Math.Sin(angle * i + relativePosition)) + Position.X, Math.Round(radius * Math.Cos(angle * i + relativePosition)) + Position.Y);

                childShape.Position = newPosition;

                newLine.X1 = Center.X;
                newLine.Y1 = Center.Y;
                newLine.X2 = childShape.Center.X;
                newLine.Y2 = childShape.Center.Y;
                // Negative Z-index keeps lines behind the node shapes.
                newLine.SetValue(Canvas.ZIndexProperty, -10);

                childShape.Visibility = visibility;
                if (visibility == Visibility.Collapsed)
                {
                    HideDescendants(childShape);
                }
                else if (childShape.IsExpanded && childShape.ChildNodes.Count > 0)
                {
                    childShape.DrawChildren(Visibility.Visible);
                }
                childShape.RaisePropertyChanged("Visibility");
                UpdateVisitorsPosition(childShape);
            }

            // Lines includes every line this shape has created, so collapsing hides all of them.
            foreach (var line in this.Lines)
            {
                line.Visibility = visibility;
            }
        }

        /// <summary>
        /// Collapses every line and child shape at all depths below the given shape, notifying each
        /// hidden child.
        /// </summary>
        private static void HideDescendants(NodeShape shape)
        {
            foreach (var line in shape.Lines)
            {
                line.Visibility = Visibility.Collapsed;
            }
            foreach (var child in shape.ChildNodes.Values)
            {
                child.Visibility = Visibility.Collapsed;
                child.RaisePropertyChanged("Visibility");
                HideDescendants(child);
            }
        }

        /// <summary>
        /// Shifts this shape, its incoming line end, its outgoing line starts and, by recursion,
        /// every descendant by the same offset, then resends each visitor ball to the nearest
        /// visible shape.
        /// </summary>
        public void Move(Point distance)
        {
            if (this.ConnectedLine != null)
            {
                this.ConnectedLine.X2 += distance.X;
                this.ConnectedLine.Y2 += distance.Y;
            }

            foreach (var line in this.Lines)
            {
                line.X1 += distance.X;
                line.Y1 += distance.Y;
            }

            Position = new Point(Position.X + distance.X, Position.Y + distance.Y);

            foreach (var child in ChildNodes.Values)
            {
                child.Move(distance);
            }

            foreach (var ball in Visitors.Values)
            {
                var destination = Center;

                var firstVisibleParent = FindLastVisible(ball.Visitor, this);
                if (firstVisibleParent != null)
                {
                    destination = firstVisibleParent.Center;
                }
                ball.Move(destination);
            }
        }

        private void MoveTo(UIElement element, Point position)
        {
            element.SetValue(Canvas.LeftProperty, position.X);
            element.SetValue(Canvas.TopProperty, position.Y);
        }

        /// <summary>
        /// Recursively resends the balls of the given shape and all its descendants, then refreshes
        /// visibility for this shape's own visitors.
        /// </summary>
        private void UpdateVisitorsPosition(NodeShape shape)
        {
            foreach (var ball in shape.Visitors.Values)
            {
                var firstVisibleParent = FindLastVisible(ball.Visitor, shape);
                var destination = Center;
                if (firstVisibleParent != null)
                {
                    destination = firstVisibleParent.Center;
                }
                ball.Move(destination);
            }
            if (shape.ChildNodes.Count > 0)
            {
                foreach (var child in shape.ChildNodes.Values)
                {
                    UpdateVisitorsPosition(child);
                }
            }

            UpdateVisitorsVisibility();
        }

        /// <summary>
        /// Adds a ball only once per visitor. The 90x90 ball starts centered on the root, offset by
        /// half its size (45), then goes to the nearest visible shape.
        /// </summary>
        public void AddVisitor(VisitorViewModel visitor)
        {
            UserBall ball = null;
            if (!Visitors.TryGetValue(visitor, out ball))
            {
                ball = new UserBall { Width = 90, Height = 90 };
                ball.SetValue(UserBall.VisitorProperty, visitor);
                Visitors.Add(visitor, ball);
                siteTree.Add(ball);
                var destination = Center;
                var firstVisibleParent = FindLastVisible(visitor, this);
                if (firstVisibleParent != null)
                {
                    destination = firstVisibleParent.Center;
                }

                var initialPosition = Center;
                if (siteTree.Root != null)
                {
                    
                    initialPosition = siteTree.Root.Center;
                }
                initialPosition.X -= 45;
                initialPosition.Y -= 45;

                MoveTo(ball, initialPosition);
                ball.Move(destination);
            }

            this.UpdateVisitorsVisibility();
        }

        /// <summary>
        /// Hands a ball to another shape only if this shape holds it. If the target already has an
        /// entry for the visitor, that entry is kept and this ball is still moved.
        /// </summary>
        public void MoveVisitorTo(VisitorViewModel visitor, NodeShape nodeShape)
        {
            UserBall ball = null;
            if (Visitors.TryGetValue(visitor, out ball))
            {
                Visitors.Remove(visitor);
                if (!nodeShape.Visitors.ContainsKey(visitor))
                {
                    nodeShape.Visitors.Add(visitor, ball);
                }

                nodeShape.UpdateVisitorsVisibility();
                var destination = nodeShape.Center;
                var firstVisibleParent = FindLastVisible(visitor, nodeShape);
                if (firstVisibleParent != null)
                {
                    destination = firstVisibleParent.Center;
                }

                ball.Move(destination);
            }
        }

        /// <summary>
        /// Removes the ball from this shape and from the tree; an unknown visitor is ignored.
        /// </summary>
        public void RemoveVisitor(VisitorViewModel visitor)
        {
            UserBall ball = null;
            if (Visitors.TryGetValue(visitor, out ball))
            {
                Visitors.Remove(visitor);
                siteTree.Remove(ball);
            }
        }

        /// <summary>
        /// With filtering on, visitors on this node are visible only while the node is highlighted;
        /// otherwise all are visible.
        /// </summary>
        public void UpdateVisitorsVisibility()
        {
            foreach (var visitor in this.Visitors.Keys)
            {
                if (siteTree.FilterVisitors)
                {
                    visitor.IsVisible = this.Node.IsHighlighted;
                }
                else
                {
                    visitor.IsVisible = true;
                }
            }
        }

        /// <summary>
        /// Picks online visitors whose current node has this node's Id and adds a ball for each
        /// through AddVisitor, which ignores duplicates.
        /// </summary>
        private void DrawVisitors()
        {
            var visitors = siteTree.Visitors.Online.Where(v => v.CurrentNode != null && v.CurrentNode.Id == this.Node.Id);
            foreach (var visitor in visitors)
            {
                AddVisitor(visitor);
            }
        }

        /// <summary>
        /// Returns the shape itself when it is the visitor's node and visible; otherwise walks up
        /// the parents and returns the first visible one, or the root if none is visible.
        /// </summary>
        private NodeShape FindLastVisible(VisitorViewModel visitor, NodeShape shape)
        {
            if (shape.Node.Id == visitor.CurrentNode.Id && shape.Visibility == Visibility.Visible)
            {
                return shape;
            }

            if (shape.ParentNode != null && shape.ParentNode.Visibility == Visibility.Visible)
            {
                return shape.ParentNode;
            }

            if (shape.ParentNode != null)
            {
                return FindLastVisible(visitor, shape.ParentNode);
            }

            return shape;
        }

        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }


        /// <summary>
        /// Brings the hovered node to the front and shows its name if the name was hidden for
        /// crowding.
        /// </summary>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            SetValue(Canvas.ZIndexProperty, 100);
            if (Node.NameVisibility == Visibility.Collapsed)
                nodeNameTextBlock.Visibility = Visibility.Visible;
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            SetValue(Canvas.ZIndexProperty, this.defaultZIndex);
            if (Node.NameVisibility == Visibility.Collapsed)
                this.nodeNameTextBlock.Visibility = Visibility.Collapsed;
            base.OnMouseLeave(e);
        }
    }
}
