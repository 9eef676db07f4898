/*
 * Draws a straight band, 34 units high, between the centres of two NodeShape elements and shows a
 * visitor count on it. The From and To dependency properties subscribe the control to each shape's
 * PropertyChanged event. A Position change recomputes the band's length, angle and placement, and
 * a Visibility change shows the band only while both shapes are visible. All geometry is expressed
 * as a RenderTransform rebuilt on each recompute, and the count text is counter-rotated so it
 * reads level.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LormeVexServer.Trace.Silverlight.Controls
{
    public partial class HighwayControl : UserControl
    {
        /// <summary>
        /// Each dependency property is registered with a static callback that casts the sender back
        /// to HighwayControl and forwards the old and new values to an instance method.
        /// </summary>
        public static readonly DependencyProperty VisitorsProperty =
            DependencyProperty.Register("Visitors", typeof(int), typeof(HighwayControl), new PropertyMetadata(0, OnVisitorsChanged));

        public static readonly DependencyProperty FromProperty =
            DependencyProperty.Register("From", typeof(NodeShape), typeof(HighwayControl), new PropertyMetadata(null, OnFromChanged));

        public static readonly DependencyProperty ToProperty =
            DependencyProperty.Register("To", typeof(NodeShape), typeof(HighwayControl), new PropertyMetadata(null, OnToChanged));

        private ISiteTree siteTree;

        public HighwayControl(ISiteTree siteTree)
        {
            this.InitializeComponent();
            // Hit testing is off, so pointer input passes through the band to whatever lies
            // beneath it.
            this.IsHitTestVisible = false;

            this.siteTree = siteTree;
        }

        public int Visitors
        {
            get { return (int)this.GetValue(VisitorsProperty); }
            set { this.SetValue(VisitorsProperty, value); }
        }

        private static void OnVisitorsChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            HighwayControl highwayControl = sender as HighwayControl;
            if (highwayControl != null)
            {
                highwayControl.OnVisitorsChanged((int)e.OldValue, (int)e.NewValue);
            }
        }

        private void OnVisitorsChanged(int oldValue, int newValue)
        {
            // The count becomes the text block's DataContext; it is read back through the Visitors
            // property, which already holds newValue at this point.
            this.visitorsTextBlock.DataContext = this.Visitors;
        }

        public NodeShape From
        {
            get { return (NodeShape)this.GetValue(FromProperty); }
            set { this.SetValue(FromProperty, value); }
        }

        private static void OnFromChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            HighwayControl highwayControl = sender as HighwayControl;
            if (highwayControl != null)
            {
                highwayControl.OnFromChanged((NodeShape)e.OldValue, (NodeShape)e.NewValue);
            }
        }

        private void OnFromChanged(NodeShape oldValue, NodeShape newValue)
        {
            // Unsubscribing from the previous shape stops a replaced shape from moving this band
            // later.
            if (oldValue != null)
            {
                oldValue.PropertyChanged -= this.OnPositionChanged;
            }

            if (newValue != null)
            {
                newValue.PropertyChanged += this.OnPositionChanged;
            }

            // The band is recomputed at once so it follows the new end without waiting for that
            // shape to move.
            this.OnPositionChanged();
        }

        public NodeShape To
        {
            get { return (NodeShape)this.GetValue(ToProperty); }
            set { this.SetValue(ToProperty, value); }
        }

        private static void OnToChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            HighwayControl highwayControl = sender as HighwayControl;
            if (highwayControl != null)
            {
                highwayControl.OnToChanged((NodeShape)e.OldValue, (NodeShape)e.NewValue);
            }
        }

        private void OnToChanged(NodeShape oldValue, NodeShape newValue)
        {
            if (oldValue != null)
            {
                oldValue.PropertyChanged -= this.OnPositionChanged;
            }

            if (newValue != null)
            {
                newValue.PropertyChanged += this.OnPositionChanged;
            }

            this.OnPositionChanged();
        }

        private void OnPositionChanged(object sender, PropertyChangedEventArgs e)
        {
            // Notifications with any other property name are ignored.
            if (e.PropertyName == "Position")
            {
                this.OnPositionChanged();
            }
            else if (e.PropertyName == "Visibility")
            {
                if (this.From.Visibility == Visibility.Visible && this.To.Visibility == Visibility.Visible)
                {
                    this.Visibility = Visibility.Visible;
                }
                else
                {
                    this.Visibility = Visibility.Collapsed;
                }
            }
        }

        private void OnPositionChanged()
        {
            // With either end unset there is nothing to span, so the previous transform is left in
            // place.
            if (this.From == null || this.To == null)
            {
                return;
            }

            // The vector runs from To towards From, because the band is anchored at To and rotated
            // to reach From.
            var dx = this.From.Center.X - this.To.Center.X;
            var dy = this.From.Center.Y - this.To.Center.Y;
            var length = System.Math.Sqrt(dx * dx + dy * dy);

            this.Height = 34;
            // Width equals the distance between centres; for example, From at (0,0) and To at
            // (30,40) give dx -30, dy -40 and a width of 50.
            this.Width = length;

            var midPoint = this.Height / 2;

            // Atan yields only -90 to 90 degrees. When dx is 0 the division gives an infinity and
            // the angle is ±90; NaN appears only when dx and dy are both 0, that is, when the
            // centres coincide.
            double angle = (System.Math.Atan(dy / dx) * 180.0) / System.Math.PI;
            if (double.IsNaN(angle))
            {
                angle = 0;
            }
            // A negative dx means From lies left of To, so the angle is turned half a circle. In
            // the example, atan(-40/-30) is about 53.13 and becomes 233.13, pointing up and left
            // from To towards From in screen coordinates.
            if (dx < 0)
            {
                angle += 180;
            }

            TransformGroup transformGroup = new TransformGroup();

            // Just a small scale to clean up aliasing / blurring.
            ScaleTransform scale = new ScaleTransform();
            if (length != 0d)
            {
                // The shrink factor approaches 1 as the band gets longer: a length of 100 gives 1
                // - 1/5 = 0.8, and 200 gives 0.9.
                scale.ScaleX = 1 - 1 / (length / 20);
                scale.ScaleY = 1 - 1 / (length / 20);
                scale.CenterY = midPoint;
            }
            transformGroup.Children.Add(scale);

            // Rotation pivots on the left end's vertical midpoint (CenterX stays 0), which is the
            // point then moved onto To's centre.
            RotateTransform rotateTransform = new RotateTransform();
            rotateTransform.CenterY = midPoint;
            rotateTransform.Angle = angle;
            transformGroup.Children.Add(rotateTransform);

            // Translation is added last, so scaling and rotation happen in local coordinates
            // first; subtracting half the height centres the band's thickness on the line between
            // the shapes.
            TranslateTransform translate = new TranslateTransform();
            translate.X = this.To.Center.X;
            translate.Y = this.To.Center.Y - midPoint;
            transformGroup.Children.Add(translate);

            this.RenderTransform = transformGroup;

            RotateTransform textRotateTransform = new RotateTransform();
            // This adds -angle to the control's own rotation, so the text stays level on the
            // page, whatever the angle.
            textRotateTransform.Angle = (-angle);
            this.visitorsTextBlock.RenderTransform = textRotateTransform;
        }
    }
}
