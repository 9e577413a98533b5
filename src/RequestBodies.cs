namespace ZalveLix
{
    // Request bodies of the user and phone calls; the parameter names are the JSON field names.

    /// <summary>Asks for a verification code: {"scene","phone"}.</summary>
    public record SendCodeRequest(string scene, string phone);

    /// <summary>Checks a verification code, or binds a phone number with it: {"scene","phone","code"}.</summary>
    public record PhoneCodeRequest(string scene, string phone, string code);

    /// <summary>Sets one field of the user: {"value","key"}.</summary>
    public record UserFieldRequest(string value, string key);

    /// <summary>Changes a phone's device: {"id","reason","remark","extra"}.</summary>
    public record ChangePhoneRequest(long id, string reason, string remark, string extra);
}
