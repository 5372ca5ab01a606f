/*
 * Hosts a seal method picker: the constructor creates its own SealMethodPickerViewModel as
 * DataContext and re-raises that view model's RequestClose(bool, string) on the view, so callers
 * subscribe to the view alone.
 */
using BidderEditor.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;

namespace BidderEditor
{
    public partial class SealMethodPickerView : UserControl
    {
        public event Action<bool, string> RequestClose;

        public SealMethodPickerView()
        {
            InitializeComponent();
            var vm = new SealMethodPickerViewModel();
            DataContext = vm;
            vm.RequestClose += ViewModel_RequestClose;
        }

        private void ViewModel_RequestClose(bool arg1, string arg2)
        {
            RequestClose?.Invoke(arg1, arg2);
        }
    }
}
