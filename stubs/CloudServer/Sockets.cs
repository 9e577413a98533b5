// Stand-in for the cloud-phone backend, its phones, sign-in and billing of ZalveLix; not the real service.
// Sockets.cs: the notify socket, the per-phone socket, the multi-control links and the "fd" commands.

using System.Globalization;
using System.Net.WebSockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace CloudServer;

/// <summary>One open websocket; sends go one at a time.</summary>
public class Conn(WebSocket ws, string account = "", long card = 0)
{
    public readonly WebSocket Ws = ws;
    public readonly string Account = account;
    public readonly long Card = card;
    readonly SemaphoreSlim sending = new(1, 1);

    public async Task Send(string text)
    {
        await sending.WaitAsync();
        try
        {
            if (Ws.State == WebSocketState.Open)
                await Ws.SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, CancellationToken.None);
        }
        catch (Exception) { /* the peer went away; its receive loop ends it */ }
        finally { sending.Release(); }
    }

    public async Task Close()
    {
        await sending.WaitAsync();
        try
        {
            if (Ws.State is WebSocketState.Open or WebSocketState.CloseReceived)
                await Ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
        }
        catch (Exception) { }
        finally { sending.Release(); }
    }
}

public class Session
{
    public string Id = "";
    public List<long> Cards = [];
    public List<Conn> Conns = [];
}

public static class Sockets
{
    public static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web)
    {
        PropertyNamingPolicy = null,
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
    };

    // Guarded by State.Gate like the rest of the state.
    public static readonly List<Conn> Notify = [];
    public static readonly Dictionary<string, Session> Sessions = [];

    public static string Ser(object o) => JsonSerializer.Serialize(o, Json);

    /// <summary>Sends a frame to the notify sockets (of one account, or of everyone).</summary>
    public static void Push(object frame, string? account = null)
    {
        var text = Ser(frame);
        List<Conn> to;
        lock (State.Gate) to = Notify.Where(c => account == null || c.Account == account).ToList();
        foreach (var c in to) _ = c.Send(text);
    }

    public static void PushStatus(long id, int operateStatus, int businessStatus)
        => Push(new { type = "businessStatus", data = new { id, operateStatus, businessStatus } });

    /// <summary>
    /// Puts the phones into a busy status, notifies, and after ~10 s calls done (under the lock),
    /// sets them idle and notifies again.
    /// </summary>
    public static void TimedStatus(List<Phone> phones, int status, int operateStatus, Action<Phone>? done = null)
    {
        var ops = new List<(Phone p, int op)>();
        lock (State.Gate)
            foreach (var p in phones) { p.BusinessStatus = status; ops.Add((p, ++p.Op)); }
        foreach (var p in phones) PushStatus(p.Id, operateStatus, status);
        _ = Task.Run(async () =>
        {
            await Task.Delay(TimeSpan.FromSeconds(10));
            var cleared = new List<long>();
            lock (State.Gate)
                foreach (var (p, op) in ops)
                    if (p.Op == op && State.Phones.Contains(p)) { done?.Invoke(p); p.BusinessStatus = 0; cleared.Add(p.Id); }
            foreach (var id in cleared) PushStatus(id, 0, 0);
        });
    }

    /// <summary>Reads whole text frames until the peer closes; non-JSON frames (heartbeats) are skipped.</summary>
    static async Task Run(Conn c, Func<JsonElement, Task> onFrame)
    {
        var buf = new byte[8192];
        var msg = new MemoryStream();
        try
        {
            while (c.Ws.State == WebSocketState.Open)
            {
                var r = await c.Ws.ReceiveAsync(buf, CancellationToken.None);
                if (r.MessageType == WebSocketMessageType.Close) { await c.Close(); break; }
                msg.Write(buf, 0, r.Count);
                if (!r.EndOfMessage) continue;
                var bytes = msg.ToArray();
                msg.SetLength(0);
                if (r.MessageType != WebSocketMessageType.Text) continue;
                JsonElement frame;
                try
                {
                    using var doc = JsonDocument.Parse(bytes);
                    frame = doc.RootElement.Clone();
                }
                catch (JsonException) { continue; }
                if (frame.ValueKind == JsonValueKind.Object) await onFrame(frame);
            }
        }
        catch (WebSocketException) { }
        catch (OperationCanceledException) { }
    }

    public static async Task NotifySocket(HttpContext ctx)
    {
        string? account;
        lock (State.Gate) State.Tokens.TryGetValue(ctx.Request.Query["token"].ToString(), out account);
        if (!ctx.WebSockets.IsWebSocketRequest || account == null) { ctx.Response.StatusCode = 401; return; }
        var c = new Conn(await ctx.WebSockets.AcceptWebSocketAsync(), account);
        lock (State.Gate) Notify.Add(c);
        try { await Run(c, _ => Task.CompletedTask); }
        finally { lock (State.Gate) Notify.Remove(c); }
    }

    public static async Task PhoneSocket(HttpContext ctx, long userCardId)
    {
        bool known;
        lock (State.Gate) known = State.ByCard(userCardId) != null;
        if (!ctx.WebSockets.IsWebSocketRequest || !known) { ctx.Response.StatusCode = 404; return; }
        var c = new Conn(await ctx.WebSockets.AcceptWebSocketAsync(), card: userCardId);
        await Run(c, async f =>
        {
            var type = Str(f, "type");
            string? reply = null;
            if (type == "huntAppList")
            {
                lock (State.Gate)
                {
                    var apps = State.ByCard(userCardId)?.Apps.ToList() ?? [];
                    reply = Ser(new { type, taskId = Str(f, "taskId"), data = apps });
                }
            }
            else if (type == "fd") reply = ApplyFd(userCardId, Prop(f, "data"));
            if (reply != null) await c.Send(reply);
        });
    }

    public static async Task MultiSocket(HttpContext ctx, string sessionId, long userCardId)
    {
        Session? s;
        lock (State.Gate)
            if (Sessions.TryGetValue(sessionId, out s) && !s.Cards.Contains(userCardId)) s = null;
        if (!ctx.WebSockets.IsWebSocketRequest || s == null) { ctx.Response.StatusCode = 404; return; }
        var c = new Conn(await ctx.WebSockets.AcceptWebSocketAsync(), card: userCardId);
        lock (State.Gate) s.Conns.Add(c);
        try
        {
            await Run(c, async f =>
            {
                if (Str(f, "type") != "fd") return;
                var target = Str(f, "target");
                if (target != "" && target != userCardId.ToString(CultureInfo.InvariantCulture)) return; // meant for another link
                var reply = ApplyFd(userCardId, Prop(f, "data"));
                if (reply != null) await c.Send(reply);
            });
        }
        finally { lock (State.Gate) s.Conns.Remove(c); }
    }

    /// <summary>Applies one command to the phone; gives the reply frame, or null when none is due.</summary>
    static string? ApplyFd(long card, JsonElement cmd)
    {
        var type = Str(cmd, "type");
        var p = Prop(cmd, "params");
        var taskId = Str(cmd, "taskId");
        if (taskId == "") taskId = Str(p, "taskId");
        lock (State.Gate)
        {
            var ph = State.ByCard(card);
            if (ph == null) return null;
            Console.WriteLine($"[fd] {ph.DiskName} ({card}): {type}");
            switch (type)
            {
                case "touch":
                    ph.LastTouch = $"{Num(p, "x")},{Num(p, "y")}";
                    ph.TouchCount++;
                    return null;
                case "startAppWithPackage":
                    var pkg = Str(p, "packageName");
                    if (ph.Apps.Any(a => a.packageName == pkg)) ph.RunningApp = pkg;
                    return null;
                case "unInstallAppWithPackage":
                    var packages = Prop(p, "packages");
                    if (packages.ValueKind != JsonValueKind.Array) return null;
                    foreach (var item in packages.EnumerateArray())
                    {
                        var name = Str(item, "packageName");
                        ph.Apps.RemoveAll(a => a.packageName == name);
                        if (ph.RunningApp == name) ph.RunningApp = "";
                    }
                    return null;
                case "inputText":
                    ph.InputText += Str(p, "text");
                    return Ser(new { type = "KeyoardInfo", data = new { taskId, status = 0 } });
                case "cutting":
                    ph.Clipboard = Str(p, "text");
                    return Ser(new { type = "cutting", data = new { taskId, status = 0 } });
                default:
                    return null;
            }
        }
    }

    static JsonElement Prop(JsonElement e, string name)
        => e.ValueKind == JsonValueKind.Object && e.TryGetProperty(name, out var v) ? v : default;

    static string Str(JsonElement e, string name)
    {
        var v = Prop(e, name);
        return v.ValueKind switch
        {
            JsonValueKind.String => v.GetString() ?? "",
            JsonValueKind.Number => v.GetRawText(),
            _ => "",
        };
    }

    static string Num(JsonElement e, string name)
    {
        var v = Prop(e, name);
        return v.ValueKind == JsonValueKind.Number ? v.GetDouble().ToString("0.###", CultureInfo.InvariantCulture) : "0";
    }
}
