/*
 * Code-behind for the batch rename dialog: binds the view model, gives it this view, and forwards
 * OK and cancel; VM casts DataContext back, so the buttons expect it unchanged.
 */
using System.Windows;
using System.Windows.Controls;
using ZalveLix.ViewModels.CloudPhone;

namespace ZalveLix.Views.CloudPhone
{
    public partial class BatchUpdateDiskNameView : UserControl
    {
        private BatchUpdateDiskNameViewModel VM => (BatchUpdateDiskNameViewModel)DataContext;

        public BatchUpdateDiskNameView(BatchUpdateDiskNameViewModel vm)
        {
            DataContext = vm;
            vm.View = this;
            InitializeComponent();
        }

        private void Ok_Click(object sender, RoutedEventArgs e) => VM.Ok();

        private void Cancel_Click(object sender, RoutedEventArgs e) => VM.Cancel();
    }
}
