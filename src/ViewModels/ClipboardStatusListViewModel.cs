// SKELETON (media helper replaces)
namespace ZalveLix.ViewModels
{
    public partial class ClipboardStatusListViewModel : ViewModelBase
    {
        public int SyncOpDeviceCount { get; set; }
        public void SetStatus(string? taskId, int status) { }
    }

    public partial class ClipboardStatusListItemViewModel : ViewModelBase
    {
        public string DiskName { get; set; } = "";
        public string CopyText { get; set; } = "";
        public int Status { get; set; }
        public string TaskId { get; set; } = "";
    }
}
