/*
 * Lets the user check phones from the monitor's raw phone list and enter a target account and
 * password, then passes them to a confirmation dialog. A confirmed transfer closes this dialog
 * with a true result.
 */
using System.Windows.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using ZalveLix.Views;
using ZalveLix.Views.CloudPhone;

namespace ZalveLix.ViewModels.CloudPhone
{
    /// <summary>
    /// Step one of a transfer: the phones, the target account and the password.
    /// </summary>
    public partial class TransferPhoneViewModel : ViewModelBase
    {
        public List<long>? DefaultSelectIdList { get; set; }
        /// <summary>
        /// Next reads the password from this control, so the opener must assign it before Next
        /// runs.
        /// </summary>
        public PasswordBox PasswordBox { get; set; }

        [ObservableProperty]
        private List<PhoneCheckItemViewModel> phones = [];

        [ObservableProperty]
        private string account = "";

        public void Loaded()
        {
            // DefaultSelectIdList is set by the opener after construction, so the list is built here.
            Phones = MultiWinMonitorViewModel.Self.RawVMList
                .Select(x => new PhoneCheckItemViewModel(x.Phone) { IsChecked = DefaultSelectIdList?.Contains(x.Phone.id) == true })
                .ToList();
        }

        public void Next()
        {
            var confirm = new TransferConfirmViewModel
            {
                Phones = Phones.Where(x => x.IsChecked).Select(x => x.Phone).ToList(),
                TargetAccount = Account,
                Password = PasswordBox.Password
            };
            // Only a true result from the confirmation dialog closes this one as accepted. False
            // or null leaves it open for edits.
            if (VDialogPageView.ShowDialog(new TransferConfirmView(confirm)) == true)
                View.Get()!.DialogResult = true;
        }

        public void Records() => VDialogPageView.ShowDialog(new TransferRecodDetilsView(new TransferRecodDetilsViewModel()));

        /// <summary>
        /// Closes without setting DialogResult.
        /// </summary>
        public void Cancel() => View.Get()?.Close();
    }
}
