using System.Windows.Controls;
using Core.Model;
using Core.Services;
using Prism.Ioc;

namespace BidderMaker.Views
{
    /// <summary>The shell in MainRegion: its data context is MainWindowViewModel; the menus and the busy mark come from the shared services.</summary>
    public partial class ShellView : UserControl
    {
        public ShellView(IContainerProvider containerProvider)
        {
            InitializeComponent();
            menuTree.ItemsSource = containerProvider.Resolve<GConfig>().Menus;
            busyMark.DataContext = containerProvider.Resolve<SlnService>();
        }
    }
}
