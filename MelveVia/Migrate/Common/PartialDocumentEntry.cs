/*
 * Plain mutable holder for a document's id, file name and size in bytes; nothing is validated, and
 * Size stays 0 until it is set.
 */
namespace MelveVia.Migrate.Common
{
    public class PartialDocumentEntry
    {
        private string id;
        private string fileName;
        private long size;

        public PartialDocumentEntry()
        {
        }

        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        public string FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }

        public long Size
        {
            get { return size; }
            set { size = value; }
        }
    }
}
