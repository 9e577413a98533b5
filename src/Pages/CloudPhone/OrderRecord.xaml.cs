/*
 * Order history tab that fetches the user's orders once the control has loaded. It shows them in
 * xList, with a count or an error in xMsg.
 */
using System.Windows;
using System.Windows.Controls;
using ZalveLix.Business;

namespace ZalveLix.Pages.CloudPhone
{
    /// <summary>
    /// Order history tab: the user's orders, newest first.
    /// </summary>
    public partial class OrderRecord : UserControl
    {
        public OrderRecord()
        {
            InitializeComponent();
        }

        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            var res = await VLogic.GetOrderList();
            // A null answer and a refused one both end here, showing the server's message or a
            // fixed fallback.
            if (res?.IsSuccess != true)
            {
                xMsg.Text = res?.msg ?? "获取订单失败";
                return;
            }
            // A success with no data still shows an empty list and the no-orders text.
            var list = res.As() ?? new();
            xList.ItemsSource = list;
            xMsg.Text = list.Count == 0 ? "暂无订单" : $"共{list.Count}条订单";
        }
    }
}
