namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// An imported item as the result processing sees it: its id and its size in bytes.
    /// </summary>
    public interface IImportMessage
    {
        string Guid { get; }

        long MessageSize { get; }
    }
}
