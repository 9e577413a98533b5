using System.Windows;
using System.Windows.Controls;
using ZalveLix.ViewModels.CloudPhone;

namespace ZalveLix.Views.CloudPhone
{
    /// <summary>
    /// Batch-buy tab: a plan and a count make a "batch" order.
    /// </summary>
    public partial class BuyBatchView : UserControl
    {
        public MealOrderViewModel ViewModel { get; } = new("batch");

        public BuyBatchView()
        {
            DataContext = ViewModel;
            ViewModel.View = this;
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e) => ViewModel.Loaded();

        private void Order_Click(object sender, RoutedEventArgs e) => ViewModel.Order();
    }
}
