using CommunityToolkit.Mvvm.ComponentModel;
using ZalveLix.Business;
using ZalveLix.Models;

namespace ZalveLix.ViewModels.CloudPhone
{
    /// <summary>
    /// One of the user's phones in the renewal list, with its check box.
    /// </summary>
    public class RenewalPhoneItem
    {
        public CloudPhoneModel Phone { get; set; } = new();

        public bool IsChecked { get; set; }
    }

    /// <summary>
    /// Renewal tab: one package and the checked phones make a "renew" order, which the billing
    /// stand-in answers unpaid.
    /// </summary>
    public partial class RenewalViewModel : ViewModelBase
    {
        [ObservableProperty]
        private List<ChangePackageViewModel> packages = new();

        [ObservableProperty]
        private List<RenewalPhoneItem> phones = new();

        [ObservableProperty]
        private string result = "";

        public async void Loaded()
        {
            var packageRes = await VLogic.GetRenewalPackages();
            Packages = (packageRes?.As() ?? new()).Select(x => new ChangePackageViewModel { Model = x }).ToList();
            var phoneRes = await VLogic.GetCloudPhoneListAll();
            // Only the user's own phones are renewed; phones authorized from others are left out.
            Phones = (phoneRes?.As()?.diskInfo ?? new()).Where(x => x.authPhone == "0")
                .Select(x => new RenewalPhoneItem { Phone = x }).ToList();
            if (packageRes?.IsSuccess != true)
                Result = packageRes?.msg ?? "获取续费套餐失败";
            else if (phoneRes?.IsSuccess != true)
                Result = phoneRes?.msg ?? "获取云机失败";
        }

        public async void Renew()
        {
            var package = Packages.FirstOrDefault(x => x.IsSelected);
            if (package == null)
            {
                Result = "请选择续费套餐";
                return;
            }
            var ids = Phones.Where(x => x.IsChecked).Select(x => x.Phone.userCardId).ToList();
            Result = MealOrderViewModel.OrderText(await VLogic.CreateOrder("renew", package.Model.id, 0, ids));
        }
    }
}
