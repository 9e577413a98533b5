using System.Windows.Controls;
using ZalveLix.ViewModels.CloudPhone;

namespace ZalveLix.Views.CloudPhone
{

    public partial class PhoneParameterDetailView : UserControl
    {
        public PhoneParameterDetailViewModel ViewModel { get; set; }

        public PhoneParameterDetailView(PhoneParameterDetailViewModel vm)
        {
            // The view model is assigned before InitializeComponent so bindings resolve against it
            // from the start.
            DataContext = ViewModel = vm;
            vm.View = this;
            InitializeComponent();
        }
    }
}
