// SKELETON (monitor helper replaces)
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Data;

namespace ZalveLix.ViewModels.CloudPhone
{
    public partial class MultiWinMonitorGroupViewModel : ViewModelBase
    {
        public int GroupId { get; set; }
        public string? GroupName { get; set; }
        public List<PhoneItemViewModel>? Source { get; set; }
        public int Count { get; set; }
        public ObservableCollection<PhoneItemViewModel>? UserCards { get; } = new();
        public ListCollectionView GroupView { get; }
        public bool? IsChecked { get; set; }
        public bool IsExpand { get; set; }
        public double StackPanelHeight { get; set; }
        public void ReLoadRawVMListData() { }
        public void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e) { }
        public int Order { get; set; }
        public void SetOrderData(Dictionary<int, List<PhoneItemViewModel>> map) { }
        public void SetOrderData(ZalveLix.Models.GroupOrderData orderData) => Order = orderData.Order;
    }
}
