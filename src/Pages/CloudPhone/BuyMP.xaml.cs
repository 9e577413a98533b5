/*
 * Hosts the buy form. The view model is created with mode "buy", set as DataContext and linked
 * back to this view before the XAML loads. On load it receives the two preselection fields, and
 * the order button forwards to it.
 */
using System.Windows;
using System.Windows.Controls;
using ZalveLix.ViewModels.CloudPhone;

namespace ZalveLix.Pages.CloudPhone
{
    /// <summary>
    /// Buy tab: a plan (preselected from FromPhoneType/FromAndroidVersion) and a count make a "buy" order.
    /// </summary>
    public partial class BuyMP : UserControl
    {
        /// <summary>
        /// Set by whoever opens the tab before it loads; both fields are read at each Loaded event,
        /// not when they change.
        /// </summary>
        public string FromPhoneType { get; set; } = "";

        public string FromAndroidVersion { get; set; } = "";

        public MealOrderViewModel ViewModel { get; } = new("buy");

        public BuyMP()
        {
            DataContext = ViewModel;
            ViewModel.View = this;
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e) => ViewModel.Loaded(FromPhoneType, FromAndroidVersion);

        private void Order_Click(object sender, RoutedEventArgs e) => ViewModel.Order();
    }
}
