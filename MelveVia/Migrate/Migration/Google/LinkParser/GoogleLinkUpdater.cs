/*
 * Routes link updating for an already-migrated Google file to the processor for its type.
 * UpdateLinks checks that mappings are loaded, then picks Docs, Sheets or Slides by MIME type. For
 * that type it builds a service for the given service email from the factory, and a new processor
 * sharing this updater's mapping provider, configuration and scanner. It returns the processor's
 * LinkUpdateResult. An unknown type yields an empty result.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using NLog;

namespace MelveVia.Migrate.Migration.Google.LinkParser
{
    public class GoogleLinkUpdater
    {
        private static readonly Logger Log = LogManager.GetLogger("GoogleLinkUpdater");

        private readonly GoogleServiceFactory serviceFactory;
        private readonly ILinkMappingProvider mappingProvider;
        private readonly ILinkUrlScanner scanner;
        private readonly Configuration configuration;

        public GoogleLinkUpdater(GoogleServiceFactory serviceFactory, ILinkMappingProvider mappingProvider,
            Configuration configuration, ILinkUrlScanner scanner)
        {
            // All four dependencies are required, unlike the Docs processor constructor, which
            // checks only the scanner.
            ThrowIf.Argument.IsNull(serviceFactory, nameof(serviceFactory));
            ThrowIf.Argument.IsNull(mappingProvider, nameof(mappingProvider));
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsNull(scanner, nameof(scanner));

            this.serviceFactory = serviceFactory;
            this.mappingProvider = mappingProvider;
            this.scanner = scanner;
            this.configuration = configuration;
        }

        /// <summary>
        /// Returns true if the given mime type is handled by this updater.
        /// </summary>
        public static bool IsSupportedMimeType(string mimeType)
        {
            // These three strings are the same ones UpdateLinks switches on, so a type accepted
            // here always reaches a processor.
            return mimeType == "application/vnd.google-apps.document"
                || mimeType == "application/vnd.google-apps.spreadsheet"
                || mimeType == "application/vnd.google-apps.presentation";
        }

        /// <summary>
        /// Updates Google Drive file links in a destination Google Doc, Sheet, or Slides file.
        /// </summary>
        public LinkUpdateResult UpdateLinks(string destinationFileId, string mimeType, string serviceEmail)
        {
            // With no mappings, no service is created and an empty result is returned, which
            // reports zero replacements rather than a failure.
            if (mappingProvider.Count == 0)
            {
                Log.Warn("No file mappings loaded, skipping link update for: {FileId}", destinationFileId);
                return new LinkUpdateResult();
            }

            Log.Info("Starting link update for file: {FileId} (type: {MimeType}) with {MappingCount} available mappings",
                destinationFileId, mimeType, mappingProvider.Count);

            // Each branch creates its service and processor per call, so nothing is cached between
            // files.
            LinkUpdateResult result = mimeType switch
            {
                "application/vnd.google-apps.document" => UpdateDocLinksAsync(destinationFileId, serviceEmail),
                "application/vnd.google-apps.spreadsheet" => UpdateSheetLinksAsync(destinationFileId, serviceEmail),
                "application/vnd.google-apps.presentation" => UpdateSlidesLinksAsync(destinationFileId, serviceEmail),
                _ => new LinkUpdateResult()
            };

            // The completion line is logged for every branch, including unsupported types and
            // failed results.
            Log.Info("Link update complete for file: {FileId} (type: {MimeType}), {LinksReplaced} links replaced", destinationFileId, mimeType, result.LinksReplaced);

            return result;
        }

        private LinkUpdateResult UpdateDocLinksAsync(string destinationFileId, string serviceEmail)
        {
            // The Docs processor's Process turns its own exceptions into a failed result, so a
            // processing failure does not throw from here.
            var docsService = serviceFactory.Docs(serviceEmail, false);
            var docsProcessor = new GoogleDocsLinkProcessor(docsService, mappingProvider, configuration, scanner);
            return docsProcessor.Process(destinationFileId);
        }

        private LinkUpdateResult UpdateSheetLinksAsync(string destinationFileId, string serviceEmail)
        {
            var sheetsService = serviceFactory.Sheets(serviceEmail, false);
            var sheetsProcessor = new GoogleSheetsLinkProcessor(sheetsService, mappingProvider, configuration, scanner);
            return sheetsProcessor.Process(destinationFileId);
        }

        private LinkUpdateResult UpdateSlidesLinksAsync(string destinationFileId, string serviceEmail)
        {
            var slidesService = serviceFactory.Slides(serviceEmail, false);
            var slidesProcessor = new GoogleSlidesLinkProcessor(slidesService, mappingProvider, configuration, scanner);
            return slidesProcessor.Process(destinationFileId);
        }
    }
}
