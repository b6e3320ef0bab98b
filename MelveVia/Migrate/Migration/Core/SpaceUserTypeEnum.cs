namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// Despite the file name, this holds the type of a space member, not of the space.
    /// </summary>
    public enum SpaceUserTypeEnum
    {
        TYPE_UNSPECIFIED,
        HUMAN,
        BOT,

        // Other spellings that callers use for the values above.
        Bot = BOT,
    }
}
