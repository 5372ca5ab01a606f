/*
 * Code-behind for the encryption view. As soon as the XAML loads, it opens the top drawer of
 * drawerHost. A toggle button then opens or closes that drawer, and wheel scrolling from the inner
 * view is passed on to the parent element.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace BidderEditor.Views
{
    /// <summary>
    /// BidderEncryptionView.xaml 的交互逻辑
    /// </summary>
    public partial class BidderEncryptionView : UserControl
    {
        public BidderEncryptionView()
        {
            InitializeComponent();
            // The drawer starts expanded because it is opened here, and drawerHost exists only
            // once InitializeComponent has run.
            MaterialDesignThemes.Wpf.DrawerHost.OpenDrawerCommand.Execute(Dock.Top, drawerHost);
        }

        /// <summary>
        /// The original event is marked handled so the inner control does not scroll; a copy is
        /// raised on the logical parent, and nothing happens if there is no parent.
        /// </summary>
        private void FileImportView_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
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

        private void ToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            ToggleButton toggle = sender as ToggleButton;
            // A null (indeterminate) or false IsChecked closes the drawer, so one handler serves
            // both checked and unchecked states.
            if (toggle.IsChecked != null && toggle.IsChecked.Value == true)
            {
                MaterialDesignThemes.Wpf.DrawerHost.OpenDrawerCommand.Execute(Dock.Top, drawerHost);
            }
            else
            {
                MaterialDesignThemes.Wpf.DrawerHost.CloseDrawerCommand.Execute(Dock.Top, drawerHost);
            }
        }
    }
}
