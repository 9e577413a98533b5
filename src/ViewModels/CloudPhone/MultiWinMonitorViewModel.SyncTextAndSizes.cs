/*
 * Wires a WebSocket client's events so that text messages of type "KeyoardInfo" or "cutting"
 * update clipboard status in open ClipboardStatusListView dialogs on the UI thread. It also stops
 * and disposes clients, logging any failures. It builds and sends one text command per selected
 * phone, numbering them with consecutive task ids, and returns list items that carry those ids.
 * Incoming status messages pass data.taskId to SetStatus. It also picks item view dimensions from
 * the view mode and screen direction.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Win32;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls.Primitives;
using ZalveLix.Foundation;
using ZalveLix.Views;
using Button = System.Windows.Controls.Button;
using MessageBox = System.Windows.MessageBox;
using static System.Net.Mime.MediaTypeNames;
using System.Text.Json.Nodes;
using System.Windows.Threading;
using System.Runtime.CompilerServices;
using System.Drawing;
using System.Drawing.Drawing2D;
using Image = System.Windows.Controls.Image;
using ZalveLix.Controls;
using System.Dynamic;
using Serilog;

namespace ZalveLix.ViewModels.CloudPhone
{
    public partial class MultiWinMonitorViewModel : ViewModelBase
    { 
        private void SetupEventHandlers(WatsonWebsocket.WatsonWsClient client, string link)
        {
            //接收消息事件（字符串和二进制）
            client.MessageReceived += (_, e) =>
            {
                // Binary frames are ignored; only text frames are decoded as UTF-8.
                if (e.MessageType == System.Net.WebSockets.WebSocketMessageType.Text)
                {
                    string msg = Encoding.UTF8.GetString(e.Data);
                    try
                    {
                        // Blank or non-JSON payloads return early, so the parser never sees them.
                        if (string.IsNullOrWhiteSpace(msg) || msg.IsValidJson() == false)
                        {
                            return;
                        }
                        var data = V.ParseElement(msg);
                        var type = V.As<string>(data, "type");

                        if (type == "KeyoardInfo" || type == "cutting")
                        {
                            var taskId = V.As<string>(data, "data.taskId");
                            var status = V.As<int>(data, "data.status");

                            // Invoke runs synchronously on the UI thread, so the views and their
                            // view models are touched only there, and the receive handler waits
                            // until every list is updated.
                            System.Windows.Application.Current.Dispatcher.Invoke(() =>
                            {
                                var list = VDialogPageView.GetList<ClipboardStatusListView>();
                                list.ForEach(view =>
                                {
                                    var vm = view.DataContext as ClipboardStatusListViewModel;
                                    // Any nonzero status becomes 1 and zero stays 0; for example,
                                    // status 3 maps to 1. Views whose DataContext is not a
                                    // ClipboardStatusListViewModel are skipped by the
                                    // null-conditional call.
                                    vm?.SetStatus(taskId, status != 0 ? 1 : 0);
                                });
                            });
                        }

                    }
                    catch (Exception ex)
                    {
                        // Parsing or dispatch failures are logged with the raw message instead of
                        // escaping the event handler.
                        Log.Error(ex, msg + " MessageReceived\n");
                    }
                }
            };
            //连接断开事件
            client.ServerDisconnected += (_, _) =>
            {
                Log.Warning("多控制连接已断开: {0}", link);
            };

            //连接成功事件
            client.ServerConnected += (_, _) =>
            {
                Log.Information("多控制连接已建立: {0}", link);
            };
        }

        /// <summary>
        /// Stops the client only when it is connected, then disposes it. An exception from either
        /// step is logged and swallowed, so callers never see it.
        /// </summary>
        private async Task SafeDisposeAsync(WatsonWebsocket.WatsonWsClient client)
        {
            try
            {
                if (client.Connected)
                    await client.StopAsync();
                client.Dispose();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "关闭WebSocket连接时出错");
            }
        }

        /// <summary>
        /// Pairs texts with the ordered selected phones by index and handles only the shorter
        /// length. For example, 5 texts, 3 phones and start 10 send task ids 10, 11 and 12, and
        /// texts 3 and 4 are left unsent.
        /// </summary>
        public static async ValueTask<List<ClipboardStatusListItemViewModel>> GroupControlSendListOrderText(List<string> texts, bool agentInput, int start)
        {
            var copys = new List<ClipboardStatusListItemViewModel>();
            // When Self is null, count becomes 0 and an empty list is returned.
            var itemList = Self?.OrderPhoneSelectedList();
            int count = Math.Min(texts.Count, itemList?.Count ?? 0);
            if (count <= 0)
                return copys;

            for (int i = 0; i < count; i++)
            {
                string copyText = "";
                if (agentInput)
                {
                    // agentInput chooses between the InputText and Cutting command builders; both
                    // receive the current task id as a string.
                    copyText = VVideoCommand.InputText(texts[i], 1, $"{start}");
                }
                else
                {
                    copyText = VVideoCommand.Cutting(texts[i], $"{start}");
                }
                // copyText is spliced in unquoted as the data value, so it must already be JSON;
                // target is the phone's userCardId.
                var json = @$"{{ 
    ""target"":""{itemList[i].PhoneVM.Phone.userCardId}"",
    ""type"":""fd"",
    ""data"":{copyText}
}}";
                // Each item starts with Status 2; incoming messages set 0 or 1 through SetStatus.
                copys.Add(new ClipboardStatusListItemViewModel()
                {
                    DiskName = itemList[i].PhoneVM.DiskName,
                    CopyText = copyText,
                    Status = 2,
                    TaskId = $"{start}"
                });
                start++;
                // Sends are awaited one at a time, so commands go out in task-id order.
                await Self.SendCommandToActiveClientsAsync(json, Self.newConnectionStates);
            }
            return copys;
        }

        #region 视图大小
        /// <summary>
        /// 获取对应视图模式的尺寸参数
        /// </summary>
        /// <param name="viewMode"></param>
        /// <returns>Width、Height、Radius、TipSize、SpecSize、ScreenshotSize</returns>
        public (double Width, double Height, int Radius, double TipSize, double SpecSize, double ScreenshotSize) GetItemViewSize(string viewMode)
        {
            // Arms are tried top to bottom, so each guarded landscape arm must come before its
            // unguarded portrait arm. Landscape means any direction other than Vertical. An
            // unrecognized mode gets the large 356×200 size in landscape or 200×356 in portrait.
            // Only the small portrait size uses ScreenshotSize 80.
            var size = viewMode switch
            {
                "小视图" when screenDirection != VScreenDirection.Vertical => (Width: 220, Height: 124, Radius: 12, TipSize: 30,   SpecSize: 20, ScreenshotSize: 160),//横屏
                "中视图" when screenDirection != VScreenDirection.Vertical => (Width: 295, Height: 166, Radius: 12, TipSize: 35,   SpecSize: 25, ScreenshotSize: 160),//横屏
                "小视图" => (Width: 124, Height: 220, Radius: 12, TipSize: 30,   SpecSize: 20, ScreenshotSize: 80),//竖屏
                "中视图" => (Width: 166, Height: 295, Radius: 12, TipSize: 35,   SpecSize: 25, ScreenshotSize: 160),//竖屏
                  _ when screenDirection != VScreenDirection.Vertical => (Width: 356, Height: 200, Radius: 12, TipSize: 40,   SpecSize: 30, ScreenshotSize: 160),//横屏
                  _ => (Width: 200, Height: 356, Radius: 12, TipSize: 40,   SpecSize: 30, ScreenshotSize: 160),//竖屏
            };
            return size;
        }
        #endregion
    }
}
