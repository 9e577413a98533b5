using System.Windows;
using System.Windows.Controls;
using ZalveLix.ViewModels;

namespace ZalveLix.Views
{
    public partial class ClipboardDeviceListView : UserControl
    {
        public ClipboardDeviceListView(ClipboardDeviceListViewModel vm)
        {
            DataContext = vm;
            vm.View = this;
            InitializeComponent();
        }
    }
}
