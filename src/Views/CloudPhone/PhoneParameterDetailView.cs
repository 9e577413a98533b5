/*
 * Shows phone parameter details: the given view model becomes the DataContext and learns its view
 * before InitializeComponent, and load and close are forwarded to it.
 */
using System.Windows.Controls;
using ZalveLix.ViewModels.CloudPhone;

namespace ZalveLix.Views.CloudPhone
{

    public partial class PhoneParameterDetailView : UserControl
    {
        public PhoneParameterDetailViewModel ViewModel { get; set; }

        public PhoneParameterDetailView(PhoneParameterDetailViewModel vm)
        {
            DataContext = ViewModel = vm;
            vm.View = this;
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e) => ViewModel.Loaded();

        private void Close_Click(object sender, System.Windows.RoutedEventArgs e) => ViewModel.Close();
    }
}
