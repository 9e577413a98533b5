/*
 * Reconciles the monitor's phone view models with fresh device data, refreshes card-status
 * counters, polls devices that are waiting or in certain business states, and toggles multi-device
 * sync control. SetPhoneList and SetOrderPhoneMonitoringList follow the same pattern: drop view
 * models whose ids are gone, update surviving ones in place, add new ones, push changes to monitor
 * items through phoneItemMap, remove unreferenced groups, then refresh the PhoneItemList view.
 * Both share RawVMList, PhoneGroupList, groupItemMap, phoneItemMap and PhoneItemList.
 * MultiControlStart flips SyncOperateSelected between start and stop, and only the start path
 * calls the service and launches LoopSendWsCommandAsync.
 */
using ZalveLix.Business;
using ZalveLix.Controls;
using ZalveLix.Extensions;
using ZalveLix.Models;
using ZalveLix.Views;
using Serilog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;

namespace ZalveLix.ViewModels.CloudPhone
{
    public partial class MultiWinMonitorViewModel : ViewModelBase
    {
        /// <summary>
        /// Reconciles against a flat device list, where each device is routed to its group by
        /// groupId.
        /// </summary>
        public void SetPhoneList(List<CloudPhoneModel> list)
        {
            var ids = list.Select(x => x.id).ToHashSet();

            // Snapshot taken before removals and additions, so view models added later in this
            // call are not found by it. ToImmutableDictionary throws if RawVMList holds the same
            // id twice.
            var allDic = RawVMList.ToImmutableDictionary(x => x.Phone.id);

            // ToList copies the matches first, so removing from RawVMList while looping is
            // allowed.
            foreach (var item in RawVMList.Where(item => !ids.Contains(item.Phone.id)).ToList())
            {
                RawVMList.Remove(item);
            }

            // Guards against a group id appearing more than once in PhoneGroupList; each group is
            // reconciled only once.
            var processedIds = new HashSet<int>();

            foreach (var g in PhoneGroupList.Where(g => !processedIds.Contains(g.GroupId)).ToList())
            {
                // A group with no Source is skipped whole, so its devices are neither added to
                // RawVMList nor given monitor items in this pass.
                if (g.Source is null)
                {
                    continue;
                }

                // ToDictionary throws if one group's Source holds the same device id twice.
                var groupDic = g.Source.ToDictionary(x => x.Phone.id);

                foreach (var item in g.Source.Where(item => !ids.Contains(item.Phone.id)).ToList())
                {
                    g.Source.Remove(item);
                }

                // The lambda is async void, so ForEach does not wait for Refresh; the group
                // reorder below can run before monitor items finish refreshing, and an exception
                // inside Refresh is not observed here. Each group takes only its own devices, so a
                // device is reconciled once.
                list.Where(x => x.groupId == g.GroupId).ToList().ForEach(async x =>
                {
                    // Built up front but only stored on the paths that add it. When a device is
                    // new everywhere, RawVMList, the group Source and the monitor item all share
                    // this one instance.
                    var vm = new PhoneItemViewModel(x);

                    var isNewAdd = false;
                    // An existing view model keeps its identity; only its Phone is replaced.
                    if (allDic.TryGetValue(x.id, out var itemVM))
                    {
                        itemVM.Phone = x;
                    }
                    else
                    {
                        RawVMList.Add(vm);
                        isNewAdd = true;
                    }

                    // A device can already be in RawVMList but missing from this group, for
                    // example after moving groups. It then gets the fresh vm, a different instance
                    // from the one in RawVMList.
                    if (groupDic.TryGetValue(x.id, out var gItemVM))
                    {
                        gItemVM.Phone = x;
                    }
                    else
                    {
                        // The indexer throws KeyNotFoundException if groupItemMap has no entry for
                        // the group.
                        var groupVM = groupItemMap[x.groupId];
                        groupVM.Source ??= new List<PhoneItemViewModel>();
                        groupVM.Source.Add(vm);
                    }

                    // Only devices new to RawVMList get a monitor item, inserted at index 0 so the
                    // newest show first. A known device with no monitor item still gets none.
                    if (phoneItemMap is not null &&
                        phoneItemMap.TryGetValue(x.id, out var itemMonitorVM))
                    {
                        itemMonitorVM.PhoneVM.Phone = x;
                        await itemMonitorVM.Refresh(false);
                    }
                    else if (isNewAdd)
                    {
                        PhoneItemList.Insert(0, CreateMonitorItemVM(vm));
                    }
                });

                // The async lambda runs synchronously up to its first await, so all Source
                // additions are done before SetOrderData reads the group. Only the Refresh
                // continuations may still be pending.
                var map = new Dictionary<int, List<PhoneItemViewModel>>();
                map[g.GroupId] = g.Source;
                g.SetOrderData(map);

                processedIds.Add(g.GroupId);
            }

            // Groups with no device in the list are removed from both PhoneGroupList and
            // groupItemMap, including groups skipped above for having no Source.
            var usedGroupIds = list.Select(x => x.groupId).Distinct().ToHashSet();

            foreach (var item in PhoneGroupList.Where(item => !usedGroupIds.Contains(item.GroupId)).ToList())
            {
                PhoneGroupList.Remove(item);
                groupItemMap.Remove(item.GroupId);
            }

            // Refreshing the default view makes any sort or filter on PhoneItemList apply to the
            // changed items.
            CollectionViewSource.GetDefaultView(PhoneItemList).Refresh();
        }


        /// <summary>
        /// Same reconciliation driven by per-group order data. Each device is placed at its Order
        /// index, and SetOrderData receives the whole entry.
        /// </summary>
        public void SetOrderPhoneMonitoringList(List<GroupOrderData> orderList)
        {
            // Ids are gathered across all groups, so a device is kept if any group lists it.
            var ids = orderList.SelectMany(x => x.PhoneList).Select(x => x.Phone.id).ToHashSet();

            var allDic = RawVMList.ToImmutableDictionary(x => x.Phone.id);

            foreach (var item in RawVMList.Where(item => !ids.Contains(item.Phone.id)).ToList())
            {
                RawVMList.Remove(item);
            }

            foreach (var orderData in orderList)
            {
                // First throws if the order data names a group that PhoneGroupList does not contain.
                var g = PhoneGroupList.First(g => g.GroupId == orderData.GroupId);

                // Order data is applied before the Source check, so a group with no Source still
                // gets its order but none of its devices are reconciled.
                g.SetOrderData(orderData);

                if (g.Source is null)
                {
                    continue;
                }

                var groupDic = g.Source.ToDictionary(x => x.Phone.id);

                foreach (var item in g.Source.Where(item => !ids.Contains(item.Phone.id)).ToList())
                {
                    g.Source.Remove(item);
                }

                foreach (var x in orderData.PhoneList)
                {
                    var vm = new PhoneItemViewModel(x.Phone);

                    var isNewAdd = false;
                    if (allDic.TryGetValue(x.Phone.id, out var itemVM))
                    {
                        itemVM.Phone = x.Phone;
                    }
                    else
                    {
                        RawVMList.Add(vm);
                        isNewAdd = true;
                    }

                    if (groupDic.TryGetValue(x.Phone.id, out var gItemVM))
                    {
                        gItemVM.Phone = x.Phone;
                    }
                    else
                    {
                        // Placement uses the phone's own groupId rather than orderData.GroupId, so
                        // a device whose groupId differs from the group listing it lands in the
                        // other group.
                        var groupVM = groupItemMap[x.Phone.groupId];
                        groupVM.Source ??= new List<PhoneItemViewModel>();
                        groupVM.Source.Remove(vm);
                        // List.Insert accepts indexes from 0 to Count. With 3 items in Source,
                        // Order 0 to 3 works, and Order 5 throws ArgumentOutOfRangeException.
                        groupVM.Source.Insert(x.Order, vm);
                    }

                    if (phoneItemMap is not null &&
                        phoneItemMap.TryGetValue(x.Phone.id, out var itemMonitorVM))
                    {
                        itemMonitorVM.PhoneVM.Phone = x.Phone;
                        // Not awaited, unlike SetPhoneList's call. The loop moves on while each
                        // monitor item refreshes.
                        _ = itemMonitorVM.Refresh();
                    }
                    else if (isNewAdd)
                    {
                        PhoneItemList.Insert(0, CreateMonitorItemVM(vm));
                    }
                }
            }

            // Groups missing from orderList are dropped even if they still hold devices.
            var orderedGroupIds = orderList.Select(x => x.GroupId)
                       .ToHashSet();

            foreach (var item in PhoneGroupList.Where(item => !orderedGroupIds.Contains(item.GroupId)).ToList())
            {
                PhoneGroupList.Remove(item);
                groupItemMap.Remove(item.GroupId);
            }

            CollectionViewSource.GetDefaultView(PhoneItemList).Refresh();
        }

        /// <summary>
        /// Missing fields or a null result count as 0. Being async void, any exception from the
        /// request cannot be caught by the caller.
        /// </summary>
        public async void CheckExpiringAsync()
        {
            var result = await VLogic.GetUserCardStatusList();
            ExpiringCount = result?.As<int>("dueNumber") ?? 0;
            MaintainCount = result?.As<int>("maintenanceNumber") ?? 0;
            FaultCount = result?.As<int>("faultNumber") ?? 0;
            if (V.MainWindow.VM is not null)
            {
                // The renewal tip shows only when at least one card is expiring.
                V.MainWindow.VM.IsRenewalTip = ExpiringCount > 0 ? Visibility.Visible : Visibility.Collapsed;
            }
            if (V.MainWindow.VM is not null)
            {
                V.MainWindow.VM.RenewalCount = ExpiringCount;
            }
        }

        /// <summary>
        /// 定时检查云设备状态
        /// 时间间隔 15 秒
        /// </summary>
        public async void ReStartAndRecoveryLoop()
        {
            // The flag keeps a second call from starting a parallel loop while one is running.
            if (isRebootAndRecoveryLoop) return;
            isRebootAndRecoveryLoop = true;
            Log.Information("ReStartAndRecoveryLoop 开始 {0}", isRebootAndRecoveryLoop);
            var ts = TimeSpan.FromSeconds(15);

            int i = 0;
            // The first check happens only after one 15-second delay. The loop ends when the view
            // unloads or no device still needs checking.
            while (true)
            {
                await Task.Delay(ts);
                Log.Information("ReStartAndRecoveryLoop 等待 {0} {1}", ts, i);

                if (View?.IsLoaded is not true)
                {
                    Log.Information("ReStartAndRecoveryLoop Unloaded退出");
                    break;
                }

                // With phoneItemMap null, list is null and the loop ends.
                var list = this.phoneItemMap
                               ?.Values
                               .Where(x => x.PhoneVM.IsWaiting || x.PhoneVM.Phone.businessStatus is 8 or 9)
                               .ToList();

                Log.Information("ReStartAndRecoveryLoop Count {0}", list?.Count);

                if (list is null || list.Count == 0) break;

                foreach (var item in list)
                {
                    Log.Information("ReStartAndRecoveryLoop Before {0} {1} {2} {3} {4}",
                        item.PhoneVM.Phone.diskName,
                        item.PhoneVM.Phone.userCardId,
                        item.PhoneVM.Phone.businessStatus,
                        item.MountState,
                        item.ImageUrl);

                    // Checks run one after another, so a pass takes the sum of all checks plus the
                    // 15-second wait.
                    await item.CheckStatus();

                    Log.Information("ReStartAndRecoveryLoop After {0} {1} {2} {3} {4}",
                        item.PhoneVM.Phone.diskName,
                        item.PhoneVM.Phone.userCardId,
                        item.PhoneVM.Phone.businessStatus,
                        item.MountState,
                        item.ImageUrl);
                }

                i++;
            }

            // Clearing the flag lets a later call start the loop again.
            isRebootAndRecoveryLoop = false;
            Log.Information("ReStartAndRecoveryLoop 结束 {0}", isRebootAndRecoveryLoop);
        }

        /// <summary>
        /// mode other than 0 skips the batch-mode and two-device checks, letting callers toggle sync
        /// without those prompts.
        /// </summary>
        public async void MultiControlStart(int mode = 0)
        {
            // In mode 0 without batch mode, both answers return. Accepting only switches to
            // selection mode, so sync does not start from this call.
            if (!BatchModeChecked &&
                mode == 0)
            {
                var res = VMessageDialogViewModel.ShowDialog("提示", "未选择设备是否切换到选择模式选择设备");
                if (res is true)
                {
                    BatchModeChecked = true;
                    PhoneItemBatchMode();
                    return;
                }
                else
                {
                    return;
                }
            }

            // The first entry of this ordered selection becomes the sync master below.
            var list = OrderPhoneSelectedList();

            if (list.Count <= 1 && mode == 0)
            {
                VMessageDialogViewModel.ShowDialog("提示", "选中两台以上的设备才能进行同步操作");
                return;
            }

            if (!SyncOperateSelected)
            {
                SyncOperateSelected = true;
                SyncOperateAllEnabled = false;
                BtnSyncOpText = "关闭同步";

                // All monitor items are disabled, then only selected devices are re-enabled and
                // flagged for sync.
                foreach (var item in PhoneItemList)
                {
                    item.Enabled = false;
                }

                foreach (var item in list)
                {
                    if (item.Selected)
                    {
                        item.IsSynchronize = true;
                        item.Enabled = true;
                    }
                }

                // With mode other than 0 the count check is skipped, so an empty selection makes
                // First throw here.
                var vm = list.First();

                // Every open media window except the master's is closed. Invoke runs each Close on
                // that window's dispatcher and waits for it.
                foreach (var win in V.OpenedWindows.Where(x => x.Key != vm.PhoneVM.Phone.id).Select(x => x.Value).ToList())
                {
                    win.Dispatcher.Invoke(((VMediaChannelView)win).ViewModel.Close);
                }

                SetMainSyncOp(vm);
            }
            else
            {
                // If the button already shows the idle label, the stop path leaves without any
                // teardown.
                if (BtnSyncOpText == "同步操作")
                {
                    return;
                }

                SyncOperateAllEnabled = true;
                SyncOperateSelected = false;
                BtnSyncOpText = "同步操作";

                // Each selected device drops its master link and resumes its preview image.
                foreach (var item in list)
                {
                    item.IsSynchronize = false;

                    item.SetMaster(null);

                    item.StartPreviewImage();
                }

                foreach (var item in PhoneItemList)
                {
                    item.Enabled = true;
                }

                if (MainMonitorSyncVM is not null)
                {
                    // 复原
                    MainMonitorSyncVM.StartPreviewImage();

                    // If the master's media window is open, its sync flag is cleared and control
                    // sending is unpaused on that window's dispatcher.
                    if (V.OpenedWindows.TryGetValue(MainMonitorSyncVM.PhoneVM.Phone.id, out var win))
                    {
                        var view = (VMediaChannelView)win;
                        view.Dispatcher.Invoke(() =>
                        {
                            if (view.ViewModel is not null)
                            {
                                view.ViewModel.IsSynchronize = false;
                                view.ViewModel.SetPauseSendControl(false);
                            }
                        });
                    } 

                    if (MainMediaSyncVM?.ClipboardViewModel is not null)
                    {
                        // The clipboard view goes back to counting a single device before the
                        // master references are cleared.
                        MainMediaSyncVM.ClipboardViewModel.SyncOpDeviceCount = 1;
                    }
                    MainMediaSyncVM = null;
                    MainMonitorSyncVM = null;
                }

                return;
            }

            // 发送控制
            try
            {
                // The UI is already in sync state when this request runs. On failure only a log
                // entry is written and that state is kept.
                var result = await VLogic.MultiControlStart(list.Select(x => x.PhoneVM.Phone.userCardId).ToList());
                if (result?.IsSuccess is not true)
                {
                    Log.Error("MultiControlStart Fail：{0}", result?.msg ?? "");
                    return;
                }

                var model = result.As();
                if (model is null)
                {
                    Log.Error("MultiControlStart Fail：{0}", "model is null");
                    return;
                }

                // Not awaited, so the catch below only sees exceptions thrown before the returned
                // task starts running on its own.
                _ = LoopSendWsCommandAsync(model);
            }
            catch (Exception exception)
            {
                Log.Error(exception, nameof(LoopSendWsCommandAsync));
            }
        }
    }
}
