/*
 * Runs VCPWebSocket against a local SocketServer in three checks. A pushed frame must reach
 * MessageReceived unchanged. With V.IsLogin set, the client must send a single-space heartbeat
 * within eight seconds. After the server hangs up, a send must open a second connection and
 * deliver its text.
 */
using System.Text;
using ZalveLix.Common;

namespace ZalveLix.Tests;

public class VCPWebSocketTests
{
    /// <summary>
    /// Polls every 50 ms, at most 100 times (about five seconds), then asserts the condition once
    /// more so a timeout fails the test instead of passing silently.
    /// </summary>
    private static async Task WaitFor(Func<bool> condition)
    {
        for (var i = 0; i < 100 && !condition(); i++)
            await Task.Delay(50);
        Assert.True(condition());
    }

    [Fact]
    public async Task ServerFrameReachesSubscriberUnchanged()
    {
        // V.IsLogin is static and shared by every test, so each test sets it first: true only for
        // the heartbeat test, false elsewhere.
        V.IsLogin = false;
        await using var server = new SocketServer();
        var socket = new VCPWebSocket(server.Uri, "notify");
        var got = new TaskCompletionSource<string>();
        socket.MessageReceived = e => got.TrySetResult(Encoding.UTF8.GetString(e.Data));
        await socket.ConnectAsync();
        await WaitFor(() => server.Connections == 1);

        var frame = """{"type":"businessStatus","data":{"id":1001,"operateStatus":2,"businessStatus":8}}""";
        await server.PushAsync(frame);

        Assert.Equal(frame, await got.Task.WaitAsync(TimeSpan.FromSeconds(5)));
    }

    [Fact]
    public async Task SignedInConnectionSendsHeartbeat()
    {
        V.IsLogin = true;
        await using var server = new SocketServer();
        var socket = new VCPWebSocket(server.Uri, "notify");
        await socket.ConnectAsync();

        Assert.True(server.Received.TryTake(out var beat, TimeSpan.FromSeconds(8)));
        Assert.Equal(" ", beat);
    }

    [Fact]
    public async Task SendAfterHangUpReconnectsAndDelivers()
    {
        V.IsLogin = false;
        await using var server = new SocketServer();
        var socket = new VCPWebSocket(server.Uri, "phone");
        await socket.ConnectAsync();
        await WaitFor(() => server.Connections == 1);
        await server.HangUpAsync();
        // Waiting until the client itself sees the close makes the send below go through the
        // reconnect path rather than the dropped socket.
        await WaitFor(() => !socket.Connected);

        Assert.True(await socket.SendAsync("""{"type":"huntAppList","taskId":"123456"}"""));
        // Two connections: the first one and the one SendAsync opened after the hang-up.
        Assert.Equal(2, server.Connections);
        Assert.True(server.Received.TryTake(out var text, TimeSpan.FromSeconds(5)));
        Assert.Equal("""{"type":"huntAppList","taskId":"123456"}""", text);
    }
}
