// Stand-in for the cloud-phone backend, its phones, sign-in and billing of ZalveLix; not the real service.
// Program.cs: the HTTP routes. Start: dotnet run --project stubs/CloudServer -- --urls http://127.0.0.1:5080
// Every JSON answer is {"success","msg","data"}; field names are written exactly as declared.

using System.Net;
using System.Text.Encodings.Web;
using CloudServer;
using Microsoft.AspNetCore.Http.Features;
using static CloudServer.State;

var builder = WebApplication.CreateBuilder(args);
if (!args.Any(a => a.StartsWith("--urls"))) builder.WebHost.UseUrls("http://127.0.0.1:5080");
builder.Logging.SetMinimumLevel(LogLevel.Warning).AddFilter("Microsoft.Hosting.Lifetime", LogLevel.Information);
builder.WebHost.ConfigureKestrel(k => k.Limits.MaxRequestBodySize = null); // pushed APKs can be large
builder.Services.Configure<FormOptions>(f => f.MultipartBodyLengthLimit = long.MaxValue);
builder.Services.ConfigureHttpJsonOptions(o =>
{
    o.SerializerOptions.PropertyNamingPolicy = null;
    o.SerializerOptions.PropertyNameCaseInsensitive = true;
    o.SerializerOptions.Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping;
});
var app = builder.Build();
app.UseWebSockets();

// Sign-in check for /api/* (except login and screenshot); unreadable bodies answer the envelope too.
app.Use(async (ctx, next) =>
{
    var path = ctx.Request.Path.Value ?? "";
    if (path.StartsWith("/api/") && path != "/api/user/login" && path != "/api/phone/screenshot")
    {
        var auth = ctx.Request.Headers.Authorization.ToString();
        string? account = null;
        if (auth.StartsWith("Bearer ")) lock (Gate) Tokens.TryGetValue(auth[7..].Trim(), out account);
        if (account == null)
        {
            ctx.Response.StatusCode = 401;
            await ctx.Response.WriteAsJsonAsync(Fail("未登录"), Sockets.Json);
            return;
        }
        ctx.Items["account"] = account;
    }
    await next(ctx);
    if (ctx.Response.StatusCode == 400 && !ctx.Response.HasStarted)
        await ctx.Response.WriteAsJsonAsync(Fail("参数错误"), Sockets.Json);
});

static object Ok(object? data = null, string msg = "") => new { success = true, msg, data };
static object Fail(string msg) => new { success = false, msg, data = (object?)null };
static string Acc(HttpContext c) => (string)c.Items["account"]!;
static string HostOf(HttpRequest r) => $"{r.Host}";

// ---- Sign-in and user ----
app.MapPost("/api/user/login", (LoginBody b) =>
{
    var account = b.account?.Trim() ?? "";
    if (account == "") return Fail("请输入账号");
    var method = account.StartsWith("visitor", StringComparison.OrdinalIgnoreCase) ? 2
        : account.Length == 11 && account.All(char.IsAsciiDigit) ? 1 : 0;
    var token = Guid.NewGuid().ToString("N");
    lock (Gate)
    {
        if (!Users.TryGetValue(account, out var user))
            Users[account] = user = new User { phoneNumber = method switch { 1 => account, 2 => "", _ => "13700000001" } };
        Tokens[token] = account;
        return Ok(new { token, loginMethod = method, user });
    }
});

app.MapGet("/api/user/info", (HttpContext c) => { lock (Gate) return Ok(Users[Acc(c)]); });

app.MapPost("/api/user/vcode-phone", (HttpContext c, CodeBody b) =>
{
    var phone = b.phone?.Trim() ?? "";
    if (phone == "") return Fail("请输入手机号");
    lock (Gate)
    {
        if (Users[Acc(c)].phoneNumber == phone) return Fail("该手机号已绑定当前账号");
        if (Codes.TryGetValue(phone, out var last) && DateTime.Now - last.Sent < TimeSpan.FromSeconds(60))
            return Fail("请间隔60秒后再获取验证码");
        var code = Digits(6);
        Codes[phone] = new Code(code, DateTime.Now, false);
        Console.WriteLine($"[验证码] 手机号 {phone} ({b.scene}): {code}");
        return Ok(null, "验证码已发送");
    }
});

// Checks and uses up the code last sent to the phone; call under Gate.
static bool UseCode(CodeBody b)
{
    var phone = b.phone?.Trim() ?? "";
    if (!Codes.TryGetValue(phone, out var code) || code.Used || code.Value != b.code?.Trim()) return false;
    Codes[phone] = code with { Used = true };
    return true;
}

app.MapPost("/api/user/vcode-phone-check", (CodeBody b) => { lock (Gate) return UseCode(b) ? Ok(null, "验证成功") : Fail("验证码错误"); });

app.MapPost("/api/user/update-phone", (HttpContext c, CodeBody b) =>
{
    lock (Gate)
    {
        if (!UseCode(b)) return Fail("验证码错误");
        Users[Acc(c)].phoneNumber = b.phone!.Trim();
        return Ok(null, "绑定成功");
    }
});

app.MapPost("/api/user/notify", (HttpContext c, NotifyBody b) =>
{
    lock (Gate)
    {
        var user = Users[Acc(c)];
        switch (b.key)
        {
            case "phone": user.phoneNumber = b.value ?? ""; break;
            default: return Fail("不支持的字段");
        }
        return Ok(null, "修改成功");
    }
});

app.MapGet("/api/system/time", () => Ok(State.Now));

// ---- Phones ----
app.MapGet("/api/phone/list", () => { lock (Gate) return Ok(new { diskInfo = Phones.OrderBy(p => p.Id).Select(p => p.Wire()).ToList() }); });

app.MapGet("/api/phone/get", (long id) => { lock (Gate) return ById(id) is { } p ? Ok(p.Wire()) : Fail("云机不存在"); });

app.MapGet("/api/phone/status-count", () =>
{
    lock (Gate)
        return new
        {
            success = true, msg = "",
            dueNumber = Phones.Count(p => p.AuthPhone == "0" && p.Expires - DateTime.Now <= TimeSpan.FromDays(3)),
            maintenanceNumber = Phones.Count(p => p.ResourceStatus == 1),
            faultNumber = Phones.Count(p => p.ResourceStatus == 2),
        };
});

// Phones with those ids, or null when one is unknown; call under Gate.
static List<Phone>? Find(IEnumerable<long>? ids)
{
    var list = (ids ?? []).Distinct().Select(ById).ToList();
    return list.Count == 0 || list.Contains(null) ? null : list.OfType<Phone>().ToList();
}

app.MapPost("/api/phone/reboot", (IdsBody b) =>
{
    List<Phone>? list;
    lock (Gate) list = Find(b.ids);
    if (list == null) return Fail("云机不存在");
    Sockets.TimedStatus(list, 8, 2);
    return Ok(null, $"已重启{list.Count}台云机");
});

app.MapPost("/api/phone/reset", (IdsBody b) =>
{
    List<Phone>? list;
    lock (Gate)
    {
        list = Find(b.ids);
        if (list == null) return Fail("云机不存在");
        foreach (var p in list) { p.Files.Clear(); p.InputText = p.Clipboard = p.RunningApp = ""; p.Apps = DefaultApps(); }
    }
    Sockets.TimedStatus(list, 9, 2);
    return Ok(null, $"已重置{list.Count}台云机");
});

app.MapPost("/api/phone/change", (ChangeBody b) =>
{
    Phone? p;
    lock (Gate) p = ById(b.id);
    if (p == null) return Fail("云机不存在");
    Sockets.TimedStatus([p], 11, -1, x => { x.Sn = NewSn(); x.ResourceId = NewResourceId(); x.ResourceStatus = 0; });
    return Ok(null, "已提交更换，预计10秒完成");
});

app.MapPost("/api/phone/stop", (IdsBody b) =>
{
    lock (Gate)
    {
        if (Find(b.ids) is not { } list) return Fail("云机不存在");
        foreach (var p in list) p.RunningApp = "";
        return Ok(null, $"已停止{list.Count}台云机");
    }
});

// Checks a rename; null when allowed; call under Gate.
static string? RenameRefused(Phone? p, string? name)
    => p == null ? "云机不存在" : string.IsNullOrWhiteSpace(name) ? "名称不能为空" : p.AuthPhone != "0" ? "获取的云机不能修改名称" : null;

app.MapPost("/api/phone/rename", (RenameBody b) =>
{
    lock (Gate)
    {
        var p = ById(b.id);
        if (RenameRefused(p, b.diskName) is { } why) return Fail(why);
        p!.DiskName = b.diskName!.Trim();
        return Ok(null, "修改成功");
    }
});

app.MapPost("/api/phone/rename-batch", (RenameBatchBody b) =>
{
    lock (Gate)
    {
        if (Find(b.ids) is not { } list) return Fail("云机不存在");
        foreach (var p in list) if (RenameRefused(p, b.diskName) is { } why) return Fail(why);
        foreach (var p in list) p.DiskName = b.diskName!.Trim();
        return Ok(null, "修改成功");
    }
});

app.MapPost("/api/phone/rename-list", (RenameListBody b) =>
{
    lock (Gate)
    {
        var items = b.items ?? [];
        if (items.Count == 0) return Fail("云机不存在");
        foreach (var i in items) if (RenameRefused(ById(i.id), i.diskName) is { } why) return Fail(why);
        foreach (var i in items) ById(i.id)!.DiskName = i.diskName!.Trim();
        return Ok(null, "修改成功");
    }
});

app.MapPost("/api/phone/push", async (HttpRequest req) =>
{
    if (!req.HasFormContentType) return Fail("参数错误");
    var form = await req.ReadFormAsync();
    var file = form.Files["file"];
    var fileType = form["fileType"].ToString();
    var ids = form["ids"].ToString().Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
        .Select(s => long.TryParse(s, out var v) ? v : 0).ToList();
    if (file == null || file.FileName == "") return Fail("请选择文件");
    var fileName = Path.GetFileName(file.FileName);
    if (fileType == "1" && !fileName.EndsWith(".apk", StringComparison.OrdinalIgnoreCase)) return Fail("请选择APK文件");
    if (fileType is not ("1" or "2")) return Fail("文件类型错误");
    lock (Gate)
    {
        if (Find(ids) is not { } list) return Fail("云机不存在");
        var name = Path.GetFileNameWithoutExtension(fileName);
        foreach (var p in list)
        {
            if (fileType == "2") { if (!p.Files.Contains(fileName)) p.Files.Add(fileName); continue; }
            var added = new App(name, "com.local." + name.ToLowerInvariant());
            p.Apps.RemoveAll(a => a.packageName == added.packageName);
            p.Apps.Add(added);
        }
        return Ok(null, $"已推送到{list.Count}台云机");
    }
});

app.MapGet("/api/phone/parameter", (long userCardId) =>
{
    lock (Gate)
        return ByCard(userCardId) is { } p
            ? Ok(new { userCardId, brand = p.Brand, model = p.Model, androidVersion = p.AndroidVersion, imei = p.Imei, executeType = 0 })
            : Fail("云机不存在");
});

app.MapGet("/api/phone/brands", () => Ok(Brands.Keys.ToList()));

app.MapPost("/api/phone/parameter", (ParamBody b) =>
{
    lock (Gate)
    {
        if (ByCard(b.userCardId) is not { } p) return Fail("云机不存在");
        if (b.executeType != 4) return Fail("不支持的操作类型");
        if (b.brand == null || !Brands.TryGetValue(b.brand, out var models)) return Fail("不支持的品牌");
        p.Brand = b.brand;
        p.Model = models[Random.Shared.Next(models.Length)];
        p.Imei = NewImei();
        return Ok(null, "修改成功");
    }
});

app.MapPost("/api/phone/authorize", (AuthorizeBody b) =>
{
    lock (Gate)
    {
        if (ById(b.id) is not { } p) return Fail("云机不存在");
        if (string.IsNullOrWhiteSpace(b.account)) return Fail("请输入授权账号");
        if (b.days <= 0) return Fail("授权天数必须大于0");
        if (p.AuthPhone != "0") return Fail("获取的云机不能再授权");
        Grants.Add(new Grant(p.Id, b.account.Trim(), b.days, DateTime.Now));
        return Ok(null, "授权成功");
    }
});

// The client sends the phone id here under the name userCardId; either is accepted.
app.MapGet("/api/phone/downline-time", (long userCardId) =>
{
    lock (Gate)
    {
        if ((ByCard(userCardId) ?? ById(userCardId)) is not { } p) return Fail("云机不存在");
        p.ExpiryAcknowledged = DateTime.Now;
        return Ok();
    }
});

app.MapGet("/api/phone/screenshot", () => Results.Bytes(Screenshot, "image/png"));

// ---- Groups ----
app.MapGet("/api/group/list", () => { lock (Gate) return Ok(Groups.OrderBy(g => g.id).ToList()); });

app.MapPost("/api/group/add", (GroupBody b) =>
{
    var name = b.groupName?.Trim() ?? "";
    lock (Gate)
    {
        if (name == "") return Fail("分组名称不能为空");
        if (Groups.Any(g => g.groupName == name)) return Fail("分组名称已存在");
        var group = new Group { id = Groups.Max(g => g.id) + 1, groupName = name };
        Groups.Add(group);
        return Ok(group, "添加成功");
    }
});

app.MapPost("/api/group/rename", (GroupBody b) =>
{
    var name = b.groupName?.Trim() ?? "";
    lock (Gate)
    {
        if (Groups.FirstOrDefault(g => g.id == b.groupId) is not { } group) return Fail("分组不存在");
        if (name == "") return Fail("分组名称不能为空");
        if (Groups.Any(g => g.groupName == name && g != group)) return Fail("分组名称已存在");
        group.groupName = name;
        return Ok(null, "修改成功");
    }
});

app.MapPost("/api/group/delete", (GroupBody b) =>
{
    lock (Gate)
    {
        if (b.groupId == 1) return Fail("默认分组不能删除");
        if (Groups.RemoveAll(g => g.id == b.groupId) == 0) return Fail("分组不存在");
        foreach (var p in Phones.Where(p => p.GroupId == b.groupId)) p.GroupId = 1;
        return Ok(null, "删除成功");
    }
});

app.MapPost("/api/group/move", (GroupBody b) =>
{
    lock (Gate)
    {
        if (!Groups.Any(g => g.id == b.groupId)) return Fail("分组不存在");
        if (Find(b.ids) is not { } list) return Fail("云机不存在");
        foreach (var p in list) p.GroupId = b.groupId;
        return Ok(null, "移动成功");
    }
});

// ---- Multi-control ----
app.MapPost("/api/multi-control/start", (HttpRequest req, MultiStartBody b) =>
{
    var cards = (b.userCardIds ?? []).Distinct().ToList();
    lock (Gate)
    {
        if (cards.Count == 0 || cards.Any(id => ByCard(id) == null)) return Fail("云机不存在");
        var s = new Session { Id = Guid.NewGuid().ToString(), Cards = cards };
        Sockets.Sessions[s.Id] = s;
        return Ok(new { sessionId = s.Id, links = cards.Select(id => $"ws://{HostOf(req)}/ws/multi/{s.Id}/{id}").ToList() });
    }
});

app.MapPost("/api/multi-control/stop", (SessionBody b) =>
{
    List<Conn> conns;
    lock (Gate)
    {
        if (b.sessionId == null || !Sockets.Sessions.Remove(b.sessionId, out var s)) return Fail("会话不存在");
        conns = s.Conns.ToList();
    }
    foreach (var c in conns) _ = c.Close();
    return Ok(null, "已停止");
});

// ---- Transfer ----
app.MapPost("/api/transfer", (HttpContext c, TransferBody b) =>
{
    var target = b.targetAccount?.Trim() ?? "";
    lock (Gate)
    {
        if (target == "") return Fail("请输入目标账号");
        if (target == Acc(c)) return Fail("不能转移给自己");
        if (string.IsNullOrEmpty(b.password)) return Fail("请输入密码");
        if (Find(b.ids) is not { } list) return Fail("云机不存在");
        if (list.Any(p => p.AuthPhone != "0")) return Fail("获取的云机不能转移");
        foreach (var p in list) Phones.Remove(p);
        Transfers.Add(new TransferRecord
        {
            id = Transfers.Count + 1, targetAccount = target, phones = list.Select(p => p.DiskName).ToList(), ctime = State.Now, Account = Acc(c),
        });
        return Ok(null, $"已转移{list.Count}台云机");
    }
});

app.MapGet("/api/transfer/records", (HttpContext c) =>
{
    lock (Gate) return Ok(Transfers.Where(t => t.Account == Acc(c)).OrderByDescending(t => t.id).ToList());
});

// ---- Billing (never takes payment) ----
app.MapGet("/api/shop/batch-switch", () => Ok(true));
app.MapGet("/api/shop/meals", () => Ok(Meals));
app.MapGet("/api/shop/renew-packages", () => Ok(Renewals));

app.MapPost("/api/shop/order", (HttpContext c, OrderBody b) =>
{
    string name;
    decimal amount;
    var cards = b.userCardIds ?? [];
    lock (Gate)
    {
        switch (b.orderType)
        {
            case "buy" or "batch":
                if (Meals.FirstOrDefault(m => m.id == b.mealId) is not { } meal) return Fail("套餐不存在");
                if (b.count <= 0) return Fail("购买数量必须大于0");
                (name, amount) = ($"{meal.name} ×{b.count}", meal.price * b.count);
                break;
            case "renew":
                if (Renewals.FirstOrDefault(m => m.id == b.mealId) is not { } pkg) return Fail("续费套餐不存在");
                if (cards.Count == 0) return Fail("请选择要续费的云机");
                if (cards.Any(id => ByCard(id) == null)) return Fail("云机不存在");
                (name, amount) = ($"{pkg.name} ×{cards.Count}台", pkg.price * cards.Count);
                break;
            default:
                return Fail("订单类型错误");
        }
        var orderNo = "ZL" + DateTime.Now.ToString("yyyyMMddHHmmss") + Digits(4);
        var order = new Order
        {
            orderNo = orderNo, name = name, amount = amount, ctime = State.Now,
            payUrl = $"{c.Request.Scheme}://{HostOf(c.Request)}/pay/{orderNo}", Account = Acc(c),
        };
        Orders.Add(order);
        Sockets.Push(new { type = "customGameEvent", data = new { dataType = "payInfo", dataInfo = new { order.payUrl } } }, order.Account);
        return Ok(order, "订单已创建，未支付");
    }
});

app.MapGet("/api/shop/orders", (HttpContext c) =>
{
    lock (Gate) return Ok(Orders.Where(o => o.Account == Acc(c)).AsEnumerable().Reverse().ToList());
});

app.MapGet("/pay/{orderNo}", (string orderNo) =>
{
    Order? o;
    lock (Gate) o = Orders.FirstOrDefault(x => x.orderNo == orderNo);
    var body = o == null
        ? "<p>订单不存在。</p>"
        : $"<p>订单 {WebUtility.HtmlEncode(o.orderNo)}（{WebUtility.HtmlEncode(o.name)}，¥{o.amount}）：未支付。</p>";
    return Results.Content($"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>订单支付</title></head><body>{body}" +
        "<p>这是模拟服务，不提供支付功能。</p></body></html>", "text/html; charset=utf-8");
});

// ---- Websockets ----
app.Map("/ws/notify", Sockets.NotifySocket);
app.Map("/ws/phone/{userCardId:long}", (HttpContext ctx, long userCardId) => Sockets.PhoneSocket(ctx, userCardId));
app.Map("/ws/multi/{sessionId}/{userCardId:long}", (HttpContext ctx, string sessionId, long userCardId) => Sockets.MultiSocket(ctx, sessionId, userCardId));

app.Run();

// ---- Request bodies, named as the client sends them ----
record LoginBody(string? account);
record CodeBody(string? scene, string? phone, string? code);
record NotifyBody(string? value, string? key);
record IdsBody(List<long>? ids);
record ChangeBody(long id, string? reason, string? remark, string? extra);
record RenameBody(long id, string? diskName);
record RenameBatchBody(List<long>? ids, string? diskName);
record RenameListBody(List<RenameBody>? items);
record ParamBody(long userCardId, string? brand, string? model, string? androidVersion, string? imei, int executeType);
record AuthorizeBody(long id, string? account, int days);
record GroupBody(int groupId, string? groupName, List<long>? ids);
record MultiStartBody(List<long>? userCardIds);
record SessionBody(string? sessionId);
record TransferBody(List<long>? ids, string? targetAccount, string? password);
record OrderBody(string? orderType, int mealId, int count, List<long>? userCardIds);
