/*
 * Hands the entered search terms to the monitor's multiple search and closes the dialog with true;
 * cancel closes it without searching.
 */
using System.Windows;
using System.Windows.Controls;
using ZalveLix.ViewModels.CloudPhone;

namespace ZalveLix.Views.CloudPhone
{
    public partial class MultipleSearchView : UserControl
    {
        public MultipleSearchView()
        {
            InitializeComponent();
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            // One term per line; blank lines are dropped.
            var lines = TxtSearch.Text.Split(['\r', '\n'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            MultiWinMonitorViewModel.Self.MultipleSearch(lines);
            // Setting DialogResult closes the modal window and makes ShowDialog return true.
            this.Get()!.DialogResult = true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e) => this.Get()?.Close();
    }
}
