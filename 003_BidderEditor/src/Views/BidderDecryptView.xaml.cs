/*
 * Code-behind for the decryption view; its only logic passes mouse-wheel scrolling from a DataGrid
 * to the enclosing element.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BidderEditor.Views
{
    /// <summary>
    /// BidderDecryptView.xaml 的交互逻辑
    /// </summary>
    public partial class BidderDecryptView : UserControl
    {
        public BidderDecryptView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Marks the grid's wheel event handled so the grid does not scroll, then raises a copy
        /// with the same delta on the logical parent so an outer container scrolls; sender must be
        /// a Control.
        /// </summary>
        private void DataGrid_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (!e.Handled)
            {
                e.Handled = true;
                var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
                eventArg.RoutedEvent = MouseWheelEvent;
                eventArg.Source = sender;
                var parent = ((Control)sender).Parent as UIElement;
                parent?.RaiseEvent(eventArg);
            }
        }
    }
}
