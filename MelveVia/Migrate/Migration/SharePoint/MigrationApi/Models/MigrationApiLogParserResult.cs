/*
 * Holds one parsed result entry as plain fields: id, hash, path, size, message, status and extra
 * detail. Nothing here fills or checks the values.
 */
namespace MelveVia.Migrate.Migration.SharePoint.MigrationApi.Models
{
    public class MigrationApiLogParserResult
    {
        private string _id = string.Empty;
        private string _hash = string.Empty;
        private string _path = string.Empty;
        private long _size;
        private string _message = string.Empty;
        private int _status;
        /// <summary>
        /// ExtraDetail starts as null, while the other strings start as empty.
        /// </summary>
        private string _extraDetail;

        public MigrationApiLogParserResult()
        {
        }

        public string Id { get => _id; set => _id = value; }
        public string Hash { get => _hash; set => _hash = value; }
        public string Path { get => _path; set => _path = value; }
        public long Size { get => _size; set => _size = value; }
        public string Message { get => _message; set => _message = value; }
        public int Status { get => _status; set => _status = value; }
        public string ExtraDetail { get => _extraDetail; set => _extraDetail = value; }
    }
}
