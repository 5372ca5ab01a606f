/*
 * Code-behind for the signature view. Selecting a 签章文件 row pushes its 文件组成 into
 * SignatureViewModel.SelectedItem, and unloading the view clears that selection and the list. A
 * right-click focuses the tree item under the pointer. Checking a header checkbox asks the view
 * model to raise ExportEnable again.
 */
using BidderEditor.ViewModels;
using Core.Utils;
using Prism.Ioc;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace BidderEditor.Views
{
    /// <summary>
    /// SignatureView.xaml 的交互逻辑
    /// </summary>
    public partial class SignatureView : UserControl
    {
        private IContainerProvider _containerProvider;

        public SignatureView(IContainerProvider containerProvider)
        {
            InitializeComponent();
            _containerProvider = containerProvider;
            Loaded += (s, o) =>
            {
                // Selecting the first row on load raises listview_SelectionChanged, which fills
                // SelectedItem.
                listview.SelectedIndex = 0;

            };

            Unloaded += SignatureView_Unloaded;
        }

        /// <summary>
        /// The view model is cleared first, and the list is reset to no selection after the delay.
        /// That reset raises SelectionChanged with no added items, which the Count check below
        /// skips.
        /// </summary>
        private void SignatureView_Unloaded(object sender, RoutedEventArgs e)
        {
            var vm = this.DataContext as SignatureViewModel;
            vm.SelectedItem = null;
            DispatcherUtil.Delay(200);
            listview.SelectedIndex = -1;
        }

        ~SignatureView()
        {
        }
        
        private void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
        }

        /// <summary>
        /// Walks up the visual parents until it reaches a node whose exact runtime type is T.
        /// Subclasses of T do not match, and null is returned when nothing matches.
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
                if (treeViewItem != null)
                {
                    treeViewItem.Focus();
                    // Marking the preview event handled stops the right-button press from going
                    // further once the item has focus.
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
            }
        }

        private void listview_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            // Deselection events carry no added items, so there is nothing to push.
            if (e.AddedItems.Count > 0)
            {
                var item = (e.AddedItems[0] as 签章文件);
                var m = (DataContext as SignatureViewModel);
                m.SelectedItem = item.文件组成;
            }
        }

        // 更新文件是否导出
        private void PART_Header_CheckBox_Checked(object sender, RoutedEventArgs e)
        {            
            var vm = (DataContext as SignatureViewModel);
            vm.ModelRaisePropertyChanged(nameof(SignatureViewModel.ExportEnable));
        }
    }
}
