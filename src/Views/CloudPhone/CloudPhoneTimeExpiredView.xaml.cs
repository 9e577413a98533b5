/*
 * Only binds the given view model and hands it this view; this code-behind has no event handlers.
 */
using System.Windows;
using System.Windows.Controls;
using ZalveLix.ViewModels.CloudPhone;

namespace ZalveLix.Views.CloudPhone
{
    public partial class CloudPhoneTimeExpiredView : UserControl
    {
        public CloudPhoneTimeExpiredView(CloudPhoneTimeExpiredViewModel vm)
        {
            DataContext = vm;
            vm.View = this;
            InitializeComponent();
        }
    }
}
