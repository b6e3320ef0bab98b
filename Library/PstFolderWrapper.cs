/*
 * Exposes a library PST folder through IFolderWrapper by forwarding each property read to the
 * wrapped folder when it is called, so values follow the folder rather than being captured at
 * construction.
 */
using MelveVia.Migrate.Migration.Pst.Wrappers;
using Independentsoft.Pst;

internal sealed class PstFolderWrapper : IFolderWrapper
{
    private readonly Folder _folder;
    
    internal PstFolderWrapper(Folder folder)
    {
        _folder = folder;
    }
    
    public long Id
    {
        get => _folder.Id;
    }

    public string DisplayName
    {
        get => _folder.DisplayName;
    }

    public string ContainerClass
    {
        get => _folder.ContainerClass;
    }

    public int ItemCount
    {
        get => _folder.ItemCount;
    }

    public bool HasSubFolders
    {
        get => _folder.HasSubFolders;
    }
}
