/*
 * Rename dialog logic: builds one id and name pair per phone and sends them all in a single
 * BatchUpdateDiskName call. The dialog closes with a true result on success.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ZalveLix.Business;
using ZalveLix.Views;
using ZalveLix.WindowViews;

namespace ZalveLix.ViewModels.CloudPhone
{
    /// <summary>
    /// Numbered names: each phone, in the given order, gets prefix + (start + its index).
    /// </summary>
    public partial class BatchUpdateDiskNameViewModel : ViewModelBase
    {
        private readonly List<PhoneItemViewModel> items;

        [ObservableProperty]
        private string prefix = "";

        [ObservableProperty]
        private string startNumber = "1";

        /// <summary>
        /// A null list becomes empty, and Ok then sends no pairs.
        /// </summary>
        public BatchUpdateDiskNameViewModel(List<PhoneItemViewModel>? items) => this.items = items ?? [];

        public async void Ok()
        {
            // Only the start number is checked; an empty prefix gives plain numbers.
            if (!int.TryParse(StartNumber, out var start))
            {
                VToastBox.Show(View.Get()!, "起始编号请输入数字", 60, 170);
                return;
            }
            // Names follow list order. Prefix "P" and start 5 give P5, P6 and P7 to three phones.
            // A negative start is accepted, since TryParse reads "-1".
            var res = await VLogic.BatchUpdateDiskName(items.Select((x, i) => (x.Phone.id, $"{Prefix}{start + i}")).ToList());
            if (res?.IsSuccess == true)
                View.Get()!.DialogResult = true;
            else
                VToastBox.Show(View.Get()!, res?.msg ?? "修改失败", 60, 170);
        }

        public void Cancel() => View.Get()?.Close();
    }
}
