using SQLite;

namespace ZalveLix.Models
{
    /// <summary>
    /// Position and size of a phone's stream window, kept in SQLite by phone id.
    /// </summary>
    [Table("phone_window")]
    public class PhoneWindowDataModel
    {
        [PrimaryKey]
        public long Id { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
    }
}
