/*
 * Transfer record details view that registers itself with the given view model and sets it as
 * DataContext before loading XAML, then forwards load and close to it.
 */
using System.Windows.Controls;
using ZalveLix.ViewModels.CloudPhone;

namespace ZalveLix.Views.CloudPhone
{   public partial class TransferRecodDetilsView : UserControl
    {      
        public TransferRecodDetilsView(TransferRecodDetilsViewModel vm)
        {
            vm.View = this;
            DataContext = vm;
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e) => ((TransferRecodDetilsViewModel)DataContext).Loaded();

        private void Close_Click(object sender, System.Windows.RoutedEventArgs e) => ((TransferRecodDetilsViewModel)DataContext).Close();
 }
}
