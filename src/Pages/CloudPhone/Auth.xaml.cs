using System.Windows;
using System.Windows.Controls;
using ZalveLix.ViewModels.CloudPhone;

namespace ZalveLix.Pages.CloudPhone
{
    /// <summary>
    /// Authorization page: one of the user's phones (DefaultId preselected), a target account and
    /// a number of days.
    /// </summary>
    public partial class Auth : UserControl
    {
        public static long DefaultId { get; set; }

        public AuthViewModel ViewModel { get; } = new();

        public Auth()
        {
            DataContext = ViewModel;
            ViewModel.View = this;
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e) => ViewModel.Loaded();

        private void Authorize_Click(object sender, RoutedEventArgs e) => ViewModel.Authorize();
    }
}
