/*
 * Single rename dialog that gives the view model its view and DataContext before XAML loads, then
 * forwards OK and cancel to it.
 */
using System.Windows;
using System.Windows.Controls;
using ZalveLix.ViewModels.CloudPhone;

namespace ZalveLix.Views.CloudPhone
{
    public partial class UpdateDiskNameView : UserControl
    {
        public UpdateDiskNameView(UpdateDiskNameViewModel vm)
        {
            vm.View =  this;
            DataContext = vm;
            InitializeComponent();
        }

        private void Ok_Click(object sender, RoutedEventArgs e) => ((UpdateDiskNameViewModel)DataContext).Ok();

        private void Cancel_Click(object sender, RoutedEventArgs e) => ((UpdateDiskNameViewModel)DataContext).Cancel();
    }
}
