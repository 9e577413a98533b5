/*
 * Batch rename dialog that binds the given view model before InitializeComponent and forwards OK
 * and cancel to it.
 */
using System.Windows;
using System.Windows.Controls;
using ZalveLix.ViewModels.CloudPhone;

namespace ZalveLix.Views.CloudPhone
{
    public partial class UpdateDiskNameBatchView : UserControl
    {
        public UpdateDiskNameBatchView(UpdateDiskNameBatchViewModel vm)
        {
            vm.View = this;
            DataContext = vm;
            InitializeComponent();
            this.Loaded += UpdateDiskNameBatchView_Loaded;
        }

        private void UpdateDiskNameBatchView_Loaded(object sender, RoutedEventArgs e)
        {
            // Focus is set on Loaded because TxtName cannot take keyboard focus until it is part
            // of a loaded visual tree.
            TxtName.Focus();
        }

        private void Ok_Click(object sender, RoutedEventArgs e) => ((UpdateDiskNameBatchViewModel)DataContext).Ok();

        private void Cancel_Click(object sender, RoutedEventArgs e) => ((UpdateDiskNameBatchViewModel)DataContext).Cancel();
    }
}
