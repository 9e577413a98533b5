/*
 * Hosts a throwaway websocket endpoint in-process so tests can drive a real client against it. The
 * constructor blocks until the app listens on a loopback port. Each connection to /ws becomes the
 * current socket, increments Connections and adds every text it receives to Received until a close
 * frame arrives. PushAsync and HangUpAsync act only on the most recent connection, so a client
 * must have connected before they are called.
 */
using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;

namespace ZalveLix.Tests;

/// <summary>
/// A websocket endpoint on 127.0.0.1 that records the text frames it gets and can push or hang up.
/// </summary>
public sealed class SocketServer : IAsyncDisposable
{
    private readonly WebApplication app;
    private WebSocket? current;

    public BlockingCollection<string> Received { get; } = new();

    public int Connections;

    public SocketServer()
    {
        var builder = WebApplication.CreateSlimBuilder();
        // Port 0 lets the operating system pick a free port, so parallel test servers don't
        // collide; Uri reads the chosen port back from app.Urls.
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        app = builder.Build();
        app.UseWebSockets();
        app.Map("/ws", async (HttpContext context) =>
        {
            using var socket = await context.WebSockets.AcceptWebSocketAsync();
            current = socket;
            Interlocked.Increment(ref Connections);
            var buffer = new byte[4096];
            while (socket.State == WebSocketState.Open)
            {
                var result = await socket.ReceiveAsync(buffer, context.RequestAborted);
                if (result.MessageType == WebSocketMessageType.Close) break;
                // Each ReceiveAsync result becomes one entry, so a message longer than the
                // 4096-byte buffer or sent in fragments shows up as several entries.
                Received.Add(Encoding.UTF8.GetString(buffer, 0, result.Count));
            }
        });
        app.StartAsync().GetAwaiter().GetResult();
    }

    public Uri Uri => new(app.Urls.First().Replace("http", "ws") + "/ws");

    public Task PushAsync(string text) => current!.SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, CancellationToken.None);

    public Task HangUpAsync() => current!.CloseAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);

    public async ValueTask DisposeAsync()
    {
        current?.Abort();
        // Shutdown gets one second before its token cancels, so a handler still waiting on a frame
        // can't hold up the test.
        await app.StopAsync(new CancellationTokenSource(TimeSpan.FromSeconds(1)).Token);
        await app.DisposeAsync();
    }
}
