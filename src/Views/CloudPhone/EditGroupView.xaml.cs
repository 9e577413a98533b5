using System.Windows;
using System.Windows.Controls;
using ZalveLix.ViewModels.CloudPhone;

namespace ZalveLix.Views.CloudPhone
{
    public partial class EditGroupView : UserControl
    {
        public EditGroupView(EditGroupViewModel vm)
        {
            DataContext = vm;
            vm.View = this;
            InitializeComponent();
        }
    }
}
