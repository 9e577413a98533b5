/*
 * Transfer confirmation dialog that takes its view model from the caller and wires View and
 * DataContext before XAML loads; confirm and cancel read the view model back from DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using ZalveLix.Foundation;
using ZalveLix.ViewModels;
using ZalveLix.ViewModels.CloudPhone;

namespace ZalveLix.Views.CloudPhone
{
    public partial class TransferConfirmView : UserControl
    {
        public TransferConfirmView(TransferConfirmViewModel vm)
        {
            vm.View = this;
            DataContext = vm;
            InitializeComponent();
        }

        private void Confirm_Click(object sender, RoutedEventArgs e) => ((TransferConfirmViewModel)DataContext).Confirm();

        private void Cancel_Click(object sender, RoutedEventArgs e) => ((TransferConfirmViewModel)DataContext).Cancel();
    }
}
