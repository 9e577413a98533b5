/*
 * Loads cloud phones and their groups into the multi-window monitor, then keeps them in step with
 * later fetches. LoadRawPhoneList builds RawVMList, the tile list PhoneItemList with its filtered
 * and sorted view, and the id-keyed phoneItemMap. LoadPhoneGroupList then splits RawVMList into
 * group view models, so it needs the phones loaded first. Group order is the server list
 * rearranged by a saved JSON file, whose stale entries are pruned in the background.
 * ReGetPhoneGroupList and ReGetPhoneData refresh in place, adding, removing and moving entries
 * instead of rebuilding, while tile selection events drive PhoneSelectedList, SelectedItemCount
 * and the tri-state AllItemSelected.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Serilog;
using ZalveLix.Business;
using ZalveLix.Enums;
using ZalveLix.Models;

namespace ZalveLix.ViewModels.CloudPhone;

public partial class MultiWinMonitorViewModel : ViewModelBase
{
    private async Task LoadRawPhoneList()
    {
        // Both lists are cleared before the await, so bindings see empty lists while the fetch
        // runs.
        PhoneList.Clear();
        RawVMList.Clear();

        var rawPhoneList = await GetRawPhoneData();

        if (rawPhoneList.Count == 0)
        {
            // With no phones only the add tile is listed; phoneItemMap is not rebuilt on this path
            // and keeps its previous contents.
            PhoneItemList =[NewAddedItemVM];
            PhoneMonitorItemView = (ListCollectionView)CollectionViewSource.GetDefaultView(
                PhoneItemList);
            PhoneMonitorItemView.Culture = CultureInfo.CurrentCulture;
            // The filter hides tiles whose ItemVisibility is not Visible, and the view's Count
            // counts only the tiles that pass it.
            PhoneMonitorItemView.Filter = x => ((MachineMonitorItemViewModel)x).ItemVisibility == Visibility.Visible;
            return;
        }

        // Names and ctime are compared with V.NaturalSortComparer, validTime with its default
        // comparer; an order value not listed leaves RawVMList empty, so no phone tiles are built.
        RawVMList = phoneItemOrder switch
        {
            PhoneItemOrder.NameAsc => rawPhoneList.OrderBy(x => x.diskName, V.NaturalSortComparer)
                .Select(x => new PhoneItemViewModel(x)).ToList(),
            PhoneItemOrder.NameDesc => rawPhoneList.OrderByDescending(x => x.diskName, V.NaturalSortComparer)
                .Select(x => new PhoneItemViewModel(x)).ToList(),
            PhoneItemOrder.TimeAsc => rawPhoneList.OrderBy(x => x.validTime).Select(x => new PhoneItemViewModel(x))
                .ToList(),
            PhoneItemOrder.TimeDesc => rawPhoneList.OrderByDescending(x => x.validTime)
                .Select(x => new PhoneItemViewModel(x)).ToList(),
            PhoneItemOrder.CreateTimeAsc => rawPhoneList
                .OrderBy(x => x.ctime, V.NaturalSortComparer).Select(x => new PhoneItemViewModel(x)).ToList(),
            PhoneItemOrder.CreateTimeDesc => rawPhoneList
                .OrderByDescending(x => x.ctime, V.NaturalSortComparer).Select(x => new PhoneItemViewModel(x)).ToList(),
            _ => new List<PhoneItemViewModel>()
        };

        // Monitor items are built in parallel, and ToList on an unordered parallel query does not
        // promise source order, so the view is sorted at the end, once OrderPhone has assigned the
        // order values.
        var monitorItems = RawVMList.AsParallel()
            .WithDegreeOfParallelism(Environment.ProcessorCount)
            .Select(phoneVM =>
            {
                // 创建新的监控项
                var item = new MachineMonitorItemViewModel(phoneVM);
                // Every tile built here reports selection through the shared PhoneSelectedChanged
                // handler.
                item.PhoneSelectedChanged = PhoneSelectedChanged;
                // Visibility is set from IsPhoneAll before the tile enters the view, so the filter
                // applies from the first display.
                MonitorItemVisibility(item, IsPhoneAll);
                return item;
            })
            .ToList();

        ReLoadRawVMListData();
        var phoneItemList = new ObservableCollection<MachineMonitorItemViewModel>();
        monitorItems.ForEach(phoneItemList.Add);
        // The add tile is placed after every phone tile.
        phoneItemList.Add(NewAddedItemVM);
        PhoneItemList = new ObservableCollection<MachineMonitorItemViewModel>(phoneItemList);
        
        PhoneMonitorItemView = (ListCollectionView)CollectionViewSource.GetDefaultView(
            PhoneItemList);
        PhoneMonitorItemView.Culture = CultureInfo.CurrentCulture;
        PhoneMonitorItemView.Filter = x => ((MachineMonitorItemViewModel)x).ItemVisibility == Visibility.Visible;
        
        // ToImmutableDictionary throws on a duplicate key, so each phone id must appear once in
        // the fetched data.
        phoneItemMap = monitorItems.ToImmutableDictionary(x => x.PhoneVM.Phone.id);
        
        // All six order keys of the add tile get Count+1, for example 12 for 11 phones; the sort
        // description added below reads these keys.
        NewAddedItemVM.PhoneVM.Phone.CreateTimeOrderDesc = NewAddedItemVM.PhoneVM.Phone.ValidTimeOrderDesc = NewAddedItemVM.PhoneVM.Phone.DiskNameOrderDesc = 
        NewAddedItemVM.PhoneVM.Phone.CreateTimeOrderAsc = NewAddedItemVM.PhoneVM.Phone.ValidTimeOrderAsc = NewAddedItemVM.PhoneVM.Phone.DiskNameOrderAsc = rawPhoneList.Count+1;
        
        OrderPhone(rawPhoneList);
        // The sort is attached only after OrderPhone has set the order values;
        // phoneItemSortTypeMap must contain phoneItemOrder or the indexer throws.
        PhoneMonitorItemView.SortDescriptions.Add(phoneItemSortTypeMap[phoneItemOrder]);
    }

    private void PhoneSelectedChanged(bool e, MachineMonitorItemViewModel monitorItem)
    {
        // While SyncOperateSelected is set, events are ignored and PhoneSelectedList and the
        // counters stay untouched.
        if (SyncOperateSelected)
        {
            return;
        }

        if (e)
        {
            // TryAdd is false for an id already present, so a repeated true event does not redo
            // the Ctrl handling.
            if (PhoneSelectedList.TryAdd(monitorItem.PhoneVM.Phone.id, monitorItem) &&
                Keyboard.Modifiers == ModifierKeys.Control)
            {
                // With Ctrl held, every other selected tile is set unselected; a snapshot of the
                // values is walked rather than the live dictionary.
                var sourceList = PhoneSelectedList.Values.ToList();
                sourceList.ForEach(item =>
                {
                    if (item != monitorItem)
                    {
                        item.Selected = false;
                    }
                });
            }
        }
        else
        {
            PhoneSelectedList.TryRemove(monitorItem.PhoneVM.Phone.id, out _);
        }

        SelectedItemCount = PhoneSelectedList.Count;
        
        // SelectedItemCount is updated even while AllItemSelectedChange is set; only the tri-state
        // AllItemSelected is left alone.
        if (AllItemSelectedChange)
        {
            return;
        }

        // One is subtracted from the view count for the add tile. For example, a view count of 6
        // with 5 selected gives true, 3 selected gives null and none gives false.
        AllItemSelected = PhoneSelectedList.Count > 0
            ? PhoneSelectedList.Count != PhoneMonitorItemView.Count - 1
                ? null
                : true
            : false;
    }

    /// <summary>
    /// Builds a tile with the same selection logic as PhoneSelectedChanged, but the closure uses
    /// the captured monitorItem and ignores the item argument; ReGetPhoneData uses it for phones
    /// that first appear in a later fetch.
    /// </summary>
    private MachineMonitorItemViewModel CreateMonitorItemVM(PhoneItemViewModel phoneVM)
    {
        var monitorItem = new MachineMonitorItemViewModel(phoneVM);

        monitorItem.PhoneSelectedChanged = (e, _) =>
        {
            if (SyncOperateSelected)
            {
                return;
            }

            if (e)
            {
                if (PhoneSelectedList.TryAdd(monitorItem.PhoneVM.Phone.id, monitorItem) &&
                    Keyboard.Modifiers == ModifierKeys.Control)
                {
                    var sourceList = PhoneSelectedList.Values.ToList();
                    sourceList.ForEach(item =>
                    {
                        if (item != monitorItem)
                        {
                            item.Selected = false;
                        }
                    });
                }
            }
            else
            {
                PhoneSelectedList.TryRemove(monitorItem.PhoneVM.Phone.id, out _);
            }

            SelectedItemCount = PhoneSelectedList.Count;
            
            if (AllItemSelectedChange)
            {
                return;
            }

            AllItemSelected = PhoneSelectedList.Count > 0
                ? PhoneSelectedList.Count != PhoneMonitorItemView.Count - 1
                    ? null
                    : true
                : false;
        };

        return monitorItem;
    }

    private async Task LoadPhoneGroupList()
    {
        PhoneGroupList.Clear();
        groupItemMap.Clear();

        var res = await VLogic.GetMultiWindowMonitorGroupList();

        // A null response or missing data gives an empty list, so no groups are shown.
        var groupList = res?.As<List<PhoneGroupModel>>("data") ?? [];

        var orderFilePath = Path.Combine(V.UserDataDir, "group_order.json");
        var orderList = new List<GroupOrderData>();

        // The saved order file is optional; a null result from JsonExtends.Json gives an empty
        // order, and ApplySavedOrder then keeps the server order.
        if (File.Exists(orderFilePath))
        {
            var orderFileStr = await File.ReadAllTextAsync(orderFilePath);
            orderList = JsonExtends.Json<List<GroupOrderData>>(orderFileStr) ?? [];
        }

        groupList = ApplySavedOrder(groupList, orderList);
        
        foreach (var item in groupList)
        {
            var viewModel = new MultiWinMonitorGroupViewModel()
            {
                GroupId = item.id,
                GroupName = item.groupName,
            };
            PhoneGroupList.Add(viewModel);
            // Source is drawn from RawVMList by groupId, so the phones must already be loaded; a
            // phone whose groupId matches no group lands in no Source.
            viewModel.Source = RawVMList.Where(x => x.Phone.groupId == item.id).ToList();
            viewModel.Count = viewModel.Source.Count;
            viewModel.ReLoadRawVMListData();
        }

        // ToDictionary throws if two groups share an id.
        groupItemMap = PhoneGroupList.ToDictionary(x => x.GroupId);
    }
    
    /// <summary>
    /// Returns the groups in saved order, followed by groups the file does not know, and writes
    /// DisplayOrder on each returned group.
    /// </summary>
    private List<PhoneGroupModel> ApplySavedOrder(
        List<PhoneGroupModel> allGroups, 
        List<GroupOrderData> savedOrder)
    {
        // 如果没有保存的排序，直接返回原始列表
        if (savedOrder.Count == 0)
        {
            return allGroups;
        }
        
        var result = new List<PhoneGroupModel>();
        var processedIds = new HashSet<int>();
        
        // 1. 首先按照保存的顺序添加分组
        var deletedGroupIds = new List<int>();
        
        // Saved entries are walked by Order, and each one is looked up by a linear scan of
        // allGroups.
        foreach (var orderData in savedOrder.OrderBy(x => x.Order))
        {
            var group = allGroups.FirstOrDefault(g => g.id == orderData.GroupId);
            
            if (group != null)
            {
                // 分组仍然存在，添加到结果中
                group.DisplayOrder = orderData.Order;
                result.Add(group);
                processedIds.Add(group.id);
            }
            else
            {
                // 分组已被删除，记录ID用于后续清理
                deletedGroupIds.Add(orderData.GroupId);
            }
        }
        
        // 2. 添加新增的分组（不在保存顺序中的分组）
        var newGroups = allGroups.Where(g => !processedIds.Contains(g.id)).ToList();
        // Groups missing from the saved order are appended after it. Each takes one more than the
        // highest order so far, so saved orders 0, 2, 5 give the first new one 6.
        foreach (var group in newGroups)
        {
            group.DisplayOrder = result.Count == 0 ? 0 : result.Max(x => x.DisplayOrder) + 1; // 新分组放在末尾
            result.Add(group);
        }
        
        // 3. 如果有删除的分组，异步清理排序数据
        if (deletedGroupIds.Count > 0)
        {
            // 不阻塞当前加载
            CleanupDeletedGroups(deletedGroupIds, savedOrder);
        }
        
        return result;
    }
    
    /// <summary>
    /// An async void method: LoadPhoneGroupList continues without awaiting it, and exceptions are
    /// caught here because none can reach a caller. For example, saved ids 3, 7 and 9 with 9 gone
    /// from the server rewrite the file with 3 and 7 only.
    /// </summary>
    private async void CleanupDeletedGroups(List<int> deletedGroupIds, List<GroupOrderData> savedOrder)
    {
        try
        {
            // 过滤掉已删除的分组
            var cleanedOrder = savedOrder
                .Where(x => !deletedGroupIds.Contains(x.GroupId))
                .ToList();
            
            // 只有当实际进行了清理时才更新文件
            if (cleanedOrder.Count != savedOrder.Count)
            {
                // This is the same path that LoadPhoneGroupList reads the order from.
                var orderFilePath = Path.Combine(V.UserDataDir, "group_order.json");
                var cleanedJson = cleanedOrder.Json();
                await File.WriteAllTextAsync(orderFilePath, cleanedJson);
            }
        }
        catch (Exception ex)
        {
            // 清理失败不影响主流程
            Log.Error(ex, "❌ 清理排序数据失败");
        }
    }

    /// <summary>
    /// A phone matches if any term occurs in its lowercased diskName or in its resourceId as text.
    /// Terms are not lowercased here, so a term must already be lowercase to match a name. An empty
    /// term array matches nothing, and the term "a1" matches the disk name "PhoneA1".
    /// </summary>
    private List<PhoneItemViewModel> SearchPhone(string[] search)
    {
        var sourceList = RawVMList.Where(x => search.Any(y =>
            x.Phone.diskName.ToLower().Contains(y) || x.Phone.resourceId.ToString().Contains(y)));
            
        // NameAsc is not listed and falls to the default branch, which keeps RawVMList order;
        // these orderings use default comparers, not V.NaturalSortComparer.
        var result = phoneItemOrder switch
        {
            PhoneItemOrder.NameDesc => sourceList.OrderByDescending(x => x.Phone.diskName).ToList(),
            PhoneItemOrder.TimeAsc => sourceList.OrderBy(x => x.Phone.validTime).ToList(),
            PhoneItemOrder.TimeDesc => sourceList.OrderByDescending(x => x.Phone.validTime).ToList(),
            PhoneItemOrder.CreateTimeAsc => sourceList.OrderBy(x => x.Phone.ctime).ToList(),
            PhoneItemOrder.CreateTimeDesc => sourceList.OrderByDescending(x => x.Phone.ctime).ToList(),
            _ => sourceList.ToList()
        };
        return result;
    }

    /// <summary>
    /// Refreshes groups in place: view models missing from the server list are dropped, existing
    /// ones are renamed and new ones are appended. New group view models get no Source here.
    /// </summary>
    private async Task ReGetPhoneGroupList()
    {
        var res = await VLogic.GetMultiWindowMonitorGroupList();
        
        var groupList = res?.As<List<PhoneGroupModel>>("data") ?? [];
        var ids = new HashSet<int>(groupList.Select(x => x.id));
        // ToList snapshots the stale groups so PhoneGroupList can change inside the loop. For
        // example, local groups 1, 2, 3 and server groups 1, 3, 4 remove 2, update 1 and 3, and
        // add 4.
        foreach (var item in PhoneGroupList.Where(x=>!ids.Contains(x.GroupId)).ToList())
        {
            // A group missing from groupItemMap is left in PhoneGroupList.
            if (!groupItemMap.TryGetValue(item.GroupId, out var groupVM))
            {
                continue;
            }
            groupItemMap.Remove(item.GroupId);
            PhoneGroupList.Remove(groupVM);
        }
        

        foreach (var item in groupList)
        {
            if (groupItemMap.TryGetValue(item.id, out var groupVM))
            {
                groupVM.GroupId = item.id;
                groupVM.GroupName = item.groupName;
                continue;
            }
            groupVM = new MultiWinMonitorGroupViewModel()
            {
                GroupId = item.id,
                GroupName = item.groupName,
            };
            groupItemMap.Add(item.id, groupVM);
            PhoneGroupList.Add(groupVM);
        }
    }

    /// <summary>
    /// Merges a new fetch into the existing view models instead of rebuilding them; an empty fetch
    /// returns at once and leaves every list as it is.
    /// </summary>
    private async ValueTask ReGetPhoneData()
    {
        var rawPhoneList = await GetRawPhoneData();
        if (rawPhoneList.Count == 0)
        {
            return;
        }

        var rawdataIds = new HashSet<long>();
        foreach (var x in rawPhoneList.Select(x=>x.id))
        {
            rawdataIds.Add(x);
        }

        // Phones whose ids are gone from the fetch are removed from RawVMList, from every group's
        // Source and UserCards, and from the tile list; the snapshot lets RawVMList change inside
        // the loop.
        foreach (var item in RawVMList.Where(x=>!rawdataIds.Contains(x.Phone.id)).ToList())
        {
            RawVMList.Remove(item);
            foreach (var x in PhoneGroupList)
            {
                x.Source?.Remove(item);
                x.UserCards?.Remove(item);
            }

            if (phoneItemMap != null && phoneItemMap.TryGetValue(item.Phone.id,out var phoneItem))
            {
                PhoneItemList.Remove(phoneItem);
            }
        }
       
        
        // Both lookups are built after the removals but before this fetch's additions: allDic
        // tells new phones from known ones, and groupDic holds the phones present in any group
        // Source.
        var allDic = RawVMList.ToImmutableDictionary(x => x.Phone.id);
        var groupDic = new Dictionary<long, PhoneItemViewModel>();
        foreach (var x in PhoneGroupList)
        {
            // Union compares key-value pairs, so ToDictionary throws if one id maps to two
            // different view models.
            groupDic = groupDic.Union(x.Source?.ToDictionary(v=>v.Phone.id) ?? [])
                .ToDictionary(z => z.Key, z => z.Value);
        }

        rawPhoneList.ForEach(phone =>
        {
            if(!allDic.TryGetValue(phone.id, out var phoneVM))
            {
                // A new phone gets a view model, wired to PhoneSelectedChanged through
                // PhoneSelected, and a tile from CreateMonitorItemVM.
                phoneVM = new PhoneItemViewModel(phone);
                phoneVM.PhoneSelected = PhoneSelectedChanged;
                RawVMList.Add(phoneVM);
                PhoneItemList.Add(CreateMonitorItemVM(phoneVM));
            }
            
            // A phone found in no group (just moved, or its group deleted) gets the new data and
            // is added to the group of its new groupId.
            if (!groupDic.TryGetValue(phone.id,out _))
            {
                phoneVM.Phone = phone;
                // First throws unless PhoneGroupList has a group with the phone's groupId; the
                // return ends only this phone's step of the ForEach.
                PhoneGroupList.First(x => x.GroupId == phone.groupId).Source?.Add(phoneVM);
                PhoneGroupList.First(x => x.GroupId == phone.groupId).UserCards.Add(phoneVM);
                return;
            }
            
            // Here phoneVM.Phone still holds the old record, so its group id is compared with the
            // new one. When they match, the new data replaces it. Otherwise the phone is taken out
            // of its old group's Source, gets the new data and is added to its new group.
            switch (phoneVM.Phone.groupId)
            {
                // The case guard compares the group id of the old record with the fetched one.
                case var gid when gid == phone.groupId:
                {
                    phoneVM.Phone = phone;
                    break;
                }
                    
                default:
                {
                    // The old group is found by Source membership, not by the old groupId.
                    var groupVM = PhoneGroupList.FirstOrDefault(x => x.Source?.Contains(phoneVM) == true);
                    groupVM?.Source?.Remove(phoneVM);
                    phoneVM.Phone = phone;
                    PhoneGroupList.First(x => x.GroupId == phoneVM.Phone.groupId).Source?.Add(phoneVM);
                    PhoneGroupList.First(x => x.GroupId == phoneVM.Phone.groupId).UserCards.Add(phoneVM);
                    break;
                }
            }
        });

        // The map is rebuilt from the tile list, which now holds the tiles of new phones too.
        phoneItemMap = PhoneItemList.ToImmutableDictionary(x => x.PhoneVM.Phone.id);

        // Order values are reassigned from the fetch, then every group view and the all-phones
        // view are refreshed so that sorting and filtering see the new data.
        OrderPhone(rawPhoneList);
        ReLoadRawVMListData();
        foreach (var groupVM in PhoneGroupList)
        {
            groupVM.ReLoadRawVMListData();
            groupVM.GroupView.Refresh();
        }
        PhoneAllView.Refresh();
        ShowItems();
    }
}
