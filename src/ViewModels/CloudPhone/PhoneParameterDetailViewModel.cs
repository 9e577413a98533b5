/*
 * Fetches one phone's parameters when the view loads and shows brand, model, Android version and
 * IMEI as label and value rows; on failure the rows stay empty and a toast with the server's
 * message, or a default, appears over the hosting window.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ZalveLix.Business;
using ZalveLix.Views;
using ZalveLix.WindowViews;

namespace ZalveLix.ViewModels.CloudPhone
{
    /// <summary>
    /// A phone's parameters as label (Key) and value (Value) rows.
    /// </summary>
    public partial class PhoneParameterDetailViewModel : ViewModelBase
    {
        public long UserCardId { get; set; }

        [ObservableProperty]
        private List<KeyValuePair<string, string>> rows = [];

        public async void Loaded()
        {
            var res = await VLogic.GetPhoneParameter(UserCardId);
            var p = res?.As();
            // Rows are built only when the call succeeded and its payload converted; if either is
            // missing, the toast is shown instead.
            if (res?.IsSuccess == true && p != null)
                Rows = [new("品牌", p.brand), new("型号", p.model), new("安卓版本", p.androidVersion), new("IMEI", p.imei)];
            else
                VToastBox.Show(View.Get()!, res?.msg ?? "获取参数失败", 60, 170);
        }

        public void Close() => View.Get()?.Close();
    }
}
