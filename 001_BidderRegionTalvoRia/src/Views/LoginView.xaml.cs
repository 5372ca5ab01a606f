using System.Windows;
using System.Windows.Controls;
using BidderRegion.TalvoRia.ViewModels;

namespace BidderRegion.TalvoRia.Views
{
    public partial class LoginView : UserControl
    {
        public LoginView()
        {
            InitializeComponent();
        }

        /// <summary>A PasswordBox can't be bound, so its text is handed to the view model here.</summary>
        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            ((LoginViewModel)DataContext).Password = passwordBox.Password;
        }
    }
}
