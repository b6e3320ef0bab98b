namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// Destination is fixed at 10, so code that reads the number must not assume the values run on
    /// from each other.
    /// </summary>
    public enum PlatformType
    {
        Source,
        Destination = 10,

        // Values that callers name and that had no member of their own.
        Microsoft365 = 11,
        SharePoint = 12,
        OneDrive = 13,
        ExternalOneDrive = 14,
    }
}
