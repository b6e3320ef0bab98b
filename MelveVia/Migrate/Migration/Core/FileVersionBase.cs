/*
 * Common base for exported and imported file versions, carrying an id that starts empty and a size
 * that starts at 0.
 */
namespace MelveVia.Migrate.Migration.Core
{
    public class FileVersionBase
    {
        private string _id = string.Empty;
        private long _size;

        public FileVersionBase()
        {

        }

        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }
        public long Size
        {
            get { return _size; }
            set { _size = value; }
        }
    }
}
