/*
 * Reports the state a large file upload has reached, with its id, file name and signed URL.
 */
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Grpc.Common.Models
{
    public class LargeFileUploadCompletedRequest
    {
        public Guid Id { get; set; }

        public LargeFileUploadState State { get; set; }

        public string SignedUrl { get; set; }

        public string FileName { get; set; }
    }
}
