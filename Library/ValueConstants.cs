/// <summary>
/// Separators of list values in the iCalendar rules built from Notes items.
/// </summary>
internal static class ValueConstants
{
    public const string ARRAY_SEPERATOR = ",";
}
