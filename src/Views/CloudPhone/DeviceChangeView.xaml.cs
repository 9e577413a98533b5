using System.Windows;
using System.Windows.Controls;
using ZalveLix.ViewModels.CloudPhone;

namespace ZalveLix.Views.CloudPhone
{
    public partial class DeviceChangeView : UserControl
    {
        public DeviceChangeView(DeviceChangeViewModel vm)
        {
            DataContext = vm;
            vm.View = this;
            InitializeComponent();
        }
    }
}
