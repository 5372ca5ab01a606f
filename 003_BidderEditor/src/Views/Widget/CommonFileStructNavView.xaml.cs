/*
 * Tree navigation control that publishes its inner TreeView's selection change again as its own
 * bubbling SelectedItemChanged routed event, so hosts can subscribe on this control. A right-click
 * first focuses the tree node under the pointer.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace BidderEditor.Views.Widget
{
    /// <summary>
    /// CommonFileStructNavView.xaml 的交互逻辑
    /// </summary>
    public partial class CommonFileStructNavView : UserControl
    {
        public CommonFileStructNavView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// CLR wrapper over the routed event, so XAML and code can subscribe with += like an
        /// ordinary event.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<object> SelectedItemChanged
        {
            add { this.AddHandler(SelectedItemChangedEvent, value); }
            remove { this.RemoveHandler(SelectedItemChangedEvent, value); }
        }

        /// <summary>
        /// The bubble strategy lets ancestors of this control handle the event as well.
        /// </summary>
        public static readonly RoutedEvent SelectedItemChangedEvent =
            EventManager.RegisterRoutedEvent("SelectedItemChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<object>), typeof(CommonFileStructNavView));

        private void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {

            var hit = VisualUpwardSearch<TreeViewItem>(e.OriginalSource as DependencyObject);

            // A new args object keeps the old and new values. Raising it on this control makes
            // this control the source that hosts see, not the inner TreeView.
            var NavigateEvent = new RoutedPropertyChangedEventArgs<object>(
                e.OldValue,
                e.NewValue,
                SelectedItemChangedEvent);
            RaiseEvent(NavigateEvent);
        }

        /// <summary>
        /// Returns the nearest ancestor, or the source itself, whose exact runtime type is T, or
        /// null if there is none.
        /// </summary>
        private DependencyObject VisualUpwardSearch<T>(DependencyObject source)
        {
            while (source != null && source.GetType() != typeof(T))
                source = VisualTreeHelper.GetParent(source);

            return source;
        }

        // 否则会导致没有选中树节点时，无法右键
        private void TreeViewItem_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var treeViewItem = VisualUpwardSearch<TreeViewItem>(e.OriginalSource as DependencyObject) as TreeViewItem;
                // When the click did not land inside a TreeViewItem, the event is left unhandled.
                if (treeViewItem != null)
                {
                    treeViewItem.Focus();
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
            }
        }
    }
}
