/*
 * Data shapes for the phone list answer. The lower-case properties take the server's field names,
 * and CloudPhoneListModel wraps the list under diskInfo.
 */
namespace ZalveLix.Models
{
    /// <summary>
    /// One cloud phone as the server lists it; the *Order* properties are client-side ranks.
    /// </summary>
    public class CloudPhoneModel
    {
        public long id { get; set; }
        public long userCardId { get; set; }
        public string diskName { get; set; } = "";
        public string resourceId { get; set; } = "";
        public int groupId { get; set; }
        public string groupName { get; set; } = "";
        public long validTime { get; set; }
        public string ctime { get; set; } = "";
        public string exceptTime { get; set; } = "";
        public long residueTime { get; set; }
        /// <summary>
        /// Defaults to "0", the value the authorization page uses to pick the phones the user owns.
        /// </summary>
        public string authPhone { get; set; } = "0";
        public bool IsTimePhone { get; set; }
        public int businessStatus { get; set; }
        public int resourceStatus { get; set; }
        public string sn { get; set; } = "";
        public bool overdue { get; set; }

        /// <summary>
        /// One rank for each sort key and direction; each stays 0 until assigned.
        /// </summary>
        public int DiskNameOrderAsc { get; set; }
        public int DiskNameOrderDesc { get; set; }
        public int ValidTimeOrderAsc { get; set; }
        public int ValidTimeOrderDesc { get; set; }
        public int CreateTimeOrderAsc { get; set; }
        public int CreateTimeOrderDesc { get; set; }
    }

    public class CloudPhoneListModel
    {
        /// <summary>
        /// Null when the answer has no diskInfo; the callers fall back to an empty list.
        /// </summary>
        public List<CloudPhoneModel>? diskInfo { get; set; }
    }
}
