/*
 * Main window code-behind that builds its view model, gives it a back reference to the window and
 * binds it as the data context. Each menu click is passed to one navigation method of that view
 * model.
 */
using System.Windows;
using ZalveLix.ViewModels;

namespace ZalveLix
{
    public partial class MainWindow : Window
    {
        public MainWindowViewModel? VM { get; }

        public MainWindow()
        {
            InitializeComponent();
            // VM is get-only and set once here, so after construction the null checks in the
            // handlers always find it set.
            DataContext = VM = new MainWindowViewModel { View = this };
        }

        private void Monitor_Click(object sender, RoutedEventArgs e) => VM?.ToMonitor();

        private void Buy_Click(object sender, RoutedEventArgs e) => VM?.ToBuy();

        private void Auth_Click(object sender, RoutedEventArgs e) => VM?.ToDeviceAuth();

        private void Mine_Click(object sender, RoutedEventArgs e) => VM?.MyInformation();

        private void Renewal_Click(object sender, RoutedEventArgs e) => VM?.ToRenewal();
    }
}
