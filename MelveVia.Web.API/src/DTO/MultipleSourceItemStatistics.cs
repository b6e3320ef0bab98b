/*
 * Groups export and import counters and the imported byte total for one named source, all as plain
 * settable values. The success and failure counts are independent fields, and no total or rate is
 * derived from them here.
 */
namespace MelveVia.Web.API.DTO
{
    public class MultipleSourceItemStatistics
    {
        private int totalExportSuccess;
        private int totalExportFailure;
        private int totalImportSuccess;
        private int totalImportFailure;
        /// <summary>
        /// A long is used because an int would cap the byte total at 2,147,483,647, about 2 GiB,
        /// while the item counters stay int.
        /// </summary>
        private long sizeImportedInBytes;
        private string exportName = string.Empty;

        private string status = string.Empty;

        public MultipleSourceItemStatistics()
        {
        }

        public string ExportName
        {
            get => exportName;
            set => exportName = value;
        }

        public string Status
        {
            get => status;
            set => status = value;
        }

        public int TotalExportSuccess
        {
            get => totalExportSuccess;
            set => totalExportSuccess = value;
        }

        public int TotalExportFailure
        {
            get => totalExportFailure;
            set => totalExportFailure = value;
        }

        public int TotalImportSuccess
        {
            get => totalImportSuccess;
            set => totalImportSuccess = value;
        }

        public int TotalImportFailure
        {
            get => totalImportFailure;
            set => totalImportFailure = value;
        }

        public long SizeImportedInBytes
        {
            get => sizeImportedInBytes;
            set => sizeImportedInBytes = value;
        }
    }
}
