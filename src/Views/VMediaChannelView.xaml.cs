using System.Windows;
using System.Windows.Controls;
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
        }
    }
}
