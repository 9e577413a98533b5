/*
 * Stop dialog logic: sends the phone ids of all items in CloudPhones in one StopPhones call. It
 * closes the dialog with a true result on success and toasts the server message on failure.
 */
using ZalveLix.Business;
using ZalveLix.Views;
using ZalveLix.WindowViews;

namespace ZalveLix.ViewModels.CloudPhone
{
    /// <summary>
    /// Stops the apps running on CloudPhones.
    /// </summary>
    public partial class BatchStopViewModel : ViewModelBase
    {
        public List<MachineMonitorItemViewModel> CloudPhones { get; set; } = [];

        public async void Ok()
        {
            // An empty CloudPhones still makes the call, with an empty id list.
            var res = await VLogic.StopPhones(CloudPhones.Select(x => x.PhoneVM.Phone.id).ToList());
            if (res?.IsSuccess == true)
            {
                VToastBox.ShowSuccess(res.msg ?? "停止成功");
                View.Get()!.DialogResult = true;
            }
            else
            {
                VToastBox.Show(View.Get()!, res?.msg ?? "停止失败", 60, 170);
            }
        }

        public void Cancel() => View.Get()?.Close();
    }
}
