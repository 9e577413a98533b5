using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using Serilog;
using ZalveLix.ViewModels.CloudPhone;
using ZalveLix.WindowViews;

namespace ZalveLix.ViewModels
{
    /// <summary>
    /// Group text of the sync window: line i of the input goes to the i-th synchronized phone, typed
    /// (代输入) or put on its clipboard (剪贴板); each send is listed with its reply status.
    /// </summary>
    public partial class ClipboardStatusListViewModel : ViewModelBase
    {
        [ObservableProperty]
        private int syncOpDeviceCount = 1;

        [ObservableProperty]
        private string inputText = "";

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(Cutting))]
        private bool agentInput = true;

        public bool Cutting
        {
            get => !AgentInput;
            set => AgentInput = !value;
        }

        public ObservableCollection<ClipboardStatusListItemViewModel> Items { get; } = [];

        /// <summary>
        /// Task id of the next send; replies find their item by it.
        /// </summary>
        private int start = Random.Shared.Next(100000, 900000);

        /// <summary>
        /// Statuses that arrived while their sends were still going out, before their rows exist.
        /// </summary>
        private readonly Dictionary<string, int> earlyStatus = [];

        public async void Send()
        {
            var lines = InputText.Split(["\r\n", "\n"], StringSplitOptions.RemoveEmptyEntries).ToList();
            if (MultiWinMonitorViewModel.Self?.SyncOperateSelected != true)
            {
                VToastBox.ShowWarning("请先开启同步操作");
                return;
            }
            if (lines.Count == 0)
            {
                VToastBox.ShowWarning("请输入文本");
                return;
            }
            try
            {
                var items = await MultiWinMonitorViewModel.GroupControlSendListOrderText(lines, AgentInput, start);
                start += items.Count;
                items.ForEach(item =>
                {
                    if (earlyStatus.Remove(item.TaskId, out var status)) item.Status = status;
                    Items.Add(item);
                });
            }
            catch (Exception e)
            {
                Log.Error(e, "GroupControlSendListOrderText");
                VToastBox.ShowError("发送失败");
            }
        }

        public void SetStatus(string? taskId, int status)
        {
            var item = Items.FirstOrDefault(x => x.TaskId == taskId);
            if (item != null) item.Status = status;
            else if (taskId != null) earlyStatus[taskId] = status;
        }
    }

    public partial class ClipboardStatusListItemViewModel : ViewModelBase
    {
        [ObservableProperty]
        private string diskName = "";

        [ObservableProperty]
        private string copyText = "";

        /// <summary>
        /// 2 = sending, 0 = succeeded, 1 = failed.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(StatusText))]
        private int status;

        [ObservableProperty]
        private string taskId = "";

        public string StatusText => Status switch { 2 => "发送中", 0 => "成功", _ => "失败" };
    }
}
