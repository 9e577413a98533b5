/*
 * Asks for a count and passes it to MultiWinMonitorViewModel.Self.MultiSelect, then sets
 * DialogResult to true on the window returned by this.Get(); cancelling closes that window.
 */
using System.Windows;
using System.Windows.Controls;
using ZalveLix.ViewModels.CloudPhone;
using ZalveLix.WindowViews;

namespace ZalveLix.Views.CloudPhone
{
    public partial class MultiSelectCountView : UserControl
    {
        public MultiSelectCountView()
        {
            InitializeComponent();
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            // Any whole number passes, zero and negatives included, while text such as "12a" shows
            // a toast and leaves the dialog open.
            if (!int.TryParse(TxtCount.Text, out var count))
            {
                VToastBox.Show(this.Get()!, "请输入数字", 60, 170);
                return;
            }
            MultiWinMonitorViewModel.Self.MultiSelect(count);
            this.Get()!.DialogResult = true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e) => this.Get()?.Close();
    }
}
