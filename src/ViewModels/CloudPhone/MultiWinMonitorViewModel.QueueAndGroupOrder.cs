/*
 * Forwards search text changes to Search, keeps a queue of command strings shared by every
 * instance, defines per-link connection bookkeeping, and saves the current group order as JSON in
 * the user data folder.
 */
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Data;
using CommunityToolkit.Mvvm.ComponentModel;
using Serilog;
using ZalveLix.Models;
using WatsonWebsocket;

namespace ZalveLix.ViewModels.CloudPhone;

public partial class MultiWinMonitorViewModel : ViewModelBase
{
    /// <summary>
    /// 搜索文本更改
    /// </summary>
    partial void OnSearchTextChanged(string? value)
    {
        Search(value);
    }

    /// <summary>
    /// Static, so every view model instance shares one queue.
    /// </summary>
    private static readonly ConcurrentQueue<string> Commands = [];

    private class ConnectionState
    {
        public string Link { get; set; } = "";

        public WatsonWsClient? Client { get; set; }

        public bool IsConnected { get; set; }

        public int RetryCount { get; set; }

        public bool IsConnecting { get; set; }
    }

    /// <summary>
    /// 更新排序配置
    /// </summary>
    internal async void SaveGroupOrder()
    {
        try
        {
            // A group's position in PhoneGroupList becomes its stored order, so the third group is
            // saved with index 2.
            var orderData = PhoneGroupList
                .Select((group, index) => new GroupOrderData(group.GroupId, index))
                .ToList();
            // Overwrites the whole file on each save.
            await File.WriteAllTextAsync(
                Path.Combine(V.UserDataDir, "group_order.json"),
                orderData.Json()
            );
        }
        catch (Exception e)
        {
            // The method is async void, so callers cannot await it, and a failed save is only
            // logged.
            Log.Error(e, "OnDropChanged");
        }
    }
}
