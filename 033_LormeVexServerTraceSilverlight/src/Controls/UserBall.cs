/*
 * Draws one visitor as an animated ball that hit testing ignores. Setting Visitor makes it the
 * DataContext for the template's bindings. Altitude decides whether the ball sits above or below
 * other canvas content. When the template is applied, its storyboards start at random offsets, so
 * balls created together do not begin at the same point. Move slides the ball to a target over one
 * second by animating Canvas.Left and Canvas.Top.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using LormeVexServer.Trace.Silverlight.Models;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Effects;

namespace LormeVexServer.Trace.Silverlight.Controls
{
    /// <summary>
    /// Declares the storyboard names that OnApplyTemplate looks up in the control template.
    /// </summary>
    [TemplatePart(Name = PART_PlanetAnimationStoryboard, Type = typeof(Storyboard))]
    [TemplatePart(Name = PART_OrbitRotationStoryboard, Type = typeof(Storyboard))]
    public class UserBall : Control
    {
        private const string PART_PlanetAnimationStoryboard = "PART_PlanetAnimationStoryboard";
        private const string PART_OrbitRotationStoryboard = "PART_OrbitRotationStoryboard";

        /// <summary>
        /// A positive Altitude sets Canvas.ZIndex to 2; zero or a negative value sets it to -5.
        /// </summary>
        public static DependencyProperty AltitudeProperty =
            DependencyProperty.Register("Altitude", typeof(double), typeof(UserBall), new PropertyMetadata(0.0d, OnAltitudeChanged));
        public static DependencyProperty VisitorProperty =
            DependencyProperty.Register("Visitor", typeof(VisitorViewModel), typeof(UserBall), new PropertyMetadata(null, OnVisitorChanged));

        public double Altitude
        {
            get { return (double)GetValue(AltitudeProperty); }
            set { SetValue(AltitudeProperty, value); }
        }

        private static void OnAltitudeChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var ball = obj as UserBall;
            if (ball != null)
            {
                ball.OnAltitudeChanged((double)e.OldValue, (double)e.NewValue);
            }
        }

        private void OnAltitudeChanged(double oldValue, double newValue)
        {
            if (this.Altitude > 0)
            {
                SetValue(Canvas.ZIndexProperty, 2);
            }
            else
            {
                SetValue(Canvas.ZIndexProperty, -5);
            }
        }

        public VisitorViewModel Visitor
        {
            get { return (VisitorViewModel)GetValue(VisitorProperty); }
            set { SetValue(VisitorProperty, value); }
        }

        private static void OnVisitorChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var ball = obj as UserBall;
            if (ball != null)
            {
                ball.OnVisitorChanged((VisitorViewModel)e.OldValue, (VisitorViewModel)e.NewValue);
            }
        }

        /// <summary>
        /// Wire in changed visitor info and update user ball info
        /// </summary>
        /// <param name="oldValue">previous visitor info instance</param>
        /// <param name="newValue">current visitor info instance</param>
        private void OnVisitorChanged(VisitorViewModel oldValue, VisitorViewModel newValue)
        {
            this.DataContext = newValue;
        }


        /// <summary>
        /// One Random shared by all instances, so balls created in quick succession draw from one
        /// sequence rather than from separately seeded ones.
        /// </summary>
        private static Random random = new Random();

        private Storyboard planetAnimationStoryboard;
        private Storyboard orbitRotationStoryboard;

        private Storyboard translationStoryboard;
        private DoubleAnimation xTranslationAnimation;
        private DoubleAnimation yTranslationAnimation;
        /// <summary>
        /// Read only in OnApplyTemplate, so it must be set before the template is applied to have
        /// any effect.
        /// </summary>
        private bool autoStartSpin = true;


        public UserBall()
        {
            DefaultStyleKey = typeof(UserBall);
            // Hit tests skip the ball, so clicks on it fall through to what lies beneath, such as
            // the NodeShape that SiteTreeControl looks for.
            this.IsHitTestVisible = false;

            this.translationStoryboard = new Storyboard();
            this.xTranslationAnimation = new DoubleAnimation();
            this.xTranslationAnimation.EasingFunction = new SineEase { EasingMode = EasingMode.EaseInOut };

            this.yTranslationAnimation = new DoubleAnimation();
            this.yTranslationAnimation.EasingFunction = new SineEase { EasingMode = EasingMode.EaseInOut };

            this.xTranslationAnimation.Duration = this.yTranslationAnimation.Duration = new Duration(TimeSpan.FromSeconds(1));

            this.translationStoryboard.Children.Add(this.xTranslationAnimation);
            this.translationStoryboard.Children.Add(this.yTranslationAnimation);

            Storyboard.SetTarget(this.xTranslationAnimation, this);
            Storyboard.SetTarget(this.yTranslationAnimation, this);

            // Parenthesized paths address the attached Canvas.Left and Canvas.Top properties of
            // the target.
            Storyboard.SetTargetProperty(this.xTranslationAnimation, new PropertyPath("(Canvas.Left)"));
            Storyboard.SetTargetProperty(this.yTranslationAnimation, new PropertyPath("(Canvas.Top)"));         
        }

        public bool AutoStartSpin
        {
            get { return autoStartSpin; }
            set { autoStartSpin = value; }
        }

        /// <summary>
        /// A template part that is missing or of the wrong type gives null and is skipped.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            this.orbitRotationStoryboard = GetTemplateChild(PART_OrbitRotationStoryboard) as Storyboard;
            this.planetAnimationStoryboard = GetTemplateChild(PART_PlanetAnimationStoryboard) as Storyboard;

            if (AutoStartSpin)
            {
                var altitudeAnimation = GetTemplateChild("AltitudeAnimation") as DoubleAnimationUsingKeyFrames;
                if (altitudeAnimation != null)
                {
                    // Points the template's AltitudeAnimation at this control before the
                    // storyboards begin.
                    Storyboard.SetTarget(altitudeAnimation, this);
                }

                if (planetAnimationStoryboard != null)
                {
                    planetAnimationStoryboard.Begin();
                    // Seeks after Begin to a random start from 0 to 3999 ms for the planet
                    // animation and from 0 to 29 s for the orbit, since Next excludes its upper
                    // bound.
                    planetAnimationStoryboard.Seek(TimeSpan.FromMilliseconds(random.Next(0, 4000)));
                }

                if (orbitRotationStoryboard != null)
                {
                    orbitRotationStoryboard.Begin();
                    orbitRotationStoryboard.Seek(TimeSpan.FromSeconds(random.Next(0, 30)));
                }
            }
        }

        /// <summary>
        /// From is never set, so each run starts from the current position. The target is offset by
        /// 45 on each axis: position (200,100) gives Left 155 and Top 55.
        /// </summary>
        public void Move(Point position)
        {
            this.xTranslationAnimation.To = position.X - 45;
            this.yTranslationAnimation.To = position.Y - 45;
            this.translationStoryboard.Begin();
        }
    }
}
