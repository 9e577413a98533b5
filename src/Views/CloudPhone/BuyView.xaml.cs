using System.Windows;
using System.Windows.Controls;
using ZalveLix.ViewModels.CloudPhone;

namespace ZalveLix.Views.CloudPhone
{
    /// <summary>
    /// The buy page's tabs; checking a tab (by a click or by the view model's Loaded) shows its page.
    /// </summary>
    public partial class BuyView : UserControl
    {
        public BuyViewModel ViewModel { get; }

        public BuyView(BuyViewModel vm)
        {
            ViewModel = vm;
            DataContext = vm;
            vm.View = this;
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e) => ViewModel.Loaded();

        private void Buy_Checked(object sender, RoutedEventArgs e) => ViewModel.ToBuy();

        private void BuyBatch_Checked(object sender, RoutedEventArgs e) => ViewModel.ToBuyBatch();

        private void Renewal_Checked(object sender, RoutedEventArgs e) => ViewModel.ToRenewal();

        private void Order_Checked(object sender, RoutedEventArgs e) => ViewModel.ToOrder();
    }
}
