/*
 * Lists the apps on a cloud phone and sends uninstall or start commands to a group of phones.
 * Loaded waits one second, then GetAppList asks the first phone for its apps through HuntAppList,
 * and the reply lands in MessageReceived, which fills the cached list and AppList. Search filters
 * the cached list, and the two checkbox methods keep the header checkbox in step with the items.
 * Cmd builds a JSON command from the checked apps, sends it through MultiWinMonitorViewModel.Self
 * to every target phone, then requests the list again. CloudPhones and Suffix must be set by the
 * caller.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ZalveLix.Models;
using ZalveLix.Views;
using ZalveLix.WindowViews;

namespace ZalveLix.ViewModels.CloudPhone
{
    public partial class CloudPhoneAppOperateViewModel : ViewModelBase
    {
        /// <summary>
        /// Set by the constructor to the most recently created instance, so other code can reach
        /// the open dialog.
        /// </summary>
        public static CloudPhoneAppOperateViewModel Self { get; private set; }

        public string Suffix { get; set; }
        /// <summary>
        /// Target phones; Cmd sends to every one, while GetAppList queries only the first. When
        /// null, both return without doing anything.
        /// </summary>
        public List<MachineMonitorItemViewModel> CloudPhones { get; set; }

        /// <summary>
        /// Each read yields a new number between 100000 and 999999, so two reads give unrelated
        /// ids.
        /// </summary>
        private string taskId => $"{new Random().Next(100000,1000000)}";
        private Window Window => View.Get();

        [ObservableProperty]
        private bool? allChecked = false;

        [ObservableProperty]
        private string searchText;

        [ObservableProperty]
        private ObservableCollection<AppPackageViewModel> appList = new ObservableCollection<AppPackageViewModel>();
        /// <summary>
        /// Unfiltered list from the last huntAppList reply; Search rebuilds AppList from it, so
        /// check marks set before a search are lost.
        /// </summary>
        private List<AppPackageModel> apps = new List<AppPackageModel>();

        [ObservableProperty]
        private Visibility isNoneVisibility;


        // 构造函数
        public CloudPhoneAppOperateViewModel()
        {
            Self = this;
        }

        public async void Loaded()
        {
            await Task.Delay(1000);
            GetAppList();
        }

        public void UnLoaded()
        {

        }

        public void Close()
        {
            Window.Close();
        }

        public void Move()
        {
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                Window.DragMove();
            }
        }

        public void ClearText()
        {
            SearchText = "";
        }

        public void Search(RoutedEventArgs args)
        {
            // Key events other than Enter are ignored; any other event, such as a click, runs the
            // search at once.
            if(args is KeyEventArgs e && e.Key != Key.Enter)
            {
                return;
            }
            if(string.IsNullOrWhiteSpace(SearchText))
            {
                AppList = apps.Select(x => new AppPackageViewModel(x)).ToObservableCollection();
            }
            else
            {
                AppList = apps.Where(x => x.AppName.Contains(SearchText)).Select(x => new AppPackageViewModel(x)).ToObservableCollection();
            }
            if(AppList.Count == 0)
            {
                IsNoneVisibility = Visibility.Visible;
            }
            else
            {
                IsNoneVisibility = Visibility.Hidden;
            }
        }
        public void AllCheckBox()
        {
            // A null (indeterminate) state counts as unchecked, so clicking from a partial
            // selection clears every item.
            if(AllChecked==null)
            {
                AllChecked = false;
            }
            AppList.ForEach(x => x.IsChecked = AllChecked.Value);
        }
        public void ItemCheckBox()
        {
            // With 5 items, 5 checked gives true, 2 gives null (indeterminate) and 0 gives false;
            // an empty list gives true because 0 equals 0.
            var checked_count = AppList.Count(x => x.IsChecked);
            if (checked_count == AppList.Count)
            {
                AllChecked = true;
            }
            else if (checked_count > 0)
            {
                AllChecked = null;
            }
            else
            {
                AllChecked = false;
            }
        }

        public void Cmd()
        {
            if (CloudPhones == null)
            {
                return;
            }
            var appIds = AppList.Where(x => x.IsChecked);
            if (appIds.Count() == 0)
            {
                VToastBox.Show(Window, $"请选择要{Suffix}的应用", 60, 170);
                return;
            }
            // The start command carries a single package, so more than one selection is refused
            // for that suffix.
            if(appIds.Count() > 1 && Suffix == "启动")
            {
                VToastBox.Show(Window, $"只能选择一个要{Suffix}的应用", 60, 170);
                return;
            }
            VLoding.Loading(Window, true);
            if(Suffix == "卸载")
            {
                var sendCmds = new List<object>();
                foreach (var item in appIds)
                {
                    sendCmds.Add(new
                    {
                        packageName = item.AppPackage.PackageName,
                        appName = item.AppPackage.AppName
                    });
                }
                // Read once so the outer and inner taskId fields carry the same random value;
                // reading taskId twice would give two different ids.
                var id = taskId;
                var data = new
                {
                    type = "unInstallAppWithPackage",
                    taskId = id ?? "",
                    @params = new
                    {
                        taskId = id,
                        packages = sendCmds
                    }
                };
                // Sends one JSON message addressed to every target phone's userCardId; for
                // example, three phones give a list of three ids.
                MultiWinMonitorViewModel.Self?.OneGroupControl(CloudPhones.Select(x => x.PhoneVM.Phone.userCardId).ToList(), data.Json());
            }
            else if(Suffix == "启动")
            {
                var first = appIds.First();
                var data = new
                {
                    type = "startAppWithPackage",
                    taskId = taskId ?? "",
                    @params = new
                    {
                        packageName = first.AppPackage.PackageName,
                        appName = first.AppPackage.AppName
                    }
                };
                MultiWinMonitorViewModel.Self?.OneGroupControl(CloudPhones.Select(x => x.PhoneVM.Phone.userCardId).ToList(), data.Json());
            }

            // The loader is turned off before the dialog appears, and the dialog only reports that
            // the command was sent, not its outcome.
            VLoding.Loading(Window, false);
            VDialogBox.Show(Window, new Run[]
            {
                new Run($"{Suffix}应用指令已发送{Environment.NewLine}")
                {
                    Foreground = "#333333".Brush(),
                    FontSize = 13
                },
                new Run($"若{Suffix}失败可重试")
                {
                    Foreground = "#333333".Brush(),
                    FontSize = 12
                }
            });
            // Requests the list again with a new taskId so the view picks up changes.
            GetAppList();
        }
        private void MessageReceived(object sender, WatsonWebsocket.MessageReceivedEventArgs e)
        {
            // Only text frames whose type is huntAppList are handled; binary frames and other
            // message types are dropped.
            if (e.MessageType == System.Net.WebSockets.WebSocketMessageType.Text)
            {
                string text = Encoding.UTF8.GetString(e.Data);
                if ("huntAppList" != text.As<string>("type"))
                {
                    return;
                }
                // Replaces the cached list and rebuilds AppList, discarding the current search
                // filter and check marks.
                apps = text.As<List<AppPackageModel>>("data");
                AppList = apps.Select(x => new AppPackageViewModel(x)).ToObservableCollection();
                if (AppList.Count == 0)
                {
                    IsNoneVisibility = Visibility.Visible;
                }
                else
                {
                    IsNoneVisibility = Visibility.Hidden;
                }
            }
        }
        private async void GetAppList()
        {
            if(CloudPhones == null)
            {
                return;
            }
            // Passes MessageReceived as the callback, so the reply arrives there rather than as a
            // return value.
            await CloudPhones[0].HuntAppList(taskId, MessageReceived);
        }
    }
}
