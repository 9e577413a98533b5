/*
 * Loads the transfer records when the view loads and closes on request; a failed call leaves the
 * list empty and shows the server's message, or a default, as a toast over the dialog.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ZalveLix.Business;
using ZalveLix.Models;
using ZalveLix.Views;
using ZalveLix.WindowViews;

namespace ZalveLix.ViewModels.CloudPhone
{
    /// <summary>
    /// The user's transfer records, newest first.
    /// </summary>
    public partial class TransferRecodDetilsViewModel : ViewModelBase
    {
        [ObservableProperty]
        private List<TransferRecordModel> records = [];

        public async void Loaded()
        {
            var res = await VLogic.GetTransferRecords();
            if (res?.IsSuccess == true)
                Records = res.As() ?? [];
            else
                VToastBox.Show(View.Get()!, res?.msg ?? "获取转移记录失败", 60, 170);
        }

        public void Close() => View.Get()?.Close();
    }
}
