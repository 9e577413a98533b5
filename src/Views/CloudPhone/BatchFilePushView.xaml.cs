/*
 * Code-behind for the batch file push dialog: binds the view model, gives it this view, and
 * forwards the choose, OK and cancel buttons to it.
 */
using System.Windows;
using System.Windows.Controls;
using ZalveLix.ViewModels.CloudPhone;

namespace ZalveLix.Views.CloudPhone
{
    public partial class BatchFilePushView : UserControl
    {
        private BatchFilePushViewModel VM => (BatchFilePushViewModel)DataContext;

        public BatchFilePushView(BatchFilePushViewModel vm)
        {
            DataContext = vm;
            vm.View = this;
            // The title goes into Tag, which VDialogPageView uses as the hosting window's title.
            Tag = vm.Title;
            InitializeComponent();
        }

        private void Choose_Click(object sender, RoutedEventArgs e) => VM.ChooseFile();

        private void Ok_Click(object sender, RoutedEventArgs e) => VM.Ok();

        private void Cancel_Click(object sender, RoutedEventArgs e) => VM.Cancel();
    }
}
