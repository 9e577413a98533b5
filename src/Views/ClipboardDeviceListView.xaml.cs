/*
 * Code-behind for the clipboard device list: binds the given view model, hands it this view for
 * closing, and forwards the close button to it.
 */
using System.Windows;
using System.Windows.Controls;
using ZalveLix.ViewModels;

namespace ZalveLix.Views
{
    public partial class ClipboardDeviceListView : UserControl
    {
        public ClipboardDeviceListViewModel ViewModel { get; }

        public ClipboardDeviceListView(ClipboardDeviceListViewModel vm)
        {
            DataContext = ViewModel = vm;
            vm.View = this;
            InitializeComponent();
        }

        private void Close_Click(object sender, RoutedEventArgs e) => ViewModel.Close();
    }
}
