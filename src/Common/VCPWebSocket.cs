/*
 * Wraps one WatsonWsClient for a fixed server URI. The constructor builds and wires the client but
 * does not connect, so Connect or ConnectAsync must run before any traffic flows. Each successful
 * connection starts a five-second heartbeat, and each incoming message goes to the MessageReceived
 * delegate and then to a check that may open a payment URL. Only the text SendAsync rebuilds and
 * restarts a dropped client. StopAsync only stops the client, while CloseAsync stops and then
 * disposes it.
 */
using Serilog;
using System;
using System.Net.WebSockets;
using System.Resources;
using System.Threading.Tasks;
using WatsonWebsocket;

namespace ZalveLix.Common
{
    public class VCPWebSocket
    {
        public VCPWebSocket(Uri wsServer, string _diskName)
        {
            diskName = _diskName;
            server = wsServer;
            Init();
        }
        public bool Connected
        {
            get
            {
                return socket != null && socket.Connected;
            }
        }

        public string diskName { get; private set; }

        /// <summary>
        /// 当收到客户端数据时触发
        /// </summary>
        public Action<MessageReceivedEventArgs> MessageReceived;

        WatsonWsClient socket;
        private Uri server;

        /// <summary>
        /// Each run creates a fresh client and subscribes all three handlers to it; SendAsync calls
        /// it again after disposing the old client, so the handlers follow the current instance.
        /// Invalid server certificates are rejected.
        /// </summary>
        void Init()
        {
            socket = new WatsonWsClient(server);

            socket.EnableStatistics = false;
            socket.AcceptInvalidCertificates = false;
            socket.MessageReceived += Socket_MessageReceived;
            socket.ServerConnected += Socket_ServerConnected;
            socket.ServerDisconnected += Socket_ServerDisconnected;
        }

        private void Socket_ServerDisconnected(object? sender, EventArgs e)
        {

        }

        private void Socket_ServerConnected(object? sender, EventArgs e)
        {
            // Every connection, including one made by the reconnect in SendAsync, starts its own
            // heartbeat loop.
            VCPWebSocketLoopHeartbeat();
        }

        private void Socket_MessageReceived(object? sender, MessageReceivedEventArgs e)
        {
            // Subscribers get the raw event args before any parsing is tried, so they see every
            // message even when the parse below throws.
            var updata = System.Text.Encoding.UTF8.GetString(e.Data);
            MessageReceived?.Invoke(e);
            try
            {
                var obj = V.ParseElement(updata);
                var type = V.As<string>(obj, "type");
                // Only a customGameEvent whose data.dataType is setPayInfo or payInfo, and whose
                // payUrl passes IsWebUrl, reaches WindowsShell.Start; any exception is logged and
                // the message is dropped.
                if (type == "customGameEvent")
                {
                    var dataType = V.As<string>(obj, "data.dataType");
                    var url = V.As<string>(obj, "data.dataInfo.payUrl");
                    if ((dataType == "setPayInfo" || dataType == "payInfo") && IsWebUrl(url))
                    {
                        WindowsShell.Start(url);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Socket_MessageReceived");
            }
        }

        private static bool IsWebUrl(string? url)
        {
            return Uri.TryCreate(url, UriKind.Absolute, out var uri)
                && (uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeHttp);
        }

        /// <summary>
        /// async void, so the caller does not wait for it. The loop ends when V.IsLogin is false or
        /// the connection drops, and a failed send is logged without ending the loop.
        /// </summary>
        private async void VCPWebSocketLoopHeartbeat()
        {
            while (V.IsLogin && socket != null && socket.Connected)
            {
                try
                {
                    await Task.Delay(5 * 1000);
                    if (!socket.Connected) break;
                    await socket.SendAsync(" ", WebSocketMessageType.Text);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "ZalveLix");
                }
            }
        }
        public async ValueTask<bool> SendAsync(string data)
        {
            try
            {
                if (socket == null)
                {
                    return false;
                }
                // A disconnected client is disposed, rebuilt and started before the send, so a
                // single call can reconnect; any failure is logged and the method returns false.
                if (!socket.Connected)
                {
                    socket.Dispose();
                    Init();
                    await socket.StartAsync();
                }
                return await socket.SendAsync(data, WebSocketMessageType.Text);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "SendAsync");
            }
            return false;
        }
        public async ValueTask<bool> SendAsync(byte[] data)
        {
            if (socket == null)
            {
                return false;
            }
            // Unlike the text overload, this one neither reconnects nor catches, so exceptions
            // from the client reach the caller.
            return await socket.SendAsync(data, WebSocketMessageType.Binary);
        }

        public void Connect()
        {
            if (socket == null)
            {
                return;
            }
            socket.Start();
        }

        public async void Send(string data)
        {
            try
            {
                if (socket == null)
                {
                    return;
                }
                await socket.SendAsync(data, WebSocketMessageType.Text);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "ZalveLix");
            }
        }

        public async Task ConnectAsync()
        {
            if (socket == null)
            {
                return;
            }
            await socket.StartAsync();
        }

        public async void StopAsync()
        {
            if (socket == null)
            {
                return;
            }
            if (socket.Connected)
            {
                await socket.StopAsync();
            }
        }

        public async void CloseAsync()
        {
            if (socket == null)
            {
                return;
            }

            if (socket.Connected)
            {
                await socket.StopAsync();
            }

            // One second passes between stopping and disposing. As async void, the method returns
            // to its caller before either step finishes.
            await Task.Delay(1000);

            socket.Dispose();
        }
    }
}
