/*
 * Plain holder for a folder's type, name and URL, with no validation or logic.
 */
namespace MelveVia.Migrate.Migration.Core;

public class BasicUrlFolder
{
    private BasicFolderType _folderType;
    private string _name;
    private string _url;

    public BasicUrlFolder()
    {
    }

    public BasicFolderType FolderType
    {
        get => _folderType;
        set => _folderType = value;
    }

    public string Name
    {
        get => _name;
        set => _name = value;
    }

    public string Url
    {
        get => _url;
        set => _url = value;
    }
}
