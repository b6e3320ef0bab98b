/*
 * Exposes one authenticated endpoint that takes a multipart form upload and hands the file, its
 * allowed extensions and an optional platform to the injected upload helper, returning the
 * helper's result with status 200. The controller holds no state beyond the helper, so validation,
 * storage and the response shape all come from IFileUploadHelper.
 */
using MelveVia.Web.API.Attributes;
using MelveVia.Web.API.DTO.Request;
using MelveVia.Web.API.DTO.Response;
using MelveVia.Web.API.Filters;
using MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using ObbeNo.Localization;

using System;

namespace MelveVia.Web.API.Controllers
{
    [ApiController]
    [Authorize]
    [Route("api/[controller]")]
    public class FileUploadController : ControllerBase
    {
        private readonly IFileUploadHelper _fileUploadHelper;

        public FileUploadController(IFileUploadHelper fileUploadHelper)
        {
            // A missing helper fails at construction, so UploadFile never has to check it.
            _fileUploadHelper = fileUploadHelper ?? throw new ArgumentNullException(Resources.Exception_Argument_Null___, nameof(fileUploadHelper));
        }

        [HttpPost("upload")]
        [EndpointSummary("Upload file")]
        [EndpointDescription("Uploads a file to temporary storage for use in migration configurations. The accept parameter specifies allowed file extensions (e.g., \".csv\", \".json\", \".p12\"). The optional platform parameter is used when uploading JSON keys to distinguish between Google and Box formats.")]

        [ProducesResponseType(typeof(FileUploadResponse), 200)]
        [ProducesResponseType(typeof(ProblemDetails), 400)]
        [ProducesResponseType(typeof(ProblemDetails), 401)]
        [ProducesResponseType(typeof(ProblemDetails), 403)]
        [AuditTypeFilter("Audit_Upload_File_Info", "Audit_Upload_File_Error", MessageArgs = ["UploadedFile.FileName"])]
        public async Task<IActionResult> UploadFile([FromForm] UploadFileRequest request)
        {
            var response = await _fileUploadHelper.UploadFileAsync(request.UploadedFile, request.Accept, request.Platform);
            return Ok(response);
        }
    }
}
