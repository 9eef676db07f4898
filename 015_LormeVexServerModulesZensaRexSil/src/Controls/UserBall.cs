using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using LormeVexServer.Modules.ZensaRex.Silverlight.Models;

namespace LormeVexServer.Modules.ZensaRex.Silverlight.Controls
{
    /// <summary>
    /// Represents a planet for the <see cref="SiteTreeControl"/>.
    /// </summary>
    [TemplatePart(Name = PART_OrbitRotationStoryboard, Type = typeof(Storyboard))]
    [TemplatePart(Name = PART_PlanetAnimationStoryboard, Type = typeof(Storyboard))]
    public class UserBall : Control
    {
        /// <summary>
        /// Shared by every ball so that balls created together do not get the same random seed and
        /// start in the same phase.
        /// </summary>
        private static Random random = new Random();
        private const string PART_PlanetAnimationStoryboard = "PART_PlanetAnimationStoryboard";
        private const string PART_OrbitRotationStoryboard = "PART_OrbitRotationStoryboard";

        private Storyboard planetAnimationStoryboard;
        private Storyboard orbitRotationStoryboard;
        private Storyboard translationStoryboard;
        private DoubleAnimation xTranslationAnimation;
        private DoubleAnimation yTranslationAnimation;

        private bool autoStartSpin = true;

        /// <summary>
        /// Identifies the <see cref="Altitude"/> dependency property.
        /// </summary>
        public static DependencyProperty AltitudeProperty = DependencyProperty.Register("Altitude",
                                        typeof(double),
                                        typeof(UserBall),
                                        new PropertyMetadata(0.0, OnAltitudeChanged));

        /// <summary>
        /// Identifies the <see cref="Visitor"/> dependency property.
        /// </summary>
        public static DependencyProperty VisitorProperty = DependencyProperty.Register("Visitor",
                                        typeof(VisitorViewModel),
                                        typeof(UserBall),
                                        new PropertyMetadata(null, OnVisitorChanged));

        public UserBall()
        {
            this.DefaultStyleKey = typeof(UserBall);
            // Keeps the balls from catching clicks, so a click on a page reaches its NodeShape
            // even when a ball covers it.
            this.IsHitTestVisible = false;

            this.translationStoryboard = new Storyboard();
            this.xTranslationAnimation = new DoubleAnimation();
            this.yTranslationAnimation = new DoubleAnimation();

            // Each animation gets its own easing instance rather than sharing one object.
            var sineEase = new SineEase { EasingMode = EasingMode.EaseInOut };
            var sineEase2 = new SineEase { EasingMode = EasingMode.EaseInOut };

            xTranslationAnimation.EasingFunction = sineEase;
            yTranslationAnimation.EasingFunction = sineEase2;
            xTranslationAnimation.Duration = yTranslationAnimation.Duration = new Duration(TimeSpan.FromSeconds(1));

            this.translationStoryboard.Children.Add(xTranslationAnimation);
            this.translationStoryboard.Children.Add(yTranslationAnimation);

            Storyboard.SetTarget(xTranslationAnimation, this);
            Storyboard.SetTarget(yTranslationAnimation, this);

            // Animates the attached Canvas.Left and Canvas.Top properties, so the ball must sit
            // directly on a Canvas for Move to have any effect.
            Storyboard.SetTargetProperty(xTranslationAnimation, new PropertyPath("(Canvas.Left)"));
            Storyboard.SetTargetProperty(yTranslationAnimation, new PropertyPath("(Canvas.Top)"));
        }

        /// <summary>
        /// Gets or sets the altitude of the planet.
        /// </summary>
        /// <value>The altitude.</value>
        public double Altitude
        {
            get { return (double)this.GetValue(AltitudeProperty); }
            set { this.SetValue(AltitudeProperty, value); }
        }

        /// <summary>
        /// Called when the <see cref="Altitude"/> property is set.
        /// </summary>
        private static void OnAltitudeChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var planet = obj as UserBall;
            if (planet != null)
            {
                planet.OnAltitudeChanged((double)e.OldValue, (double)e.NewValue);
            }
        }

        /// <summary>
        /// Called when the <see cref="Altitude"/> property is set.
        /// </summary>
        private void OnAltitudeChanged(double oldValue, double newValue)
        {
            // A positive altitude draws the ball above its page, and zero or less draws it behind,
            // giving the orbit a look of depth.
            if (this.Altitude > 0)
            {
                this.SetValue(Canvas.ZIndexProperty, 2);
            }
            else
            {
                this.SetValue(Canvas.ZIndexProperty, -5);
            }
        }

        /// <summary>
        /// Gets or sets the visitor exposed by this <see cref="UserBall"/>.
        /// </summary>
        /// <value>The visitor.</value>
        public VisitorViewModel Visitor
        {
            get { return (VisitorViewModel)this.GetValue(VisitorProperty); }
            set { this.SetValue(VisitorProperty, value); }
        }

        /// <summary>
        /// Called when the <see cref="Visitor"/> property is changed .
        /// </summary>
        private static void OnVisitorChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var planet = obj as UserBall;
            if (planet != null)
            {
                planet.OnVisitorChanged((VisitorViewModel)e.OldValue, (VisitorViewModel)e.NewValue);
            }
        }

        /// <summary>
        /// Called when the <see cref="Visitor"/> property is changed .
        /// </summary>
        private void OnVisitorChanged(VisitorViewModel oldValue, VisitorViewModel newValue)
        {
            // Template bindings read from the visitor through DataContext.
            this.DataContext = newValue;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance should start spinning automatically.
        /// </summary>
        /// <value><c>true</c> if auto start spin; otherwise, <c>false</c>.</value>
        public bool AutoStartSpin
        {
            get { return this.autoStartSpin; }
            set { this.autoStartSpin = value; }
        }

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            this.orbitRotationStoryboard = this.GetTemplateChild(PART_OrbitRotationStoryboard) as Storyboard;
            this.planetAnimationStoryboard = this.GetTemplateChild(PART_PlanetAnimationStoryboard) as Storyboard;

            // Both the template parts and the named "AltitudeAnimation" are optional. Any that are
            // missing are skipped.
            if (this.autoStartSpin)
            {
                var altitudeAnimation = this.GetTemplateChild("AltitudeAnimation") as DoubleAnimationUsingKeyFrames;
                if (altitudeAnimation != null)
                {
                    Storyboard.SetTarget(altitudeAnimation, this);
                }

                if (this.planetAnimationStoryboard != null)
                {
                    this.planetAnimationStoryboard.Begin();
                    // Seeking to a random offset, 0 to 4 seconds here and 0 to 30 seconds for the
                    // orbit, keeps balls that start together from moving in step.
                    this.planetAnimationStoryboard.Seek(TimeSpan.FromMilliseconds(random.Next(0, 4000)));
                }

                if (this.orbitRotationStoryboard != null)
                {
                    this.orbitRotationStoryboard.Begin();
                    this.orbitRotationStoryboard.Seek(TimeSpan.FromSeconds(random.Next(0, 30)));
                }
            }
        }

        /// <summary>
        /// Moves the planet to the specified position.
        /// </summary>
        /// <param name="position">The position.</param>
        public void Move(Point position)
        {
            // Subtracts 45 so that the point given becomes the ball's center rather than its
            // corner, assuming the template is 90 wide and 90 high. For example, a position of
            // (200, 100) sets Left to 155 and Top to 55.
            this.xTranslationAnimation.To = position.X - 45;
            this.yTranslationAnimation.To = position.Y - 45;

            // Starting the storyboard again during a move restarts from the current value, so the
            // ball heads toward the new target without jumping.
            this.translationStoryboard.Begin();
        }
    }
}
