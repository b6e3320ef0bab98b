/*
 * Describes a batch by total size, item count and whether it is for Google native files. ToString
 * serializes the three public properties to JSON, for example
 * {"Size":1024,"Count":3,"IsForGoogleNativeFile":false}.
 */
namespace MelveVia.Migrate.Migration.Core;

public class Batch
{
    private long _size;
    private int _count;
    private bool _isForGoogleNativeFile;
    
    public Batch(long size, int count, bool isForGoogleNativeFile)
    {
        Size = size;
        Count = count;
        IsForGoogleNativeFile = isForGoogleNativeFile;
    }

    public long Size
    {
        get => _size;
        set => _size = value;
    }

    public int Count
    {
        get => _count;
        set => _count = value;
    }

    public bool IsForGoogleNativeFile
    {
        get => _isForGoogleNativeFile;
        set => _isForGoogleNativeFile = value;
    }


    public override string ToString()
    {
        return Newtonsoft.Json.JsonConvert.SerializeObject(this);
    }
}
