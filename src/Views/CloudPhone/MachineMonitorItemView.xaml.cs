using System.Windows;
using System.Windows.Controls;

namespace ZalveLix.Views.CloudPhone
{
    public partial class MachineMonitorItemView : UserControl
    {
        public MachineMonitorItemView()
        {
            InitializeComponent();
        }
    }
}
