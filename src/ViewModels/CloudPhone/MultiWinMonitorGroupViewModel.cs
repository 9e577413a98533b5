using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Data;
using CommunityToolkit.Mvvm.ComponentModel;
using ZalveLix.Extensions;
using ZalveLix.Models;

namespace ZalveLix.ViewModels.CloudPhone
{
    /// <summary>
    /// One group of the group panel: all its phones in Source, shown a page at a time in UserCards.
    /// </summary>
    public partial class MultiWinMonitorGroupViewModel : ViewModelBase
    {
        private const int PageSize = 20;

        private int pageIndex = 1;

        private bool hasNext;

        public MultiWinMonitorGroupViewModel()
            => GroupView = (ListCollectionView)CollectionViewSource.GetDefaultView(UserCards);

        [ObservableProperty]
        private int groupId;

        [ObservableProperty]
        private string? groupName;

        public List<PhoneItemViewModel>? Source { get; set; } = [];

        [ObservableProperty]
        private int count;

        public ObservableCollection<PhoneItemViewModel>? UserCards { get; } = new();

        public ListCollectionView GroupView { get; }

        [ObservableProperty]
        private bool? isChecked = false;

        [ObservableProperty]
        private bool isExpand;

        /// <summary>
        /// 36 shows only the header, NaN the header and the phones.
        /// </summary>
        [ObservableProperty]
        private double stackPanelHeight = 36;

        public int Order { get; set; }

        public void ReLoadRawVMListData()
        {
            UserCards!.Clear();
            Count = Source?.Count ?? 0;
            pageIndex = 1;
            LoadPage();
        }

        private void LoadPage()
        {
            var page = (Source ?? []).Paginate(pageIndex++, PageSize);
            hasNext = page.HasNext;
            foreach (var item in page.Data)
                UserCards!.Add(item);
        }

        /// <summary>
        /// Loads the next page when the group's list is scrolled to its bottom.
        /// </summary>
        public void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (hasNext && V.IsBootomScrollView((ScrollViewer)sender))
                LoadPage();
        }

        public void SetOrderData(Dictionary<int, List<PhoneItemViewModel>> map)
        {
            Source = map[GroupId];
            ReLoadRawVMListData();
        }

        public void SetOrderData(GroupOrderData orderData) => Order = orderData.Order;
    }
}
