// SKELETON (monitor helper replaces)
using System.Windows;
using ZalveLix.Models;

namespace ZalveLix.ViewModels.CloudPhone
{
    public partial class PhoneItemViewModel : ViewModelBase
    {
        public PhoneItemViewModel(CloudPhoneModel phone) => Phone = phone;
        public CloudPhoneModel Phone { get; set; }
        public string DiskName { get; set; } = "";
        public Action<bool, MachineMonitorItemViewModel>? PhoneSelected { get; set; }
        public Visibility Visible { get; set; }
        public bool IsSelected { get; set; }
        public bool IsWaiting { get; set; }
        public string WaitText { get; set; } = "";
        public void OnExceptTimeStrChanged() { }
        public int NameIndex => Phone.DiskNameOrderAsc;
        public int TimeIndex => Phone.ValidTimeOrderAsc;
        public int CreateTimeIndex => Phone.CreateTimeOrderAsc;
    }
}
