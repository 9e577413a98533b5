/*
 * Parameter page that binds the given view model before InitializeComponent and forwards load and
 * close to it, opens a detail page for the same userCardId, and applies a brand chosen from a
 * list.
 */
using System.Windows.Controls;
using System.Windows.Input;
using ZalveLix.ViewModels.CloudPhone;

namespace ZalveLix.Views.CloudPhone
{
    public partial class PhoneParameterView : UserControl
    {
        public PhoneParameterViewModel ViewModel { get; set; }

        public PhoneParameterView(PhoneParameterViewModel vm)
        {
            DataContext = ViewModel = vm;
            vm.View = this;
            InitializeComponent();
        }

        private void StackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            VDialogPageView.Show(new PhoneParameterDetailView(new PhoneParameterDetailViewModel() { UserCardId = ViewModel.userCardId }));
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only rows bound to a string count as brand choices; a choice sets Brand and
            // Change.brand, sets executeType to 4, then calls Ok.
            var str = (sender as Grid)?.DataContext as string;
            if (str == null)
                return;

            ViewModel.Brand = str;
            ViewModel.Change.brand = str;
            ViewModel.Change.executeType = 4;
            ViewModel.Ok();
        }

        private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e) => ViewModel.Loaded();

        private void Close_Click(object sender, System.Windows.RoutedEventArgs e) => ViewModel.Cancel();
    }
}
