namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// Posts serialized data to a URL; true when the server accepted it.
    /// </summary>
    public interface IDataDispatcher
    {
        bool Send<T>(T data, string url, bool gzipData = false);
    }
}
