/*
 * Code-behind for the device change dialog: binds the view model, gives it this view, and forwards
 * OK and cancel to it.
 */
using System.Windows;
using System.Windows.Controls;
using ZalveLix.ViewModels.CloudPhone;

namespace ZalveLix.Views.CloudPhone
{
    public partial class DeviceChangeView : UserControl
    {
        private DeviceChangeViewModel VM => (DeviceChangeViewModel)DataContext;

        public DeviceChangeView(DeviceChangeViewModel vm)
        {
            DataContext = vm;
            vm.View = this;
            InitializeComponent();
        }

        private void Ok_Click(object sender, RoutedEventArgs e) => VM.Ok();

        private void Cancel_Click(object sender, RoutedEventArgs e) => VM.Cancel();
    }
}
