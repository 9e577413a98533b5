/*
 * Sends one name for all ids in IdList in a single call; success closes the dialog with true, and
 * failure keeps it open with a toast.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ZalveLix.Business;
using ZalveLix.Views;
using ZalveLix.WindowViews;

namespace ZalveLix.ViewModels.CloudPhone
{
    /// <summary>
    /// Gives every phone of IdList the same name.
    /// </summary>
    public partial class UpdateDiskNameBatchViewModel : ViewModelBase
    {
        public List<long> IdList { get; set; } = [];

        [ObservableProperty]
        private string diskName = "";

        public async void Ok()
        {
            // The name goes out as typed, without trimming, unlike the single-phone rename.
            var res = await VLogic.UpdateDiskNameBatch(IdList, DiskName);
            if (res?.IsSuccess == true)
                View.Get()!.DialogResult = true;
            else
                VToastBox.Show(View.Get()!, res?.msg ?? "修改失败", 60, 170);
        }

        public void Cancel() => View.Get()?.Close();
    }
}
