/*
 * Two plain data shapes for server calls: a phone's device parameters, keyed by userCardId, and a
 * transfer record listing the phones sent to a target account together with its status and ctime
 * strings.
 */
namespace ZalveLix.Models
{
    /// <summary>
    /// A phone's device parameters; executeType 4 asks the server to change the brand.
    /// </summary>
    public class PhoneParameterModel
    {
        public long userCardId { get; set; }
        public string brand { get; set; } = "";
        public string model { get; set; } = "";
        public string androidVersion { get; set; } = "";
        public string imei { get; set; } = "";
        public int executeType { get; set; }
    }

    public class TransferRecordModel
    {
        public long id { get; set; }
        public string targetAccount { get; set; } = "";
        /// <summary>
        /// Starts as an empty list, so a record built without phones enumerates as empty rather
        /// than null.
        /// </summary>
        public List<string> phones { get; set; } = [];
        public string status { get; set; } = "";
        public string ctime { get; set; } = "";
    }
}
