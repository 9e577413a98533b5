/*
 * Binds the group edit view model, gives it this view and puts its Title in Tag for the hosting
 * window's title; OK and cancel go straight to the view model.
 */
using System.Windows;
using System.Windows.Controls;
using ZalveLix.ViewModels.CloudPhone;

namespace ZalveLix.Views.CloudPhone
{
    public partial class EditGroupView : UserControl
    {
        private EditGroupViewModel VM => (EditGroupViewModel)DataContext;

        public EditGroupView(EditGroupViewModel vm)
        {
            DataContext = vm;
            vm.View = this;
            Tag = vm.Title;
            InitializeComponent();
        }

        private void Ok_Click(object sender, RoutedEventArgs e) => VM.Ok();

        private void Cancel_Click(object sender, RoutedEventArgs e) => VM.Cancel();
    }
}
