/*
 * Code-behind for the update download view; it only loads its markup.
 */
using System.Windows.Controls;

namespace BidderMaker.Views
{
    public partial class UpdateDownloadView : UserControl
    {
        public UpdateDownloadView()
        {
            InitializeComponent();
        }
    }
}
