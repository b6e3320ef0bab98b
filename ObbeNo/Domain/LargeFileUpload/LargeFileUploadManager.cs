/*
 * Checks the request up front, then returns an InProgress status at once while a background task
 * does the upload. The caller learns the outcome only from the completed event. The task rebuilds
 * the batch's configuration from its stored row, writes the batch's configuration files and
 * folders, uploads the file, and signs a link only when the upload reports success. On every path
 * that gets through the try/catch, exactly one completed event is published, and it says Failed
 * unless the upload and the signing both succeeded.
 */
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Google.LargeFileUpload;
using NLog;
using ObbeNo.DataAccess.Repositories.Interfaces;
using ObbeNo.Domain.ConfigurationManagment;
using ObbeNo.MigrationService.Common;

namespace ObbeNo.Domain.LargeFileUpload;

/// <summary>
/// The upload goes through 011's <see cref="LargeFileStorageService"/> with the Google Cloud
/// Storage settings of the batch that the request's look-up key names (the destination's bucket
/// and service account), as the object <c>&lt;upload id&gt;/&lt;file name&gt;</c>; a successful
/// upload gets a link signed for a week, and the local file is removed when the request asks.
/// </summary>
public class LargeFileUploadManager : ILargeFileUploadManager
{
    private static readonly Logger Logger = LogManager.GetLogger(nameof(LargeFileUploadManager));
    /// <summary>
    /// The signed link is made to last seven days.
    /// </summary>
    private static readonly TimeSpan SignedUrlLifetime = TimeSpan.FromDays(7);

    private readonly IConfigurationRepository _configurationRepository;
    /// <summary>
    /// This is handed to each LargeFileStorageService the task creates.
    /// </summary>
    private readonly IRetryExecuter _retryExecuter;
    private readonly IEventsPublisher _eventsPublisher;
    /// <summary>
    /// Only ConfigurationFileWriter.WriteFiles uses this, inside the background task.
    /// </summary>
    private readonly IConfigurationFileRepository _configurationFileRepository;

    public LargeFileUploadManager(IConfigurationRepository configurationRepository, IRetryExecuter retryExecuter, IEventsPublisher eventsPublisher,
        IConfigurationFileRepository configurationFileRepository)
    {
        _configurationRepository = configurationRepository ?? throw new ArgumentNullException(nameof(configurationRepository));
        _retryExecuter = retryExecuter ?? throw new ArgumentNullException(nameof(retryExecuter));
        _eventsPublisher = eventsPublisher ?? throw new ArgumentNullException(nameof(eventsPublisher));
        _configurationFileRepository = configurationFileRepository ?? throw new ArgumentNullException(nameof(configurationFileRepository));
    }

    public UploadLargeFileStatus Upload(UploadLargeFileRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        // A key that is not a Guid and a Guid with no stored row both throw the same
        // ArgumentException. The matched row is captured as stored and read later by the task.
        if (!Guid.TryParse(request.LookUpKey, out var configurationId) || _configurationRepository.GetById(configurationId) is not { } stored)
        {
            throw new ArgumentException($"The look-up key {request.LookUpKey} names no batch.", nameof(request));
        }

        // A missing file throws to the caller here, before any id exists. A file removed after
        // this check fails inside the task instead and is reported as a Failed event.
        if (!File.Exists(request.FilePath))
        {
            throw new FileNotFoundException("The file to upload does not exist.", request.FilePath);
        }

        // The id is the object's prefix, so two uploads of the same file name become separate
        // objects, for example "<id>/report.zip".
        var status = new UploadLargeFileStatus { Id = Guid.NewGuid(), State = LargeFileUploadState.InProgress, FileName = request.FileName };
        // The task is not awaited. Its exceptions are handled inside it, and the caller gets the
        // status before the upload starts.
        _ = Task.Run(async () =>
        {
            // The event starts out Failed, so an exception or UploadFile returning false reports
            // Failed with no signed link.
            var completed = new LargeFileUploadCompletedRequest { Id = status.Id, FileName = request.FileName, State = LargeFileUploadState.Failed };
            try
            {
                // A configuration that does not deserialize lands in the catch below and is
                // reported as Failed.
                var configuration = ConfigurationUtils.DeserializeConfiguration(stored.Configuration, configurationId, false);
                ConfigurationFileWriter.WriteFiles(_configurationFileRepository, configuration, configurationId);
                MasterService.BatchFolders.Create(configuration);
                var storage = new LargeFileStorageService(configuration, _retryExecuter);
                var objectName = $"{status.Id}/{request.FileName}";
                bool uploaded;
                // The using block closes the stream before the link is signed and before the file
                // may be deleted.
                using (var stream = File.OpenRead(request.FilePath))
                {
                    uploaded = storage.UploadFile(objectName, "application/octet-stream", stream);
                }

                if (uploaded)
                {
                    // If signing throws, the object is already uploaded but the state stays
                    // Failed.
                    completed.SignedUrl = await storage.GenerateSignedUrl(objectName, SignedUrlLifetime);
                    completed.State = LargeFileUploadState.Success;
                    // The local file is deleted only after a success. If the delete throws, the
                    // state is already Success and the link is set, so the event still says
                    // Success.
                    if (request.DeleteFileAfterUpload)
                    {
                        File.Delete(request.FilePath);
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so the event below is still published.
                Logger.Error(ex, "The upload of {0} failed", request.FilePath);
            }

            Logger.Info("The upload {0} of {1} ended: {2}", status.Id, request.FileName, completed.State);
            await _eventsPublisher.PublishLargeFileUploadCompleted(completed);
        });
        // The caller receives the id while the work is still running, with State InProgress.
        return status;
    }
}
