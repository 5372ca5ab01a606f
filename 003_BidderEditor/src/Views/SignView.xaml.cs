/*
 * Shows the signing view for the 文件组成 held in the region context. When that value changes, it
 * selects the item and opens the file under the current solution's work directory. When the value
 * is null, it closes the file.
 */
using BidderEditor.ViewModels;
using Core.Model;
using Core.Services;
using Prism.Common;
using Prism.Ioc;
using Prism.Regions;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace BidderEditor.Views
{
    public partial class SignView : UserControl
    {
        private IContainerProvider _containerProvider;

        public SignView(IContainerProvider containerProvider)
        {
            InitializeComponent();
            RegionContext.GetObservableContext(this).PropertyChanged += SignView_PropertyChanged;
            _containerProvider = containerProvider;
            var vm = this.DataContext as SignViewModel;
            // vm is read from the DataContext set during InitializeComponent, and ChangeCommond
            // runs on every Loaded.
            this.Loaded += (s, o) =>
            {
                vm.ChangeCommond.Execute(null);
            };
        }

        private void SignView_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var context = (ObservableObject<object>)sender;
            // The context value must be a 文件组成 or null; any other type throws here.
            文件组成 文件 = (文件组成)context.Value;
            var vm = this.DataContext as SignViewModel;
            if (文件 == null)
            {
                vm.CloseFile();
                return;

            }
            vm.SelectedItem = 文件;
            var SlnService = _containerProvider.Resolve<SlnService>();
            // A null 文件路径 becomes empty, so only WorkDir is passed; WorkDir C:\w with 文件路径 a\b.pdf
            // gives C:\w\a\b.pdf.
            vm.OpenFile(Path.Combine(SlnService.CurrentSln.WorkDir, 文件.文件路径 ?? ""));
        }
    }
}
