/*
 * Batch device actions and synchronized multi-phone control for the monitor page. Dialog launchers
 * and the APK and file push commands act on the phones chosen in batch mode, which
 * SelectTipsAndBatch must approve first. Status pushes, reboot and factory reset drive each item's
 * waiting overlay through MountState, IsWaiting, WaitText and Phone.businessStatus. For sync
 * control, SetMainSyncOp picks the master phone and its media window, AddWsCommand queues commands
 * into the shared Commands queue, and LoopSendWsCommandAsync sends them to every WebSocket link of
 * a multi-control session, reconnecting idle failed links and stopping the session on exit.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net.Security;
using System.Net.WebSockets;
using System.Windows;
using System.Windows.Threading;
using Serilog;
using ZalveLix.Business;
using ZalveLix.Enums;
using ZalveLix.Extensions;
using ZalveLix.Foundation;
using ZalveLix.Foundation.Controls;
using ZalveLix.Models;
using ZalveLix.WindowViews;
using ZalveLix.Views.CloudPhone;
using ZalveLix.Views;
using WatsonWebsocket;
using Windows.Win32;

namespace ZalveLix.ViewModels.CloudPhone;

/// <summary>
/// 多窗机器监控模型
/// </summary>
public partial class MultiWinMonitorViewModel : ViewModelBase
{
    public void DeviceChange()
    {
        // The success callback gets the ids of the changed devices and updates only those that
        // already have an item in phoneItemMap.
        VDialogPageView.ShowDialog(new DeviceChangeView(new()
        {
            SuccessCallback = async ids =>
            {
                foreach (var id in ids)
                {
                    if (phoneItemMap?.TryGetValue(id, out var vm) == true)
                    {
                        // The phone record is replaced only when the fetch succeeds and yields an
                        // object, but the item is refreshed either way, so a failed fetch still
                        // redraws it with its old data.
                        var phoneApi = await VLogic.GetPhoneObj(id);
                        if (phoneApi?.IsSuccess == true)
                        {
                            var phone = phoneApi.As();
                            if (phone != null)
                            {
                                vm.PhoneVM.Phone = phone;
                            }
                        }

                        await vm.Refresh(false);
                    }
                }
            },
        }));
    }

    public void DeviceTransfer()
    {
        // Preselects every phone currently picked in batch mode.
        VDialogPageView.ShowDialog(new TransferPhoneView(new()
        {
            DefaultSelectIdList = PhoneSelectedList.Values.Select(x => x.PhoneVM.Phone.id).ToList()
        }));
    }


    public void ToDeviceTransfer(MultiWinMonitorGroupViewModel vm)
    {
        // Preselects the phones of one group; DefaultSelectIdList becomes null when the group has
        // no Source.
        VDialogPageView.ShowDialog(new TransferPhoneView(new()
        {
            DefaultSelectIdList = vm.Source?.Select(x => x.Phone.id).ToList()
        }));
    }

    /// <summary>
    /// 推送apk
    /// </summary>
    public void PushApk()
    {
        FileTransferPopup = false;
        // Nothing is pushed unless batch mode is on and at least one device is selected.
        if (!SelectTipsAndBatch()) return;

        // FileType is 1 here and 2 in PushFile; CardIds holds the phone ids of the current
        // selection.
        VDialogPageView.ShowDialog(new BatchFilePushView(new()
        {
            FileType = 1,
            CardIds = PhoneSelectedList.Values.Select(x => x.PhoneVM.Phone.id).ToList()
        }));
    }

    /// <summary>
    /// 推送文件
    /// </summary>
    public void PushFile()
    {
        FileTransferPopup = false;
        if (!SelectTipsAndBatch()) return;

        VDialogPageView.ShowDialog(new BatchFilePushView(new()
        {
            FileType = 2,
            CardIds = PhoneSelectedList.Values.Select(x => x.PhoneVM.Phone.id).ToList()
        }));
    }

    public async void Refresh()
    {
        // isRefresh stops overlapping refreshes from repeated clicks. It is cleared after the
        // catch block, so a refresh that throws does not leave the button locked.
        if (isRefresh) return;
        isRefresh = true;
        try
        {
            var res = await VLogic.GetUserCardStatusList();
            // Each counter falls back to 0 when the status call returns null.
            ExpiringCount = res?.As<int>("dueNumber") ?? 0;
            MaintainCount = res?.As<int>("maintenanceNumber") ?? 0;
            FaultCount = res?.As<int>("faultNumber") ?? 0;

            await Task.Delay(1000);

            // All items refresh at the same time, and the success toast waits until every one has
            // finished. If any item throws, the error is logged and no toast is shown.
            await Parallel.ForEachAsync(PhoneItemList, (x, _) => x.Refresh(true));

            await Task.Delay(1000);
            VToastBox.ShowSuccess("刷新成功");
        }
        catch (Exception ex)
        {
            Log.Error(ex, "MultiWinMonitorViewModel Refresh");
        }

        isRefresh = false;
    }

    /// <summary>
    /// 重新加载整页数据
    /// </summary>
    public async void RefreshData()
    {
        // ReLoadData is async void and is not awaited, so the status counters are fetched while
        // the group and phone lists are still reloading.
        ReLoadData();
        var res = await VLogic.GetUserCardStatusList();
        ExpiringCount = res?.As<int>("dueNumber") ?? 0;
        MaintainCount = res?.As<int>("maintenanceNumber") ?? 0;
        FaultCount = res?.As<int>("faultNumber") ?? 0;
    }

    /// <summary>
    /// Each call waits on statusLock, so status updates for different phones are handled one
    /// at a time. The finally block always releases it, including on the early returns.
    /// </summary>
    public async void PhoneBusinessStatus(long id, int operateStatus, int businessStatus)
    {
        try
        {
            // Waiting happens inside the try, so the finally releases the lock on every path,
            // including the early returns below.
            await statusLock.WaitAsync().ConfigureAwait(false);
            if (phoneItemMap?.TryGetValue(id, out var vm) == true)
            {
                // Pattern precedence makes this read as operateStatus == -1 && (businessStatus is
                // 11 or 12). Status 12 shows the fault text and the quick-change button; 11 shows
                // the change-in-progress text and hides the button.
                var isChangingOrFaulty = operateStatus == -1 && businessStatus is 11 or 12;
                if (isChangingOrFaulty)
                {
                    vm.MountState = 1;
                    vm.PhoneVM.IsWaiting = true;
                    vm.PhoneVM.WaitText = businessStatus == 12
                        ? "设备故障\r\n点击\"快速更换\"按钮，一键更换至正常设备。"
                        : "设备更换中\r\n数据备份迁移更换中\r\n预计10-30分钟完成更换";
                    vm.PhoneVM.Phone.businessStatus = businessStatus;
                    vm.BusinessStatus12Button = businessStatus == 12 ? Visibility.Visible : Visibility.Collapsed;
                    // Returns without refreshing, so the overlay stays until a later status clears
                    // it.
                    return;
                }
                else if (operateStatus == 2)
                {
                    // A repeated notice for a restart or reset that is already showing is ignored,
                    // so the loop below is not started twice for one operation.
                    if (vm.PhoneVM.IsWaiting && vm.PhoneVM.Phone.businessStatus == businessStatus)
                    {
                        return;
                    }

                    vm.MountState = 1;
                    vm.PhoneVM.IsWaiting = true;
                    // Status 8 shows the restart text; any other status with operateStatus 2 shows
                    // the reset text, the same 8 and 9 that Reboot and Recovery set.
                    vm.PhoneVM.WaitText = businessStatus == 8 ? "设备重启中\n预计需要1-3分钟" : "设备重置中\n预计需要1-3分钟";
                    vm.PhoneVM.Phone.businessStatus = businessStatus;

                    ReStartAndRecoveryLoop();
                    return;
                }
                else
                {
                    // Any other operateStatus means the device is back to normal. An item already
                    // clear is left alone; otherwise it is cleared and reloaded below.
                    if (vm.PhoneVM.Phone.businessStatus == 0 && !vm.PhoneVM.IsWaiting) return;
                    vm.PhoneVM.Phone.businessStatus = 0;
                    vm.PhoneVM.IsWaiting = false;
                }

                Log.Information("PhoneBusinessStatus {0} {1} {2} {3} {4}", vm.PhoneVM.Phone.diskName,
                    vm.PhoneVM.Phone.userCardId, vm.PhoneVM.Phone.businessStatus,
                    vm.MountState, vm.ImageUrl);
                await vm.Refresh(false);
            }
        }
        finally
        {
            statusLock.Release();
        }
    }

    public async void ReLoadData()
    {
        // The group list is reloaded before the phone data, and the second call starts only after
        // the first completes.
        await ReGetPhoneGroupList();
        await ReGetPhoneData();
    }

    private bool SelectTipsAndBatch()
    {
        if (!BatchModeChecked)
        {
            // If the user agrees, the page switches to selection mode but still returns false,
            // because nothing has been selected yet.
            if (VMessageDialogViewModel.ShowDialog("提示", "未选择设备是否切换到选择模式选择设备") != true) return false;
            BatchModeChecked = true;
            PhoneItemBatchMode();
            return false;
        }

        // Reaching true needs both batch mode and at least one selected item.
        if (!ItemListSelected)
        {
            VMessageDialogViewModel.ShowDialog("提示", "请至少选择一个设备！");
            return false;
        }

        return true;
    }

    /// <summary>
    /// These one-line commands only open their popup; the batch commands and the size change close
    /// them again.
    /// </summary>
    public void OpenFileTransferPopup() => FileTransferPopup = true;

    public void OpenBatchOpPopup() => BatchOpPopup = true;

    public void OpenBatchDeviceMgrPopup() => BatchDeviceMgrPopup = true;

    public void OpenViewModePopup() => ViewModePopup = true;

    public void OpenViewSizePopup() => ViewSizePopup = true;

    public void PhoneItemScreenDirectionChanged()
    {
        ViewModePopup = false;
        // Each call flips the orientation, so two calls return to the start.
        this.screenDirection = this.screenDirection == VScreenDirection.Horizontal
            ? VScreenDirection.Vertical
            : VScreenDirection.Horizontal;

        // Only the disk-name width is taken from the current size mode; width and height are
        // swapped instead of being recomputed.
        var (_, _, _, _, _, diskNameWidth) = GetItemViewSize(ItemViewSizeMode);
        (VirItemWidth, VirItemHeight) = (VirItemHeight, VirItemWidth);
        foreach (var item in PhoneItemList)
        {
            (item.Width, item.Height) = (item.Height, item.Width);
            item.DiskNameWidth = diskNameWidth;
        }
    }

    /// <summary>
    /// 重置
    /// </summary>
    /// <param name="list"></param>
    private async void Recovery(List<MachineMonitorItemViewModel> list)
    {
        foreach (var vm in list)
        {
            // Open windows for every listed phone are closed before the reset, including phones
            // that the validTime filter below leaves out.
            if (V.OpenedWindows.TryGetValue(vm.PhoneVM.Phone.id, out var win))
            {
                win.Dispatcher.Invoke(win.Close);
            }
        }

        // Only phones with validTime > 0 are sent to the factory reset call.
        var ls = list.Where(item => (item.PhoneVM.Phone.validTime > 0)).ToList();
        var res = await VLogic.RestoreFactory(ls.Select(x => x.PhoneVM.Phone.id).ToArray());
        if (res is { success: true })
        {
            //刷新状态
            ls.ForEach(async x =>
            {
                // Status 9 is the reset state; the same overlay text appears when
                // PhoneBusinessStatus reports operateStatus 2 with any status other than 8.
                x.MountState = 1;
                x.PhoneVM.IsWaiting = true;
                x.PhoneVM.Phone.businessStatus = 9;
                x.PhoneVM.WaitText = "设备重置中\n预计需要1-3分钟";
                // If no status push has cleared the item after 60 s, it is cleared here and
                // refreshed, so the overlay cannot stay up for good.
                await Task.Delay(60000);
                //检查是否需要清空状态
                if (x.PhoneVM.Phone.businessStatus != 0 || x.PhoneVM.IsWaiting)
                {
                    x.PhoneVM.Phone.businessStatus = 0;
                    x.PhoneVM.IsWaiting = false;
                    await x.Refresh(false);
                }
            });
        }
        else
        {
            // Falls back to a generic failure text when there is no response or no message.
            VToastBox.ShowError(res?.msg ?? "操作失败");
        }
    }

    /// <summary>
    /// 重启
    /// </summary>
    /// <param name="list"></param>
    private async void Reboot(List<MachineMonitorItemViewModel> list)
    {
        foreach (var vm in list)
        {
            if (V.OpenedWindows.TryGetValue(vm.PhoneVM.Phone.id, out var win))
            {
                win.Dispatcher.Invoke(win.Close);
            }
        }

        // As in Recovery, only phones with validTime > 0 are rebooted, while windows are closed
        // for the whole list.
        var ls = list.Where(item => item.PhoneVM.Phone.validTime > 0).ToList();
        var res = await VLogic.Reboot(ls.Select(x => x.PhoneVM.Phone.id).ToArray());
        if (res is { success: true })
        {
            //刷新状态
            ls.ForEach(async x =>
            {
                x.MountState = 1;
                x.PhoneVM.IsWaiting = true;
                // Status 8 is the restart state that PhoneBusinessStatus also uses for its restart
                // text.
                x.PhoneVM.Phone.businessStatus = 8;
                x.PhoneVM.WaitText = "设备重启中\n预计需要1-3分钟";

                await Task.Delay(60000);
                //检查是否需要清空状态
                if (x.PhoneVM.Phone.businessStatus == 0 && !x.PhoneVM.IsWaiting) return;
                x.PhoneVM.Phone.businessStatus = 0;
                x.PhoneVM.IsWaiting = false;
                await x.Refresh(false);
            });
        }
        else
        {
            VToastBox.ShowError(res?.msg ?? "操作失败");
        }
    }

    public void ItemViewSizeChange(string mode)
    {
        ViewModePopup = false;
        ViewSizePopup = false;
        // One lookup gives all sizes for the mode, such as the width, height and font size for
        // every item.
        var (width, height, fontSize, bHeight, bSize, diskNameWidth) = GetItemViewSize(mode);
        ItemViewSizeMode = mode;
        // The chosen mode is saved to settings before it is applied.
        var setting = VSettings.Get();
        setting.ItemViewSizeMode = ItemViewSizeMode;
        setting.Save();
        VirItemWidth = width;
        VirItemHeight = height;
        foreach (MachineMonitorItemViewModel item in PhoneItemList)
        {
            item.Width = width;
            item.Height = height;
            item.FontSize = fontSize;
            item.BHeight = bHeight;
            item.BSize = bSize;
            item.ViewSizeMode = mode;
            item.DiskNameWidth = diskNameWidth;
            // The preview restarts so it renders at the new item size.
            item.StartPreviewImage();
        }

        var panel = V.FindVisualChild<VVirtualizingWrapPanel>(View);
        // Scrolls the virtualizing panel back to the top, since the old offset no longer matches
        // the new item sizes.
        panel?.SetVerticalOffset(0);
    }

    /// <summary>
    /// Opens a short-lived session for the given cards and sends one "fd" command on each link that
    /// connects within 500 ms. Links that do not connect are closed, logged and skipped. It waits
    /// 1 s, then stops the session. The return value is true even if no link connected.
    /// </summary>
    public async ValueTask<bool> OneGroupControl(IList<long> userCardIds, string command)
    {
        List<WatsonWsClient> clients = null;
        string? sessionId = null;
        try
        {
            var apiData = await VLogic.MultiControlStart(userCardIds);
            if (apiData?.IsSuccess != true)
            {
                Log.Error("OneGroupControl Fail：{0}", apiData?.msg ?? "");
                return false;
            }

            var model = apiData.As();
            // A blank session id returns false before sessionId is set, so the catch path will not
            // try to stop a session.
            if (string.IsNullOrWhiteSpace(model?.sessionId)) return false;
            sessionId = model.sessionId;

            clients = new List<WatsonWsClient>();
            foreach (var link in model.links)
            {
                var client = new WatsonWsClient(new Uri(link))
                {
                    EnableStatistics = false
                };
                client.ConfigureOptions(options =>
                {
                    options.Proxy = null;
                    // The server certificate is accepted only when the TLS check reports no policy
                    // errors.
                    options.RemoteCertificateValidationCallback = (_, _, _, errors) => errors == SslPolicyErrors.None;
                    options.DangerousDeflateOptions = null;
                    options.UseDefaultCredentials = false;
                    options.KeepAliveInterval = TimeSpan.FromSeconds(2);
                });

                await client.StartAsync();
                await Task.Delay(500);
                // The link counts as usable only if it reports connected 500 ms after starting;
                // links are tried one after another, so each adds at least that delay.
                if (client.Connected)
                {
                    clients.Add(client);
                    Log.Information("OneGroupControl WebSocket发送：{0}", command);
                    //发送命令
                    await client.SendAsync($$"""
                                             {
                                                 "type":"fd",
                                                 "data":{{command}}
                                             }
                                             """, WebSocketMessageType.Text);
                }
                else
                {
                    client.Dispose();
                    Log.Error("OneGroupControl WebSocket连接失败：{0}", link);
                }
            }

            await Task.Delay(1000);
            // The session is stopped 1 s after the last send; the finally block then stops the
            // clients.
            await VLogic.MultiControlStop(model.sessionId);
            return true;
        }
        catch (Exception e)
        {
            Log.Error(e, "OneGroupControl");
            // A session that was started is stopped even when a connect or send failed.
            if (sessionId != null) await VLogic.MultiControlStop(sessionId);
            return false;
        }
        finally
        {
            // Only connected clients are in the list; links that failed were disposed in the loop.
            clients?.ForEach(client => { client.Stop(); });
            clients?.Clear();
            clients = null;
        }
    }

    public void SetMainSyncOp(MachineMonitorItemViewModel vm)
    {
        // Choosing the current master again does nothing.
        if (MainMonitorSyncVM == vm) return;
        // Looks for a top-level window whose title is the phone's disk name. If one exists, it is
        // brought forward and reused instead of opening a new one.
        Windows.Win32.Foundation.HWND handle = PInvoke.FindWindow(null, vm.PhoneVM.Phone.diskName);
        if (!handle.IsNull)
        {
            PInvoke.SetForegroundWindow(handle);
            if (V.OpenedWindows.TryGetValue(vm.PhoneVM.Phone.id, out var win))
            {
                win.Dispatcher.Invoke(() =>
                {
                    win.ShowAndActivate();
                    // Only a media channel window is switched to sync mode and becomes
                    // MainMediaSyncVM, with control sending paused.
                    if (win is VMediaChannelView view)
                    {
                        view.ViewModel.IsSynchronize = true;
                        view.ViewModel.Synchronized();
                        MainMediaSyncVM = view.ViewModel;
                        MainMediaSyncVM.SetPauseSendControl(true);
                    }
                });
            }
        }
        else
        {
            if (MainMonitorSyncVM != null)
            {
                // The old master's saved position and size are copied to the new phone's record,
                // so the new window opens where the old one was. Nothing is copied when the old
                // master has no saved record.
                var oldData =
                    VSQLite.Select<PhoneWindowDataModel, long>(MainMonitorSyncVM.PhoneVM.Phone.id);
                var windowData =
                    VSQLite.Select<PhoneWindowDataModel, long>(vm.PhoneVM.Phone.id);
                if (oldData != null)
                {
                    if (windowData == null)
                    {
                        windowData = new();
                    }

                    windowData.Id = vm.PhoneVM.Phone.id;
                    windowData.X = oldData.X;
                    windowData.Y = oldData.Y;
                    windowData.Width = oldData.Width;
                    windowData.Height = oldData.Height;
                    VSQLite.Insert(windowData);
                }
            }

            try
            {
                VMediaChannelViewModel mediaViewModel = new(vm.PhoneVM.Phone) { IsSynchronize = true };
                // Gets the ordered phone list of the current instance, or an empty list when Self
                // is null.
                mediaViewModel.PhoneList = Self?.OrderPhoneList().Select(x => x.Phone).ToList() ?? [];
                var winPushFlow = new VMediaChannelView(mediaViewModel);
                // Closing the window disposes its content when the content is IDisposable.
                mediaViewModel.Closed = () =>
                {
                    (winPushFlow.Content as IDisposable)?.Dispose();
                };
                V.OpenedWindows.TryAdd(vm.PhoneVM.Phone.id, winPushFlow);
                VMediaChannelViewModel.Set(winPushFlow, vm.PhoneVM.Phone.id, true);
                MainMediaSyncVM = winPushFlow.ViewModel;
                winPushFlow.Show();
            }
            catch (Exception e)
            {
                Log.Error(e, "VMediaChannelView Thread");
            }
        }

        // The roles swap only after the new window is shown or brought forward. The new master
        // stops its preview, and the old one restarts its preview, drops master status and has its
        // window closed.
        MachineMonitorItemViewModel old = MainMonitorSyncVM;

        MainMonitorSyncVM = vm;
        vm.SetMaster(true);
        vm.StopPreviewImage();

        if (old == null) return;
        old.StartPreviewImage();
        old.SetMaster(null);
        if (V.OpenedWindows.TryGetValue(old.PhoneVM.Phone.id, out var win2))
        {
            win2.Dispatcher.Invoke(win2.Close);
        }
    }

    public static void AddWsCommand(string command)
    {
        // Commands are queued only while sync operation is selected; at other times they are
        // dropped, not held for later.
        if (Self == null) return;
        if (Self.SyncOperateSelected)
        {
            Commands.Enqueue(command);
        }
    }

    public async Task LoopSendWsCommandAsync(MultiControlModel model)
    {
        // The field is replaced on every call, so a loop that is still running keeps its own
        // dictionary through its local, while the field points at the newest one.
        var connectionStates = newConnectionStates = new ConcurrentDictionary<string, ConnectionState>();

        var shuttingDown = false;

        try
        {
            var loopWatch = Stopwatch.StartNew();
            // 启动所有连接任务
            StartAllConnectionsAsync(model.links, connectionStates);
            Log.Warning("开始连接过程，耗时: {0}s", loopWatch.Elapsed.TotalSeconds);
            // 主循环处理命令和重连
            while (SyncOperateSelected && !shuttingDown)
            {
                // 处理命令队列
                if (Commands.TryDequeue(out var command))
                {
                    // One queued command is sent per pass, so a backlog drains with no delay
                    // between commands.
                    await SendCommandToActiveClientsAsync(command, connectionStates);
                }
                else
                {
                    // 检查是否需要重连
                    TryRecoverDisconnectedClients(model.links, connectionStates);
                    await Task.Delay(50);
                }
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "LoopSendWsCommand出错");
        }
        finally
        {
            // 清理所有资源
            await CleanupResourcesAsync(connectionStates, model.sessionId);
        }
    }

    // 启动所有初始连接
    private void StartAllConnectionsAsync(List<string> links, ConcurrentDictionary<string, ConnectionState> connectionStates)
    {
        // Each entry is created as connecting before its task starts, so
        // TryRecoverDisconnectedClients skips it until that attempt ends. A link listed twice ends
        // up with one entry.
        foreach (var link in links)
        {
            // 标记为正在连接
            connectionStates[link] = new ConnectionState
            {
                Link = link,
                IsConnected = false,
                RetryCount = 0,
                IsConnecting = true
            };

            // 启动异步连接任务，不等待完成
            _ = EstablishConnectionAsync(link, connectionStates);
        }
    }

    // 异步建立单个连接
    private async Task EstablishConnectionAsync(string link, ConcurrentDictionary<string, ConnectionState> connectionStates)
    {
        try
        {
            // 设置连接超时
            using var timeoutCts = new CancellationTokenSource(TimeSpan.FromSeconds(5));
            var client = new WatsonWsClient(new Uri(link))
            {
                EnableStatistics = false
            };
            ConfigureWebSocketOptions(client);
            SetupEventHandlers(client, link);
            try
            {
                // WaitAsync only stops the wait; the client is disposed on cancellation, and the
                // error becomes a TimeoutException for the outer handler.
                await client.StartAsync().WaitAsync(timeoutCts.Token);
                await Task.Delay(50, timeoutCts.Token);
                if (client.Connected)
                {
                    Log.Information("多控制连接已建立: {0}", link);

                    // 更新连接状态
                    if (connectionStates.TryGetValue(link, out var state))
                    {
                        state.Client = client;
                        state.IsConnected = true;
                        state.IsConnecting = false;
                    }
                }
                else
                {
                    client.Dispose();

                    // 更新连接状态
                    if (connectionStates.TryGetValue(link, out var state))
                    {
                        // Every failure path sets IsConnecting to false, which makes the link
                        // eligible for another attempt in TryRecoverDisconnectedClients.
                        state.IsConnected = false;
                        state.IsConnecting = false;
                    }

                    Log.Warning("多控制连接建立失败: {0}", link);
                }
            }
            catch (OperationCanceledException)
            {
                client.Dispose();
                throw new TimeoutException($"连接{link}超时");
            }
            catch
            {
                client.Dispose();
                throw;
            }
        }
        catch (TimeoutException)
        {
            // 更新连接状态
            if (connectionStates.TryGetValue(link, out var state))
            {
                state.IsConnected = false;
                state.IsConnecting = false;
            }

            Log.Warning("连接到 {0} 超时", link);
        }
        catch (Exception ex)
        {
            // 更新连接状态
            if (connectionStates.TryGetValue(link, out var state))
            {
                state.IsConnected = false;
                state.IsConnecting = false;
            }

            Log.Error(ex, "无法连接到终端 {0}", link);
        }
    }

    // 向所有活跃连接发送命令
    private async Task SendCommandToActiveClientsAsync(string command, ConcurrentDictionary<string, ConnectionState> connectionStates)
    {
        var sendTasks = new List<Task>();

        foreach (var state in connectionStates.Values)
        {
            if (state.IsConnected && state.Client != null)
            {
                // Sends run in parallel, so one slow link does not hold up the others.
                sendTasks.Add(Task.Run(async () =>
                {
                    try
                    {
                        if (state.Client.Connected)
                        {
                            await state.Client.SendAsync(command, WebSocketMessageType.Text);
                        }
                        else
                        {
                            // A link whose socket dropped is marked disconnected and not sent to;
                            // the command is not resent after reconnecting.
                            state.IsConnected = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "发送命令失败: {0}", state.Link);
                        state.IsConnected = false;
                    }
                }));
            }
        }

        // 等待所有发送任务完成
        if (sendTasks.Count > 0)
        {
            // Waits for every send, so the loop handles the next command only after this one
            // reached every active link.
            await Task.WhenAll(sendTasks);
        }
    }

    // 尝试恢复断开的连接
    private void TryRecoverDisconnectedClients(List<string> links, ConcurrentDictionary<string, ConnectionState> connectionStates)
    {
        foreach (var link in links)
        {
            // 检查是否需要重试连接
            if (connectionStates.TryGetValue(link, out var state) &&
                !state.IsConnected &&
                !state.IsConnecting &&
                state.RetryCount < 3)
            {
                state.RetryCount++;
                // Setting IsConnecting before the attempt starts keeps the 50 ms idle passes from
                // starting a second attempt for the same link.
                state.IsConnecting = true;

                // 清理旧客户端
                if (state.Client != null)
                {
                    SafeDisposeAsync(state.Client);
                    state.Client = null;
                }

                Log.Warning("尝试重新连接 {0} (第 {1} 次尝试)", link, state.RetryCount);

                // 启动异步重连任务
                _ = EstablishConnectionAsync(link, connectionStates);
            }
        }
    }

    // 清理所有资源
    private async Task CleanupResourcesAsync(ConcurrentDictionary<string, ConnectionState> connectionStates, string sessionId)
    {
        // 清理所有客户端连接
        foreach (var state in connectionStates.Values)
        {
            // Every stored client is disposed; entries that never connected have no client.
            if (state.Client != null)
            {
                await SafeDisposeAsync(state.Client);
            }
        }

        // 停止多控制会话
        if (!string.IsNullOrEmpty(sessionId))
        {
            try
            {
                var apiData = await VLogic.MultiControlStop(sessionId);
                Log.Warning("多控制会话已停止: {0}", apiData?.msg);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "停止多控制会话时出错");
            }
        }
    }

    private void ConfigureWebSocketOptions(WatsonWsClient client)
    {
        // Same settings as OneGroupControl: no proxy, no compression, no default credentials, a 2
        // s keep-alive, and certificates accepted only without policy errors.
        client.ConfigureOptions(options =>
        {
            options.Proxy = null;
            options.RemoteCertificateValidationCallback = (_, _, _, errors) => errors == SslPolicyErrors.None;
            options.DangerousDeflateOptions = null;
            options.UseDefaultCredentials = false;
            options.KeepAliveInterval = TimeSpan.FromSeconds(2);
        });
    }
}
