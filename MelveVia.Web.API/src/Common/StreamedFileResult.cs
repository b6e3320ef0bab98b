/*
 * Sends a file download by handing the response body stream to a caller-supplied callback.
 * ExecuteResultAsync sets Content-Type and an attachment Content-Disposition header first, then
 * awaits the callback.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Net.Http.Headers;
using System;
using System.Threading.Tasks;

namespace MelveVia.Web.API.Common
{
    /// <summary>
    /// Streams file content without materializing the full payload in memory.
    /// </summary>
    public sealed class StreamedFileResult : ActionResult
    {
        private readonly string _fileDownloadName;
        private readonly string _contentType;
        private readonly Func<System.IO.Stream, Task> _writeToBody;

        public StreamedFileResult(string fileDownloadName, string contentType, Func<System.IO.Stream, Task> writeToBody)
        {
            // Null arguments are rejected here, so ExecuteResultAsync never runs with a missing
            // value.
            _fileDownloadName = fileDownloadName ?? throw new ArgumentNullException(nameof(fileDownloadName));
            _contentType = contentType ?? throw new ArgumentNullException(nameof(contentType));
            _writeToBody = writeToBody ?? throw new ArgumentNullException(nameof(writeToBody));
        }

        public override async Task ExecuteResultAsync(ActionContext context)
        {
            var response = context.HttpContext.Response;
            response.ContentType = _contentType;

            var contentDisposition = new ContentDispositionHeaderValue("attachment");
            // SetHttpFileName writes both filename and an encoded filename* parameter, so names
            // with non-ASCII characters survive.
            contentDisposition.SetHttpFileName(_fileDownloadName);
            response.Headers[HeaderNames.ContentDisposition] = contentDisposition.ToString();

            // Headers are set before this call because once the callback writes to the body, the
            // response starts and headers can no longer change.
            await _writeToBody(response.Body);
        }
    }
}
