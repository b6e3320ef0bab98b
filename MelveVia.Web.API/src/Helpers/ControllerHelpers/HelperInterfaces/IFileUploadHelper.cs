/*
 * Asynchronous file upload that takes a form file, an accept value and a platform string.
 */
using MelveVia.Web.API.DTO.Response;
using Microsoft.AspNetCore.Http;
using System.Threading.Tasks;

namespace MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces;

public interface IFileUploadHelper
{
    Task<FileUploadResponse> UploadFileAsync(IFormFile uploadedFile, string accept, string platform);
}
