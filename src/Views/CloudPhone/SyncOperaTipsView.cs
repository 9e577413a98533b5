/*
 * The button closes the hosting window, and a ticked checkbox stores sync_op "1" for tips row "1",
 * which MultiWinMonitorView's Sync_Click reads to skip these tips later.
 */
using System.Windows;
using System.Windows.Controls;
using ZalveLix.Foundation;
using ZalveLix.ViewModels;

namespace ZalveLix.Views.CloudPhone
{
    public partial class SyncOperaTipsView : UserControl
    {
        private Window Window => VDialogPageView.Get(this);

        public SyncOperaTipsView()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Window.Close();
            if (ckSelected.IsChecked.Value)
            {
                VSQLite.ExecuteNonQuery("replace into tips(id,sync_op) values('1','1')");
            }
        }
    }
}
