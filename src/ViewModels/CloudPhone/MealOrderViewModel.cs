using CommunityToolkit.Mvvm.ComponentModel;
using ZalveLix.Business;
using ZalveLix.Models;

namespace ZalveLix.ViewModels.CloudPhone
{
    /// <summary>
    /// Plan list and count of the buy page (orderType "buy") and the batch-buy page ("batch").
    /// Billing is a stand-in: an order comes back unpaid.
    /// </summary>
    public partial class MealOrderViewModel : ViewModelBase
    {
        private readonly string orderType;

        [ObservableProperty]
        private List<PhoneMealModel> meals = new();

        [ObservableProperty]
        private PhoneMealModel? selectedMeal;

        [ObservableProperty]
        private string count = "1";

        [ObservableProperty]
        private string result = "";

        public MealOrderViewModel(string orderType) => this.orderType = orderType;

        /// <summary>
        /// Loads the plans and preselects the first of the given phone type (and Android version,
        /// when one is given).
        /// </summary>
        public async void Loaded(string? phoneType = null, string? androidVersion = null)
        {
            var res = await VLogic.GetPhoneMealList();
            if (res?.IsSuccess != true)
            {
                Result = res?.msg ?? "获取套餐失败";
                return;
            }
            Meals = res.As() ?? new();
            SelectedMeal = Meals.FirstOrDefault(x => x.phoneType == phoneType
                && (string.IsNullOrEmpty(androidVersion) || x.androidVersion == androidVersion));
        }

        public async void Order()
        {
            if (SelectedMeal == null)
            {
                Result = "请选择套餐";
                return;
            }
            if (!int.TryParse(Count, out var n))
            {
                Result = "购买数量请输入数字";
                return;
            }
            Result = OrderText(await VLogic.CreateOrder(orderType, SelectedMeal.id, n, new()));
        }

        /// <summary>
        /// The created order (message, number, amount, status) or the refusal.
        /// </summary>
        public static string OrderText(ApiResult<OrderModel>? res)
        {
            var o = res?.IsSuccess == true ? res.As() : null;
            if (o == null)
                return res?.msg ?? "下单失败";
            return $"{res!.msg}\n订单号：{o.orderNo}\n套餐：{o.name}\n金额：{o.amount}\n状态：{o.status}";
        }
    }
}
