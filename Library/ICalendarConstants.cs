/// <summary>
/// Names given to contact data that a Notes document leaves out.
/// </summary>
internal static class ICalendarConstants
{
    public const string DEFAULT_UNNAMED_GROUP_NAME = "Unnamed Group";
    public const string UNKNOWN_IM_PROTOCOL_NAME = "unknown";
}
