/*
 * Renames Item's phone with the trimmed DiskName and, on success, writes that name into the phone
 * model before closing the dialog with true; a failure leaves the model unchanged and shows a
 * toast.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ZalveLix.Business;
using ZalveLix.Views;
using ZalveLix.WindowViews;

namespace ZalveLix.ViewModels.CloudPhone
{
    /// <summary>
    /// Renames one phone.
    /// </summary>
    public partial class UpdateDiskNameViewModel : ViewModelBase
    {
        /// <summary>
        /// Must be set before Ok runs; its Phone supplies the id that is sent.
        /// </summary>
        public PhoneItemViewModel Item { get; set; }

        [ObservableProperty]
        private string diskName = "";

        public async void Ok()
        {
            var name = DiskName?.Trim() ?? "";
            var res = await VLogic.UpdateDiskName(Item.Phone.id, name);
            if (res?.IsSuccess == true)
            {
                // The caller reads the new name from the phone model.
                Item.Phone.diskName = name;
                View.Get()!.DialogResult = true;
            }
            else
            {
                VToastBox.Show(View.Get()!, res?.msg ?? "修改失败", 60, 170);
            }
        }

        public void Cancel() => View.Get()?.Close();
    }
}
