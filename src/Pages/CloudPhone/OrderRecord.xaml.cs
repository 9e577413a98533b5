using System.Windows;
using System.Windows.Controls;

namespace ZalveLix.Pages.CloudPhone
{
    public partial class OrderRecord : UserControl
    {
        public OrderRecord()
        {
            InitializeComponent();
        }
    }
}
