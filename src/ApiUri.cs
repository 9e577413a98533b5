/*
 * Route paths resolved against the HTTP client's base address, so each begins with a slash and
 * names no host; VLogic.ChangePhone posts to ChangePhone.
 */
namespace ZalveLix
{
    /// <summary>
    /// Backend paths, relative to V.ApiBaseUrl.
    /// </summary>
    public static class ApiUri
    {
        public const string VCodePhone = "/api/user/vcode-phone";
        public const string VCodePhoneCheck = "/api/user/vcode-phone-check";
        public const string UpdateUserPhone = "/api/user/update-phone";
        public const string UserNotify = "/api/user/notify";
        public const string DownlineTime = "/api/phone/downline-time";
        public const string ChangePhone = "/api/phone/change";
    }
}
