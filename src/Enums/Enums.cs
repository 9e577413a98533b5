namespace ZalveLix.Enums
{
    /// <summary>
    /// Phone list order; the value is stored in the user options.
    /// </summary>
    public enum PhoneItemOrder
    {
        NameAsc,
        NameDesc,
        TimeAsc,
        TimeDesc,
        CreateTimeAsc,
        CreateTimeDesc
    }

    public enum LoginMethod
    {
        Account,
        Phone,
        Visitor
    }

    public enum VToastState
    {
        Info,
        Success,
        Warning,
        Error
    }
}
