namespace MelveVia.Migrate.Migration.Core.Enums
{
    /// <summary>
    /// The kind of private chat; Unknown covers any other kind.
    /// </summary>
    public enum TeamsPrivateChatType
    {
        OneOnOne,
        Group,
        Meeting,
        Unknown,

        // Other spellings that callers use for the values above.
        group = Group,
    }
}
