/*
 * Creates its own RenewalViewModel, makes it the DataContext and registers itself as its view
 * before loading XAML, then forwards load and renew clicks to it.
 */
using System.Windows;
using System.Windows.Controls;
using ZalveLix.ViewModels.CloudPhone;

namespace ZalveLix.Views.CloudPhone
{
    public partial class RenewalView : UserControl
    {
        public RenewalViewModel ViewModel { get; } = new();

        public RenewalView()
        {
            DataContext = ViewModel;
            ViewModel.View = this;
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e) => ViewModel.Loaded();

        private void Renew_Click(object sender, RoutedEventArgs e) => ViewModel.Renew();
    }
}
