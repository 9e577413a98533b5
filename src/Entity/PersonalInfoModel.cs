namespace ZalveLix.Entity
{
    /// <summary>
    /// The user's profile as the phone-number window shows it.
    /// </summary>
    public class PersonalInfoModel
    {
    }
}
