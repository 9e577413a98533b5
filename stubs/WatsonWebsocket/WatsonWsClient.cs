// Stand-in for the WatsonWebsocket package (not served here): only the client members that
// ZalveLix calls, written on System.Net.WebSockets.ClientWebSocket.
using System.Net.WebSockets;

namespace WatsonWebsocket;

public class MessageReceivedEventArgs : EventArgs
{
    public MessageReceivedEventArgs(byte[] data, WebSocketMessageType messageType)
    {
        Data = data;
        MessageType = messageType;
    }

    public byte[] Data { get; }

    public WebSocketMessageType MessageType { get; }
}

public class WatsonWsClient : IDisposable
{
    private readonly Uri _server;
    private ClientWebSocket _socket = new();
    private CancellationTokenSource _cts = new();
    private readonly SemaphoreSlim _sendLock = new(1, 1);

    public WatsonWsClient(Uri server)
    {
        _server = server;
    }

    /// <summary>
    /// This stub only stores EnableStatistics and counts nothing, whereas the WatsonWebsocket
    /// client keeps send and receive statistics when it is set.
    /// </summary>
    public bool EnableStatistics { get; set; }

    public bool AcceptInvalidCertificates { get; set; }

    public event EventHandler<MessageReceivedEventArgs>? MessageReceived;

    public event EventHandler? ServerConnected;

    public event EventHandler? ServerDisconnected;

    public bool Connected => _socket.State == WebSocketState.Open;

    public void ConfigureOptions(Action<ClientWebSocketOptions> configure) => configure(_socket.Options);

    public void Start() => _ = StartAsync();

    public async Task StartAsync()
    {
        if (AcceptInvalidCertificates)
            _socket.Options.RemoteCertificateValidationCallback = (_, _, _, _) => true;
        await _socket.ConnectAsync(_server, _cts.Token).ConfigureAwait(false);
        ServerConnected?.Invoke(this, EventArgs.Empty);
        _ = ReceiveLoopAsync(_cts.Token);
    }

    public Task<bool> SendAsync(string data, WebSocketMessageType type = WebSocketMessageType.Text, CancellationToken token = default)
        => SendAsync(System.Text.Encoding.UTF8.GetBytes(data), type, token);

    public async Task<bool> SendAsync(byte[] data, WebSocketMessageType type = WebSocketMessageType.Binary, CancellationToken token = default)
    {
        if (!Connected) return false;
        await _sendLock.WaitAsync(token).ConfigureAwait(false);
        try
        {
            await _socket.SendAsync(data, type, true, token).ConfigureAwait(false);
            return true;
        }
        catch (WebSocketException)
        {
            return false;
        }
        finally
        {
            _sendLock.Release();
        }
    }

    public async Task StopAsync()
    {
        if (Connected)
            await _socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).ConfigureAwait(false);
        _cts.Cancel();
    }

    public void Stop() => _ = StopAsync();

    public void Dispose()
    {
        _cts.Cancel();
        _socket.Dispose();
    }

    private async Task ReceiveLoopAsync(CancellationToken token)
    {
        var buffer = new byte[64 * 1024];
        try
        {
            while (!token.IsCancellationRequested && _socket.State == WebSocketState.Open)
            {
                using var message = new MemoryStream();
                WebSocketReceiveResult result;
                do
                {
                    result = await _socket.ReceiveAsync(buffer, token).ConfigureAwait(false);
                    message.Write(buffer, 0, result.Count);
                } while (!result.EndOfMessage);

                if (result.MessageType == WebSocketMessageType.Close)
                {
                    await _socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).ConfigureAwait(false);
                    break;
                }
                MessageReceived?.Invoke(this, new MessageReceivedEventArgs(message.ToArray(), result.MessageType));
            }
        }
        catch (Exception ex) when (ex is OperationCanceledException or WebSocketException or ObjectDisposedException)
        {
        }
        ServerDisconnected?.Invoke(this, EventArgs.Empty);
    }
}
