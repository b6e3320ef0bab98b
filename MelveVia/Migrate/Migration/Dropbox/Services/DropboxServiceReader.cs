/*
 * Downloads Dropbox file content as streams and reads single-file metadata. It uses the SDK
 * service and request helper inherited from DropboxServiceBase, with the MigrationContext
 * selecting the acting team member. GetDropboxStream picks one of three paths by document type and
 * size: exporting Google documents through the SDK, fetching files above 10 MiB in chunks over
 * HTTP with retries, or letting the SDK download everything else. Size also decides whether a temp
 * file backs the stream.
 */
using System.IO;
using System.Net;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.OAuth.Dropbox.Exceptions;
using MelveVia.Migrate.Migration.Dropbox.Export;
using MelveVia.Migrate.Migration.Dropbox.Interfaces;
using MelveVia.Migrate.Migration.Dropbox.Models.V2;

using Dropbox.Api.Files;
using Newtonsoft.Json;
using NLog;

namespace MelveVia.Migrate.Migration.Dropbox.Services;

public class DropboxServiceReader : DropboxServiceBase, IDropboxServiceReader
{
    /// <summary>
    /// 10485760 bytes is 10 MiB; it is both the threshold for chunked download and the chunk size
    /// passed to the request helper.
    /// </summary>
    private const int MaxDownloadSize = 10485760;

    public DropboxServiceReader(IDropboxServiceInitArgs dropboxServiceInitArgs) : base(dropboxServiceInitArgs)
    {
    }

    public DropboxServiceReader(IDropboxServiceInitArgs dropboxServiceInitArgs, IDropboxSdkService sdkService) : base(
        dropboxServiceInitArgs, sdkService)
    {
    }

    private static readonly Logger Logger = LogManager.GetLogger(nameof(DropboxServiceReader));
    
    public Stream GetDropboxStream(InternalDocument document, long from, long to, string tempFile, int retryCount = 0)
    {
        // Empty files short-circuit to an empty in-memory stream without contacting Dropbox.
        if (document.FileSize == 0)
        {
            return new MemoryStream();
        }
        
        string hashedTempFile = tempFile;
        // Files under the threshold get no temp file; a file of exactly 10485760 bytes keeps
        // tempFile and, not being above the threshold, still takes the SDK path.
        if (document.FileSize > 0 && document.FileSize < MaxDownloadSize)
        {
            hashedTempFile = null;
        }
        
        // The temp-file choice above uses the size known before export, since the export then
        // overwrites FileSize, hash, extension and names with the exported file's metadata.
        if (document.IsGoogleDocument)
        {
            var location = InternalDocument.GetOriginalLocation(_configuration, document);
            var response = SdkService.Export(MigrationContext, new ExportArg(location));
            if (response?.Response == null)
            {
                throw new DropboxExporterException("Export failed with a file download.");
            }
            
            // Convert.ToInt32 throws an OverflowException for exported sizes above int.MaxValue.
            document.FileSize = Convert.ToInt32(response.Response.FileMetadata.Size);
            document.SourceContentHash = response.Response.ExportMetadata.ExportHash;
            document.Extension = response.Response.FileMetadata.ExportInfo.ExportAs;
            document.FileName = response.Response.ExportMetadata.Name;
            document.Title = response.Response.ExportMetadata.Name;
            Logger.Debug($"Migrating Google document id: {document.Id} filesize: {document.FileSize} hash: {document.SourceContentHash} extension: {document.Extension} filename: {document.FileName}");
            // The content task is waited on synchronously, and the response stream is disposed as
            // soon as GetEncryptedHashStream returns.
            using (var stream = response.GetContentAsStreamAsync().Result)
            {
                return WebRequestHelper.GetEncryptedHashStream(document, stream, hashedTempFile, false);
            }
        }
        
        var originalLocation = InternalDocument.GetOriginalLocation(_configuration, document);

        var arg = new PathPayload()
        {
            Path = originalLocation
        };
        var requestUrl = ResourceNames.GetName();
        
        // Null properties are omitted so the Dropbox-API-Arg header carries only the path.
        var argJson = JsonConvert.SerializeObject(arg, Formatting.None, new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore
        });
        
        if (document.FileSize > MaxDownloadSize)
        {
            var webHeaders = new WebHeaderCollection();
            // When acting as admin the request selects the team member as user; otherwise the same
            // id is sent as the selected admin.
            if (MigrationContext.Context == Context.AsAdmin )
            {
                webHeaders.Add("Dropbox-API-Select-User", MigrationContext.TeamMemberId);
            }
            else
            {
                webHeaders.Add("Dropbox-API-Select-Admin", MigrationContext.TeamMemberId);
            }
            webHeaders.Add("User-Agent", VersionHelper.GetUserAgent());
            webHeaders.Add("Dropbox-API-Arg", argJson);
            
            // Each attempt takes a new temp file name and a new hashed wrapper, replacing any
            // tempFile from the caller, so a retry does not reuse the failed attempt's file or
            // stream.
            return RetryExecuter.Execute(() =>
            {
                hashedTempFile = _configuration.StorageContext.GetTempFileName(_configuration.ApplicationName);
                var fileStream = new HashedResettableCryptoStreamWrapper(hashedTempFile, FileHashUtils.GetType(_configuration.MigrationPlatform), FileHashUtils.GetImportType(_configuration));
                return _request.GetDropboxFileStreamChunk(document, MaxDownloadSize,
                    fileStream,
                    new Uri(requestUrl),
                    webHeaders);
            }, "GetDropboxStream in DocumentNode");
        }
        return SdkService.GetDropboxFileStream(MigrationContext, document, originalLocation, hashedTempFile);
    }
    
    public Models.V2.DropboxListFolder.ListFolderEntry GetFileInformation(string originalLocation)
    {
        ThrowIf.Argument.IsEmpty(originalLocation);
        try
        {
            var metadata = SdkService.GetFileInformation(MigrationContext, originalLocation);
            // Folders are rejected, so BuildFile only ever receives file metadata.
            if (metadata.IsFolder)
            {
                throw new DropboxExporterException("Location " + originalLocation + " is not a file");
            }

            return BuildFile(metadata.AsFile);
        }
        catch (Exception ex)
        {
            // Every failure, including the folder rejection above, is logged as a warning and
            // rethrown with its original stack trace.
            Logger.Warn(ex, ex.Message);
            throw;
        }
    }
}
