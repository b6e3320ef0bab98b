namespace MelveVia.Migrate.Migration.Core.Enums
{
    /// <summary>
    /// Whether data is read from a platform or written to it.
    /// </summary>
    public enum Direction
    {
        Import,
        Export
    }
}
