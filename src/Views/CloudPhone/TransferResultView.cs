/*
 * Shows a transfer result without taking a view model; on Loaded it registers itself as View only
 * when DataContext is a TransferResultViewModel, and OK closes through that view model.
 */
using System.Windows.Controls;
using ZalveLix.ViewModels;
using ZalveLix.ViewModels.CloudPhone;

namespace ZalveLix.Views.CloudPhone
{
    public partial class TransferResultView : UserControl
    {
        public TransferResultView()
        {
            InitializeComponent();
            this.Loaded += TransferResultView_Loaded;
        }

        private void TransferResultView_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.DataContext is TransferResultViewModel vm)
            {
                vm.View = this;
            }
        }

        private void Ok_Click(object sender, System.Windows.RoutedEventArgs e) => ((TransferResultViewModel)DataContext).Close();
    }
}
