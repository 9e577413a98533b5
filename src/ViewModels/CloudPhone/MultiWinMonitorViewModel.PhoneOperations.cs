/*
 * Runs the single-device and batch actions of the multi-window monitor: sorting the phone lists,
 * opening the device popups, restart, factory reset, rename, device change, moving devices between
 * groups, copying IDs and opening the batch dialogs. The methods share view-model state.
 * IsSingleDevicePopup and PopupViewModel drive the device popup, phoneItemMap maps a phone id to
 * its monitor item, PhoneSelectedList holds the batch selection and phoneItemOrder holds the
 * current sort. MovePhoneList is filled by a PhoneOpenGroupList overload and read later by
 * MoveDeviceGroup, so those two must run in that order. Restart and reset mark the item as waiting
 * for a fixed delay, then restore it unless something else already has.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Messaging;
using ZalveLix.Business;
using ZalveLix.Enums;
using ZalveLix.Foundation;
using ZalveLix.Models;
using ZalveLix.WindowViews;

namespace ZalveLix.ViewModels.CloudPhone
{
    public partial class MultiWinMonitorViewModel : ViewModelBase
    {
        /// <summary>
        /// Sets the list order from an integer mode. It saves the mode in the user options, sorts
        /// RawVMList, re-applies the sort descriptions of the monitor item view, the all-phones
        /// view and every group view, then persists the options to SQLite.
        /// </summary>
        public async void PhoneListOrder(int mode)
        {
            // The order popup is closed first. Each awaited Task.Delay then resumes on the UI
            // context, which gives the dispatcher a short turn to process pending work, such as
            // the popup closing, between steps.
            this.IsOrderPopup = false;

            // 设置更改到配置中
            await Task.Delay(10);
            // The raw integer is stored, not the enum. A mode that matches none of the six cases
            // leaves RawVMList in its current order.
            V.UserOptions.PhoneListOrder = mode;

            // 对绑定本地的排序集合资源进行排序
            phoneItemOrder = (PhoneItemOrder)mode;
            switch (phoneItemOrder)
            {
                case PhoneItemOrder.NameAsc:
                    // Every case uses ascending OrderBy, so the key property picked from Phone
                    // alone decides the resulting order, including for the Desc modes.
                    RawVMList = RawVMList.OrderBy(x => x.Phone.DiskNameOrderAsc).ToList();
                    break;
                case PhoneItemOrder.NameDesc:
                    RawVMList = RawVMList.OrderBy(x => x.Phone.DiskNameOrderDesc).ToList();
                    break;
                case PhoneItemOrder.TimeAsc:
                    RawVMList = RawVMList.OrderBy(x => x.Phone.ValidTimeOrderAsc).ToList();
                    break;
                case PhoneItemOrder.TimeDesc:
                    RawVMList = RawVMList.OrderBy(x => x.Phone.ValidTimeOrderDesc).ToList();
                    break;
                case PhoneItemOrder.CreateTimeAsc:
                    RawVMList = RawVMList.OrderBy(x => x.Phone.CreateTimeOrderAsc).ToList();
                    break;
                case PhoneItemOrder.CreateTimeDesc:
                    RawVMList = RawVMList.OrderBy(x => x.Phone.CreateTimeOrderDesc).ToList();
                    break;
            }

            // Called only after RawVMList has been replaced by the newly sorted list.
            ReLoadRawVMListData();

            // 刷新视图
            await Task.Delay(10);
            // Every monitor item is hidden, the sort description is swapped and the view
            // refreshed, then every item is shown again and the view refreshed a second time.
            foreach (var item in PhoneItemList)
            {
                MonitorItemVisibility(item, false);
            }

            PhoneMonitorItemView.Refresh();
            PhoneMonitorItemView.SortDescriptions.Clear();
            // The monitor item view takes its sort from phoneItemSortTypeMap. The all-phones view
            // and the group views use phoneSortTypeMap, both keyed by the same phoneItemOrder.
            PhoneMonitorItemView.SortDescriptions.Add(phoneItemSortTypeMap[phoneItemOrder]);

            foreach (var item in PhoneItemList)
            {
                MonitorItemVisibility(item, true);
            }

            PhoneMonitorItemView.Refresh();

            await Task.Delay(10);
            // The all-phones view and each group view are cleared before adding, so exactly one
            // sort description remains on each.
            PhoneAllView.SortDescriptions.Clear();
            PhoneAllView.SortDescriptions.Add(phoneSortTypeMap[phoneItemOrder]);
            PhoneAllView.Refresh();

            await Task.Delay(10);
            PhoneGroupList.ForEach(x =>
            {
                x.GroupView.SortDescriptions.Clear();
                x.GroupView.SortDescriptions.Add(phoneSortTypeMap[phoneItemOrder]);
                x.GroupView.Refresh();
            });

            // The options are written only after all views are re-sorted, so a failure earlier in
            // the method skips persisting the new order.
            await VSQLite.InsertAsync(V.UserOptions);
        }

        /// <summary>
        /// 只有特殊情况下才会调用
        /// 比如从历史中回来
        /// 或者自己分组中移动设备了
        /// </summary>
        async Task RefreshOrder()
        {
            // Clears the sort on all three kinds of views before re-adding it, with a 30 ms pause
            // between steps (six pauses, 180 ms in total). Clearing and then re-adding with a
            // Refresh makes each view place again the items whose sort keys changed.
            PhoneMonitorItemView.SortDescriptions.Clear();
            PhoneMonitorItemView.Refresh();

            await Task.Delay(30);
            PhoneAllView.SortDescriptions.Clear();
            PhoneAllView.Refresh();

            await Task.Delay(30);
            PhoneGroupList.ForEach(x =>
            {
                x.GroupView.SortDescriptions.Clear();
                x.GroupView.Refresh();
            });

            await Task.Delay(30);
            PhoneMonitorItemView.SortDescriptions.Add(phoneItemSortTypeMap[phoneItemOrder]);
            PhoneMonitorItemView.Refresh();

            await Task.Delay(30);
            PhoneAllView.SortDescriptions.Add(phoneSortTypeMap[phoneItemOrder]);
            PhoneAllView.Refresh();

            await Task.Delay(30);
            PhoneGroupList.ForEach(x =>
            {
                // The group views are cleared again here before adding, so a group view never ends
                // up with two sort descriptions.
                x.GroupView.SortDescriptions.Clear();
                x.GroupView.SortDescriptions.Add(phoneSortTypeMap[phoneItemOrder]);
                x.GroupView.Refresh();
            });
        }


        /// <summary>
        /// 打开设备单机菜单
        /// </summary>
        /// <param name="phone"></param>
        /// <param name="e"></param>
        public void OpenSingleDevicePopup(CloudPhoneModel phone, MouseButtonEventArgs e)
        {
            // The cast throws InvalidCastException if the event source is not a FrameworkElement.
            SingleDeviceTargetPopup = (FrameworkElement)e.Source;

            // When phoneItemMap is null, the null-conditional call gives null and the comparison
            // with true is false. The same happens for an unknown id, and in both cases
            // PopupViewModel keeps its previous value while the popup still opens.
            if (phoneItemMap?.TryGetValue(phone.id, out var item) == true)
            {
                PopupViewModel = item.PhoneVM;
            }

            this.IsSingleDevicePopup = true;
            // Marks the mouse event handled so it stops routing to parent elements.
            e.Handled = true;
        }


        /// <summary>
        /// 批量模式时不打开，让外部调用排除异常后打开
        /// </summary>
        /// <param name="vm"></param>
        /// <param name="e"></param>
        public async void OpenSingleDevicePopup(PhoneItemViewModel vm, MouseButtonEventArgs e)
        {
            // In batch mode this overload does nothing; the popup is not opened and the view model
            // is not selected.
            if (BatchModeChecked)
            {
                return;
            }

            this.SingleDeviceTargetPopup = (FrameworkElement)e.Source;

            this.PopupViewModel = vm;
            // The view model is marked selected before the 200 ms pause and the popup opens after
            // it. Unlike the other overload, this one leaves e.Handled unset.
            vm.IsSelected = true;

            await Task.Delay(200);
            this.IsSingleDevicePopup = true;
        }


        /// <summary>
        /// 复制云机id到剪贴板
        /// </summary>
        /// <param name="vm"></param>
        public void PhoneCopyID(PhoneItemViewModel vm)
        {
            this.IsSingleDevicePopup = false;

            // Copies resourceId, not the numeric id used everywhere else in this class.
            Clipboard.SetDataObject($"{vm.Phone.resourceId}");
            VToastBox.ShowSuccess("复制成功");
        }

        /// <summary>
        /// 重启设备
        /// </summary>
        /// <param name="vm"></param>
        public async void PhoneRestart(PhoneItemViewModel vm)
        {
            this.IsSingleDevicePopup = false;

            // ShowDialog returns a nullable bool, so both false and null cancel the restart.
            if (VMessageDialogViewModel.ShowDialog("重启设备", $@"重启设备预计需要1-3分钟，是否开始重启？") != true) return;

            // The reboot call takes an array of ids; here it holds the single device.
            var rest = await VLogic.Reboot(new[] { vm.Phone.id });

            if (rest is not null && rest.success)
            {
                VToastBox.ShowSuccess("重启成功");

                // On success the mapped item is put into a waiting state with businessStatus 8 and
                // an empty sn. After 60 seconds, if the status is already 0 and IsWaiting is
                // already false, the method returns without refreshing. Otherwise it forces status
                // 0, clears waiting and refreshes the item.
                if (phoneItemMap != null && phoneItemMap.TryGetValue(vm.Phone.id, out var item))
                {
                    // 等待对应时间后恢复
                    item.PhoneVM.IsWaiting = true;
                    item.PhoneVM.WaitText = "设备重启中\n预计需要1-3分钟";

                    item.PhoneVM.Phone.businessStatus = 8;
                    item.PhoneVM.Phone.sn = "";
                    await Task.Delay(60000);
                    // Both conditions must hold to skip the restore. For example, status 0 while
                    // still waiting falls through and refreshes.
                    if (item.PhoneVM.Phone.businessStatus == 0 && item.PhoneVM.IsWaiting == false)
                    {
                        return;
                    }

                    item.PhoneVM.Phone.businessStatus = 0;
                    item.PhoneVM.IsWaiting = false;
                    await item.Refresh(false);
                }
            }
            else
            {
                // Shows the server message when there is one; a null result or a null message
                // falls back to the default text.
                VToastBox.ShowError(rest?.msg ?? "重启失败");
            }
        }


        /// <summary>
        /// 打开设备
        /// </summary>
        /// <param name="vm"></param>
        /// <param name="e"></param>
        public void PhoneOpen(PhoneItemViewModel vm, MouseButtonEventArgs e)
        {
            this.IsSingleDevicePopup = false;

            // An already opened stream window for this phone id is brought to the front on its own
            // dispatcher, and the method returns without consulting phoneItemMap.
            if (V.OpenedWindows.TryGetValue(vm.Phone.id, out var window))
            {
                window.Dispatcher.Invoke(() =>
                {
                    // A minimized window is restored to Normal; otherwise Show is called so a
                    // hidden window becomes visible. Activate then runs in both cases.
                    if (window.WindowState == WindowState.Minimized)
                    {
                        window.WindowState = WindowState.Normal;
                    }
                    else
                    {
                        window.Show();
                    }

                    window.Activate();
                });

                return;
            }

            // A null map or an unknown id ends the call silently.
            if (phoneItemMap is null || phoneItemMap.TryGetValue(vm.Phone.id, out var item) is false)
            {
                return;
            }

            // Synchronized items go through SetMainSyncOp instead of opening their own stream
            // window.
            if (item.IsSynchronize)
            {
                SetMainSyncOp(item);
            }
            else
            {
                item.ClickOpenStreamWindow(e);
            }
        }


        /// <summary>
        /// 支持双击进入设备
        /// </summary>
        /// <param name="vm"></param>
        /// <param name="e"></param>
        public void PhoneDoubleClickOpen(PhoneItemViewModel vm, MouseButtonEventArgs e)
        {
            // ClickCount is 1 for a single click, so only the second and later clicks of a
            // multi-click open the device.
            if (e.ClickCount < 2)
            {
                return;
            }

            PhoneOpen(vm, e);
        }


        /// <summary>
        /// 更改设备名称
        /// </summary>
        /// <param name="vm"></param>
        public void PhoneUpdateName(PhoneItemViewModel vm)
        {
            this.IsSingleDevicePopup = false;

            // 获取的云机不能改名称
            if (vm.Phone.authPhone != "0")
            {
                VToastViewModel.Show("获取的云机不能修改名称");
                return;
            }

            var data = new UpdateDiskNameViewModel()
            {
                Item = vm,
                DiskName = vm.Phone.diskName
            };

            // The rename dialog gets the view model itself as Item together with the current disk
            // name.
            if (ZalveLix.Views.VDialogPageView.ShowDialog(new ZalveLix.Views.CloudPhone.UpdateDiskNameView(data)) == true)
            {
                // 立即改变名称
                if (phoneItemMap != null && phoneItemMap.TryGetValue(vm.Phone.id, out var item))
                {
                    // Copies whatever vm.Phone.diskName holds after the dialog into both the
                    // mapped item's Phone and its DiskName property. This updates the shown name
                    // before ReGetPhoneName runs.
                    item.PhoneVM.DiskName = item.PhoneVM.Phone.diskName = vm.Phone.diskName;
                }

                ReGetPhoneName();
            }
        }


        /// <summary>
        /// 更换设备
        /// </summary>
        /// <param name="vm"></param>
        public async void PhoneChangeDevice(PhoneItemViewModel vm)
        {
            this.IsSingleDevicePopup = false;

            if (VMessageDialogViewModel.ShowDialog("更换设备", "更换设备将会清理该云手机的所有数据，并更换IP\n地址") != true) return;

            // An open stream window for the device is closed on its dispatcher before the change
            // request is sent. The null-conditional call skips a null entry.
            if (V.OpenedWindows.TryGetValue(vm.Phone.id, out var window))
            {
                window?.Dispatcher.Invoke(window.Close);
            }

            // The request carries only the phone id, with the three other fields as empty strings.
            var response = await Http.PostAsync(ApiUri.ChangePhone, new ChangePhoneRequest(vm.Phone.id, "", "", "").Json(), V.AuthorizationHeader);
            var rest = response.Json<ApiResult>();
            if (rest?.IsSuccess == true)
            {
                VToastBox.ShowSuccess("更换成功");

                // After a one-second pause the phone object is fetched again. vm.Phone is replaced
                // only when the fetch succeeds and yields a non-null phone, but the item is
                // refreshed in either case.
                await Task.Delay(1000);
                if (phoneItemMap != null && phoneItemMap.TryGetValue(vm.Phone.id, out var item))
                {
                    var phoneRes = await VLogic.GetPhoneObj(vm.Phone.id);
                    if (phoneRes?.IsSuccess == true)
                    {
                        var phone = phoneRes.As();
                        if (phone != null)
                        {
                            vm.Phone = phone;
                        }
                    }

                    await item.Refresh(false);
                }
            }
            else
            {
                VToastBox.ShowError(rest?.msg ?? "更换失败");
            }
        }

        /// <summary>
        /// 云机授权
        /// </summary>
        /// <param name="vm"></param>
        public void PhoneAuthDevice(PhoneItemViewModel vm)
        {
            this.IsSingleDevicePopup = false;

            // The device id goes into the auth page's static DefaultId before navigating, so it is
            // already set when ToDeviceAuth runs.
            ZalveLix.Pages.CloudPhone.Auth.DefaultId = vm.Phone.id;
            V.MainWindow.VM.ToDeviceAuth();
        }

        /// <summary>
        /// 安装APK应用
        /// </summary>
        /// <param name="vm"></param>
        public void PhoneInstallApk(PhoneItemViewModel vm)
        {
            this.IsSingleDevicePopup = false;

            // The push dialog takes a list of card ids; here the list holds only this device.
            var data = new List<long> { vm.Phone.id };
            ZalveLix.Views.VDialogPageView.ShowDialog(new ZalveLix.Views.CloudPhone.BatchFilePushView(new BatchFilePushViewModel() { FileType = 1, CardIds = data }));
        }

        /// <summary>
        /// 恢复出厂
        /// </summary>
        /// <param name="vm"></param>
        public async void PhoneReset(PhoneItemViewModel vm)
        {
            this.IsSingleDevicePopup = false;

            // Uses the same confirm, call and wait flow as PhoneRestart.
            if (VMessageDialogViewModel.ShowDialog("恢复出厂", "即将对你选择的1台云手机进行恢复出厂设置，将会\n清空云手机的所有数据，是否开始恢复") != true) return;

            var rest = await VLogic.RestoreFactory(new[] { vm.Phone.id });

            if (rest is not null && rest.success)
            {
                VToastBox.ShowSuccess("恢复出厂成功");

                if (phoneItemMap != null && phoneItemMap.TryGetValue(vm.Phone.id, out var item))
                {
                    // 等待对应时间后恢复
                    item.PhoneVM.IsWaiting = true;
                    item.PhoneVM.WaitText = "设备重置中\n预计需要1-3分钟";

                    // Uses businessStatus 9 where restart uses 8. The 60-second wait and the
                    // restore check are otherwise the same.
                    item.PhoneVM.Phone.businessStatus = 9;
                    item.PhoneVM.Phone.sn = "";
                    await Task.Delay(60000);
                    if (item.PhoneVM.Phone.businessStatus == 0 && item.PhoneVM.IsWaiting == false)
                    {
                        return;
                    }

                    item.PhoneVM.Phone.businessStatus = 0;
                    item.PhoneVM.IsWaiting = false;
                    await item.Refresh(false);
                }
            }
            else
            {
                VToastBox.ShowError(rest?.msg ?? "恢复出厂失败");
            }
        }


        /// <summary>
        /// 打开移动分组列表菜单  单个设备打开菜单
        /// </summary>
        /// <param name="vm"></param>
        /// <param name="menu"></param>
        public void PhoneOpenGroupList(PhoneItemViewModel vm, Border menu)
        {
            this.MoveGroupTargetPopup = menu;
            // MovePhoneList is cleared and given only this phone, so MoveDeviceGroup acts on this
            // single device.
            this.MovePhoneList.Clear();
            this.MovePhoneList.Add(vm.Phone);

            // Popup offsets for the single-device menu; the batch menu uses its own offsets.
            this.GroupHorizontalOffset = 155.0;
            this.GroupVerticalOffset = 34.0;

            this.IsMoveGroupPopup = true;
        }


        /// <summary>
        /// 打开移动分组列表菜单  其他选中设备打开菜单
        /// </summary>
        public void PhoneOpenGroupList(Border menu)
        {
            // The batch menu opens only when SelectTipsAndBatch returns true.
            if (!SelectTipsAndBatch())
            {
                return;
            }

            this.MoveGroupTargetPopup = menu;

            this.GroupHorizontalOffset = 132.0;
            this.GroupVerticalOffset = 30.0;

            // Replaces MovePhoneList with a new list of the selected phones, in
            // PhoneSelectedList.Values order.
            this.MovePhoneList = PhoneSelectedList.Values
                .Select(x => x.PhoneVM.Phone)
                .ToList();

            this.IsMoveGroupPopup = true;
        }


        /// <summary>
        /// Moves every phone in MovePhoneList to the given group. The list must have been filled by
        /// a PhoneOpenGroupList overload; an empty list returns before any request is made.
        /// </summary>
        public async void MoveDeviceGroup(MultiWinMonitorGroupViewModel vm)
        {
            this.IsSingleDevicePopup = false;
            this.IsMoveGroupPopup = false;

            // 批量菜单中的移动分组按钮不会关闭，需要手动设置
            this.BatchOpPopup = false;

            var count = MovePhoneList.Count;
            if (count == 0)
            {
                return;
            }

            // All ids go in one request; a failure leaves every phone's groupId unchanged.
            var rest = await VLogic.MoveMultiWindowMonitorGroupData(vm.GroupId, MovePhoneList.Select(x => x.id).ToList());

            if (rest is null || !rest.IsSuccess)
            {
                // When rest is null, the text after the newline is empty.
                VToastViewModel.Show($"移动到分组【{vm.GroupName}】失败！{Environment.NewLine}{rest?.msg}");
                return;
            }

            VToastViewModel.Show($"移动到分组【{vm.GroupName}】成功！");

            MovePhoneList.ForEach(x =>
            {
                // The old group is looked up by groupId before it is overwritten below. The phone
                // is removed from both that group's Source and its UserCards. Reversing the order
                // would search the target group instead.
                if (groupItemMap.TryGetValue(x.groupId, out var group))
                {
                    var exItem = group.Source.FirstOrDefault(y => y.Phone.id == x.id);
                    if (exItem != null)
                    {
                        group.Source.Remove(exItem);
                    }

                    var exCardItem = group.UserCards.FirstOrDefault(y => y.Phone.id == x.id);
                    if (exCardItem != null)
                    {
                        group.UserCards.Remove(exCardItem);
                    }
                }

                x.groupId = vm.GroupId;
                x.groupName = vm.GroupName;
            });
            // The list is cleared after the move, so a repeated call without reopening the menu
            // returns early on count 0.
            MovePhoneList.Clear();
            await ReGetPhoneData();
        }


        public async void RemoveGroup(MultiWinMonitorGroupViewModel model)
        {
            // The confirmation text is built from inline runs, with the delete word colored red.
            if (VMessageDialogViewModel.ShowDialog("移除分组", new List<Inline>
            {
                new Run("是否要"),
                new Run("删除") {Foreground = "#FE5C5B".Brush()},
                new Run("这个分组"), }
                ) != true) return;

            var rest = await VLogic.DelMultiWindowMonitorGroupOp(model.GroupId);

            if (rest?.IsSuccess == true)
            {
                // Reloads the data before the success toast is shown.
                this.ReLoadData();

                VToastBox.ShowSuccess("移除成功");
            }
            else
            {
                VToastBox.ShowError(rest?.msg ?? "移除失败");
            }
        }


        public async void AddGroup()
        {
            var data = new EditGroupViewModel()
            {
                Title = "添加分组"
            };
            // The group list is fetched again only when the add dialog returns true.
            if (ZalveLix.Views.VDialogPageView.ShowDialog(new ZalveLix.Views.CloudPhone.EditGroupView(data)) == true)
            {
                await ReGetPhoneGroupList();
            }
        }

        public void UpdateGroupName(MultiWinMonitorGroupViewModel model)
        {
            // A null GroupName is shown as an empty string. This method does not reload anything
            // itself, whatever the dialog returns.
            var data = new EditGroupViewModel()
            {
                Group = model,
                Title = "修改分组名称",
                Name = model.GroupName ?? "",
            };

            ZalveLix.Views.VDialogPageView.ShowDialog(new ZalveLix.Views.CloudPhone.EditGroupView(data));
        }


        /// <summary>
        /// 某分组设备 复制ID
        /// </summary>
        /// <param name="vm"></param>
        public void BatchCopyId(MultiWinMonitorGroupViewModel vm)
        {
            // A null or empty Source gives a warning instead of copying an empty string.
            if (vm.Source is null || vm.Source.Count == 0)
            {
                VToastBox.ShowWarning("当前分组没有云机");
                return;
            }

            var copyTxt = vm.Source.Select(x => x.Phone.resourceId).ToList();
            // Resource IDs are joined with commas; for example, three devices give "a,b,c".
            Clipboard.SetDataObject($"{string.Join(',', copyTxt)}");
            VToastBox.ShowSuccess("复制成功");
        }

        /// <summary>
        /// 选中设备 复制ID
        /// </summary>
        public void BatchCopyId()
        {
            if (!SelectTipsAndBatch())
            {
                return;
            }

            var copyTxt = PhoneSelectedList.Values.Select(x => x.PhoneVM.Phone.resourceId).ToList();

            Clipboard.SetDataObject($"{string.Join(',', copyTxt)}");
            VToastBox.ShowSuccess("复制成功");
        }


        /// <summary>
        /// 批量改名操作
        /// </summary>
        /// <param name="item"></param>
        /// <param name="mode"></param>
        public void BatchUpdateDiskName(MultiWinMonitorGroupViewModel item, string mode)
        {
            // Only renamable devices (authPhone "0") are counted, so a group holding only
            // authorized devices shows the empty-group warning. Both modes take only those devices.
            var idList = item.Source?.Where(x => x.Phone.authPhone == "0").Select(x => x.Phone.id).ToList() ?? new List<long>();
            if (idList.Count == 0)
            {
                VToastBox.ShowWarning("当前分组没有云机");
                return;
            }

            // Modes other than "1" and "2" fall through the switch and do nothing.
            switch (mode)
            {
                case "1":
                    {
                        // Mode "1" passes only the ids to the batch-name dialog.
                        var data = new UpdateDiskNameBatchViewModel()
                        {
                            IdList = idList
                        };

                        if (ZalveLix.Views.VDialogPageView.ShowDialog(new ZalveLix.Views.CloudPhone.UpdateDiskNameBatchView(data)) == true)
                        {
                            ReGetPhoneName();
                        }
                        break;
                    }
                case "2":
                    {
                        // Mode "2" passes the renamable view models themselves, filtered again
                        // from Source with the same authPhone test.
                        var data = new BatchUpdateDiskNameViewModel(item.Source?.Where(x => x.Phone.authPhone == "0").ToList());
                        if (ZalveLix.Views.VDialogPageView.ShowDialog(new ZalveLix.Views.CloudPhone.BatchUpdateDiskNameView(data)) == true)
                        {
                            ReGetPhoneName();
                        }

                        break;
                    }
            }
        }

        /// <summary>
        /// 批量选中设备改名操作
        /// </summary>
        /// <param name="mode"></param>
        public void BatchUpdateDiskName(string mode)
        {
            if (!SelectTipsAndBatch())
            {
                return;
            }

            switch (mode)
            {
                case "1":
                    {
                        // Mode "1" here takes the selected devices in PhoneSelectedList.Values
                        // order, while mode "2" below goes through OrderPhoneSelectedList.
                        var idList = PhoneSelectedList.Values.Where(x => x.PhoneVM.Phone.authPhone == "0").Select(x => x.PhoneVM.Phone.id).ToList() ?? new List<long>();

                        var data = new UpdateDiskNameBatchViewModel()
                        {
                            IdList = idList
                        };

                        if (ZalveLix.Views.VDialogPageView.ShowDialog(new ZalveLix.Views.CloudPhone.UpdateDiskNameBatchView(data)) == true)
                        {
                            ReGetPhoneName();
                        }
                        break;
                    }
                case "2":
                    {
                        var data = new BatchUpdateDiskNameViewModel(OrderPhoneSelectedList().Where(x => x.PhoneVM.Phone.authPhone == "0").Select(x => x.PhoneVM).ToList());
                        if (ZalveLix.Views.VDialogPageView.ShowDialog(new ZalveLix.Views.CloudPhone.BatchUpdateDiskNameView(data)) == true)
                        {
                            ReGetPhoneName();
                        }
                        break;
                    }
            }
        }


        /// <summary>
        /// 批量打开应用
        /// </summary>
        /// <param name="suffix"></param>
        public void BatchOperate(string suffix)
        {
            if (!SelectTipsAndBatch())
            {
                return;
            }

            // The suffix is forwarded unchanged, and the devices are passed in
            // OrderPhoneSelectedList order.
            var data = new CloudPhoneAppOperateViewModel()
            {
                Suffix = suffix,
                CloudPhones = OrderPhoneSelectedList()
            };

            ZalveLix.Views.VDialogPageView.ShowDialog(new ZalveLix.Views.CloudPhone.CloudPhoneAppOperateView(data));
        }


        /// <summary>
        /// 批量选中设备操作 重启操作
        /// </summary>
        public void BatchReboot()
        {
            if (!SelectTipsAndBatch())
            {
                return;
            }

            if (VMessageDialogViewModel.ShowDialog("重启设备", $@"重启设备预计需要1-3分钟，是否开始重启？") != true) return;

            // ToList takes a copy, so later changes to PhoneSelectedList do not change the list
            // handed to Reboot.
            var pcList = PhoneSelectedList.Values.ToList();
            Reboot(pcList);
        }


        /// <summary>
        /// 批量选中设备操作 恢复出厂操作
        /// </summary>
        public void BatchRecovery()
        {
            if (!SelectTipsAndBatch())
            {
                return;
            }

            if (VMessageDialogViewModel.ShowDialog("恢复出厂", $@"恢复出厂将清除云手机上的所有数据，建议谨慎使用。") != true) return;

            // Same copy-then-call pattern as BatchReboot.
            var pcList = PhoneSelectedList.Values.ToList();
            Recovery(pcList);
        }


        /// <summary>
        /// 一键截屏操作
        /// </summary>
        public async void BatchCutScreen()
        {
            // Unlike the other batch methods, this one closes the batch popup before the selection
            // check.
            BatchOpPopup = false;

            if (!SelectTipsAndBatch())
            {
                return;
            }


            // Screenshots run in parallel. The success toast appears only after every Screenshot has
            // finished, and an exception from any of them skips the rest of the method.
            await Parallel
                .ForEachAsync(
                    PhoneSelectedList.Values.ToList(),
                    async (x, token) =>
                    {
                        await x.Screenshot();
                    });

            VToastBox.ShowSuccess("截图成功");

            await Task.Delay(1000);
            // After a one-second pause, a cutscreen folder under the user's temp path is created
            // if it is absent, so the folder open has an existing target.
            string screenPath = Path.Combine(Path.GetTempPath(), "cutscreen");
            if (!Directory.Exists(screenPath))
            {
                Directory.CreateDirectory(screenPath);
            }

            // Passes an empty item name along with the folder path.
            VWindowsApi.OpenFolderAndSelectItem(screenPath, "");
        }


        /// <summary>
        /// 批量选中设备操作 停止操作
        /// </summary>
        public void BatchStop()
        {
            if (!SelectTipsAndBatch())
            {
                return;
            }

            // The stop dialog receives the selected devices in OrderPhoneSelectedList order.
            var data = new BatchStopViewModel()
            {
                CloudPhones = OrderPhoneSelectedList()
            };

            ZalveLix.Views.VDialogPageView.ShowDialog(new ZalveLix.Views.CloudPhone.BatchStopView(data));
        }


        /// <summary>
        /// Navigates to the auth page without setting DefaultId, unlike PhoneAuthDevice.
        /// </summary>
        public void ToDeviceAuth()
        {
            V.MainWindow.VM.ToDeviceAuth();
        }
    }
}
