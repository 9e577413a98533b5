using System.Windows;
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using Serilog;
using ZalveLix.Business;
using ZalveLix.Common;
using ZalveLix.Foundation;
using ZalveLix.Models;
using ZalveLix.ViewModels.CloudPhone;
using ZalveLix.Views;

namespace ZalveLix.ViewModels
{
    /// <summary>
    /// One phone's window (stand-in for the stream renderer): shows the phone's screenshot about once
    /// a second and sends a click on it as a touch command over the phone's socket. While
    /// synchronized and not paused, the command is queued for every multi-control link instead.
    /// </summary>
    public partial class VMediaChannelViewModel : ViewModelBase
    {
        public VMediaChannelViewModel(CloudPhoneModel phone)
        {
            Phone = phone;
            ClipboardViewModel = new ClipboardStatusListViewModel();
        }

        public CloudPhoneModel Phone { get; }

        [ObservableProperty]
        private bool isSynchronize;

        /// <summary>
        /// While true, clicks reach only this phone and are not queued for the followers.
        /// </summary>
        [ObservableProperty]
        private bool pauseSendControl;

        [ObservableProperty]
        private ImageSource? screen;

        public List<CloudPhoneModel> PhoneList { get; set; } = [];
        public Action? Closed { get; set; }
        public ClipboardStatusListViewModel? ClipboardViewModel { get; }

        private VCPWebSocket? socket;
        private bool isOpen;

        /// <summary>
        /// Sync display: the clipboard window counts the synchronized tiles.
        /// </summary>
        public void Synchronized()
        {
            ClipboardViewModel!.SyncOpDeviceCount =
                MultiWinMonitorViewModel.Self?.OrderPhoneSelectedList().Count(x => x.IsSynchronize) ?? 1;
        }

        public void SetPauseSendControl(bool pause) => PauseSendControl = pause;

        public void Close() => (View as Window)?.Close();

        /// <summary>
        /// Applies the saved position and size and the sync flag to a window just created.
        /// </summary>
        public static void Set(VMediaChannelView window, long phoneId, bool sync)
        {
            var data = VSQLite.Select<PhoneWindowDataModel, long>(phoneId);
            if (data != null)
            {
                window.WindowStartupLocation = WindowStartupLocation.Manual;
                window.Left = data.X;
                window.Top = data.Y;
                window.Width = data.Width;
                window.Height = data.Height;
            }
            window.ViewModel!.IsSynchronize = sync;
            if (sync) window.ViewModel.Synchronized();
        }

        /// <summary>
        /// Connects the phone's socket, then refreshes the screenshot about once a second while the
        /// window is open (the loop runs on the UI thread).
        /// </summary>
        public async void Loaded()
        {
            isOpen = true;
            socket = new VCPWebSocket(VLogic.PhoneSocketUri(Phone.userCardId), Phone.diskName);
            _ = ConnectAsync(socket);
            var url = VLogic.ScreenshotUrl(Phone.userCardId);
            while (isOpen)
            {
                Screen = await HttpImage.LoadAsync(url) ?? Screen;
                await Task.Delay(1000);
            }
        }

        private static async Task ConnectAsync(VCPWebSocket ws)
        {
            try
            {
                await ws.ConnectAsync();
            }
            catch (Exception e)
            {
                // SendAsync connects again on the next click.
                Log.Error(e, "VMediaChannel ConnectAsync");
            }
        }

        /// <summary>
        /// A tap at (x, y) given as fractions of the screen.
        /// </summary>
        public async void Touch(double x, double y)
        {
            var cmd = $"{{\"type\":\"fd\",\"data\":{VVideoCommand.Touch(x, y)}}}";
            // In sync the session has a link for this phone too, so the queue alone reaches it.
            if (IsSynchronize && !PauseSendControl)
                MultiWinMonitorViewModel.AddWsCommand(cmd);
            else if (socket != null)
                await socket.SendAsync(cmd);
        }

        public void OpenClipboard()
        {
            VDialogPageView.Show(new ClipboardStatusListView { DataContext = ClipboardViewModel });
        }

        public void OpenDeviceList()
        {
            var items = MultiWinMonitorViewModel.Self?.OrderPhoneSelectedList()
                .Where(x => x.IsSynchronize).Select(x => x.PhoneVM).ToList() ?? [];
            VDialogPageView.Show(new ClipboardDeviceListView(new ClipboardDeviceListViewModel { Items = items }));
        }

        /// <summary>
        /// Keeps the window's bounds for the phone, forgets the window and closes the socket.
        /// </summary>
        public void WindowClosed(Rect bounds)
        {
            isOpen = false;
            VSQLite.Insert(new PhoneWindowDataModel
            {
                Id = Phone.id,
                X = bounds.X,
                Y = bounds.Y,
                Width = bounds.Width,
                Height = bounds.Height
            });
            V.OpenedWindows.TryRemove(new KeyValuePair<long, Window>(Phone.id, (Window)View!));
            Closed?.Invoke();
            socket?.CloseAsync();
        }
    }
}
