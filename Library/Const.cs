/// <summary>
/// Formats shared by the Notes contact mapping.
/// </summary>
internal static class Const
{
    // {0} the document's universal id, {1} the user.
    public const string NOTES_DOC_LINK_FORMAT = "{0}!{1}";
    public const string NOTES_VIEW_LINK_FORMAT = "{0}.{1}";
    public const string EMAIL_RANK_SEPERATOR = "|";
    public const string TEXTDATE_FORMAT = "yyyy-MM-dd";
    // The culture the text dates are written in.
    public const string IPM_DATE_FORMAT = "en-US";
}
