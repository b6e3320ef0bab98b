// Stand-in for the folder model of Independentsoft.Exchange (an Exchange Web Services client),
// which no registry serves. Written from the calls this product's code makes.
namespace Independentsoft.Exchange
{
    public class Folder
    {
        public Folder()
        {
        }

        public Folder(string displayName)
        {
            DisplayName = displayName;
        }

        public Folder(string displayName, string folderClass)
        {
            DisplayName = displayName;
            FolderClass = folderClass;
        }

        public FolderId FolderId { get; set; }

        public FolderId ParentFolderId { get; set; }

        public string DisplayName { get; set; }

        public string FolderClass { get; set; }

        /// <summary>How many items the folder holds, as the Service counts them.</summary>
        public int TotalCount { get; set; }

        public int ChildFolderCount { get; set; }

        public override string ToString() => DisplayName;
    }

    public class CalendarFolder : Folder
    {
        public CalendarFolder()
        {
            FolderClass = "IPF.Appointment";
        }

        public CalendarPermissionSet PermissionSet { get; set; } = new CalendarPermissionSet();
    }

    public class CalendarPermissionSet
    {
        public IList<CalendarPermission> Permissions { get; set; } = new List<CalendarPermission>();
    }

    public class CalendarPermission
    {
        public UserId UserId { get; set; }

        public CalendarPermissionLevel Level { get; set; }

        public CalendarPermissionReadAccess ReadItems { get; set; }

        public PermissionAction EditItems { get; set; }

        public PermissionAction DeleteItems { get; set; }

        public bool CanCreateItems { get; set; }

        public bool CanCreateSubFolders { get; set; }
    }
}
