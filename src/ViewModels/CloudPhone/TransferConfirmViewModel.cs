/*
 * Sends the transfer of Phones to TargetAccount with Password, then shows the outcome in a modal
 * result dialog before closing its own dialog. The result dialog blocks until it is dismissed, so
 * the monitor reload and this dialog's DialogResult follow only after the user closes it. On
 * success the monitor's data is reloaded if one is open.
 */
using ZalveLix.Business;
using ZalveLix.Models;
using ZalveLix.Views;
using ZalveLix.Views.CloudPhone;

namespace ZalveLix.ViewModels.CloudPhone
{
    /// <summary>
    /// Step two of a transfer: shows the choice, sends it and shows the outcome.
    /// </summary>
    public partial class TransferConfirmViewModel : ViewModelBase
    {
        public List<CloudPhoneModel> Phones { get; set; } = [];
        public string TargetAccount { get; set; } = "";
        public string Password { get; set; } = "";

        public async void Confirm()
        {
            // Phones are identified by their id here, not by userCardId.
            var res = await VLogic.TransferPhone(Phones.Select(x => x.id).ToList(), TargetAccount, Password);
            var ok = res?.IsSuccess == true;
            VDialogPageView.ShowDialog(new TransferResultView
            {
                DataContext = new TransferResultViewModel
                {
                    IsSuccess = ok,
                    Message = ok ? $"已将{Phones.Count}台云机转移至{TargetAccount}" : res?.msg ?? "转移失败"
                }
            });
            if (ok)
                MultiWinMonitorViewModel.Self?.ReLoadData();
            View.Get()!.DialogResult = ok;
        }

        public void Cancel() => View.Get()?.Close();
    }
}
