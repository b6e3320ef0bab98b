namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// Which address is treated as a contact's primary one.
    /// </summary>
    public enum PrimaryContactType
    {
        SMTP,
        SIP
    }
}
