// Stand-in for the cloud-phone backend, its phones, sign-in and billing of ZalveLix; not the real service.
// State.cs: the in-memory state (users, phones, groups, codes, orders, transfers), seeded at start.
// Every access goes through State.Gate, since routes, websockets and timers run concurrently.

namespace CloudServer;

public record App(string appName, string packageName);

public class User
{
    public string phoneNumber { get; set; } = "";
}

public class Group
{
    public int id { get; set; }
    public string groupName { get; set; } = "";
}

public class Order
{
    public string orderNo { get; set; } = "";
    public string name { get; set; } = "";
    public decimal amount { get; set; }
    public string status { get; set; } = "未支付";
    public string ctime { get; set; } = "";
    public string payUrl { get; set; } = "";
    internal string Account = "";
}

public class TransferRecord
{
    public long id { get; set; }
    public string targetAccount { get; set; } = "";
    public List<string> phones { get; set; } = [];
    public string status { get; set; } = "已转移";
    public string ctime { get; set; } = "";
    internal string Account = "";
}

public record Meal(int id, string name, string phoneType, string androidVersion, int days, decimal price);
public record RenewPackage(int id, string name, int days, decimal price);
public record Grant(long PhoneId, string Account, int Days, DateTime Time);
public record Code(string Value, DateTime Sent, bool Used);

public class Phone
{
    public long Id, UserCardId;
    public string DiskName = "", ResourceId = "", Sn = "", AuthPhone = "0", AndroidVersion = "";
    public int GroupId = 1, BusinessStatus, ResourceStatus;
    public DateTime Created, Expires;
    public DateTime? ExpiryAcknowledged;
    public List<App> Apps = [];
    public List<string> Files = [];
    public string RunningApp = "", Clipboard = "", InputText = "", LastTouch = "";
    public int TouchCount;
    public string Brand = "", Model = "", Imei = "";
    public int Op; // bumped by each timed operation, so only the latest one clears the status

    /// <summary>The phone as the client's CloudPhoneModel reads it.</summary>
    public object Wire()
    {
        var left = Math.Max(0, (long)(Expires - DateTime.Now).TotalSeconds);
        return new
        {
            id = Id, userCardId = UserCardId, diskName = DiskName, resourceId = ResourceId,
            groupId = GroupId, groupName = State.Groups.FirstOrDefault(g => g.id == GroupId)?.groupName ?? "",
            validTime = left, ctime = Created.ToString(State.TimeFormat), exceptTime = Expires.ToString(State.TimeFormat), residueTime = left,
            authPhone = AuthPhone, IsTimePhone = false, businessStatus = BusinessStatus, resourceStatus = ResourceStatus,
            sn = Sn, overdue = left <= 0
        };
    }
}

public static class State
{
    public const string TimeFormat = "yyyy-MM-dd HH:mm:ss";
    public static readonly object Gate = new();

    public static readonly Dictionary<string, User> Users = [];
    public static readonly Dictionary<string, string> Tokens = []; // token -> account
    public static readonly Dictionary<string, Code> Codes = [];    // phone number -> last code
    public static readonly List<Phone> Phones = [];
    public static readonly List<Group> Groups = [new() { id = 1, groupName = "默认分组" }, new() { id = 2, groupName = "工作室" }, new() { id = 3, groupName = "测试组" }];
    public static readonly List<Order> Orders = [];
    public static readonly List<TransferRecord> Transfers = [];
    public static readonly List<Grant> Grants = [];

    public static readonly Dictionary<string, string[]> Brands = new()
    {
        ["HUAWEI"] = ["P40", "Mate 40", "nova 9"], ["Xiaomi"] = ["Mi 11", "Redmi K40"], ["OPPO"] = ["Reno6", "Find X3"],
        ["vivo"] = ["X60", "S10"], ["samsung"] = ["Galaxy S21", "Galaxy A52"], ["HONOR"] = ["Magic4", "X30"],
    };

    public static readonly List<Meal> Meals =
    [
        new(1, "标准型 30天", "标准型", "Android 10", 30, 39.9m),
        new(2, "标准型 90天", "标准型", "Android 10", 90, 109m),
        new(3, "高配型 30天", "高配型", "Android 12", 30, 59.9m),
    ];

    public static readonly List<RenewPackage> Renewals = [new(1, "续费7天", 7, 9.9m), new(2, "续费30天", 30, 39.9m), new(3, "续费90天", 90, 109m)];

    public static List<App> DefaultApps() =>
    [
        new("浏览器", "com.android.browser"), new("相机", "com.android.camera"),
        new("设置", "com.android.settings"), new("文件管理", "com.android.filemanager"),
    ];

    static State()
    {
        // (name, group, days left, resourceStatus, authPhone)
        (string, int, double, int, string)[] seed =
        [
            ("云机01", 1, 30, 0, "0"), ("云机02", 1, 2, 0, "0"), ("云机03", 1, 45, 1, "0"), ("云机04", 2, 20, 2, "0"),
            ("云机05", 2, 10, 0, "13800000000"), ("云机06", 2, 60, 0, "0"), ("云机07", 3, 15, 0, "0"), ("云机08", 3, 90, 0, "0"),
            ("云机09", 3, -1, 0, "0"),
        ];
        for (int i = 0; i < seed.Length; i++)
        {
            var (name, group, days, res, auth) = seed[i];
            var brand = Brands.Keys.ElementAt(i % Brands.Count);
            Phones.Add(new Phone
            {
                Id = 1001 + i, UserCardId = 50001 + i, DiskName = name, GroupId = group, ResourceStatus = res, AuthPhone = auth,
                ResourceId = NewResourceId(), Sn = NewSn(), AndroidVersion = i % 3 == 2 ? "Android 12" : "Android 10",
                Created = DateTime.Now.AddDays(-(10 + i * 7)), Expires = DateTime.Now.AddDays(days),
                Apps = DefaultApps(), Brand = brand, Model = Brands[brand][0], Imei = NewImei(),
            });
        }
    }

    public static string Digits(int n) => string.Concat(Enumerable.Range(0, n).Select(_ => (char)('0' + Random.Shared.Next(10))));
    public static string Hex(int n) => Convert.ToHexString(Guid.NewGuid().ToByteArray())[..n];
    public static string NewResourceId() => "RES" + Hex(6);
    public static string NewSn() => "SN" + Hex(10);
    public static string NewImei() => "86" + Digits(13);
    public static string Now => DateTime.Now.ToString(TimeFormat);

    public static Phone? ById(long id) => Phones.FirstOrDefault(p => p.Id == id);
    public static Phone? ByCard(long card) => Phones.FirstOrDefault(p => p.UserCardId == card);

    /// <summary>A blank portrait placeholder kept beside the stand-in; every screenshot answers it.</summary>
    public static readonly byte[] Screenshot = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "screenshot.png"));
}
