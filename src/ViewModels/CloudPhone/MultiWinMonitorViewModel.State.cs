/*
 * Holds the state of the cloud-phone multi-window monitor view model and the methods that load,
 * rank, page and reorder its phones and groups. Fields marked [ObservableProperty] get generated
 * properties for binding, and the constructor creates every collection up front. GetRawPhoneData
 * fetches all phones and sets PhoneCount. OrderPhone then writes six rank numbers onto each phone
 * model. OrderPhoneList, OrderPhoneSelectedList and phoneItemSortTypeMap all sort ascending on
 * those ranks, so the ranks only mean something after OrderPhone has run on the same models.
 * LoadRawVMListData adds RawVMList to PhoneList one page at a time, and PhoneAllView shows
 * PhoneList. ReorderGroups moves one group within PhoneGroupList.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Serilog;
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Shapes;
using ZalveLix.Business;
using ZalveLix.Enums;
using ZalveLix.Extensions;
using ZalveLix.Foundation;
using ZalveLix.Models;
using ZalveLix.Utils;
using DataFormats = System.Windows.DataFormats;
using DragDropEffects = System.Windows.DragDropEffects;
using DragEventArgs = System.Windows.DragEventArgs;
using Point = System.Windows.Point;
using Rectangle = System.Windows.Shapes.Rectangle;

namespace ZalveLix.ViewModels.CloudPhone
{
    /// <summary>
    /// 设备监控模式枚举
    /// </summary>
    enum MonitorViewMode { AllView, GroupView, SearchView }

    /// <summary>
    /// 云机列表分组视图Vm
    /// </summary>
    public partial class MultiWinMonitorViewModel : ViewModelBase
    {
        #region 字段

        /// <summary>
        /// 设备视图尺寸模式（大屏/中屏/小屏）
        /// </summary>
        private VScreenDirection screenDirection;

        /// <summary>
        /// 当前选中设备集合（使用并发字典保证线程安全）
        /// </summary>
        [ObservableProperty]
        private ConcurrentDictionary<long, MachineMonitorItemViewModel> phoneSelectedList;

        /// <summary>
        /// 设备总数量统计
        /// </summary>
        [ObservableProperty]
        private int phoneCount;

        /// <summary>
        /// 即将到期的设备数量（1-5天）
        /// </summary>
        [ObservableProperty]
        private int expiringCount;

        /// <summary>
        /// 维护中的设备数量
        /// </summary>
        [ObservableProperty]
        private int maintainCount;

        /// <summary>
        /// 故障设备数量
        /// </summary>
        [ObservableProperty]
        private int faultCount;

        /// <summary>
        /// 当前选择的视图尺寸模式标识
        /// BigScreenMode： 大屏模式
        /// MediumScreenMode： 中屏模式
        /// SmallScreenMode： 小屏模式
        /// </summary>
        [ObservableProperty]
        private string itemViewSizeMode;

        /// <summary>
        /// 批量操作模式开关（控制是否启用批量操作）
        /// </summary>
        [ObservableProperty]
        private bool batchModeChecked;

        /// <summary>
        /// 全选状态
        /// </summary>
        [ObservableProperty]
        private bool? allItemSelected;

        /// <summary>
        /// 允许全选状态（已经监控选择过的云机不可再次选择）
        /// </summary>
        [ObservableProperty]
        private bool allItemSelectedChange;

        /// <summary>
        /// 是否启用同步操作功能
        /// </summary>
        [ObservableProperty]
        private bool syncOperateAllEnabled;

        /// <summary>
        /// 视图尺寸选择弹窗状态
        /// </summary>
        [ObservableProperty]
        private bool viewSizePopup;

        /// <summary>
        /// 文件传输弹窗状态
        /// </summary>
        [ObservableProperty]
        private bool fileTransferPopup;

        /// <summary>
        /// 批量操作弹窗状态
        /// </summary>
        [ObservableProperty]
        private bool batchOpPopup;

        /// <summary>
        /// 批量设备管理弹窗状态
        /// </summary>
        [ObservableProperty]
        private bool batchDeviceMgrPopup;

        /// <summary>
        /// 视图模式popup窗口打开
        /// </summary>
        [ObservableProperty]
        private bool viewModePopup;

        /// <summary>
        /// 视图模式Popup角度
        /// </summary>
        [ObservableProperty]
        private int viewModePopupAngle;

        /// <summary>
        /// 设备列表vm对象
        /// </summary>
        [ObservableProperty]
        private PhoneItemViewModel? popupViewModel;

        /// <summary>
        /// 设备列表 选择项数量
        /// </summary>
        [ObservableProperty]
        private int selectedItemCount;

        /// <summary>
        /// 当前设备分组展开后纵坐标位置
        /// </summary>
        [ObservableProperty]
        private double groupVerticalOffset;

        /// <summary>
        /// 当前设备分组展开后横坐标位置
        /// </summary>
        [ObservableProperty]
        private double groupHorizontalOffset;

        /// <summary>
        /// 设备列表vm尺寸
        /// </summary>
        [ObservableProperty]
        private double virItemWidth;

        /// <summary>
        /// 设备列表vm尺寸
        /// </summary>
        [ObservableProperty]
        private double virItemHeight;

        /// <summary>
        /// 是否选中全部设备
        /// </summary>
        [ObservableProperty]
        private bool isPhoneAll;

        /// <summary>
        /// 是否选择设备分组
        /// </summary>
        [ObservableProperty]
        private bool isPhoneGroup;

        /// <summary>
        /// 是否选择搜索区域
        /// </summary>
        [ObservableProperty]
        private bool isSearchArea;

        /// <summary>
        /// 是否按到期时间正序排序
        /// </summary>
        [ObservableProperty]
        private bool isTimeAsc;

        /// <summary>
        /// 是否按到期时间倒序排序
        /// </summary>
        [ObservableProperty]
        private bool isTimeDesc;

        /// <summary>
        /// 是否按名称正序排序
        /// </summary>
        [ObservableProperty]
        private bool isNameAsc;

        /// <summary>
        /// 是否按名称倒序排序
        /// </summary>
        [ObservableProperty]
        private bool isNameDesc;

        /// <summary>
        /// 是否按创建时间正序排序
        /// </summary>
        [ObservableProperty]
        private bool isCreateTimeAsc;

        /// <summary>
        /// 是否按创建时间倒序排序
        /// </summary>
        [ObservableProperty]
        private bool isCreateTimeDesc;

        /// <summary>
        /// 即将到期设备选择状态
        /// </summary>
        [ObservableProperty]
        private bool isExpiring;

        /// <summary>
        /// 维护中设备选择状态
        /// </summary>
        [ObservableProperty]
        private bool isMaintain;

        /// <summary>
        /// 故障设备选择状态
        /// </summary>
        [ObservableProperty]
        private bool isFault;

        /// <summary>
        /// 同步操作按钮文本
        /// </summary>
        [ObservableProperty]
        private string btnSyncOpText;

        /// <summary>
        /// 搜索文本
        /// </summary>
        [ObservableProperty]
        private string searchText;

        /// <summary>
        /// 多项搜索状态
        /// </summary>
        [ObservableProperty]
        private bool isMultipleSearch;

        /// <summary>
        /// 不再提示状态
        /// </summary>
        [ObservableProperty]
        private bool isNoTips;

        /// <summary>
        /// 不再提示弹窗状态
        /// </summary>
        [ObservableProperty]
        private bool isNoTipsPopup;

        /// <summary>
        /// 多选弹窗状态
        /// </summary>
        [ObservableProperty]
        private bool isMultiPopup;

        /// <summary>
        /// 排序弹窗状态
        /// </summary>
        [ObservableProperty]
        private bool isOrderPopup;

        /// <summary>
        /// 移动分组弹窗状态
        /// </summary>
        [ObservableProperty]
        private bool isMoveGroupPopup;

        /// <summary>
        /// 单设备操作弹窗状态
        /// </summary>
        [ObservableProperty]
        private bool isSingleDevicePopup;

        /// <summary>
        /// 排序弹窗目标元素
        /// </summary>
        [ObservableProperty]
        private FrameworkElement? orderTargetPopup;

        /// <summary>
        /// 单设备操作弹窗目标元素
        /// </summary>
        [ObservableProperty]
        private FrameworkElement? singleDeviceTargetPopup;

        /// <summary>
        /// 移动分组弹窗目标元素
        /// </summary>
        [ObservableProperty]
        private FrameworkElement? moveGroupTargetPopup;

        /// <summary>
        /// 云机列表分组滑动面板宽度
        /// </summary>
        [ObservableProperty]
        private GridLength groupPanelWidth;

        /// <summary>
        /// 分组滑动面板图标容器角度
        /// </summary>
        [ObservableProperty]
        private double groupPanelAngle;

        /// <summary>
        /// 设备列表（用于分页和加载的原始数据源）
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<PhoneItemViewModel> phoneList;

        /// <summary>
        /// 设备分组列表（按分组显示设备）
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<MultiWinMonitorGroupViewModel> phoneGroupList;

        /// <summary>
        /// 设备监控项列表（正在监控的设备）
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<MachineMonitorItemViewModel> phoneItemList;

        /// <summary>
        /// 搜索结果设备列表
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<PhoneItemViewModel> searchPhoneList;

        /// <summary>
        /// 设备列表集合视图（支持排序和过滤）
        /// </summary>
        [ObservableProperty]
        private ListCollectionView phoneAllView;

        /// <summary>
        /// 设备监控项集合视图（支持排序和过滤）
        /// </summary>
        [ObservableProperty]
        private ListCollectionView phoneMonitorItemView;

        /// <summary>
        /// 原始设备列表每页大小
        /// </summary>
        private int RawVMListPageSize = 32;

        /// <summary>
        /// 原始设备列表当前页码索引
        /// </summary>
        private int RawVMListVMIndex = 1;

        /// <summary>
        /// 搜索设备列表当前页码索引
        /// </summary>
        private int SearchVMListVMIndex = 0;

        /// <summary>
        /// 当前设备视图模式（全部设备/分组设备/搜索结果）
        /// </summary>
        private string currentMode = MonitorViewMode.AllView.ToString();

        /// <summary>
        /// 刷新页面结果数据标识
        /// </summary>
        private bool isRefresh;

        /// <summary>
        /// Shift键按下状态（用于鼠标操作增强）
        /// </summary>
        private bool isShift;

        /// <summary>
        /// 设备按指定类型排序 （序号，名称，顺序，倒序）
        /// </summary>
        private PhoneItemOrder phoneItemOrder;

        /// <summary>
        /// 搜索结果设备列表是否还有更多分页
        /// </summary>
        public bool SearchVMListHasNext { get; private set; }

        /// <summary>
        /// 选择框的引用（用于框选设备）
        /// </summary>
        private Rectangle selectionBox;

        /// <summary>
        /// 选择框起始坐标点（用于框选设备）
        /// </summary>
        private Point selectionBoxStartPoint;

        /// <summary>
        /// 分组ID列表（用于分组管理）
        /// </summary>
        private List<int> groupIds;

        /// <summary>
        /// 新添加的设备监控项视图模型（用于标记新添加的设备）
        /// </summary>
        private readonly MachineMonitorItemViewModel NewAddedItemVM;

        #endregion
        #region 排序映射表

        /// <summary>
        /// Maps each PhoneItemOrder to a SortDescription on the NameIndex, TimeIndex or
        /// CreateTimeIndex property path. Here the direction is carried by the description itself,
        /// so the ascending and descending entries of a pair point at the same property.
        /// </summary>
        private readonly Dictionary<PhoneItemOrder, SortDescription> phoneSortTypeMap = new Dictionary<PhoneItemOrder, SortDescription>
        {
            { PhoneItemOrder.NameAsc, new SortDescription("NameIndex", ListSortDirection.Ascending) },
            { PhoneItemOrder.NameDesc, new SortDescription("NameIndex", ListSortDirection.Descending) },
            { PhoneItemOrder.TimeAsc, new SortDescription("TimeIndex", ListSortDirection.Ascending) },
            { PhoneItemOrder.TimeDesc, new SortDescription("TimeIndex", ListSortDirection.Descending) },
            { PhoneItemOrder.CreateTimeAsc, new SortDescription("CreateTimeIndex", ListSortDirection.Ascending) },
            { PhoneItemOrder.CreateTimeDesc, new SortDescription("CreateTimeIndex", ListSortDirection.Descending) }
        };

        /// <summary>
        /// Every entry sorts Ascending, including the Desc orders, because each path names the rank
        /// OrderPhone stored for that direction. For example, DiskNameOrderDesc is 0 for the name
        /// that sorts last, so ascending by that rank lists names in descending order. The paths
        /// start at PhoneVM, so they reach the phone model through a monitor item, as
        /// OrderPhoneSelectedList does.
        /// </summary>
        private readonly Dictionary<PhoneItemOrder, SortDescription> phoneItemSortTypeMap = new Dictionary<PhoneItemOrder, SortDescription>
        {
            { PhoneItemOrder.NameAsc, new SortDescription("PhoneVM.Phone.DiskNameOrderAsc", ListSortDirection.Ascending) },
            { PhoneItemOrder.NameDesc, new SortDescription("PhoneVM.Phone.DiskNameOrderDesc", ListSortDirection.Ascending) },
            { PhoneItemOrder.TimeAsc, new SortDescription("PhoneVM.Phone.ValidTimeOrderAsc", ListSortDirection.Ascending) },
            { PhoneItemOrder.TimeDesc, new SortDescription("PhoneVM.Phone.ValidTimeOrderDesc", ListSortDirection.Ascending) },
            { PhoneItemOrder.CreateTimeAsc, new SortDescription("PhoneVM.Phone.CreateTimeOrderAsc", ListSortDirection.Ascending) },
            { PhoneItemOrder.CreateTimeDesc, new SortDescription("PhoneVM.Phone.CreateTimeOrderDesc", ListSortDirection.Ascending) }
        };

        #endregion

        #region 属性定义

        /// <summary>
        /// 获取一个布尔值，表示是否有设备被选中
        /// </summary>
        public bool ItemListSelected { get => PhoneSelectedList.Count > 0; }

        /// <summary>
        /// 获取一个值指示是否是同步操作状态
        /// </summary>
        public bool SyncOperateSelected { get; private set; }

        /// <summary>
        /// 设备项拖拽处理器属性（用于UI绑定）
        /// </summary>
        public DropHandler PhoneListItemDropHandler { get; }

        /// <summary>
        /// 静态实例属性（MultiWinMonitorViewModel的单例模式）
        /// </summary>
        public static MultiWinMonitorViewModel Self { get; private set; } = default!;

        /// <summary>
        /// 原始设备数据列表
        /// </summary>
        public List<PhoneItemViewModel> RawVMList { get; private set; }

        /// <summary>
        /// 原始设备列表是否还有更多分页
        /// </summary>
        public bool RawVMListHasNext { get; private set; }

        /// <summary>
        /// 主监控同步视图模型
        /// </summary>
        public MachineMonitorItemViewModel MainMonitorSyncVM;

        /// <summary>
        /// 移动设备操作相关列表
        /// </summary>
        List<CloudPhoneModel> MovePhoneList { get; set; }

        /// <summary>
        /// 搜索结果设备列表（内部使用）
        /// </summary>
        List<PhoneItemViewModel> SearchPhoneItemList { get; set; }

        /// <summary>
        /// 主媒体同步视图模型
        /// </summary>
        public VMediaChannelViewModel MainMediaSyncVM;

        /// <summary>
        /// 设备监控映射表（PhoneId -> MachineMonitorItemViewModel）
        /// 使用不可变集合实现快速查找和修改
        /// </summary>
        private ImmutableDictionary<long, MachineMonitorItemViewModel> phoneItemMap;

        /// <summary>
        /// 分组ID到组视图模型的映射表（用于快速查找分组）
        /// </summary>
        private Dictionary<int, MultiWinMonitorGroupViewModel> groupItemMap;

        /// <summary>
        /// 是否正在重启云机和异常监控
        /// </summary>
        private bool isRebootAndRecoveryLoop = false;

        /// <summary>
        /// 异步信号量（用于控制数据加载的并发访问）
        /// </summary>
        SemaphoreSlim statusLock = new SemaphoreSlim(1);

        /// <summary>
        /// Keyed by string and held in a ConcurrentDictionary, so entries can be added or updated
        /// from several threads without taking statusLock.
        /// </summary>
        private ConcurrentDictionary<string, ConnectionState> newConnectionStates = new();
        #endregion

        /// <summary>
        /// Creates every collection and map empty before any load, so the lists exist when bindings
        /// and the load methods first touch them. It then sets the UI defaults: size mode, sync
        /// button text, group panel width and the starting view choice.
        /// </summary>
        public MultiWinMonitorViewModel()
        {
            // Self is static, so each construction replaces it and it always refers to the most
            // recently built instance.
            Self = this;
            // A single placeholder item built over a blank CloudPhoneModel with IsNewAdded
            // visible. The field is readonly, so this one instance lasts as long as the view
            // model.
            NewAddedItemVM = new MachineMonitorItemViewModel(new PhoneItemViewModel(new CloudPhoneModel())) { IsNewAdded = Visibility.Visible };
            PhoneSelectedList = new();
            PhoneList = new();
            PhoneGroupList = new();
            PhoneItemList = new();
            SearchPhoneList = new();
            RawVMList = new();
            MovePhoneList = new();
            SearchPhoneItemList = new();
            groupItemMap = new();
            groupIds = new();
            // PhoneList is paged in RawVMList's sorted order. Its first page goes in before OrderPhone
            // sets the keys a sort description reads, so the sorts come with PhoneListOrder/RefreshOrder.
            PhoneAllView = (ListCollectionView)CollectionViewSource.GetDefaultView(PhoneList);
            // Built once and exposed through a getter-only property for binding, and handed this
            // instance.
            PhoneListItemDropHandler = new DropHandler(this);
            // Starts from the saved setting; this is the value MonitorItemVisibility later passes
            // to GetItemViewSize.
            ItemViewSizeMode = VSettings.Get().ItemViewSizeMode;
            BtnSyncOpText = "同步操作";
            SyncOperateAllEnabled = true;
            GroupPanelWidth = new GridLength(280);
            // The view starts on the full list when the user option IsListMoreGroup is false, and
            // off it when the option is true.
            IsPhoneAll = !V.UserOptions.IsListMoreGroup;
        }

        /// <summary>
        /// Counts of expiring, maintained and faulty phones; also feeds the main window's renewal tip.
        /// </summary>
        private void GetPhoneStatusCount() => CheckExpiringAsync();

        #region 主要业务方法

        /// <summary>
        /// 应用视图尺寸模式到设备项
        /// </summary>
        /// <param name="vm">要应用尺寸的设备视图模型</param>
        /// <param name="isCollapsedOrVisible">设备是否可见（true: 可见, false: 隐藏）</param>
        private void MonitorItemVisibility(MachineMonitorItemViewModel vm, bool isCollapsedOrVisible)
        {
            // 获取不同尺寸模式下的显示参数
            (double itemWidth,
             double itemHeight,
             int itemFontSize,
             double itemBorderHeight,
             double itemBorderRoundSize,
             double itemDiskName)
                = GetItemViewSize(ItemViewSizeMode);

            // 应用尺寸参数到设备视图模型
            vm.Width = itemWidth;
            // All sizes come from the one tuple GetItemViewSize returns for the current
            // ItemViewSizeMode, so changing the mode and calling this again resizes the item
            // consistently.
            vm.Height = itemHeight;
            vm.FontSize = itemFontSize;
            vm.BHeight = itemBorderHeight;
            vm.BSize = itemBorderRoundSize;
            vm.DiskNameWidth = itemDiskName;

            // 记录当前视图模式并设置选择状态和启用状态
            vm.ViewSizeMode = ItemViewSizeMode;
            // Items with IsSynchronize set keep their selection mode, enabled flag and selection.
            // Every other item takes the batch switch and SyncOperateAllEnabled and is deselected,
            // so applying a size clears the selection on non-synchronized items. Afterwards false
            // maps to Hidden rather than Collapsed, so a hidden item still keeps its layout slot.
            if (!vm.IsSynchronize)
            {
                vm.IsSelectedMode = BatchModeChecked;
                vm.Enabled = SyncOperateAllEnabled;
                vm.Selected = false;
            }

            // 设置设备可见性
            vm.ItemVisibility = isCollapsedOrVisible ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// 获取原始设备数据
        /// </summary>
        /// <returns>原始设备数据列表</returns>
        async ValueTask<List<CloudPhoneModel>> GetRawPhoneData()
        {
            try
            {
                // Fetches the whole phone list in one call; no paging happens at this stage.
                var apiResult = await VLogic.GetCloudPhoneListAll();
                // A null result, a null As() value or a null diskInfo each give an empty list, so
                // PhoneCount becomes 0 instead of the method throwing.
                var list = apiResult?.As()?.diskInfo ?? new List<CloudPhoneModel>();
                PhoneCount = list.Count;
                return list;
            }
            catch (Exception ex)
            {
                // On any exception the error is logged and an empty list is returned. PhoneCount
                // keeps its previous value because the assignment above was never reached.
                Log.Error(ex, "GetRawPhoneData");
                return new List<CloudPhoneModel>();
            }
        }

        /// <summary>
        /// 对设备数据列表进行各种排序并设置排序索引
        /// </summary>
        /// <param name="list">要排序的设备数据列表</param>
        void OrderPhone(List<CloudPhoneModel> list)
        {
            // Null or empty input returns at once, and no rank is touched.
            if (list == null || list.Count == 0)
                return;

            var count = list.Count;

            // Thresholds: up to 49 items take the simple path, 50 to 499 the dual path, and 500 or
            // more the parallel path. Each path writes the same six rank properties on every
            // model, with values from 0 to Count-1.
            if (count < 50)
                // 小数据量：简单顺序处理
                ProcessSortingsSimple(list);
            else if (count < 500)
                // 中小数据量：双向排序优化
                ProcessSortingsOptimized(list);
            else
                // 大数据量：并行处理
                ProcessSortingsParallel(list);
        }

        #region 排序方法
        /// <summary>
        /// 简单排序处理 - 用于小数据量
        /// </summary>
        static void ProcessSortingsSimple(List<CloudPhoneModel> items)
        {
            // Names are compared with VNaturalSortComparer.Instance; validTime and ctime use their
            // default comparers.
            var sortedByNameAsc = items.OrderBy(x => x.diskName, VNaturalSortComparer.Instance).ToArray();
            // OrderByDescending is stable, so phones with equal names keep their list order in the
            // descending ranks here as well. The dual paths give such ties descending ranks in
            // reverse order instead; with no ties, both give the same numbers.
            var sortedByNameDesc = items.OrderByDescending(x => x.diskName, VNaturalSortComparer.Instance).ToArray();
            // The rank written is the phone's position in the sorted array, so the first gets 0.
            SetSimpleOrder(sortedByNameAsc, (p, o) => p.DiskNameOrderAsc = o);
            SetSimpleOrder(sortedByNameDesc, (p, o) => p.DiskNameOrderDesc = o);

            var sortedByValidTimeAsc = items.OrderBy(x => x.validTime).ToArray();
            var sortedByValidTimeDesc = items.OrderByDescending(x => x.validTime).ToArray();
            SetSimpleOrder(sortedByValidTimeAsc, (p, o) => p.ValidTimeOrderAsc = o);
            SetSimpleOrder(sortedByValidTimeDesc, (p, o) => p.ValidTimeOrderDesc = o);

            var sortedByCreateTimeAsc = items.OrderBy(x => x.ctime).ToArray();
            var sortedByCreateTimeDesc = items.OrderByDescending(x => x.ctime).ToArray();
            SetSimpleOrder(sortedByCreateTimeAsc, (p, o) => p.CreateTimeOrderAsc = o);
            SetSimpleOrder(sortedByCreateTimeDesc, (p, o) => p.CreateTimeOrderDesc = o);
        }

        /// <summary>
        /// 优化排序处理 - 双向排序，减少重复计算
        /// </summary>
        static void ProcessSortingsOptimized(List<CloudPhoneModel> items)
        {
            // 按设备名称排序（正序和倒序一起计算）
            var nameAscSorted = items.OrderBy(x => x.diskName, VNaturalSortComparer.Instance).ToArray();
            // One sort per key instead of two: the descending rank is derived from the ascending
            // position, which halves the sorting compared with the simple path.
            SetDualOrder(nameAscSorted, (phone, asc, desc) =>
            {
                phone.DiskNameOrderAsc = asc;
                phone.DiskNameOrderDesc = desc;
            });

            // 按有效时间排序（正序和倒序一起计算）
            var timeAscSorted = items.OrderBy(x => x.validTime).ToArray();
            SetDualOrder(timeAscSorted, (phone, asc, desc) =>
            {
                phone.ValidTimeOrderAsc = asc;
                phone.ValidTimeOrderDesc = desc;
            });

            // 按创建时间排序（正序和倒序一起计算）
            var createAscSorted = items.OrderBy(x => x.ctime).ToArray();
            SetDualOrder(createAscSorted, (phone, asc, desc) =>
            {
                phone.CreateTimeOrderAsc = asc;
                phone.CreateTimeOrderDesc = desc;
            });
        }

        /// <summary>
        /// 并行排序处理 - 用于大数据量
        /// </summary>
        static void ProcessSortingsParallel(List<CloudPhoneModel> items)
        {
            // 使用并行处理三个排序任务
            Parallel.Invoke(
                () =>
                {
                    // The three tasks read the same list, and each writes only its own pair of
                    // rank properties, so no property is written by two tasks. Parallel.Invoke
                    // returns only after all three finish, so every rank is set when OrderPhone
                    // returns.
                    var sortedByNameAsc = items.OrderBy(x => x.diskName, VNaturalSortComparer.Instance).ToArray();
                    SetDualOrder(sortedByNameAsc, (phone, asc, desc) =>
                    {
                        phone.DiskNameOrderAsc = asc;
                        phone.DiskNameOrderDesc = desc;
                    });
                },
                () =>
                {
                    var sortedByValidTimeAsc = items.OrderBy(x => x.validTime).ToArray();
                    SetDualOrder(sortedByValidTimeAsc, (phone, asc, desc) =>
                    {
                        phone.ValidTimeOrderAsc = asc;
                        phone.ValidTimeOrderDesc = desc;
                    });
                },
                () =>
                {
                    var sortedByCreateTimeAsc = items.OrderBy(x => x.ctime).ToArray();
                    SetDualOrder(sortedByCreateTimeAsc, (phone, asc, desc) =>
                    {
                        phone.CreateTimeOrderAsc = asc;
                        phone.CreateTimeOrderDesc = desc;
                    });
                }
            );
        }

        /// <summary>
        /// 通用排序索引设置方法
        /// </summary>
        static void SetSimpleOrder(CloudPhoneModel[] sortedItems, Action<CloudPhoneModel, int> setOrder)
        {
            // The rank equals the array index: the first item gets 0 and the last gets Length-1.
            for (int i = 0; i < sortedItems.Length; i++)
            {
                setOrder(sortedItems[i], i);
            }
        }

        /// <summary>
        /// 双向排序索引设置方法 - 一次排序计算同时设置正序和倒序索引
        /// </summary>
        static void SetDualOrder(CloudPhoneModel[] sortedItems, Action<CloudPhoneModel, int, int> setOrders)
        {
            // Example with 4 items: position 0 gets asc 0 and desc 3, and position 3 gets asc 3
            // and desc 0. Items with equal keys therefore get descending ranks in the reverse of
            // their ascending order.
            var count = sortedItems.Length;
            for (int i = 0; i < count; i++)
            {
                var phone = sortedItems[i];
                setOrders(phone, i, count - 1 - i); // 正序为i，倒序为count-1-i
            }
        }
        #endregion

        /// <summary>
        /// 重新加载原始设备列表数据
        /// </summary>
        public void ReLoadRawVMListData()
        {
            // Clearing first means the page loaded next starts an empty list instead of being
            // appended after the old items.
            PhoneList.Clear();
            // A reload clears the shown list and restarts paging at the first page, index 1.
            RawVMListVMIndex = 1;
            // LoadRawVMListData reads RawVMList as it stands now, so any reordering of RawVMList
            // has to happen before this call.
            LoadRawVMListData();
        }

        /// <summary>
        /// 加载原始设备列表数据（分页加载）
        /// </summary>
#pragma warning disable CS8602 // 解引用可能出现空引用。
        public void LoadRawVMListData()
        {
            // Each call adds one page, of RawVMListPageSize (32) items, from RawVMList to
            // PhoneList; PhoneList only grows here.
            var paginationResult = RawVMList.Paginate(RawVMListVMIndex, RawVMListPageSize);
            // HasNext is kept so a caller can tell whether another call would load anything.
            RawVMListHasNext = paginationResult.HasNext;

            foreach (var item in paginationResult.Data)
            {
                PhoneList.Add(item);
            }

            // The index advances after every call, even when the page came back empty, so repeated
            // calls walk through pages 1, 2, 3 and so on. ReLoadRawVMListData sets it back to 1.
            RawVMListVMIndex++;
        }

        /// <summary>
        /// 对已选择的设备监控项列表进行排序
        /// </summary>
        /// <returns>排序后的设备监控项列表</returns>
        public List<MachineMonitorItemViewModel> OrderPhoneSelectedList()
        {
            // Every branch sorts ascending on a stored rank, and the Desc orders use their Desc
            // rank. NameAsc and any order not listed fall to ascending name. The result is a new
            // list; PhoneSelectedList itself is left unchanged.
            return phoneItemOrder switch
            {
                PhoneItemOrder.NameDesc => PhoneSelectedList.Values.OrderBy(x => x.PhoneVM.Phone.DiskNameOrderDesc).ToList(),
                PhoneItemOrder.TimeAsc => PhoneSelectedList.Values.OrderBy(x => x.PhoneVM.Phone.ValidTimeOrderAsc).ToList(),
                PhoneItemOrder.TimeDesc => PhoneSelectedList.Values.OrderBy(x => x.PhoneVM.Phone.ValidTimeOrderDesc).ToList(),
                PhoneItemOrder.CreateTimeAsc => PhoneSelectedList.Values.OrderBy(x => x.PhoneVM.Phone.CreateTimeOrderAsc).ToList(),
                PhoneItemOrder.CreateTimeDesc => PhoneSelectedList.Values.OrderBy(x => x.PhoneVM.Phone.CreateTimeOrderDesc).ToList(),
                _ => PhoneSelectedList.Values.OrderBy(x => x.PhoneVM.Phone.DiskNameOrderAsc).ToList()
            };
        }

        /// <summary>
        /// 对设备列表进行排序
        /// </summary>
        /// <returns>排序后的设备列表</returns>
        public List<PhoneItemViewModel> OrderPhoneList()
        {
            // Uses the same switch over RawVMList and returns a new list. RawVMList keeps its
            // order, so a caller that wants it reordered has to store the result.
            return phoneItemOrder switch
            {
                PhoneItemOrder.NameDesc => RawVMList.OrderBy(x => x.Phone.DiskNameOrderDesc).ToList(),
                PhoneItemOrder.TimeAsc => RawVMList.OrderBy(x => x.Phone.ValidTimeOrderAsc).ToList(),
                PhoneItemOrder.TimeDesc => RawVMList.OrderBy(x => x.Phone.ValidTimeOrderDesc).ToList(),
                PhoneItemOrder.CreateTimeAsc => RawVMList.OrderBy(x => x.Phone.CreateTimeOrderAsc).ToList(),
                PhoneItemOrder.CreateTimeDesc => RawVMList.OrderBy(x => x.Phone.CreateTimeOrderDesc).ToList(),
                _ => RawVMList.OrderBy(x => x.Phone.DiskNameOrderAsc).ToList()
            };
        }

        /// <summary>
        /// 重新排序分组列表
        /// </summary>
        /// <param name="sourceItem">拖拽源项</param>
        /// <param name="targetItem">拖拽目标项</param>
        public void ReorderGroups(MultiWinMonitorGroupViewModel sourceItem,
                                  MultiWinMonitorGroupViewModel targetItem)
        {
            // Null groups, or a group dropped onto itself, leave the list as it is.
            if (sourceItem == null || targetItem == null || sourceItem == targetItem)
                return;

            var sourceIndex = PhoneGroupList.IndexOf(sourceItem);
            var targetIndex = PhoneGroupList.IndexOf(targetItem);

            // If either group is not in PhoneGroupList, nothing moves.
            if (sourceIndex < 0 || targetIndex < 0)
                return;

            // The target's index is read again after the removal, and the source goes after the
            // target if it started before it, otherwise before it. For [A,B,C,D], dropping A onto
            // C gives [B,C,A,D]. Dropping D onto B gives [A,D,B,C].
            PhoneGroupList.RemoveAt(sourceIndex);

            // 移除源项后集合发生了变化，重新获取目标项索引
            targetIndex = PhoneGroupList.IndexOf(targetItem);

            // 插入到新位置
            if (sourceIndex < targetIndex + 1)
            {
                // 如果源项在目标项之前,插入到目标项之后
                PhoneGroupList.Insert(targetIndex + 1, sourceItem);
            }
            else
            {
                // 如果源项在目标项之后,插入到目标项之前
                PhoneGroupList.Insert(targetIndex, sourceItem);
            }
        }
        #endregion
    }
}
