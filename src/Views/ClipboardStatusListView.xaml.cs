using System.Windows;
using System.Windows.Controls;

namespace ZalveLix.Views
{
    public partial class ClipboardStatusListView : UserControl
    {
        public ClipboardStatusListView()
        {
            InitializeComponent();
        }
    }
}
