/*
 * Base for migration monitors that run imports on a worker thread held in _importThread. A failing
 * worker records its exception through SetThreadException; the controlling code waits with
 * JoinImportThread, then calls CheckException, which raises an ImportThreadException wrapping the
 * stored error. When _isMaasMigrationMode is set, the join first waits in 120-second windows and
 * treats a window without progress in import counts as a stall. It also exposes stream getter
 * delegates, per-message-type lists of exported ids and a folder operation hook for subclasses.
 */
using System.Diagnostics;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Utils;
using MelveVia.Migrate.Common.Exceptions;
using Microsoft.Extensions.Logging;
using MelveVia.Migrate.Migration.Core.Coop;
using MelveVia.Migrate.Migration.Core.CustomExceptions;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Core.InternalObjects;

namespace MelveVia.Migrate.Migration.Core;


public class MonitorBase
{
    private static readonly NLog.Logger _logger = NLog.LogManager.GetLogger(el.azs(266328238));

    protected const int MAXBATCHCOUNT = 100;
    /// <summary>
    /// 1024 * 1024 is 1,048,576, and MAXSINGLEMAILSIZE below is ten times that, 10,485,760.
    /// </summary>
    protected const int MAXBATCHSIZE = 1024 * 1024;

    protected const int MAXSINGLEMAILSIZE = 10 * 1024 * 1024;
    /// <summary>
    /// The Global\\ prefix puts the named Windows object in the global namespace, so it is shared
    /// across sessions on the machine.
    /// </summary>
    protected const string MAILSEMAPHORENAME = "Global\\CTS-LargeMailSemaphore";

    protected const int MAXLARGEIMPORTTHREADCOUNT = -1;

    protected readonly object SyncRoot = new();

    protected long _mailBatchSize = 0;

    protected System.Threading.Thread _importThread;

    protected Exception _ex;

    protected Configuration _configuration;

    /// <summary>
    /// If a source stream is needed the object will invoke this with the object.
    /// </summary>
    public DisposableStreamGetter SourceStreamGetter { get; set; }

    public GetRefreshedSourceFileHash GetRefreshedFileHash { get; set; }

    public ISharingLinkResolver SharingLinkResolver { get; set; }

    public UserConfiguration User { get; set; }

    /// <summary>
    /// File source stream getter for message attachment.
    /// </summary>
    public Func<InternalSpaceMessageAttachment, string, Stream> MessageAttachmentSourceStreamGetter { get; set; }
    
    /// <summary>
    /// File source stream getter for custom emoji.
    /// </summary>
    public Func<InternalCustomEmoji, string, Stream> CustomEmojiSourceStreamGetter { get; set; }

    /// <summary>
    /// Whether folder processing should be executed in the migration
    /// </summary>
    public bool ProcessFolders { get; set; } = true;
    
    private readonly bool _isMaasMigrationMode;

    public MonitorBase()
    {
        // Read once at construction, so an instance's join behaviour does not follow later changes
        // to the resolver.
        _isMaasMigrationMode = MigrationModeResolver.IsMaasMigrationMode;
    }

    /// <summary>
    /// Stores the worker's exception for CheckException; a later call overwrites an earlier one.
    /// </summary>
    public void SetThreadException(Exception ex)
    {
        _ex = ex;
    }

    private Dictionary<MessageType, List<string>> _exportedIdsByMessageType;

    /// <summary>
    /// Creates the map lazily and returns the same stored list for a type on every call, so ids a
    /// caller adds persist; the first call for a type stores an empty list.
    /// </summary>
    protected List<string> GetExportedIds(MessageType type)
    {
        _exportedIdsByMessageType = _exportedIdsByMessageType ?? new Dictionary<MessageType, List<string>>();
        List<string> ids = null;
        if (_exportedIdsByMessageType.TryGetValue(type, out ids))
        {
            return ids;
        }
        else
        {
            return _exportedIdsByMessageType[type] = new List<string>();
        }
    }

    protected void JoinImportThread(IUserStatistics statistics)
    {
        JoinImportThread(statistics, true);
    }

    protected void JoinImportThread(IUserStatistics statistics, bool storeTimeoutInEx)
    {
        if (_importThread != null && _importThread.IsAlive)
        {
            while (_importThread.IsAlive)
            {
                if (_isMaasMigrationMode)
                {
                    Stopwatch stopwatch = new();
                    stopwatch.Start();
                    var isJoined = false;

                    _logger.Debug(el.azs(266328220), _importThread?.ManagedThreadId);
                    try
                    {
                        // Snapshots the processed count before the timed join to detect progress:
                        // 40 before and 40 after with the thread still alive counts as a stall, 40
                        // then 41 does not.
                        var totalProcessedCount = statistics.TotalImportFailure + statistics.TotalImportSuccess;
                        const int timeoutInSeconds = 120;
                        isJoined = _importThread.Join(TimeSpan.FromSeconds(timeoutInSeconds));

                        if (!isJoined &&
                            totalProcessedCount == statistics.TotalImportFailure + statistics.TotalImportSuccess)
                        {
                            throw new ThreadJoinTimeoutIsOverException(
                                $"{el.azs(266328118)}{timeoutInSeconds}{el.azs(266328080)}{_importThread?.ManagedThreadId}{el.azs(266328060)}{_importThread?.ThreadState}");
                        }
                    }
                    catch (ThreadJoinTimeoutIsOverException e)
                    {
                        // Logs the stall, optionally keeps it in _ex, then passes it to Rethrow;
                        // an exception thrown inside a catch clause is not handled by the sibling
                        // catch-all below.
                        HandleImportThreadJoinTimeout(e, storeTimeoutInEx);
                    }
                    catch
                    {
                        // ignored
                    }
                    finally
                    {
                        stopwatch.Stop();
                    }

                    if (isJoined)
                    {
                        _logger.Debug(el.azs(266328044), stopwatch.ElapsedMilliseconds);
                    }
                    else
                    {
                        _logger.Warn(el.azs(266327964), stopwatch.ElapsedMilliseconds);
                    }
                }

                // Returns at once if the timed join succeeded, otherwise blocks until the worker
                // ends, since a window with progress does not loop back.
                var start = DateTime.Now;
                _logger.Debug(el.azs(266327862));
                try
                {
                    _importThread.Join();
                }
                catch
                {
                }
                _logger.Debug(el.azs(266327819), (long)(DateTime.Now - start).TotalMilliseconds);
            }
        }
        else if (_importThread != null)
        {
            _logger.Debug(el.azs(266327751));
        }
    }

    /// <summary>
    /// ex must not be null; storeTimeoutInEx decides whether the timeout is also kept for
    /// CheckException.
    /// </summary>
    protected void HandleImportThreadJoinTimeout(ThreadJoinTimeoutIsOverException ex, bool storeTimeoutInEx)
    {
        ThrowIf.Argument.IsNull(ex, nameof(ex));
        _logger.Error(ex, el.azs(266327710));
        if (storeTimeoutInEx)
        {
            SetThreadException(ex);
        }

        ex.Rethrow();
    }

    protected void CheckException()
    {
        // _ex is not cleared, so each later call throws again for the same stored error.
        if (_ex != null)
        {
            throw new ImportThreadException(_ex.Message, _ex);
        }
    }

    /// <summary>
    /// Executes a folder operation (e.g., creating a folder) on the concrete monitor implementation.
    /// </summary>
    /// <param name="operation">The parameters describing the folder to create.</param>
    /// <param name="userStatistics">Statistics tracker associated with ongoing migration.</param>
    /// <returns>Details about the folder operation execution, including the created folder info or an error message.</returns>
    public virtual FolderOperationResult ExecuteFolderOperation(FolderOperation operation, IUserStatistics userStatistics)
    {
        // The base implementation performs no folder work: a null operation and any other
        // operation both yield a failed result, so subclasses override this to create folders.
        if (operation == null)
        {
            _logger.Warn(el.azs(266327656), GetType().Name);
            return FolderOperationResult.Failed(el.azs(266327575));
        }

        _logger.Debug(el.azs(266327560), GetType().Name, operation.FolderPath);
        return FolderOperationResult.Failed(el.azs(266327456) + GetType().Name);
    }
}
