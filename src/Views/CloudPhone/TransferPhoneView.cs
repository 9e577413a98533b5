/*
 * Transfer form whose view model is wired after InitializeComponent, because PwdBox exists only
 * then; load, records, next and cancel are forwarded through VM.
 */
using System.Windows.Controls;
using ZalveLix.ViewModels.CloudPhone;

namespace ZalveLix.Views.CloudPhone
{
    public partial class TransferPhoneView : UserControl
    {        public TransferPhoneView(TransferPhoneViewModel vm)
        {
            InitializeComponent();
            vm.View = this;
            // The control itself is handed over because PasswordBox.Password is not a dependency
            // property and cannot be bound.
            vm.PasswordBox = PwdBox;
            DataContext = vm;
        }

        private TransferPhoneViewModel VM => (TransferPhoneViewModel)DataContext;

        private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e) => VM.Loaded();

        private void Records_Click(object sender, System.Windows.RoutedEventArgs e) => VM.Records();

        private void Next_Click(object sender, System.Windows.RoutedEventArgs e) => VM.Next();

        private void Cancel_Click(object sender, System.Windows.RoutedEventArgs e) => VM.Cancel();
    }
}
