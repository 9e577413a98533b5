// SKELETON (monitor helper replaces)
using System.Windows;
using System.Windows.Input;

namespace ZalveLix.ViewModels.CloudPhone
{
    public partial class MachineMonitorItemViewModel : ViewModelBase
    {
        public MachineMonitorItemViewModel(PhoneItemViewModel phoneVM) => PhoneVM = phoneVM;
        public PhoneItemViewModel PhoneVM { get; }
        public Action<bool, MachineMonitorItemViewModel>? PhoneSelectedChanged { get; set; }
        public bool Selected { get; set; }
        public Visibility ItemVisibility { get; set; }
        public Visibility IsNewAdded { get; set; } = Visibility.Collapsed;
        public double Width { get; set; }
        public double Height { get; set; }
        public int FontSize { get; set; }
        public double BHeight { get; set; }
        public double BSize { get; set; }
        public double DiskNameWidth { get; set; }
        public string ViewSizeMode { get; set; } = "";
        public bool IsSynchronize { get; set; }
        public bool IsSelectedMode { get; set; }
        public bool Enabled { get; set; }
        public int MountState { get; set; }
        public Visibility BusinessStatus12Button { get; set; }
        public string? ImageUrl { get; }
        public void IsOverdue() { }
        public void ClickOpenStreamWindow(MouseButtonEventArgs e) { }
        public ValueTask Refresh(bool flag = false) => ValueTask.CompletedTask;
        public Task ShortCat() => Task.CompletedTask;
        public void StartPreviewImage() { }
        public void StopPreviewImage() { }
        public void SetMaster(bool? master) { }
        public Task CheckStatus() => Task.CompletedTask;
        public Task HuntAppList(string taskId, EventHandler<WatsonWebsocket.MessageReceivedEventArgs> onMessage) => Task.CompletedTask;
    }
}
