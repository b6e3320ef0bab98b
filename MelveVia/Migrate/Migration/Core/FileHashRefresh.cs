/*
 * Plain holder pairing a file size with a hash string. It has no logic.
 */
namespace MelveVia.Migrate.Migration.Core;

public class FileHashRefresh
{
    private long _FileSize;
    private string _Hash;

    public FileHashRefresh()
    {
    }

    public long FileSize
    {
        get => _FileSize;
        set => _FileSize = value;
    }

    public string Hash
    {
        get => _Hash;
        set => _Hash = value;
    }
}
