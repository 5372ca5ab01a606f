/*
 * Code-behind for the page that the module's UpdateInfoCommand opens full-window: each load asks
 * the UpdateInfoViewModel for bid section details, and the DataGrid passes wheel scrolling to the
 * parent.
 */
using BidderEditor.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace BidderEditor.Views
{
    /// <summary>
    /// UpdateInfoView.xaml 的交互逻辑
    /// </summary>
    public partial class UpdateInfoView : UserControl
    {
        public UpdateInfoView()
        {
            InitializeComponent();
            Loaded += UpdateInfoView_Loaded;
        }

        /// <summary>
        /// Loaded can fire more than once, so GetBidSectionDetail may run repeatedly; DataContext
        /// must already be an UpdateInfoViewModel here.
        /// </summary>
        private void UpdateInfoView_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            var vm = this.DataContext as UpdateInfoViewModel;
            vm.GetBidSectionDetail();
        }

        /// <summary>
        /// Marks the grid's scroll handled and re-raises it on the logical parent, so the
        /// surrounding page scrolls rather than the grid.
        /// </summary>
        private void DataGrid_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            if (!e.Handled)
            {
                e.Handled = true;
                var eventArg = new System.Windows.Input.MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
                eventArg.RoutedEvent = UIElement.MouseWheelEvent;
                eventArg.Source = sender;
                var parent = ((Control)sender).Parent as UIElement;
                parent?.RaiseEvent(eventArg);
            }
        }
    }
}
