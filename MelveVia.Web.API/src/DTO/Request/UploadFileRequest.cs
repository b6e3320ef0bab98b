/*
 * Carries a general uploaded file with an Accept string and a platform name. UploadedFile must be
 * set at initialization, and Platform has no default, so it is null until assigned.
 */
using Microsoft.AspNetCore.Http;

namespace MelveVia.Web.API.DTO.Request
{
    public class UploadFileRequest
    {
        private IFormFile _uploadedFile = null!;
        private string _accept = string.Empty;
        private string _platform = null!;

        public required IFormFile UploadedFile
        {
            get => _uploadedFile;
            set => _uploadedFile = value;
        }

        public string Accept
        {
            get => _accept;
            set => _accept = value;
        }

        public string Platform
        {
            get => _platform;
            set => _platform = value;
        }
    }
}
