/*
 * Boots the program in a fixed order. It creates the data folder and a daily rolling log, reads
 * appsettings.json and signs in. Only after a successful sign-in does it fill the shared session
 * state, open the per-account database, connect the notify socket and show the main window.
 * V.ApiBaseUrl is set before the sign-in request because Http.Client fixes its base address when
 * first built. Notify frames reach the monitor view model through the UI dispatcher.
 */
using System.Text;
using System.Windows;
using Serilog;
using ZalveLix.Business;
using ZalveLix.Common;
using ZalveLix.Foundation;
using ZalveLix.Models;
using ZalveLix.ViewModels.CloudPhone;

namespace ZalveLix
{
    /// <summary>
    /// Start-up: log, settings, sign-in, local database, the notify socket, then the main window.
    /// </summary>
    public partial class App : Application
    {
        private record AppSettings(string ApiBaseUrl, string Account);

        private VCPWebSocket? notifySocket;

        protected override async void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            Directory.CreateDirectory(V.UserDataDir);
            Log.Logger = new LoggerConfiguration()
                .WriteTo.File(Path.Combine(V.UserDataDir, "logs", "log-.txt"), rollingInterval: RollingInterval.Day)
                .CreateLogger();
            // Every unhandled UI-thread exception is logged and marked handled, so the program
            // keeps running instead of closing.
            DispatcherUnhandledException += (_, args) =>
            {
                Log.Error(args.Exception, "DispatcherUnhandledException");
                args.Handled = true;
            };

            var settings = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "appsettings.json")).Json<AppSettings>()!;
            V.ApiBaseUrl = settings.ApiBaseUrl;

            var login = await VLogic.Login(settings.Account);
            // Proceeds only when the call returned, reported success and carried non-null data; a
            // null login (request failed) shows the fallback text.
            if (login?.IsSuccess != true || login.As() is not { } data)
            {
                MessageBox.Show(login?.msg ?? "无法连接服务器", "登录失败");
                Shutdown();
                return;
            }

            V.Token = data.token;
            V.User = data.user;
            V.LoginMethod = data.loginMethod;
            V.IsLogin = true;
            // Reassigned after the logger is built, so logs stay in the root folder while the
            // database and anything later built from V.UserDataDir go under users/<account>.
            V.UserDataDir = Path.Combine(V.UserDataDir, "users", settings.Account);
            Directory.CreateDirectory(V.UserDataDir);
            VSQLite.Open(Path.Combine(V.UserDataDir, "data.db"));
            // Options live in row 1; with no such row a default model is used and is not written
            // back here.
            V.UserOptions = VSQLite.Select<UserOptionsModel, int>(1) ?? new UserOptionsModel();

            await StartNotifySocket();

            var window = new MainWindow();
            V.MainWindow = window;
            MainWindow = window;
            window.Show();
            window.VM?.ToMonitor();
        }

        /// <summary>
        /// The user's notify socket: status frames go to the monitor's PhoneBusinessStatus, pay
        /// frames are handled by VCPWebSocket itself.
        /// </summary>
        private async Task StartNotifySocket()
        {
            notifySocket = new VCPWebSocket(new Uri($"{V.WsBaseUrl}/ws/notify?token={V.Token}"), "notify");
            notifySocket.MessageReceived = e =>
            {
                var text = Encoding.UTF8.GetString(e.Data);
                if (!text.IsValidJson()) return;
                var node = V.ParseElement(text);
                if (V.As<string>(node, "type") != "businessStatus") return;
                var id = V.As<long>(node, "data.id");
                var operateStatus = V.As<int>(node, "data.operateStatus");
                var businessStatus = V.As<int>(node, "data.businessStatus");
                Dispatcher.Invoke(() => MultiWinMonitorViewModel.Self?.PhoneBusinessStatus(id, operateStatus, businessStatus));
            };
            // A failed connect is only logged, and start-up goes on to show the window without the
            // socket.
            try
            {
                await notifySocket.ConnectAsync();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "notify socket");
            }
        }
    }
}
