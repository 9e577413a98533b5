using System.Windows;
using System.Windows.Controls;
using ZalveLix.ViewModels;

namespace ZalveLix.Views
{
    /// <summary>
    /// DataContext is the sync window's ClipboardStatusListViewModel; the monitor finds open ones
    /// through VDialogPageView.GetList to pass on the replies' status.
    /// </summary>
    public partial class ClipboardStatusListView : UserControl
    {
        public ClipboardStatusListView()
        {
            InitializeComponent();
        }

        private void Send_Click(object sender, RoutedEventArgs e) => (DataContext as ClipboardStatusListViewModel)?.Send();
    }
}
