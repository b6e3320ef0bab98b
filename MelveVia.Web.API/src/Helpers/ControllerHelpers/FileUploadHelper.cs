/*
 * Accepts an uploaded form file and writes it under a new per-upload folder in the temp area. It
 * checks the file and returns its name plus a relative path of the form "<uploadId>/<fileName>".
 * The bytes are first stored under a random name, and the client-supplied name is only used once
 * both GetFileStatus and Verify pass. Any exception is logged and rethrown unchanged. After a
 * successful upload, older temporary files are pruned through the storage location manager.
 */
using MelveVia.Migrate.Common;
using MelveVia.Web.API.DTO.Response;
using MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces;
using MelveVia.Web.API.Helpers.ExceptionTypes;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ObbeNo.Domain.Interfaces;
using MelveVia.Grpc.Common.Interfaces;

namespace MelveVia.Web.API.Helpers.ControllerHelpers
{
    public class FileUploadHelper : IFileUploadHelper
    {
        private readonly ILogger<FileUploadHelper> _logger;
        private readonly IUploadedFileChecker _uploadedFileChecker;
        private readonly IStorageLocationManager _storageLocationManager;

        public FileUploadHelper(ILogger<FileUploadHelper> logger, IUploadedFileChecker uploadedFileChecker, IStorageLocationManager storageLocationManager)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _uploadedFileChecker = uploadedFileChecker ?? throw new ArgumentNullException(nameof(uploadedFileChecker));
            _storageLocationManager = storageLocationManager ?? throw new ArgumentNullException(nameof(storageLocationManager));
        }

        public async Task<FileUploadResponse> UploadFileAsync(IFormFile uploadedFile, string accept, string platform)
        {
            ThrowIf.Argument.IsNull(uploadedFile, nameof(uploadedFile));
            ThrowIf.Argument.IsEmpty(accept, nameof(accept));

            var response = new FileUploadResponse();
            try
            {
                var uploadBasePath = _storageLocationManager.GetTempFolder(false);

                // A fresh GUID folder per upload keeps two uploads with the same file name from
                // overwriting each other.
                string uploadId = Guid.NewGuid().ToString();
                string uploadFilePath = Path.Combine(uploadBasePath, uploadId);
                Directory.CreateDirectory(uploadFilePath);

                // GetFileName drops any directory part of the client name, e.g. "docs/report.pdf"
                // becomes "report.pdf", so the final file lands directly in the upload folder.
                string fileName = Path.GetFileName(uploadedFile.FileName);
                string tempFileName = Guid.NewGuid().ToString();
                string uploadTempFile = Path.Combine(uploadFilePath, tempFileName);

                using (var uploadStream = new FileStream(uploadTempFile, FileMode.Create))
                {
                    await uploadedFile.CopyToAsync(uploadStream);
                }

                // The checker sees the unstripped client file name; a failure turns its reason
                // text into the BadRequestException message.
                if (!_uploadedFileChecker.GetFileStatus(uploadTempFile, uploadedFile.FileName, accept, platform, out string invalidReason))
                {
                    throw new BadRequestException(invalidReason);
                }

                bool verified = _uploadedFileChecker.Verify(uploadTempFile);

                if (verified)
                {
                    string newUploadFile = Path.Combine(uploadFilePath, fileName);
                    // Callers receive only this relative form; the temp base path is not exposed
                    // in the response.
                    string relativePath = Path.Combine(uploadId, fileName);

                    SafeFileUtils.MoveFileSafe(uploadTempFile, newUploadFile);

                    response.FileName = fileName;
                    response.RelativePath = relativePath;
                }
                else
                {
                    throw new BadRequestException("FileInvalid");
                }

                SafeFileUtils.RemoveFileSafe(uploadTempFile);

                // Clean-up old temporary files while we're here
                _storageLocationManager.CleanUpTemporaryFiles(120);
            }
            catch (Exception exception)
            {
                _logger.LogError(exception, "File Upload");

                // A bare throw keeps the original stack trace, including for BadRequestException.
                throw;
            }

            return response;
        }
    }
}
