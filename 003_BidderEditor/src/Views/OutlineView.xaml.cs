/*
 * Code-behind for the outline view. It initialises the OutlineViewModel once the control has
 * loaded and passes mouse-wheel scrolling from the bookmark grid up to its parent element.
 */
using BidderEditor.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BidderEditor.Views
{
    /// <summary>
    /// OutlineView.xaml 的交互逻辑
    /// </summary>
    public partial class OutlineView : UserControl
    {
        public OutlineView()
        {
            InitializeComponent();
            Loaded += OutlineView_Loaded;
        }

        /// <summary>
        /// Loaded can fire again when the view is re-attached, so Init runs on every load.
        /// DataContext must already be an OutlineViewModel at that point.
        /// </summary>
        private void OutlineView_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as OutlineViewModel).Init();
        }


        private void dgReviewBookmark_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (!e.Handled)
            {
                // The grid would otherwise consume the wheel. Marking the event handled and
                // raising a copy on the parent lets an outer scroll container scroll instead.
                e.Handled = true;
                var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
                eventArg.RoutedEvent = MouseWheelEvent;
                eventArg.Source = sender;

                var parent = (((Control)sender).Parent as UIElement);
                parent?.RaiseEvent(eventArg);
            }
        }

        private void dgReviewBookmark_SelectionChanged()
        {

        }
    }
}
