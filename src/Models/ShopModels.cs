/*
 * Data shapes for the shop: plans to buy, renewal packages and created orders. The lower-case
 * properties match the JSON field names.
 */
namespace ZalveLix.Models
{
    /// <summary>
    /// A phone plan that can be bought.
    /// </summary>
    public class PhoneMealModel
    {
        public int id { get; set; }
        public string name { get; set; } = "";
        public string phoneType { get; set; } = "";
        public string androidVersion { get; set; } = "";
        public int days { get; set; }
        /// <summary>
        /// Money is decimal, so an amount such as 9.90 keeps its exact cents.
        /// </summary>
        public decimal price { get; set; }
    }

    /// <summary>
    /// A renewal package.
    /// </summary>
    public class ChangePackageModel
    {
        public int id { get; set; }
        public string name { get; set; } = "";
        public int days { get; set; }
        public decimal price { get; set; }
    }

    public class OrderModel
    {
        public string orderNo { get; set; } = "";
        public string name { get; set; } = "";
        public decimal amount { get; set; }
        /// <summary>
        /// Free text from the server, shown as it is in the order summary.
        /// </summary>
        public string status { get; set; } = "";
        public string ctime { get; set; } = "";
    }
}
