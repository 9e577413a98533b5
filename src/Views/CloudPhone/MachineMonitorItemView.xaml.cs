using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZalveLix.ViewModels.CloudPhone;

namespace ZalveLix.Views.CloudPhone
{
    /// <summary>
    /// One monitor tile; its clicks go to the tile's view model and to the monitor's.
    /// </summary>
    public partial class MachineMonitorItemView : UserControl
    {
        public MachineMonitorItemView()
        {
            InitializeComponent();
        }

        private MachineMonitorItemViewModel? Vm => DataContext as MachineMonitorItemViewModel;

        private void Tile_Loaded(object sender, RoutedEventArgs e) => Vm?.Loaded();

        private void Tile_Unloaded(object sender, RoutedEventArgs e) => Vm?.Unloaded();

        /// <summary>
        /// The add tile opens the buy page; a double click opens the phone; in batch mode a click
        /// selects (Shift held switches batch mode on first).
        /// </summary>
        private void Tile_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Vm is not { } vm)
                return;
            if (vm.IsNewAdded == Visibility.Visible)
            {
                V.MainWindow.VM.ToBuy();
                return;
            }
            if (e.ClickCount >= 2)
            {
                MultiWinMonitorViewModel.Self.PhoneDoubleClickOpen(vm.PhoneVM, e);
                return;
            }
            MultiWinMonitorViewModel.Self.IsShiftState();
            if (vm.IsSelectedMode)
                vm.Selected = !vm.Selected;
        }

        private void Tile_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (Vm is { } vm && vm.IsNewAdded != Visibility.Visible)
                MultiWinMonitorViewModel.Self.OpenSingleDevicePopup(vm.PhoneVM.Phone, e);
        }

        private void QuickChange_Click(object sender, RoutedEventArgs e)
        {
            if (Vm is { } vm)
                MultiWinMonitorViewModel.Self.PhoneChangeDevice(vm.PhoneVM);
        }
    }
}
