/*
 * Code-behind for the outline settings view. When a list entry is selected, it becomes the view
 * model's SelectItem, its file is opened from the current solution's work directory in the view
 * model's PDF browser, and Inti is called after a short delay. Errors on that path are only
 * logged.
 */
using System;
using System.IO;
using BidderEditor.ViewModels;
using Core.Model;
using Core.Utils;
using System.Windows;
using System.Windows.Controls;
using Path = System.IO.Path;

namespace BidderEditor.Views
{
    /// <summary>
    /// SettingOutlineView.xaml 的交互逻辑
    /// </summary>
    public partial class SettingOutlineView : UserControl
    {
        public SettingOutlineView()
        {
            InitializeComponent();
            // DataContext is read right after InitializeComponent. If it is not yet a
            // SettingOutlineViewModel, the host receives null.
            pdfBrowser.Child = (DataContext as SettingOutlineViewModel)?.Browser;
            Loaded += (s, o) =>
            {
                // Selecting index 0 on load raises listview_SelectionChanged, so the first file
                // opens without any user action.
                listview.SelectedIndex = 0;
            };
        }


        private void listview_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                var vm = this.DataContext as SettingOutlineViewModel;
                // A selection change with no added items throws here, and the catch below logs it.
                vm.SelectItem = e.AddedItems[0] as 文件组成;

                // If SelectItem or its path is null, the combined path is just WorkDir.
                var file = Path.Combine(vm._slnService.CurrentSln.WorkDir, vm.SelectItem?.文件路径 ?? "");

                vm.Browser.OpenFile(file, false);

                DispatcherUtil.Delay(200);
                // Inti runs only after OpenFile and the 200 ms delay call.
                vm.Inti();
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
            }
        }


        private void cbHeader_Checked(object sender, RoutedEventArgs e)
        {
            var vm = this.DataContext as SettingOutlineViewModel;
            vm.SetEnable = true;
        }
    }
}
