/*
 * Wraps each backend endpoint as one static call. The private Get and Post helpers send through
 * Http with V.AuthorizationHeader and parse the reply text into ApiResult<T>, so a request that
 * throws reaches callers as null. Request bodies are anonymous objects turned into JSON, with
 * their member names as the field names sent. Login is the one call sent with no authorization
 * header, and ChangePhone and PushFile do not go through the helpers.
 */
using ZalveLix.Models;

namespace ZalveLix.Business
{
    /// <summary>
    /// The backend calls. Every answer is the ApiResult envelope; null means the call failed.
    /// </summary>
    public static partial class VLogic
    {
        /// <summary>
        /// Builds a GET on the relative url and applies Json&lt;ApiResult&lt;T&gt;&gt; to the raw
        /// reply text, which is null when the request threw.
        /// </summary>
        private static async Task<ApiResult<T>?> Get<T>(string url)
            => (await Http.GetAsync(url, V.AuthorizationHeader)).Json<ApiResult<T>>();

        private static async Task<ApiResult<T>?> Post<T>(string url, object body)
            => (await Http.PostAsync(url, body.Json(), V.AuthorizationHeader)).Json<ApiResult<T>>();

        /// <summary>
        /// Shortcut for posts whose reply data is only read as an untyped object.
        /// </summary>
        private static Task<ApiResult<object>?> Post(string url, object body) => Post<object>(url, body);

        #region 账号
        public static async Task<ApiResult<LoginModel>?> Login(string account)
            => (await Http.PostAsync("/api/user/login", new { account }.Json(), null)).Json<ApiResult<LoginModel>>();

        public static Task<ApiResult<UserInfoModel>?> GetUserInfo() => Get<UserInfoModel>("/api/user/info");

        public static async Task<DateTime> GetServerSystemTime()
        {
            var res = await Get<string>("/api/system/time");
            // Falls back to local time both when the call fails (res is null, so TryParse gets
            // null) and when data is not a parseable date.
            return DateTime.TryParse(res?.As(), out var time) ? time : DateTime.Now;
        }
        #endregion

        #region 云机
        public static Task<ApiResult<CloudPhoneListModel>?> GetCloudPhoneListAll() => Get<CloudPhoneListModel>("/api/phone/list");

        public static Task<ApiResult<CloudPhoneModel>?> GetPhoneObj(long id) => Get<CloudPhoneModel>($"/api/phone/get?id={id}");

        public static Task<ApiResult<object>?> GetUserCardStatusList() => Get<object>("/api/phone/status-count");

        /// <summary>
        /// ids goes out as one JSON array, so any number of phones is handled in a single request.
        /// </summary>
        public static Task<ApiResult<object>?> Reboot(long[] ids) => Post("/api/phone/reboot", new { ids });

        public static Task<ApiResult<object>?> RestoreFactory(long[] ids) => Post("/api/phone/reset", new { ids });

        public static Task<ApiResult<object>?> StopPhones(List<long> ids) => Post("/api/phone/stop", new { ids });

        public static async Task<ApiResult?> ChangePhone(long id)
            => await Http.PostAsync<ApiResult>(ApiUri.ChangePhone, new ChangePhoneRequest(id, "", "", "").Json(), V.AuthorizationHeader);

        public static Task<ApiResult<object>?> UpdateDiskName(long id, string diskName) => Post("/api/phone/rename", new { id, diskName });

        public static Task<ApiResult<object>?> UpdateDiskNameBatch(List<long> ids, string diskName) => Post("/api/phone/rename-batch", new { ids, diskName });

        /// <summary>
        /// Gives each phone its own name: items are (id, diskName).
        /// </summary>
        public static Task<ApiResult<object>?> BatchUpdateDiskName(List<(long id, string diskName)> items)
            => Post("/api/phone/rename-list", new { items = items.Select(x => new { x.id, x.diskName }).ToList() });

        /// <summary>
        /// Uploads one file to the phones; fileType 1 installs it as an APK, 2 stores it as a file.
        /// </summary>
        public static async Task<ApiResult?> PushFile(int fileType, List<long> ids, string filePath)
            => (await Http.PostFileAsync("/api/phone/push", filePath, new()
            {
                ["fileType"] = $"{fileType}",
                ["ids"] = string.Join(',', ids)
            }, V.AuthorizationHeader)).Json<ApiResult>();

        public static Task<ApiResult<PhoneParameterModel>?> GetPhoneParameter(long userCardId) => Get<PhoneParameterModel>($"/api/phone/parameter?userCardId={userCardId}");

        public static Task<ApiResult<List<string>>?> GetPhoneBrandList() => Get<List<string>>("/api/phone/brands");

        /// <summary>
        /// Posts the whole parameter model as the body, unlike the other posts, which wrap their
        /// values in an anonymous object.
        /// </summary>
        public static Task<ApiResult<object>?> SetPhoneParameter(PhoneParameterModel parameter) => Post("/api/phone/parameter", parameter);

        /// <summary>
        /// days is sent as given; no range is checked here.
        /// </summary>
        public static Task<ApiResult<object>?> AuthorizePhone(long id, string account, int days) => Post("/api/phone/authorize", new { id, account, days });

        /// <summary>
        /// Address of the phone's current screen image.
        /// </summary>
        public static string ScreenshotUrl(long userCardId) => $"{V.ApiBaseUrl}/api/phone/screenshot?userCardId={userCardId}";

        /// <summary>
        /// Address of the phone's own websocket.
        /// </summary>
        public static Uri PhoneSocketUri(long userCardId) => new($"{V.WsBaseUrl}/ws/phone/{userCardId}");
        #endregion

        #region 分组
        /// <summary>
        /// Groups are identified by an int groupId, while phones use long ids.
        /// </summary>
        public static Task<ApiResult<List<PhoneGroupModel>>?> GetMultiWindowMonitorGroupList() => Get<List<PhoneGroupModel>>("/api/group/list");

        public static Task<ApiResult<object>?> AddMultiWindowMonitorGroup(string groupName) => Post("/api/group/add", new { groupName });

        public static Task<ApiResult<object>?> UpdateMultiWindowMonitorGroupName(int groupId, string groupName) => Post("/api/group/rename", new { groupId, groupName });

        public static Task<ApiResult<object>?> DelMultiWindowMonitorGroupOp(int groupId) => Post("/api/group/delete", new { groupId });

        public static Task<ApiResult<object>?> MoveMultiWindowMonitorGroupData(int groupId, List<long> ids) => Post("/api/group/move", new { groupId, ids });
        #endregion

        #region 多控
        public static Task<ApiResult<MultiControlModel>?> MultiControlStart(IList<long> userCardIds) => Post<MultiControlModel>("/api/multi-control/start", new { userCardIds });

        public static Task<ApiResult<object>?> MultiControlStop(string sessionId) => Post("/api/multi-control/stop", new { sessionId });
        #endregion

        #region 转移
        public static Task<ApiResult<object>?> TransferPhone(List<long> ids, string targetAccount, string password) => Post("/api/transfer", new { ids, targetAccount, password });

        public static Task<ApiResult<List<TransferRecordModel>>?> GetTransferRecords() => Get<List<TransferRecordModel>>("/api/transfer/records");
        #endregion

        #region 购买
        /// <summary>
        /// data is read as bool; when the call fails the whole result is null, which callers must
        /// tell apart from false.
        /// </summary>
        public static Task<ApiResult<bool>?> GetPhoneMealBatchSwitch() => Get<bool>("/api/shop/batch-switch");

        public static Task<ApiResult<List<PhoneMealModel>>?> GetPhoneMealList() => Get<List<PhoneMealModel>>("/api/shop/meals");

        public static Task<ApiResult<List<ChangePackageModel>>?> GetRenewalPackages() => Get<List<ChangePackageModel>>("/api/shop/renew-packages");

        /// <summary>
        /// orderType is "buy", "batch" or "renew"; count is the number of phones to buy, and
        /// userCardIds the phones to renew.
        /// </summary>
        public static Task<ApiResult<OrderModel>?> CreateOrder(string orderType, int mealId, int count, List<long> userCardIds)
            => Post<OrderModel>("/api/shop/order", new { orderType, mealId, count, userCardIds });

        /// <summary>
        /// No paging parameters are sent, so the reply holds the whole order list.
        /// </summary>
        public static Task<ApiResult<List<OrderModel>>?> GetOrderList() => Get<List<OrderModel>>("/api/shop/orders");
        #endregion
    }
}
