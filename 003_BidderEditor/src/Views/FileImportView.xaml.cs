/*
 * Code-behind for the file import page. It adds two bool dependency properties, ShowHint and
 * ShowOperation, both true by default, that XAML or bindings can set. A DataGrid wheel handler
 * passes scrolling to the parent element so the page scrolls instead of the grid.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BidderEditor.Views
{
    public partial class FileImportView : UserControl
    {
        public FileImportView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 是否显示提示 
        /// </summary>
        public static readonly DependencyProperty ShowHintProperty =
        DependencyProperty.Register("ShowHint", typeof(bool), typeof(FileImportView),
        new PropertyMetadata(true, OnShowHintChanged));

        /// <summary>
        /// Fires only when the effective value changes; writing it back through ShowHint is a no-op
        /// for the property system, so no loop occurs.
        /// </summary>
        private static void OnShowHintChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            FileImportView wnd = sender as FileImportView;
            if (e.NewValue != null)
                wnd.ShowHint = (bool)e.NewValue;
        }

        public bool ShowHint
        {
            get { return (bool)GetValue(ShowHintProperty); }
            set { SetValue(ShowHintProperty, value); }
        }

        /// <summary>
        /// 是否显示操作 
        /// </summary>
        public static readonly DependencyProperty ShowOperationProperty =
        DependencyProperty.Register("ShowOperation", typeof(bool), typeof(FileImportView),
        new PropertyMetadata(true, OnShowOperationChanged));

        /// <summary>
        /// Same pattern as ShowHint: the new value is already current, so setting ShowOperation
        /// again raises no further callback.
        /// </summary>
        private static void OnShowOperationChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            FileImportView wnd = sender as FileImportView;
            if (e.NewValue != null)
                wnd.ShowOperation = (bool)e.NewValue;
        }

        public bool ShowOperation
        {
            get { return (bool)GetValue(ShowOperationProperty); }
            set { SetValue(ShowOperationProperty, value); }
        }
        
        /// <summary>
        /// Handling the grid's own wheel event stops it from consuming the scroll. A new
        /// MouseWheelEvent with the same device, timestamp and delta is raised on the logical
        /// parent so the page scrolls. The sender must be a Control, and a null parent simply drops
        /// the scroll.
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
