using SQLite;
using ZalveLix.Enums;

namespace ZalveLix.Models
{
    public class UserInfoModel
    {
        public string phoneNumber { get; set; } = "";
    }

    /// <summary>
    /// Answer of the sign-in call.
    /// </summary>
    public class LoginModel
    {
        public string token { get; set; } = "";
        public LoginMethod loginMethod { get; set; }
        public UserInfoModel user { get; set; } = new();
    }

    /// <summary>
    /// The signed-in user's local options, one row in SQLite.
    /// </summary>
    [Table("user_options")]
    public class UserOptionsModel
    {
        [PrimaryKey]
        public int Id { get; set; } = 1;
        public bool IsListMoreGroup { get; set; }
        public int PhoneListOrder { get; set; }
        public bool MultiWinSelectModeNoTips { get; set; }
    }
}
