/*
 * Makes the given view model this control's data context and hands it the control as its View.
 * After InitializeComponent creates xMessage, it fills xMessage with the model's Message inlines
 * and passes the button clicks to Ok and Cancel.
 */
using System.Windows;
using System.Windows.Controls;
using ZalveLix.ViewModels;

namespace ZalveLix.Views
{
    public partial class VMessageDialogView : UserControl
    {
        private readonly VMessageDialogViewModel vm;

        public VMessageDialogView(VMessageDialogViewModel vm)
        {
            DataContext = this.vm = vm;
            vm.View = this;
            InitializeComponent();
            xMessage.Inlines.AddRange(vm.Message);
        }

        private void Ok_Click(object sender, RoutedEventArgs e) => vm.Ok();

        private void Cancel_Click(object sender, RoutedEventArgs e) => vm.Cancel();
    }
}
