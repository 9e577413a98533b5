using System.Windows;
using System.Windows.Controls;

namespace ZalveLix.Views.CloudPhone
{
    public partial class BuyBatchView : UserControl
    {
        public BuyBatchView()
        {
            InitializeComponent();
        }
    }
}
