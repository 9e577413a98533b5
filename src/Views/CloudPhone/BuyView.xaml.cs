using System.Windows;
using System.Windows.Controls;
using ZalveLix.ViewModels.CloudPhone;

namespace ZalveLix.Views.CloudPhone
{
    public partial class BuyView : UserControl
    {
        public BuyView(BuyViewModel vm)
        {
            DataContext = vm;
            vm.View = this;
            InitializeComponent();
        }
    }
}
