// SKELETON (dialog helper replaces: one file per class)
using System.Windows.Controls;
using ZalveLix.Models;

namespace ZalveLix.ViewModels.CloudPhone
{
    public partial class UpdateDiskNameViewModel : ViewModelBase
    {
        public PhoneItemViewModel Item { get; set; }
        public string DiskName { get; set; } = "";
    }

    public partial class UpdateDiskNameBatchViewModel : ViewModelBase
    {
        public List<long> IdList { get; set; } = [];
    }

    public partial class BatchUpdateDiskNameViewModel : ViewModelBase
    {
        public BatchUpdateDiskNameViewModel(List<PhoneItemViewModel>? items) { }
    }

    public partial class EditGroupViewModel : ViewModelBase
    {
        public string Title { get; set; } = "";
        public MultiWinMonitorGroupViewModel? Group { get; set; }
        public string Name { get; set; } = "";
    }

    public partial class BatchFilePushViewModel : ViewModelBase
    {
        public int FileType { get; set; }
        public List<long> CardIds { get; set; } = [];
    }

    public partial class BatchStopViewModel : ViewModelBase
    {
        public List<MachineMonitorItemViewModel> CloudPhones { get; set; } = [];
    }

    public partial class DeviceChangeViewModel : ViewModelBase
    {
        public Func<List<long>, Task>? SuccessCallback { get; set; }
    }

    public partial class AppPackageViewModel : ViewModelBase
    {
        public AppPackageViewModel(AppPackageModel m) => AppPackage = m;
        public AppPackageModel AppPackage { get; }
        public bool IsChecked { get; set; }
    }

    public partial class TransferPhoneViewModel : ViewModelBase
    {
        public List<long>? DefaultSelectIdList { get; set; }
        public PasswordBox PasswordBox { get; set; }
    }

    public partial class TransferConfirmViewModel : ViewModelBase { }

    public partial class TransferRecodDetilsViewModel : ViewModelBase { }

    public partial class TransferResultViewModel : ViewModelBase { }

    public partial class PhoneParameterViewModel : ViewModelBase
    {
        public PhoneParameterViewModel(long userCardId) => this.userCardId = userCardId;
        public long userCardId { get; }
        public string Brand { get; set; } = "";
        public PhoneParameterModel m { get; } = new();
        public void Ok() { }
    }

    public partial class PhoneParameterDetailViewModel : ViewModelBase
    {
        public long UserCardId { get; set; }
    }
}
