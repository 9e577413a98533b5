using System.Text.Json.Serialization;

namespace ZalveLix.Models
{
    public class PhoneGroupModel
    {
        public int id { get; set; }
        public string groupName { get; set; } = "";

        /// <summary>
        /// Position in the group list after the saved order is applied; client-side only.
        /// </summary>
        public int DisplayOrder { get; set; }
    }

    /// <summary>
    /// One entry of group_order.json: a group and its position in the group panel.
    /// </summary>
    public record GroupOrderData(int GroupId, int Order)
    {
        /// <summary>
        /// The group's phones in their order, when the order comes with phone data.
        /// </summary>
        [JsonIgnore]
        public List<PhoneOrderItem> PhoneList { get; set; } = [];
    }

    public record PhoneOrderItem(CloudPhoneModel Phone, int Order);
}
