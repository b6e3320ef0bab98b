/*
 * Downloads the content of one version of a drive item through Microsoft Graph and returns it as a
 * stream written to a temporary file through a hashing wrapper. GetStream checks the document and
 * picks the first SharePoint library. GetStreamFromGraphService then reads the version's metadata
 * to choose a route. Versions under 10 MiB are fetched in one content request. Larger ones go
 * through GetDownloadUrl, which reads the redirect Location of the content request, and then
 * GetStreamInChunks, which pulls byte ranges into the temporary file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Microsoft.Exceptions;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using Microsoft.Graph;
using Microsoft.Graph.Drives.Item.Items.Item.Versions.Item;
using Microsoft.Graph.Models.ODataErrors;
using Microsoft.Kiota.Abstractions;
using Microsoft.Kiota.Abstractions.Serialization;
using NLog;

namespace MelveVia.Migrate.Migration.Microsoft.Service
{
    public partial class GraphItemVersionStreamService : GraphService, IGraphItemStreamService
    {
        private static readonly Logger _logger = LogManager.GetLogger(nameof(GraphItemVersionStreamService));
        /// <summary>
        /// Static, so every instance shares one client; only the first constructor call creates it,
        /// with that instance's configured timeout, and later instances keep it.
        /// </summary>
        private static HttpClient _client;
        private readonly WebRequestHelper _webRequestHelper;
        private readonly ConcurrentHashSet<string> _streamExceptions = new ConcurrentHashSet<string>();

        public GraphItemVersionStreamService(IGraphConfigurationResolver configurationResolver) : base(configurationResolver)
        {
            _webRequestHelper = new WebRequestHelper(_configurationResolver.Configuration);
            _client = _client ?? new HttpClient { Timeout = TimeSpan.FromMilliseconds(_configurationResolver.MicrosoftGraphTimeout) };
        }

        /// <summary>
        /// Returns the field itself, so callers see and can change the same set.
        /// </summary>
        public ConcurrentHashSet<string> StreamExceptions => _streamExceptions;


        /// <summary>
        /// Everything is validated before any network call, but only the first library entry is
        /// used and only its DriveId is passed on.
        /// </summary>
        public async Task<Stream> GetStream(InternalDocument document, string tempFile)
        {
            ThrowIf.Argument.IsNull(document, nameof(document));
            ThrowIf.Argument.IsEmpty(tempFile, nameof(tempFile));
            ThrowIf.Argument.IsEmpty(document.ParentFileId, nameof(document.ParentFileId));
            ThrowIf.Argument.IsNull(document.SharePointDocumentLibraryTitle, nameof(document.SharePointDocumentLibraryTitle));
            ThrowIf.Argument.IsNull(document.Version, nameof(document.Version));
            ThrowIf.Argument.IsEmpty(document.Version.Version, nameof(document.Version));

            var library = document.SharePointDocumentLibraryTitle.FirstOrDefault();
            if (library == null) throw new GraphItemStreamServiceException("No SharePoint document library available");
            if (string.IsNullOrEmpty(library.SiteId)) throw new GraphItemStreamServiceException("SiteId is null");
            if (string.IsNullOrEmpty(library.DriveId)) throw new GraphItemStreamServiceException("DriveId is null");

            return await GetStreamFromGraphService(document, tempFile, library.DriveId);
        }

        private async Task<Stream> GetStreamFromGraphService(InternalDocument document, string tempFile,
            string driveId)
        {
            StreamServiceHelper.LogStreamFlow(_logger, document.Id, "GetStreamFromGraphService");

            // The same version builder serves the metadata request here and both content requests
            // below.
            var builder = Application.Drives[driveId].Items[document.ParentFileId].Versions[document.Version.Version];
            // The metadata request's retry option gets the document id as a label, the value 10,
            // and Forbidden as a status to retry on.
            var request = TaskHelper.ExecuteSyncTask(() => builder.GetAsync(x =>
            {
                x.Options = new List<IRequestOption>
                {
                    RetryHandlerOption($"{nameof(InternalDocument)}: {document.Id}", 10,
                        new List<HttpStatusCode> { HttpStatusCode.Forbidden })
                };
            }));

            if (!request.Size.HasValue)
                throw new GraphItemStreamServiceException(
                    $"Document has no content length (size not set) {document.FileName}");

            // 10485760 is 10 MiB, the same slice size GetStreamInChunks uses; a 4 MB version takes
            // this branch, a 30 MB one the chunked path.
            if (request.Size.Value < 10485760L)
            {
                // This empty check reads the document's own FileSize, not the Size returned by
                // Graph.
                if (document.FileSize == 0)
                {
                    throw new GraphItemStreamServiceException(
                        $"SharePoint Document Library {document.Title} version {document.Version.Version} returned an empty file");
                }

                var content = TaskHelper.ExecuteSyncTask(() => builder.Content.GetAsync(x =>
                {
                    x.Options = new List<IRequestOption>
                    {
                        RetryHandlerOption($"{nameof(InternalDocument)}: {document.Id}", 10,
                            null)
                    };
                }));

                // The Graph content stream is disposed as soon as GetEncryptedHashStream returns.
                using (content)
                    return _webRequestHelper.GetEncryptedHashStream(document, content, tempFile, false);
            }

            var downloadUrl = GetDownloadUrl(builder, document);

            return await GetStreamInChunks(document, tempFile, downloadUrl);
        }

        private async Task<Stream> GetStreamInChunks(InternalDocument document, string tempFile, string responseHandler = null)
        {
            HashedResettableCryptoStreamWrapper hashedCryptoStream = null;

            try
            {
                hashedCryptoStream = new HashedResettableCryptoStreamWrapper(tempFile, FileHashUtils.GetType(_configurationResolver.Configuration.MigrationPlatform), FileHashUtils.GetImportType(_configurationResolver.Configuration));
                var maxSliceSize = 10485760L;
                var fileSize = document.FileSize;

                // Slices follow document.FileSize, not Graph's Size: with 25,000,000 the ranges
                // are 0–10485759, 10485760–20971519 and 20971520–25000000; with exactly 20971520
                // the third pass has start equal to end and the break below stops it.
                for (long i = 0; i <= fileSize; i += maxSliceSize)
                {
                    var start = i;
                    var end = Math.Min(i + maxSliceSize - 1, fileSize);

                    if (start >= end)
                        break;

                    // Each GetChunk result, starting from the download URL, is handed to the next
                    // slice.
                    responseHandler = await GetChunk(document, responseHandler, start, end, hashedCryptoStream, 0);
                }
                // Rewinds so the caller reads the assembled file from its first byte.
                hashedCryptoStream.Stream.Seek(0, SeekOrigin.Begin);
                return hashedCryptoStream.Stream;
            }
            catch (Exception)
            {
                // The partly written stream is disposed before rethrowing, so no open stream on
                // the temp file is returned.
                hashedCryptoStream?.Stream?.Dispose();
                throw;
            }
        }

        private string GetDownloadUrl(DriveItemVersionItemRequestBuilder builder, InternalDocument document)
        {
            string downloadUrl;
            try
            {
                // Keeps the raw HttpResponseMessage, which exposes the redirect's Location header.
                var nativeResponseHandler = new NativeResponseHandler();
                TaskHelper.ExecuteSyncTask(() => builder.Content.GetAsync(x =>
                {
                    x.Options = new List<IRequestOption>
                    {
                        RetryHandlerOption($"{nameof(InternalDocument)}: {document.Id}", 10,
                            null),
                        new ResponseHandlerOption { ResponseHandler = nativeResponseHandler }
                    };
                }));

                if (nativeResponseHandler.Value is not HttpResponseMessage responseMessage)
                    throw new GraphItemStreamServiceException(
                        "nativeResponseHandler.Value is null or not HttpResponseMessage");

                // A missing Location header throws here and is wrapped by the catch below.
                downloadUrl = responseMessage.Headers.Location.OriginalString;
            }
            catch (Exception exception)
            {
                throw new GraphItemStreamServiceException(
                    $"SharePoint Document Library {document.Title} version {document.Version.Version} has no download url", exception);
            }

            // An empty Location string gets past the try block and is rejected here.
            if (string.IsNullOrEmpty(downloadUrl))
                throw new GraphItemStreamServiceException(
                    $"SharePoint Document Library {document.Title} version {document.Version.Version} has no download url available for file {document.FileName}");

            return downloadUrl;
        }
    }
}
