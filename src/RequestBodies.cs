namespace ZalveLix
{
    // Request bodies of the user and phone calls; the parameter names are the JSON field names.

    /// <summary>Asks for a verification code: {"scene","phone"}.</summary>
    public record cs<T1, T2>(T1 scene, T2 phone);

    /// <summary>Checks a verification code: {"scene","phone","code"}.</summary>
    public record ct<T1, T2, T3>(T1 scene, T2 phone, T3 code);

    /// <summary>Binds a phone number with its code: {"scene","phone","code"}.</summary>
    public record cw<T1, T2, T3>(T1 scene, T2 phone, T3 code);

    /// <summary>Sets one field of the user: {"value","key"}.</summary>
    public record cv<T1, T2>(T1 value, T2 key);

    /// <summary>Changes a phone's device: {"id","reason","remark","extra"}.</summary>
    public record bi<T1, T2, T3, T4>(T1 id, T2 reason, T3 remark, T4 extra);
}
