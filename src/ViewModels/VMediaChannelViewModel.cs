// SKELETON (media helper replaces)
using ZalveLix.Models;
using ZalveLix.Views;

namespace ZalveLix.ViewModels
{
    public partial class VMediaChannelViewModel : ViewModelBase
    {
        public VMediaChannelViewModel(CloudPhoneModel phone) => Phone = phone;
        public CloudPhoneModel Phone { get; }
        public bool IsSynchronize { get; set; }
        public List<CloudPhoneModel> PhoneList { get; set; } = [];
        public Action? Closed { get; set; }
        public ClipboardStatusListViewModel? ClipboardViewModel { get; }
        public void Synchronized2() { }
        public void SetPauseSendControl(bool pause) { }
        public void Close() { }
        public static void Set(VMediaChannelView window, long phoneId, bool sync) { }
    }
}
