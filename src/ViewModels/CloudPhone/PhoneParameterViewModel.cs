/*
 * Backs the dialog that changes a phone's parameters: Loaded fills the brand choices and the
 * current values, Ok sends whatever Change holds for this phone, and Cancel closes without
 * sending. A successful send shows a success toast and closes the dialog with true; a failed one
 * keeps the dialog open and shows the server's message.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ZalveLix.Business;
using ZalveLix.Models;
using ZalveLix.Views;
using ZalveLix.WindowViews;

namespace ZalveLix.ViewModels.CloudPhone
{
    /// <summary>
    /// A phone's parameters with the brands it can change to.
    /// </summary>
    public partial class PhoneParameterViewModel : ViewModelBase
    {
        public PhoneParameterViewModel(long userCardId) => this.userCardId = userCardId;

        public long userCardId { get; }

        [ObservableProperty]
        private string brand = "";

        /// <summary>
        /// This class sets only userCardId, and only in Ok; the other values Change carries come
        /// from outside it.
        /// </summary>
        public PhoneParameterModel Change { get; } = new();

        [ObservableProperty]
        private List<string> brandList = [];

        [ObservableProperty]
        private PhoneParameterModel? current;

        public async void Loaded()
        {
            BrandList = (await VLogic.GetPhoneBrandList())?.As() ?? [];
            var res = await VLogic.GetPhoneParameter(userCardId);
            if (res?.IsSuccess == true)
            {
                Current = res.As();
                Brand = Current?.brand ?? "";
            }
        }

        public async void Ok()
        {
            Change.userCardId = userCardId;
            var res = await VLogic.SetPhoneParameter(Change);
            if (res?.IsSuccess == true)
            {
                VToastBox.ShowSuccess("修改成功");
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
