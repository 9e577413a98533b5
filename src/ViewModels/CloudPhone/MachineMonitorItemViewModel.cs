/*
 * Backs one monitor tile: it polls the phone's screenshot into ImageSource, holds selection and
 * state marks for the view, and runs the tile's actions. Polling needs two flags: loaded, set by
 * Loaded and Unloaded, and previewing, set by StartPreviewImage and StopPreviewImage. Both pairs
 * start and stop one timer that is built on first use. Refresh can re-fetch the phone record
 * first, and CheckStatus clears the waiting marks when the server reports the phone idle. A
 * per-tile websocket is opened on the first app-list request, and ClickOpenStreamWindow uses
 * V.OpenedWindows to reuse a phone's open window.
 */
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using WatsonWebsocket;
using ZalveLix.Business;
using ZalveLix.Common;
using ZalveLix.Extensions;
using ZalveLix.Foundation;
using ZalveLix.Views;
using ZalveLix.Views.CloudPhone;

namespace ZalveLix.ViewModels.CloudPhone
{
    /// <summary>
    /// One tile of the monitor: the phone's preview image, its selection and its state marks.
    /// </summary>
    public partial class MachineMonitorItemViewModel : ViewModelBase
    {
        private DispatcherTimer? previewTimer;

        private VCPWebSocket? socket;

        public MachineMonitorItemViewModel(PhoneItemViewModel phoneVM)
        {
            PhoneVM = phoneVM;
            // A phone that is already overdue when the tile is built gets the overdue mark at
            // once; this class only ever sets it, never clears it.
            if (phoneVM.Phone.overdue)
                IsOverdue();
        }

        public PhoneItemViewModel PhoneVM { get; }

        public Action<bool, MachineMonitorItemViewModel>? PhoneSelectedChanged { get; set; }

        [ObservableProperty]
        private bool selected;

        /// <summary>
        /// Runs on every change of Selected, whether from binding or code, and hands the new value
        /// and this tile to the owner.
        /// </summary>
        partial void OnSelectedChanged(bool value) => PhoneSelectedChanged?.Invoke(value, this);

        [ObservableProperty]
        private Visibility itemVisibility;

        [ObservableProperty]
        private Visibility isNewAdded = Visibility.Collapsed;

        [ObservableProperty]
        private double width = double.NaN;

        [ObservableProperty]
        private double height = double.NaN;

        [ObservableProperty]
        private int fontSize = 12;

        [ObservableProperty]
        private double bHeight;

        [ObservableProperty]
        private double bSize;

        [ObservableProperty]
        private double diskNameWidth;

        [ObservableProperty]
        private string viewSizeMode = "";

        [ObservableProperty]
        private bool isSynchronize;

        [ObservableProperty]
        private bool isSelectedMode;

        [ObservableProperty]
        private bool enabled = true;

        [ObservableProperty]
        private int mountState;

        [ObservableProperty]
        private Visibility businessStatus12Button = Visibility.Collapsed;

        [ObservableProperty]
        private Visibility masterVisibility = Visibility.Collapsed;

        [ObservableProperty]
        private Visibility overdueVisibility = Visibility.Collapsed;

        [ObservableProperty]
        private ImageSource? imageSource;

        public string? ImageUrl => VLogic.ScreenshotUrl(PhoneVM.Phone.userCardId);

        /// <summary>
        /// The preview image is polled while the tile's view is shown and previewing is on (the
        /// sync master has it off); the add tile has none.
        /// </summary>
        private bool previewing = true;

        private bool loaded;

        public void Loaded()
        {
            loaded = true;
            RunPreview();
        }

        public void Unloaded()
        {
            loaded = false;
            previewTimer?.Stop();
        }

        public void StartPreviewImage()
        {
            previewing = true;
            RunPreview();
        }

        public void StopPreviewImage()
        {
            previewing = false;
            previewTimer?.Stop();
        }

        private void RunPreview()
        {
            // Both flags are checked on every start, so Loaded and StartPreviewImage each begin
            // polling only when the other flag is also set.
            if (!loaded || !previewing || IsNewAdded == Visibility.Visible)
                return;
            // Built once and reused: Unloaded or StopPreviewImage stops it, and a later RunPreview
            // restarts the same timer, which ticks every 5 seconds at background priority.
            previewTimer ??= new DispatcherTimer(TimeSpan.FromSeconds(5), DispatcherPriority.Background,
                async (_, _) => await Refresh(), Application.Current.Dispatcher);
            previewTimer.Start();
            // Fetches one image at once instead of waiting the first 5-second interval; the task
            // is not awaited.
            _ = Refresh();
        }

        public void IsOverdue() => OverdueVisibility = Visibility.Visible;

        public void SetMaster(bool? master) => MasterVisibility = master == true ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        /// Reloads the preview image; with flag true the phone's data is asked for first.
        /// </summary>
        public async ValueTask Refresh(bool flag = false)
        {
            if (flag)
            {
                var res = await VLogic.GetPhoneObj(PhoneVM.Phone.id);
                // Only a successful answer carrying data replaces the record; otherwise the old
                // record stays and just the image is reloaded.
                if (res?.IsSuccess == true && res.As() is { } phone)
                {
                    // The order values are client-side, so the new record keeps the old ones.
                    var old = PhoneVM.Phone;
                    (phone.DiskNameOrderAsc, phone.DiskNameOrderDesc, phone.ValidTimeOrderAsc, phone.ValidTimeOrderDesc, phone.CreateTimeOrderAsc, phone.CreateTimeOrderDesc)
                        = (old.DiskNameOrderAsc, old.DiskNameOrderDesc, old.ValidTimeOrderAsc, old.ValidTimeOrderDesc, old.CreateTimeOrderAsc, old.CreateTimeOrderDesc);
                    PhoneVM.Phone = phone;
                }
            }
            // LoadAsync falls back to the last good image for this address when a download fails,
            // or null if there is none.
            ImageSource = await HttpImage.LoadAsync(ImageUrl!);
        }

        /// <summary>
        /// Clears the waiting state once the server reports the phone idle again.
        /// </summary>
        public async Task CheckStatus()
        {
            var res = await VLogic.GetPhoneObj(PhoneVM.Phone.id);
            // A failed answer, null data, or any businessStatus other than 0 leaves every mark
            // unchanged.
            if (res?.IsSuccess != true || res.As() is not { businessStatus: 0 })
                return;
            // Updates the held record in place, then resets the waiting flag, MountState and the
            // status button before reloading the image.
            PhoneVM.Phone.businessStatus = 0;
            PhoneVM.IsWaiting = false;
            MountState = 0;
            BusinessStatus12Button = Visibility.Collapsed;
            await Refresh();
        }

        /// <summary>
        /// Saves the phone's screenshot into %TEMP%/cutscreen.
        /// </summary>
        public async Task Screenshot()
        {
            var dir = Path.Combine(Path.GetTempPath(), "cutscreen");
            Directory.CreateDirectory(dir);
            // Downloads directly, bypassing the image cache; network or file errors reach the
            // caller.
            var bytes = await Http.Client.GetByteArrayAsync(ImageUrl);
            // The name is diskName_id_ followed by a 14-digit local timestamp, so two shots of one
            // phone within a second share a name and the later write replaces the file.
            await File.WriteAllBytesAsync(Path.Combine(dir, $"{PhoneVM.Phone.diskName}_{PhoneVM.Phone.id}_{DateTime.Now:yyyyMMddHHmmss}.png"), bytes);
        }

        /// <summary>
        /// Asks the phone's socket for its apps; the socket's frames go to onMessage on the UI thread.
        /// </summary>
        public async Task HuntAppList(string taskId, EventHandler<MessageReceivedEventArgs> onMessage)
        {
            // Only the first call creates and connects the socket; later calls reuse it.
            if (socket == null)
            {
                socket = new VCPWebSocket(VLogic.PhoneSocketUri(PhoneVM.Phone.userCardId), PhoneVM.Phone.diskName);
                await socket.ConnectAsync();
            }
            // The handler is replaced on each call, so only the latest onMessage gets frames;
            // BeginInvoke queues it on the UI thread with the socket as sender.
            socket.MessageReceived = e => Application.Current.Dispatcher.BeginInvoke(() => onMessage(socket, e));
            await socket.SendAsync(new { type = "huntAppList", taskId }.Json());
        }

        /// <summary>
        /// Opens the phone's stream window, or brings its open one forward; an overdue phone
        /// shows the time-expired dialog instead.
        /// </summary>
        public void ClickOpenStreamWindow(MouseButtonEventArgs e)
        {
            var phone = PhoneVM.Phone;
            if (phone.overdue)
            {
                VDialogPageView.ShowDialog(new CloudPhoneTimeExpiredView(new CloudPhoneTimeExpiredViewModel(phone)));
                return;
            }
            // The overdue check runs first, so an overdue phone shows the dialog even when its
            // window is already open.
            if (V.OpenedWindows.TryGetValue(phone.id, out var opened))
            {
                opened.Dispatcher.Invoke(opened.ShowAndActivate);
                return;
            }
            var vm = new VMediaChannelViewModel(phone);
            var win = new VMediaChannelView(vm);
            // Registered before Show so that a second click finds this window; TryAdd leaves an
            // existing entry for the id in place.
            V.OpenedWindows.TryAdd(phone.id, win);
            VMediaChannelViewModel.Set(win, phone.id, false);
            win.Show();
        }
    }
}
