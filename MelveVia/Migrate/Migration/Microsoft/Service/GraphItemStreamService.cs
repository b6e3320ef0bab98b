/*
 * Fetches a document's file content through the app's Graph client and passes it to the shared
 * web-request helper, together with the temp file path. The helper's stream is what GetStream
 * returns. Document ids that failed with a Graph general exception collect in one set that lives
 * as long as the service. Callers read that set through StreamExceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Microsoft.Exceptions;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using Microsoft.Graph.Models.ODataErrors;
using Microsoft.Kiota.Abstractions;
using NLog;

namespace MelveVia.Migrate.Migration.Microsoft.Service
{
    /// <summary>
    /// Reads the current content of a library file through Graph, from the drive of the
    /// document's first library; the item is the file's source id (OriginalLocation). A Graph
    /// "generalException" on the content marks the document in StreamExceptions, so that the
    /// exporter can read it another way; the error is passed on.
    /// </summary>
    public class GraphItemStreamService : GraphService, IGraphItemStreamService
    {
        private static readonly Logger _logger = LogManager.GetLogger(nameof(GraphItemStreamService));
        private readonly WebRequestHelper _webRequestHelper;
        /// <summary>
        /// A concurrent set, because GetStream is async and one instance may serve many documents
        /// at once. Nothing here removes entries.
        /// </summary>
        private readonly ConcurrentHashSet<string> _streamExceptions = new ConcurrentHashSet<string>();

        public GraphItemStreamService(IGraphConfigurationResolver configurationResolver) : base(configurationResolver)
        {
            // Built once from the resolver's configuration and reused for every document.
            _webRequestHelper = new WebRequestHelper(_configurationResolver.Configuration);
        }

        public ConcurrentHashSet<string> StreamExceptions => _streamExceptions;

        public async Task<Stream> GetStream(InternalDocument document, string tempFile)
        {
            // A null library list throws here; an empty list passes and fails just below with
            // GraphItemStreamServiceException.
            ThrowIf.Argument.IsNull(document, nameof(document));
            ThrowIf.Argument.IsEmpty(tempFile, nameof(tempFile));
            ThrowIf.Argument.IsEmpty(document.OriginalLocation, nameof(document.OriginalLocation));
            ThrowIf.Argument.IsNull(document.SharePointDocumentLibraryTitle, nameof(document.SharePointDocumentLibraryTitle));

            // Only the first library is used, even when the document lists several.
            var library = document.SharePointDocumentLibraryTitle.FirstOrDefault();
            if (library == null) throw new GraphItemStreamServiceException("No SharePoint document library available");
            if (string.IsNullOrEmpty(library.DriveId)) throw new GraphItemStreamServiceException("DriveId is null");

            StreamServiceHelper.LogStreamFlow(_logger, document.Id, "GetStreamFromGraphService");
            try
            {
                // The request carries a retry option tagged with the document's id, so its retries
                // can be traced in the logs.
                var content = await Application.Drives[library.DriveId].Items[document.OriginalLocation].Content.GetAsync(x =>
                {
                    x.Options = new List<IRequestOption>
                    {
                        RetryHandlerOption($"{nameof(InternalDocument)}: {document.Id}", 10, null)
                    };
                });

                // The Graph content stream is disposed as soon as the helper returns, so the
                // helper must finish reading it before returning.
                using (content)
                    return _webRequestHelper.GetEncryptedHashStream(document, content, tempFile, false);
            }
            catch (ODataError error) when (error.Error?.Code == "generalException")
            {
                // Only a generalException marks the document. The bare throw passes the original
                // error and stack trace on; any other error propagates without marking.
                _streamExceptions.Add(document.Id);
                throw;
            }
        }
    }
}
