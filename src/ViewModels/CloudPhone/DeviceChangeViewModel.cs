/*
 * Device change dialog logic: lists every phone of the multi-window monitor with a check box and
 * changes the checked ones one call at a time. It passes the ids that changed to SuccessCallback
 * and reports the outcome.
 */
using ZalveLix.Business;
using ZalveLix.Views;
using ZalveLix.WindowViews;

namespace ZalveLix.ViewModels.CloudPhone
{
    /// <summary>
    /// Changes the device of each chosen phone, then hands the ids that changed to SuccessCallback.
    /// </summary>
    public partial class DeviceChangeViewModel : ViewModelBase
    {
        public Func<List<long>, Task>? SuccessCallback { get; set; }

        /// <summary>
        /// The list is copied from MultiWinMonitorViewModel.Self when this view model is built, so
        /// phones added afterwards do not appear.
        /// </summary>
        public List<PhoneCheckItemViewModel> Phones { get; } =
            MultiWinMonitorViewModel.Self.RawVMList.Select(x => new PhoneCheckItemViewModel(x.Phone)).ToList();

        public async void Ok()
        {
            var chosen = Phones.Where(x => x.IsChecked).ToList();
            if (chosen.Count == 0)
            {
                VToastBox.Show(View.Get()!, "请选择要更换的云机", 60, 170);
                return;
            }
            var ids = new List<long>();
            string? msg = null;
            // Calls run one after another. A failure does not stop the rest, and only the last
            // failure's message is kept.
            foreach (var item in chosen)
            {
                var res = await VLogic.ChangePhone(item.Phone.id);
                if (res?.IsSuccess == true)
                    ids.Add(item.Phone.id);
                else
                    msg = res?.msg ?? "更换失败";
            }
            // The callback runs even when some phones failed, with just the ids that changed, for
            // example two of three.
            if (ids.Count > 0 && SuccessCallback != null)
                await SuccessCallback(ids);
            // The dialog closes only when no change failed; otherwise it stays open and shows the
            // message.
            if (msg == null)
            {
                VToastBox.ShowSuccess("更换成功");
                View.Get()!.DialogResult = true;
            }
            else
            {
                VToastBox.Show(View.Get()!, msg, 60, 170);
            }
        }

        public void Cancel() => View.Get()?.Close();
    }
}
