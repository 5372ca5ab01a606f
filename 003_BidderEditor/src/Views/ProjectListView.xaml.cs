/*
 * Code-behind for the project list view: it loads the XAML and subscribes a Loaded handler, and
 * the module registers it for navigation under its class name.
 */
using BidderEditor.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace BidderEditor.Views
{
    /// <summary>
    /// ProjectListView.xaml 的交互逻辑
    /// </summary>
    public partial class ProjectListView : UserControl
    {
        public ProjectListView()
        {
            InitializeComponent();
            Loaded += ProjectListView_Loaded;
        }

        private void ProjectListView_Loaded(object sender, RoutedEventArgs e)
        {
            var vm = DataContext as ProjectListViewModel;
        }
    }
}
