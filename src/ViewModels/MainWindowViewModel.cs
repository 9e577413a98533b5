using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using ZalveLix.Pages.CloudPhone;
using ZalveLix.Pages.User;
using ZalveLix.ViewModels.CloudPhone;
using ZalveLix.Views.CloudPhone;

namespace ZalveLix.ViewModels
{
    /// <summary>
    /// The main window's top bar and the page it shows; each To* builds a fresh page.
    /// </summary>
    public partial class MainWindowViewModel : ViewModelBase
    {
        [ObservableProperty]
        private FrameworkElement? currentPage;

        [ObservableProperty]
        private Visibility isRenewalTip = Visibility.Collapsed;

        [ObservableProperty]
        private int renewalCount;

        /// <summary>
        /// A shown monitor is kept: the old view's Unloaded would clear the Self of a new one.
        /// </summary>
        public void ToMonitor()
        {
            if (CurrentPage is not MultiWinMonitorView)
                CurrentPage = new MultiWinMonitorView { DataContext = new MultiWinMonitorViewModel() };
        }

        public void ToBuy() => CurrentPage = new BuyView(new BuyViewModel());

        /// <summary>
        /// Opens the buy page on its renewal tab.
        /// </summary>
        public void ToRenewal()
        {
            BuyViewModel.ToPage = 1;
            ToBuy();
        }

        public void ToDeviceAuth() => CurrentPage = new Auth();

        public void MyInformation() => CurrentPage = new PersonalInfoView();
    }
}
