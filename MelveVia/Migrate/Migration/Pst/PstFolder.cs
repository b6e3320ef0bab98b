/*
 * Holds a folder's name and class string, set by the constructor and settable afterwards without
 * validation.
 */
namespace MelveVia.Migrate.Migration.Pst
{
    public class PstFolder
    {
        public PstFolder(string folderName, string folderClass)
        {
            Name = folderName;
            Class = folderClass;
        }

        public string Name { get; set; }
        public string Class { get; set; }
    }
}
