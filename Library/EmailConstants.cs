/// <summary>
/// Notes item names of a mail document.
/// </summary>
internal static class EmailConstants
{
    public const string ITEM_MESSAGEID = "$MessageID";
}
