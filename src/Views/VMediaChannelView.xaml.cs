using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZalveLix.ViewModels;

namespace ZalveLix.Views
{
    public partial class VMediaChannelView : Window
    {
        public VMediaChannelViewModel? ViewModel { get; }

        public VMediaChannelView(VMediaChannelViewModel vm)
        {
            DataContext = ViewModel = vm;
            vm.View = this;
            InitializeComponent();
            // The monitor finds this window by its title (FindWindow), so it must be the disk name.
            Title = vm.Phone.diskName;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) => ViewModel!.Loaded();

        // Closing rather than Closed: RestoreBounds needs the window handle, which Closed has lost.
        private void Window_Closing(object? sender, System.ComponentModel.CancelEventArgs e)
        {
            var bounds = WindowState == WindowState.Normal ? new Rect(Left, Top, Width, Height) : RestoreBounds;
            ViewModel!.WindowClosed(bounds);
        }

        private void Screen_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var p = e.GetPosition(xScreen);
            ViewModel!.Touch(p.X / xScreen.ActualWidth, p.Y / xScreen.ActualHeight);
        }

        private void Clipboard_Click(object sender, RoutedEventArgs e) => ViewModel!.OpenClipboard();

        private void DeviceList_Click(object sender, RoutedEventArgs e) => ViewModel!.OpenDeviceList();
    }
}
