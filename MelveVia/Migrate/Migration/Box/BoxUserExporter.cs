/*
 * Exports one user's Box documents to the migration monitor. ProcessAccount calls SetupMonitor,
 * which wires the monitor callbacks, statistics, the per-item delegate, an optional destination
 * processor and, for Google imports, a permission cache. SetupMonitor then creates and sets up the
 * reader. ProcessTopLevelFolders then picks the start folder and collects every item through the
 * reader. It reports files as FoundTop, replays stored orphan ids, reports folders as Found, and
 * finally releases the permission cache. The Test Connection region reuses the same reader:
 * InitTests builds it without SetUp, and each test method calls it directly.
 */
namespace MelveVia.Migrate.Migration.Box;

using MelveVia.Migrate.Migration.Core;
using Models;
using Newtonsoft.Json;
using NLog;
using Box.Interface;
using Exceptions;
using Export;
using DomainItems;
using Interface;
using MelveVia.Migrate.Migration.Core.Interfaces;
using System.Collections.Generic;
using System;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Label.Common;
using System.Linq;
using System.Collections.Specialized;

public partial class BoxUserExporter : UserExporterBase
{
    /// <summary>
    /// Callback shape that GetAllFilesFolders receives. It is given each item with its
    /// collaborations and returns a bool.
    /// </summary>
    public delegate bool ProcessBoxItemDelegate(BoxItem item, BoxCollection<BoxCollaboration> collaboration);

    /// <summary>
    /// Created by SetupReader or InitTests. Every method below that reads Box depends on it being
    /// set first.
    /// </summary>
    private BoxServiceReader _readerService;
    private IUserStatistics _statistics;
    private ProcessBoxItemDelegate _processBoxItemDelegate;
    private IDestinationFolderProcessor _destinationFolderProcessor;
    private IBoxPermissionCache _permissionCache;

    static BoxUserExporter()
    {
        _logger = LogManager.GetLogger("BoxUserExporter");
    }

    private string _userMail = string.Empty;
    /// <summary>
    /// Ids that FixOrphans reports as FoundTop after the file pass; the list is cleared once they
    /// are replayed.
    /// </summary>
    private readonly List<string> _storedIds = new();

    public BoxUserExporter(Configuration configuration) : base(configuration)
    {
    }

    /// <summary>
    /// One temp file name is taken per stream. Each range request downloads through the reader into
    /// that file, and the reader itself drops it for files under 10 MiB.
    /// </summary>
    public IDisposableSourceStream GetStream(DisposableStreamGetterOptions options = null)
    {
        var tempFile = _configuration.StorageContext
            .GetTempFileName(_configuration.ApplicationName);
        return new FileSourceStream(tempFile, (document, startRange, endRange) =>
        {
            return _readerService.GetBoxStream(document, startRange, endRange, tempFile);
        });
    }

    public FileHashRefresh GetRefreshedFileSha1(string originalLocation)
    {
        var storageItem = _readerService.GetFileInformation(originalLocation);
        // Size.Value throws InvalidOperationException when Box returns no size.
        return new FileHashRefresh { Hash = storageItem.Sha1, FileSize = storageItem.Size.Value };
    }

    /// <summary>
    /// Rules, checked against _user: an Exchange WS import needs exactly one of ProcessDocuments or
    /// ProcessSites. NoImport and cloud storage imports both require ProcessDocuments. Every other
    /// import platform is rejected.
    /// </summary>
    protected override void CheckProceedPlatformMigration(UserConfiguration user, IUserStatistics statistics)
    {
        if (_configuration.IsExchangeWsImport())
        {
            if (_user.ProcessDocuments && _user.ProcessSites)
            {
                throw new BoxUserExporterException("Exchange Import(2 steps), only one of process documents or site only one of Process Documents or Process Sites  must be true.");
            }
            else if (!_user.ProcessDocuments && !_user.ProcessSites)
            {
                throw new BoxUserExporterException("Exchange Import(2 steps), one of process documents or process site must be true.");
            }
        }
        else if (_configuration.MigrationPlatformImport == MigrationPlatformImport.NoImport)
        {
            if (!_user.ProcessDocuments)
            {
                throw new BoxUserExporterException("ProcessDocuments must be true.");
            }
        }
        else if (_configuration.IsCloudStorageImport())
        {
            if (!_user.ProcessDocuments)
            {
                throw new BoxUserExporterException("Cloud Storage Import ProcessDocuments must be true.");
            }
        }
        else
        {
            throw new BoxUserExporterException("Only Cloud Storage Import or Exchange WS is supported.");
        }
    }

    protected override void ProcessAccount(IUserStatistics statistics)
    {
        ConsoleHelper.WriteInfo(_logger, "Processing account {0}...", _user.ExportName);
        // Must come first, because it creates _readerService and stores _statistics, both of which
        // ProcessTopLevelFolders uses.
        SetupMonitor(statistics);
        ProcessTopLevelFolders();
        ConsoleHelper.WriteSuccess(_logger, "Processing account {0} finished", _user.ExportName);
    }

    protected override void ProcessAccountFailedItems(IUserStatistics statistics)
    {
        // there should be no failed items
        ConsoleHelper.WriteInfo(_logger, "Processing failed items for account {0}...", _user.ExportName);
        // NOP
        ConsoleHelper.WriteSuccess(_logger, "Processing failed items for account {0} finished", _user.ExportName);
    }

    /// <summary>
    /// Walks up from the item's parent, fetching each folder until it reaches null, the root id, or
    /// an id already in either list. Each folder is inserted at the front, so the result runs from
    /// the top ancestor down to the direct parent. For example, for a file in root/A/B it fetches
    /// B, then A, and returns [A, B].
    /// </summary>
    private List<BoxItem> GetPathCollection(BoxItem item, List<BoxItem> pathCollection)
    {
        var currentParentFolderId = item.Parent.Id;
        var completePathCollection = new List<BoxItem>();
        while (currentParentFolderId is not null && currentParentFolderId is not BoxFolder.RootFolderId)
        {
            if (completePathCollection.Any(x => x.Id == currentParentFolderId) ||
                pathCollection.Any(x => x.Id == currentParentFolderId))
            {
                currentParentFolderId = null;
                continue;
            }
            var currentFolder = _readerService.GetFolderInformation(currentParentFolderId);
            currentParentFolderId = null;
            if (currentFolder is not null)
            {
                completePathCollection.Insert(0, currentFolder);
                currentParentFolderId = currentFolder.Parent?.Id;
            }
            
        }
        return completePathCollection;
    }

    void SetupMonitor(IUserStatistics statistics) 
    {
        if (_monitor is not null)
        {
            _monitor.SourceStreamGetter = GetStream;
            _monitor.GetRefreshedFileHash = GetRefreshedFileSha1;
        }
        _statistics = statistics;
        _processBoxItemDelegate = ProcessBoxItem;

        // A destination processor is built only when a destination path is configured; otherwise
        // the field stays null.
        if (!string.IsNullOrEmpty(_user.DocumentsDestinationPath))
        {
            _destinationFolderProcessor = GetDestinationFolderProcessorFactory()
                .GetProcessor(_configuration, _user, _monitor, _statistics);
        }
        // Initialize permission cache if import platform is Google
        if (PlatformHelper.IsGoogleImport(_configuration.MigrationPlatformImport))
        {
            _permissionCache = new BoxPermissionCache(_configuration, _user.ExportName);
            _logger.Debug("SetupMonitor: Box Permission Cache initialized for Google export platform");
        }
        // Runs last. It throws when documents migration is disabled, the export name is not a
        // valid email, or Box has no matching user.
        SetupReader();
    }

    void ProcessTopLevelFolders()
    {
        _statistics.UpdateStatus(Migration.Label.Common.BoxStatus.DOCUMENT_MIGRATION, MigrationState.InProgress);
        string path = BoxFolder.RootFolderId;
        string topLevelName = string.Empty;
        int topLevelDepth = 0;
        NameValueCollection parameters = new NameValueCollection
        {
            { BoxRequestKeys.Fields, ObjectExtensions.ToQueryKeys(new BoxFolder(), ",") }
        };
        FolderUtils.ProcessTopLevelFolder(_configuration, _monitor,
            _statistics, _user, DocumentLocationType.Root);
        // A configured DocumentsPath is used as the Box folder id to start from instead of the
        // root.
        if (!string.IsNullOrEmpty(_user.DocumentsPath))
        {
            path = _user.DocumentsPath;

            var topFolder = _readerService.GetFolderInformation(path);
            if (topFolder is not null && !string.IsNullOrEmpty(topFolder.Name))
            {
                topLevelName = topFolder.Name;
                // Depth counts the non-empty segments of BuiltPath, so "/Shared/Team" gives 2.
                topLevelDepth = topFolder.BuiltPath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Length;
            }
            else
            {
                throw new BoxUserExporterException("Unable to find root Documents folder id");
            }
        }

        // Initialize permission cache with root folder collaborations if import platform is Google
        if (_permissionCache is not null && path == BoxFolder.RootFolderId)
        {
            try
            {
                var rootFolder = _readerService.GetFolderInformation(BoxFolder.RootFolderId);
                if (rootFolder is not null)
                {
                    var rootCollaborations = _readerService.GetCollaborations(rootFolder, rootFolder.Name);
                    _permissionCache.InitializeRootFolderInCache(rootCollaborations);
                    _logger.Debug("ProcessTopLevelFolders: Root folder collaborations initialized in permission cache");
                }
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, "ProcessTopLevelFolders: Failed to initialize root folder collaborations in cache: {Message}", ex.Message);
            }
        }

        // Files are reported as FoundTop before orphans are fixed, and folders are reported as
        // Found afterwards. This order comes from the filtered lists below.
        var pathCollection = _readerService.GetAllFilesFolders(path, parameters, topLevelName, 1000, _processBoxItemDelegate, topLevelDepth);
        ProcessItems(pathCollection.Where(item => item.Type == BoxItem.BoxTypeFile).ToList(), true);

        FixOrphans();

        ProcessItems(pathCollection.Where(item => item.Type == BoxItem.BoxTypeFolder).ToList());

        // Releases the permission cache at the end of each run.
        Dispose();
    }

    /// <summary>
    /// Joins the names of the item's path entries, skipping the root, with BackSlash, then adds the
    /// item name and, when topLevelName is not null, Dispatch plus that name. For entries root,
    /// "Docs", "2020" and item "a.txt", the result is "Docs", "2020" and "a.txt" separated by
    /// BackSlash. A leading BackSlash is added if missing. An empty topLevelName still appends
    /// Dispatch alone.
    /// </summary>
    private string GetPath(BoxItem item, string topLevelName)
    {
        var topFolder = string.Empty;
        if (topLevelName is not null)
        {
            topFolder = Constants.Dispatch + topLevelName;
        }
        var path = string.Join(Constants.BackSlash,
           item.PathCollection.Entries
            .Where(x => !x.Id.Equals(BoxFolder.RootFolderId))
            .Select(x => x.Name)) + Constants.BackSlash + item.Name + topFolder;
        if (!path.StartsWith(Constants.BackSlash))
        {
            return Constants.BackSlash + path;
        }
        return path;
    }

    private void ProcessItems(List<BoxItem> pathCollection, bool top = false)
    {
        var state = top ? MessageType.FoundTop : MessageType.Found;
        for (int i = 0; i < pathCollection.Count; i++)
        {
            var item = pathCollection[i];
            // The monitor key is the Box item id joined to the import name by Dispatch. The
            // relative path below is built only for the debug log.
            var itemName = item.Id + Constants.Dispatch + _user.ImportName;
            string relativeFileName = GetPath(item, null);
            _logger.Debug("ProcessItems, looking for {0}", relativeFileName);
            _monitor?.CheckImport(itemName, 0, _statistics, state);
        }

        // Called once after the loop, with the same message type, so the monitor handles
        // everything checked in this batch together.
        _monitor?.ProcessStoredIds(_statistics, state);
    }

    private void FixOrphans()
    {
        // Returning early skips the ProcessStoredIds call when there are no orphans.
        if (_storedIds.Count == 0)
        {
            return;
        }
        foreach (var id in _storedIds)
        {
            _logger.Debug("FixOrphans: Id: {0}", id);
            _monitor?.CheckImport(id, 0, _statistics, MessageType.FoundTop);
        }

        _monitor?.ProcessStoredIds(_statistics, MessageType.FoundTop);
        // Cleared so that a later run does not report the same ids again.
        _storedIds.Clear();
    }

    private void Dispose() 
    {
        _permissionCache?.Dispose();
        _permissionCache = null;
    }

    private void SetupReader()
    {
        // The export name must be a valid email, because the reader looks the user up by login.
        if (_user.CanMigrateDocuments())
        {

            _userMail = _user.ExportName;

            if (!StringUtil.IsValidEmail(_userMail))
            {
                throw new BoxException(_userMail + " is not a valid email.");
            }

            _logger.Debug("Setup: Setting up Box Reader Service.");
            _readerService = new BoxServiceReader(_configuration, _user.ImportName, _userMail, _configuration.BoxAdminEmailExport);
            // Resolves the Box user id; it throws BoxException if that user does not exist.
            _readerService.SetUp();
        }
        else
        {
            throw new BoxException("Documents Migration is not enabled.");
        }
    }

    #region Test Connection

    public void InitTests(
        string exportName,
        string exportEmail,
        int platformConnectionId)
    {
        _userMail = exportEmail;
        // Export and import names are both set to exportName. The reader is created in
        // test-connection mode, and SetUp is not run yet.
        _user = new UserConfiguration(_configuration)
        {
            ExportName = exportName,
            ImportName = exportName,
        };
        _readerService = new BoxServiceReader(_configuration, _user.ImportName, _userMail, _configuration.BoxAdminEmailExport, isTestConnection: true, platformConnectionId);
    }

    public void TestUsers(string userEmail)
    {
        // Asks for at most one user matching the email. The result is discarded, so the test
        // passes whenever no exception is thrown.
        _readerService.GetUsers(1, userEmail);
    }

    public void TestFolderFileRead()
    {
        // SetUp must run before the folder read, so that the request has a resolved _userBoxId.
        _readerService.SetUp();
        // test read
        _readerService.GetFolderInformation(BoxFolder.RootFolderId);
    }
    #endregion
}
