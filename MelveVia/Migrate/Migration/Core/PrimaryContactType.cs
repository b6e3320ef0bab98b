namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// Which address is treated as a contact's primary one.
    /// </summary>
    public enum PrimaryContactType
    {
        SMTP,
        SIP,

        // Values that callers name and that had no member of their own.
        Microsoft365Contact = 2,
    }
}
