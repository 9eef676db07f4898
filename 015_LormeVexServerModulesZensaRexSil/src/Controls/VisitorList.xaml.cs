/*
 * Shows a visitors view model and expands or collapses its list through visual states. Setting the
 * Visitors dependency property passes through the static callback to the instance handler, which
 * makes the new value the control's DataContext. The Checked and Unchecked handlers switch between
 * the "Expanded" and "Collapsed" states.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;
using LormeVexServer.Modules.ZensaRex.Silverlight.Models;

namespace LormeVexServer.Modules.ZensaRex.Silverlight.Controls
{
    public partial class VisitorList : UserControl
    {
        /// <summary>
        /// The callback in this metadata runs whenever the stored value changes, including when it
        /// is set to null.
        /// </summary>
        public static readonly DependencyProperty VisitorsProperty =
            DependencyProperty.Register("Visitors", typeof(VisitorsViewModel), typeof(VisitorList),
            new PropertyMetadata(OnVisitorsChanged));

        public VisitorList()
        {
            InitializeComponent();
        }

        public VisitorsViewModel Visitors
        {
            get { return (VisitorsViewModel)GetValue(VisitorsProperty); }
            set { SetValue(VisitorsProperty, value); }
        }

        private static void OnVisitorsChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            VisitorList visitorList = sender as VisitorList;
            if (visitorList != null)
                visitorList.OnVisitorsChanged((VisitorsViewModel)e.OldValue, (VisitorsViewModel)e.NewValue);
        }

        private void OnVisitorsChanged(VisitorsViewModel oldValue, VisitorsViewModel newValue)
        {
            // Bindings in the control's markup resolve against this view model, so a null value
            // leaves them without a source.
            DataContext = Visitors;
        }

        private void toggleVisitorsListButton_Checked(object sender, RoutedEventArgs e)
        {
            // The true argument plays any transitions defined between the states instead of
            // jumping straight to the final look.
            VisualStateManager.GoToState(this, "Expanded", true);
        }

        private void toggleVisitorsListButton_Unchecked(object sender, RoutedEventArgs e)
        {
            VisualStateManager.GoToState(this, "Collapsed", true);
        }
    }
}
