using System.Windows.Controls;
using ZalveLix.ViewModels.CloudPhone;

namespace ZalveLix.Views.CloudPhone
{
    public partial class TransferPhoneView : UserControl
    {        public TransferPhoneView(TransferPhoneViewModel vm)
        {
            InitializeComponent();
            vm.View = this;
            // The password box is handed over directly because its password is not exposed through
            // a bindable property.
            vm.PasswordBox = PwdBox;
            DataContext = vm;
        }
    }
}
