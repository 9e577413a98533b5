using CommunityToolkit.Mvvm.ComponentModel;
using ZalveLix.Business;
using ZalveLix.Models;
using ZalveLix.Pages.CloudPhone;

namespace ZalveLix.ViewModels.CloudPhone
{
    /// <summary>
    /// Authorizes one of the user's own phones to another account for some days.
    /// </summary>
    public partial class AuthViewModel : ViewModelBase
    {
        [ObservableProperty]
        private List<CloudPhoneModel> phones = new();

        [ObservableProperty]
        private CloudPhoneModel? selectedPhone;

        [ObservableProperty]
        private string account = "";

        [ObservableProperty]
        private string days = "1";

        [ObservableProperty]
        private string result = "";

        /// <summary>
        /// Lists the phones the user owns (authPhone "0") and selects the one of Auth.DefaultId,
        /// which is reset so that a later opening preselects nothing.
        /// </summary>
        public async void Loaded()
        {
            var defaultId = Auth.DefaultId;
            Auth.DefaultId = 0;
            var res = await VLogic.GetCloudPhoneListAll();
            if (res?.IsSuccess != true)
            {
                Result = res?.msg ?? "获取云机失败";
                return;
            }
            Phones = (res.As()?.diskInfo ?? new()).Where(x => x.authPhone == "0").ToList();
            SelectedPhone = Phones.FirstOrDefault(x => x.id == defaultId);
        }

        public async void Authorize()
        {
            if (SelectedPhone == null)
            {
                Result = "请选择云机";
                return;
            }
            if (!int.TryParse(Days, out var n))
            {
                Result = "授权天数请输入数字";
                return;
            }
            var res = await VLogic.AuthorizePhone(SelectedPhone.id, Account, n);
            Result = res?.msg ?? "授权失败";
        }
    }
}
