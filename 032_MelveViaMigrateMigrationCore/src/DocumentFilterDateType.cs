namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// Which date of a document the date filter compares.
    /// </summary>
    public enum DocumentFilterDateType
    {
    }
}
