/*
 * Code-behind for the OpenView control that the module registers; the constructor only loads its
 * XAML.
 */
using System.Windows.Controls;

namespace Solution.Views
{
    /// <summary>
    /// OpenView.xaml 的交互逻辑
    /// </summary>
    public partial class OpenView : UserControl
    {
        public OpenView()
        {
            InitializeComponent();
        }
    }
}
