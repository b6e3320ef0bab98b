namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// A stored entry of a SQLite-backed dictionary: the owning user, the key and the value.
    /// </summary>
    public interface IInternalBinaryValue
    {
        string UserId { get; set; }

        string Id { get; set; }

        object Value { get; set; }
    }
}
