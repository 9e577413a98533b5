using System.Windows.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using ZalveLix.Views;
using ZalveLix.Views.CloudPhone;
using ZalveLix.WindowViews;

namespace ZalveLix.ViewModels.CloudPhone
{
    /// <summary>
    /// Step one of a transfer: the phones, the target account and the password.
    /// </summary>
    public partial class TransferPhoneViewModel : ViewModelBase
    {
        public List<long>? DefaultSelectIdList { get; set; }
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
            var chosen = Phones.Where(x => x.IsChecked).Select(x => x.Phone).ToList();
            string? tip = chosen.Count == 0 ? "请选择要转移的云机"
                : string.IsNullOrWhiteSpace(Account) ? "请输入转移账号"
                : string.IsNullOrEmpty(PasswordBox.Password) ? "请输入登录密码" : null;
            if (tip != null)
            {
                VToastBox.Show(View.Get()!, tip, 60, 170);
                return;
            }
            var confirm = new TransferConfirmViewModel
            {
                Phones = chosen,
                TargetAccount = Account.Trim(),
                Password = PasswordBox.Password
            };
            if (VDialogPageView.ShowDialog(new TransferConfirmView(confirm)) == true)
                View.Get()!.DialogResult = true;
        }

        public void Records() => VDialogPageView.ShowDialog(new TransferRecodDetilsView(new TransferRecodDetilsViewModel()));

        public void Cancel() => View.Get()?.Close();
    }
}
