/*
 * Names a local file, its lookup key and whether to delete it after upload.
 */
namespace MelveVia.Grpc.Common.Models
{
    public class UploadLargeFileRequest
    {
        public string LookUpKey { get; set; }

        public string FileName { get; set; }

        public string FilePath { get; set; }

        public bool DeleteFileAfterUpload { get; set; }
    }
}
