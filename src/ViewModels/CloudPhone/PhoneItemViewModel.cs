using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using ZalveLix.Models;

namespace ZalveLix.ViewModels.CloudPhone
{
    /// <summary>
    /// One phone; the same instance sits in the raw list, its group and its monitor tile.
    /// </summary>
    public partial class PhoneItemViewModel : ViewModelBase
    {
        public PhoneItemViewModel(CloudPhoneModel phone) => Phone = phone;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(ExceptTimeStr))]
        private CloudPhoneModel phone = null!;

        partial void OnPhoneChanged(CloudPhoneModel value) => DiskName = value.diskName;

        [ObservableProperty]
        private string diskName = "";

        public Action<bool, MachineMonitorItemViewModel>? PhoneSelected { get; set; }

        [ObservableProperty]
        private Visibility visible;

        [ObservableProperty]
        private bool isSelected;

        [ObservableProperty]
        private bool isWaiting;

        [ObservableProperty]
        private string waitText = "";

        /// <summary>
        /// Time left until exceptTime by the server clock, shown on the card.
        /// </summary>
        public string ExceptTimeStr
        {
            get
            {
                if (!DateTime.TryParse(Phone.exceptTime, out var time)) return "";
                var left = time - V.ServerTime;
                return left > TimeSpan.Zero ? $"剩余{left.Days}天{left.Hours}小时" : "已到期";
            }
        }

        public void OnExceptTimeStrChanged() => OnPropertyChanged(nameof(ExceptTimeStr));

        public int NameIndex => Phone.DiskNameOrderAsc;

        public int TimeIndex => Phone.ValidTimeOrderAsc;

        public int CreateTimeIndex => Phone.CreateTimeOrderAsc;
    }
}
