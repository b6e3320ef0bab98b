using System;
using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Threading;
using NLog;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.DI;
using MelveVia.Migrate.Migration.ExchangeWS.Import;
using MelveVia.Migrate.Migration.ExchangeWS.MailRules;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Core.InternalObjects;
using MelveVia.Migrate.Migration.Core.OneDriveSharePoint;
using MelveVia.Migrate.Migration.Core.OneDriveSharePoint.Interfaces;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using MelveVia.Migrate.Migration.Microsoft.Models.Args;
using MelveVia.Migrate.Migration.SharePoint;
using MelveVia.Migrate.Migration.SharePoint.Common;
using MelveVia.Migrate.Migration.SharePoint.O365Group;
using MelveVia.Migrate.Migration.SharePoint.O365Group.Interfaces;
using MelveVia.Migrate.Migration.SharePoint.OneDriveOnline;
using Independentsoft.Exchange;
using UserConfiguration = MelveVia.Migrate.Migration.Core.UserConfiguration;
using IO365GroupImporter = MelveVia.Migrate.Migration.Microsoft.Interfaces.IO365GroupImporter;
using IOneDriveImporter = MelveVia.Migrate.Migration.Microsoft.Interfaces.IOneDriveImporter;
using IOneDriveSharePointObjectFactory = MelveVia.Migrate.Migration.Microsoft.Interfaces.IOneDriveSharePointObjectFactory;
using ISharePointOnlineService = MelveVia.Migrate.Migration.Microsoft.Interfaces.ISharePointOnlineService;
using MicrosoftTeamChannelMessageArgs = MelveVia.Migrate.Migration.Microsoft.Models.Args.MicrosoftTeamChannelMessageArgs;

namespace MelveVia.Migrate.Migration.ExchangeWS;

/// <summary>
/// Main class that is used to migrate to EXO from all platforms.
/// </summary>
public partial class ExchangeImportMonitor : MonitorBase, IImportMonitor, IDisposable
{
    private static readonly Logger Log = LogManager.GetLogger(ToolResources.LogMessages_ExchangeDestination);
    /// <summary>
    /// Set after the first PreProcess pass with forceInitialise true. Later CheckImport calls
    /// invoke PreProcess with default arguments, and this flag stops them from rebuilding the
    /// Exchange importers.
    /// </summary>
    private bool _preProcessed;
    private ExchangeWsUserImporter _exchangeWsImporter;
    private MailMessageImporter _mailMessageImporter;
    private UserConfigurationImporter _userConfigurationImporter;
    private ExchangeFolderMigrator _folderMigrator;
    private ExchangeCategoryManager _categoryManager;
    /// <summary>
    /// Written through the out parameter of PlatformHelper.ShouldInitialiseSharePoint on every
    /// InitialiseDocumentImporter call. When true, PreProcess skips the Exchange importers and
    /// ProcessCalendar, ProcessTasks, ProcessContacts and ProcessNotes do nothing. The SharePoint
    /// status message and service flag also switch from the OneDrive variant to the SharePoint
    /// variant.
    /// </summary>
    private bool _preileged;
    /// <summary>
    /// Second out value of ShouldInitialiseSharePoint. It is combined with _preileged by OR
    /// wherever the SharePoint service is created or initialised.
    /// </summary>
    private bool _preProcessGroup;
    /// <summary>
    /// Current target site URL for document import. ProcessGroup sets it from the created group,
    /// and IsGroupIdInUserTrace replaces it whenever an incoming GroupId differs; that replacement
    /// is the signal to rebuild the document importer.
    /// </summary>
    private string _givenSharePointUrl;
    /// <summary>
    /// Id of the group created by ProcessGroup. Guid.Empty means no group has been processed yet,
    /// and CheckUserCanMigrateSharePoint uses that as its trigger; the planner, channel-tab and
    /// task importers receive this id.
    /// </summary>
    private Guid _groupId;
    private IO365GroupImporter _o365GroupImporter;
    private IOneDriveImporter _oneDriveImporter;
    private ISharePointOnlineService _sharePointOnlineService;
    private ITeamPlannerImporter _teamPlanImporter;
    private IExchangeMailboxRulesImporter _exchangeMailboxRulesImporter;
    private ITeamChannelTabImporter _channelTabImporter;
    private ITeamPrivateChatRehydrationMessageImporter _privateChatMessageImporter;
    private bool _disposed;
    /// <summary>
    /// Holds at most two factories, one per value of the checkIsSharePointTestShouldRun flag, so
    /// repeated lookups reuse the same factory and its configuration resolver.
    /// </summary>
    private readonly Dictionary<bool, IOneDriveSharePointObjectFactory> _oneDriveSharePointObjectFactories = [];

    /// <summary>
    /// Initializes a new instance of the <see cref="ExchangeImportMonitor" /> class.
    /// </summary>
    /// <param name="configuration">The configuration.</param>
    public ExchangeImportMonitor(Configuration configuration)
    {
        _configuration = configuration;
    }

    /// <summary>
    /// Dispose instance
    /// </summary>
    public void Dispose()
    {
        // Marks the instance disposed and stops the runtime from calling a finalizer for it.
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        // Repeated Dispose calls return here without further work.
        if (_disposed)
        {
            return;
        }

        _disposed = true;
    }

    /// <summary>
    /// Pre process the selected mailbox.
    /// </summary>
    /// <param name="statistics">the available user statistics.</param>
    public void PreProcess(IUserStatistics statistics, bool forceInitialise = true, bool forceInitialiseDocumentImporter = false)
    {
        // The full set-up runs only on the first call with forceInitialise true. CheckImport calls
        // this with the defaults for every non-task item, so after the first pass those calls fall
        // through to the else branch, which does nothing unless forceInitialiseDocumentImporter is
        // set.
        if (!_preProcessed && forceInitialise)
        {
            // When delegates are migrated, the stored v1 statistics and item results for this user
            // are copied into the v2 stores before any importer is created.
            if (PlatformHelper.ShouldMigrateDelegates(_configuration))
            {
                UpgradeUserStatistics(statistics, User.ImportName);
                UpgradeItemResult(_configuration, User.ImportName);
            }

            // Must run before the Exchange condition below. It refreshes _preileged through an out
            // parameter, and it creates _sharePointOnlineService, which MailMessageImporter
            // receives.
            InitialiseDocumentImporter(statistics, _givenSharePointUrl, false);

            // The Exchange importers are built only when the export platform is not ExchangeEWS,
            // Dummy or Dummy2, the user is not _preileged and an Exchange item type is selected.
            // Otherwise the mail, folder and category fields stay null, and ImportBatch and
            // ProcessStoredIds log that email import is skipped.
            if (!(_configuration.MigrationPlatform.Equals(MigrationPlatformExport.ExchangeEWS)
                 || _configuration.MigrationPlatform.Equals(MigrationPlatformExport.Dummy)
                 || _configuration.MigrationPlatform.Equals(MigrationPlatformExport.Dummy2))
              && !_preileged
              && User.IsExchangeItemChecked(_configuration, true))
            {
                Log.Debug(ToolResources.Monitor_InitEXOImporter);
                statistics.UpdateStatus(ToolResources.Monitor_InitExchangeImporter, MigrationState.Information);
                // For groups and public folders, the admin name is used as the act-as address.
                // Other users act as an address built from their import name and the Exchange
                // domain.
                _exchangeWsImporter = new ExchangeWsUserImporter(_configuration,
                    User.ImportName,
                    _configuration.ExchangeWsAdminName,
                    _configuration.ExchangeWsAdminPassword,
                    User.IsGroupOrPublicFolder() ? _configuration.ExchangeWsAdminName : AsUserEmailHelper.ImportExportAsEmailAddress(User.ImportName, _configuration.ExchangeWsDomainName),
                    User.Password,
                    User.ObjectType);
                statistics.UpdateStatus(ToolResources.Monitor_InitExchangeImporterDone, MigrationState.Information);
                Log.Debug(ToolResources.Monitor_EarlyExit_2);
                // The folder migrator and category manager share the importer's ExchangeService
                // and are passed into the message importer, so both must exist before it is
                // created.
                _folderMigrator = new ExchangeFolderMigrator(_configuration, _exchangeWsImporter.GetExchangeService(), User);
                Log.Debug(ToolResources.Monitor_InitializeTasksWs);
                _categoryManager = new ExchangeCategoryManager(_exchangeWsImporter.GetExchangeService(), User);
                Log.Debug(ToolResources.Monitor_InitializeXchangeContactImporterWebService);
                _mailMessageImporter = new MailMessageImporter(_configuration, _exchangeWsImporter.GetExchangeService(), User, _folderMigrator, _categoryManager, _sharePointOnlineService);
                Log.Debug(StringResolver.GetString(1588472652));
                // Starts the folder import from the root chosen by GetImportContactFolder: the
                // memory-images root for Exchange 2007 targets, the public folders root for public
                // folder users, and the IPM subtree for everyone else.
                _folderMigrator.StartImport(GetImportContactFolder());

                // Categories are initialised only on import targets newer than Exchange 2007.
                if (PlatformVersionHelper.IsExchangeWSImportVersionNewerThan2007(_configuration.MigrationPlatformImport))
                {
                    statistics.UpdateStatus(ToolResources.Monitor_InitDefaultContactFolders, MigrationState.Information);
                    _categoryManager.Initialize();
                }

                _userConfigurationImporter = new UserConfigurationImporter(_configuration, _exchangeWsImporter.GetExchangeService(), _folderMigrator, User);
            }

            // Marked done even when the Exchange branch was skipped, so this set-up never repeats
            // for this monitor.
            _preProcessed = true;
            statistics.UpdateStatus(ToolResources.Monitor_CompletePreProcessing, MigrationState.Information);
        }
        else if (forceInitialiseDocumentImporter)
        {
            // Reached when set-up has already run or when forceInitialise is false. The document
            // importer is rebuilt only if forceInitialise is true; when it is false,
            // InitialiseDocumentImporter creates only the missing pieces.
            if (PlatformHelper.ShouldInitialiseSharePoint(_configuration, User, _givenSharePointUrl, out _preileged, out _preProcessGroup))
            {
                Log.Trace("Force initialise document importer for user: {0}", User.ImportName);
                InitialiseDocumentImporter(statistics, _givenSharePointUrl, forceInitialise);
            }
        }
    }

    /// <summary>
    /// Accepts a user configuration but performs no work.
    /// </summary>
    public void PreProcess(UserConfiguration userConfiguration)
    {
    }

    /// <summary>
    /// Loads the v1 statistics for the user and saves a new UserStatistics that carries the same
    /// eight export and import success and failure counters.
    /// </summary>
    private void UpgradeUserStatistics(IUserStatistics v1UserStatistics, string importName)
    {
        v1UserStatistics.Load(importName);
        Log.Info("V1 SlaveId: {0}", v1UserStatistics.SlaveId);

        var v2UserStatistics = new UserStatistics(importName, _configuration, true)
        {
            OtherExportFailure = v1UserStatistics.OtherExportFailure,
            OtherExportSuccess = v1UserStatistics.OtherExportSuccess,
            OtherImportFailure = v1UserStatistics.OtherImportFailure,
            OtherImportSuccess = v1UserStatistics.OtherImportSuccess,
            TotalExportFailure = v1UserStatistics.TotalExportFailure,
            TotalExportSuccess = v1UserStatistics.TotalExportSuccess,
            TotalImportFailure = v1UserStatistics.TotalImportFailure,
            TotalImportSuccess = v1UserStatistics.TotalImportSuccess
        };

        DbAccessFactory.Create(_configuration, typeof(UserStatistics), null, true, false, false).Save(v2UserStatistics);
    }

    /// <summary>
    /// Copies export and import item results whose ids contain the Monitor_EarlyExit_2 resource
    /// text from the v1 stores into the v2 stores. Each matching entry is loaded into one reused
    /// result object and saved to the v2 store. It is deleted from the v1 store only when its Code
    /// is not RESULT_FAILURE, so failed results remain in both stores.
    /// </summary>
    private static void UpgradeItemResult(Configuration configuration, string importName)
    {
        var exportItem = new ItemResultExport(configuration, importName);

        // The v1 and v2 handles differ only in the second boolean flag passed to
        // DbAccessFactory.Create.
        IDbAccess v1ExportDb =
            DbAccessFactory.Create(configuration, typeof(ItemResultExport), importName, true, true, false);

        IDbAccess v2ExportDb = DbAccessFactory.Create(configuration, typeof(ItemResultExport), importName, true, false, false);

        var importItem = new ItemResultImport(configuration, importName);

        IDbAccess v1ImportDb =
            DbAccessFactory.Create(configuration, typeof(ItemResultImport), importName, true, true, false);

        IDbAccess v2ImportDb = DbAccessFactory.Create(configuration, typeof(ItemResultImport), importName, true, false, false);

        foreach (TableEntry entry in v1ExportDb.GetAllEntries())
        {
            if (entry.Id.Contains(ToolResources.Monitor_EarlyExit_2))
            {
                v1ExportDb.Load(exportItem, entry.Id);
                v2ExportDb.Save(exportItem);

                if (exportItem.Code != ItemResult.RESULT_FAILURE)
                {
                    v1ExportDb.Delete(entry.Id);
                }
            }
        }

        foreach (TableEntry entry in v1ImportDb.GetAllEntries())
        {
            if (entry.Id.Contains(ToolResources.Monitor_EarlyExit_2))
            {
                v1ImportDb.Load(importItem, entry.Id);
                v2ImportDb.Save(importItem);

                if (importItem.Code != ItemResult.RESULT_FAILURE)
                {
                    v1ImportDb.Delete(entry.Id);
                }
            }
        }
    }

    /// <summary>
    /// Creates or rebuilds the SharePoint Online service and OneDrive importer for the given site
    /// URL. Any exception is stored in _ex and raised by CheckException at the end, so callers see
    /// these failures the same way as failures from a background batch.
    /// </summary>
    private void InitialiseDocumentImporter(IUserStatistics v1UserStatistics, string sharepointUrl, bool forceInitialise)
    {
        try
        {
            // This call also overwrites _preileged and _preProcessGroup every time. When
            // SharePoint is not needed, the existing service and importer are left untouched.
            if (!PlatformHelper.ShouldInitialiseSharePoint(_configuration, User, sharepointUrl, out _preileged, out _preProcessGroup))
            {
                return;
            }

            v1UserStatistics.UpdateStatus(_preProcessGroup || _preileged
                ? ToolResources.Monitor_InitSp
                : ToolResources.Monitor_InitOneDrive, MigrationState.Information);

            // When rebuilding for a new site, the running import thread is joined and the old
            // importer's PostImport runs first. Each step has its own try, so a failure in one is
            // logged without skipping the other.
            if (forceInitialise && _oneDriveImporter != null)
            {
                try
                {
                    JoinImportThread(v1UserStatistics, false);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, ToolResources.ExchangeWSImporter_Error_Connecting, ex.Message);
                }


                try
                {
                    // Do post import, if doing pre import
                    _oneDriveImporter.PostImport();
                }
                catch (Exception ex)
                {
                    Log.Error(ex, ToolResources.ExchangeWSImporter_Error_Closing, ex.Message);
                }
            }

            // The service is created before the importer because CreateOneDriveImporter takes it.
            // A forced rebuild replaces both objects; a normal call fills in only whichever one is
            // null, so a new importer may be built on an existing service.
            if (_sharePointOnlineService == null || forceInitialise)
            {
                _sharePointOnlineService = GetOneDriveSharePointObjectFactory(true)
	                .CreateSharePointOnlineService(User, sharepointUrl, false,
                        _preProcessGroup || _preileged, v1UserStatistics);

                _sharePointOnlineService.Initialise(_preProcessGroup || _preileged, false);
            }


            if (_oneDriveImporter == null || forceInitialise)
            {
                Log.Debug(ToolResources.ExchangeWSImporter_Log_CreateOneDriveObject);
                _oneDriveImporter = GetOneDriveSharePointObjectFactory(true).CreateOneDriveImporter(User, _sharePointOnlineService);
            }
        }
        catch (Exception ex)
        {
            _ex = ex;
        }
        CheckException();
    }

    private StandardFolder GetImportContactFolder()
    {
        // The Exchange 2007 check comes first, so it wins even for public folder users.
        if (_configuration.MigrationPlatformImport == MigrationPlatformImport.Exchange2007)
        {
            return StandardFolder.RootPublicMemoryImages;
        }

        if (User.ObjectType.Equals(UserType.PublicFolder) || User.ObjectType.Equals(UserType.PublicFolderMailUser))
        {
            return StandardFolder.PublicFoldersRoot;
        }

        return StandardFolder.IpmSubTree;
    }

    /// <summary>
    /// Check import
    /// </summary>
    public void CheckImport(string id, long messageSize, IUserStatistics statistics,
        MessageType messageType, Dictionary<string, object> keyValues = null)
    {
        // All buffering and batch hand-off happens under SyncRoot. A background batch started here
        // keeps running after the lock is released.
        lock (SyncRoot)
        {
            // A failure from an earlier background batch is raised here before the new id is
            // buffered.
            CheckException();
            // The returned list is appended to and cleared in place, so it acts as the pending
            // buffer for this message type across calls.
            List<string> exportedIds = GetExportedIds(messageType);

            // Task items skip PreProcess. Every other type triggers it, which does nothing after
            // the first full pass.
            if (messageType != MessageType.Task)
            {
                PreProcess(statistics);
            }

            if (messageType == MessageType.MailBox)
            {
                // The flush happens before the new item's size is added. Example: if MAXBATCHSIZE
                // were 100, with a running total of 80 and a 30-unit message, 110 exceeds the
                // limit. The pending ids go to ImportBatch with size 80, the total resets, and it
                // then becomes 30 with this id as the first of the next batch.
                if (_mailBatchSize + messageSize > MAXBATCHSIZE || exportedIds.Count >= MAXBATCHCOUNT)
                {
                    Log.Debug("Initiate batch with {0} items", exportedIds.Count);

                    // A copy is passed because the buffer is cleared right after this call while
                    // the batch runs on a background thread.
                    ImportBatch(statistics, new List<string>(exportedIds), messageType, _mailBatchSize);
                    exportedIds.Clear();
                    _mailBatchSize = 0;
                }

                _mailBatchSize += messageSize;
            }
            else if (messageType == MessageType.Document || messageType == MessageType.Group)
            {
                // Makes sure the group exists for Team and Group users before any document or
                // group item is routed.
                CheckUserCanMigrateSharePoint(statistics);

                // True when the item carries a site URL different from the current one, which
                // means items for a new group site start here.
                if (IsGroupIdInUserTrace(keyValues) && User.ObjectType == UserType.Group)
                {
                    if (exportedIds.Count > 0)
                    {
                        // Records whether an error was already pending. This lets an error from
                        // flushing the previous site's last batch be discarded below without
                        // hiding an earlier one.
                        var hadException = _ex != null;
                        Log.Debug("Initiate last group item export batch with {0} items", exportedIds.Count);

                        try
                        {
                            ImportBatch(statistics, new List<string>(exportedIds), messageType, 0);
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex, "Error importing last group item batch: {0}", ex.Message);
                        }
                        finally
                        {
                            exportedIds.Clear();
                            // Resets _ex only if it was empty before this flush, so errors from
                            // earlier items are kept.
                            if (!hadException)
                            {
                                _ex = null;
                            }
                        }
                    }

                    // Rebuilds the document importer for the new URL. This joins the batch just
                    // started and runs the old importer's PostImport before the switch.
                    InitialiseDocumentImporter(statistics, _givenSharePointUrl, true);
                }
                else if (_sharePointOnlineService == null || _oneDriveImporter == null)
                {
                    InitialiseDocumentImporter(statistics, _givenSharePointUrl, false);
                }

                Log.Debug("Initiate document export batch {0}", exportedIds.Count);

                // Documents are flushed in groups of ten. On the eleventh call the ten buffered
                // ids are sent and the buffer is cleared, and this id starts the next group. Group
                // items are not flushed here; they wait for ProcessStoredIds or a site change.
                if ((messageType == MessageType.Document) && exportedIds.Count >= 10)
                {
                    Log.Debug("Initiate batch with {0} items", exportedIds.Count);

                    ImportBatch(statistics, new List<string>(exportedIds), MessageType.Document, 0);
                    exportedIds.Clear();
                }
            }

            // The current id is always buffered after any flush, so it belongs to the next batch.
            exportedIds.Add(id);
        }
    }

    /// <summary>
    /// Reports whether keyValues names a site URL different from _givenSharePointUrl, and adopts
    /// that URL when it does. A missing GroupId key is filled with the current URL, so when a URL
    /// is already set such calls return false; the caller's dictionary is modified. Example: with
    /// current URL "siteA", a GroupId of "SITEA" gives false because case is ignored, while "siteB"
    /// sets the URL to "siteB" and returns true.
    /// </summary>
    private bool IsGroupIdInUserTrace(Dictionary<string, object> v)
    {
        // A null dictionary is replaced by a new local one, so in that case the caller never sees
        // the added key.
        v ??= [];
        if (!v.ContainsKey(ToolResources.GroupId))
        {
            v.Add(ToolResources.GroupId, _givenSharePointUrl);
        }

        if (v.TryGetValue(ToolResources.GroupId, out object id))
        {
            if (id != null)
            {
                if (string.IsNullOrEmpty(_givenSharePointUrl))
                {
                    _givenSharePointUrl = id.ToString();
                    return true;
                }
                if (!string.IsNullOrEmpty(_givenSharePointUrl) &&
                    !_givenSharePointUrl.Equals(id.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    _givenSharePointUrl = id.ToString();
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Process stored ids of a particular <see cref="MessageType" />.
    /// </summary>
    public void ProcessStoredIds(IUserStatistics statistics, MessageType messageType, Dictionary<string, object> keyValues = null)
    {
        // Only Group messages pass true as the group/version flag into document processing.
        var hadGroupIdInTrace = messageType == MessageType.Group;

        lock (SyncRoot)
        {
            // Pending errors are raised and the running background batch is joined before the
            // remaining buffer is read, so the last ids are not imported alongside a batch still
            // in progress.
            CheckException();
            JoinImportThread(statistics);
            List<string> exportedIds = GetExportedIds(messageType);

            switch (messageType)
            {
                case MessageType.MailBox:
                    if (_mailMessageImporter != null)
                    {
                        Log.Debug("Process MAILBOX messages");
                        // The remaining mail is imported synchronously on the calling thread.
                        _mailMessageImporter.ImportMessageIds(statistics, new List<string>(exportedIds), SetThreadException);
                        exportedIds.Clear();
                        _mailBatchSize = 0;
                        break;
                    }

                    Log.Debug("Skipping email import");
                    break;
                case MessageType.Document:
                case MessageType.Group:
                    ProcessDocumentMigration(exportedIds, statistics, keyValues, hadGroupIdInTrace);
                    break;
                case MessageType.Task:
                    // A true result means the channel was skipped. Returning here leaves its
                    // buffer in place and skips the error check and the clear.
                    if (ProcessTask(keyValues, statistics)) return;
                    CheckException();
                    exportedIds.Clear();
                    break;
                case MessageType.TeamPlanner:
                    ProcessTeamPlans(statistics);
                    break;
                case MessageType.TeamChannelTab:
                    ProcessTeamChannelTabs(statistics);
                    break;
                case MessageType.MailboxRules:
                    // Mailbox rules are imported only when the option is enabled and both the
                    // source and target are Exchange Online (Exchange365 to ExchangeOffice365).
                    if (_configuration.ExportMailboxRules && _configuration is { MigrationPlatform: MigrationPlatformExport.Exchange365, MigrationPlatformImport: MigrationPlatformImport.ExchangeOffice365 })
                    {
                        ProcessMailboxRules(statistics);
                    }
                    break;
                case MessageType.Rehydration:
                    // Rehydration messages need the same Exchange365 to ExchangeOffice365 pairing.
                    if (_configuration is { MigrationPlatform: MigrationPlatformExport.Exchange365, MigrationPlatformImport: MigrationPlatformImport.ExchangeOffice365 })
                    {
                        ProcessRehydrationMessages(statistics);
                    }
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Imports buffered Teams private chat rehydration messages through an importer that is created
    /// once, using a Graph service from the false-flag factory. When RehydrateTeamsPrivateChats is
    /// off, this returns without clearing the buffer, so its ids remain.
    /// </summary>
    private void ProcessRehydrationMessages(IUserStatistics statistics)
    {
        var public_rehydration_messages = GetExportedIds(MessageType.Rehydration);

        if (!_configuration.RehydrateTeamsPrivateChats)
        {
            return;
        }

        _privateChatMessageImporter ??=
	        new TeamPrivateChatRehydrationMessageImporter(_configuration, User.ImportName, statistics,
                GetOneDriveSharePointObjectFactory(false).CreateGraphService());

        _privateChatMessageImporter.ImportRehydrationMessages(public_rehydration_messages, true);
        // If CheckException throws, the buffer is not cleared.
        CheckException();
        public_rehydration_messages.Clear();
    }

    /// <summary>
    /// Imports buffered mailbox rules. The importer is built once, with a rules builder that
    /// receives the folder migrator's mail folders as a dictionary and, when available, the Graph
    /// user list. Any error is logged and not rethrown, and the buffer is cleared either way.
    /// </summary>
    private void ProcessMailboxRules(IUserStatistics statistics)
    {
        var exportedIds = GetExportedIds(MessageType.MailboxRules);
        try
        {
            // The ?. chain passes null as the user list if the factory, Graph service or Users is
            // null. This line relies on _exchangeWsImporter and _folderMigrator from PreProcess,
            // and any exception it raises is caught and logged below.
            _exchangeMailboxRulesImporter ??= new ExchangeMailboxRulesImporter(_configuration, statistics, User, _exchangeWsImporter.GetExchangeService(), new MailRulesBuilder(_configuration, null, MailRulesBuilder.FoldersToDictionary(_folderMigrator.GetMailFolders()), GetOneDriveSharePointObjectFactory(false)?.CreateGraphService()?.Users?.AllUsers));
            _exchangeMailboxRulesImporter.ImportMailboxRules(exportedIds);
        }
        catch (Exception e)
        {
            Log.Error(e, ToolResources.ExchangeWSImporter_Error_Mailbox_Rules_);
        }
        finally
        {
            exportedIds.Clear();
        }
    }

    private void ProcessTeamPlans(IUserStatistics statistics)
    {
        var exportedIds = GetExportedIds(MessageType.TeamPlanner);

        var apiFactory = GetOneDriveSharePointObjectFactory(false);

        // The importer is created once and reused, so later calls keep the group id it was first
        // built with.
        _teamPlanImporter ??= new TeamPlannerImporter(_configuration, statistics, User, _groupId.ToString(), apiFactory.CreateGraphService(), apiFactory.CreateOneDriveCsom());
        _teamPlanImporter.ImportTeamPlans(exportedIds);
        // If CheckException throws, the planner buffer is not cleared.
        CheckException();
        exportedIds.Clear();
    }

    /// <summary>
    /// Follows the same pattern as ProcessTeamPlans for channel tabs, but the buffer is cleared
    /// without an error check first.
    /// </summary>
    private void ProcessTeamChannelTabs(IUserStatistics statistics)
    {
        var exportedIds = GetExportedIds(MessageType.TeamChannelTab);

        var apiFactory = GetOneDriveSharePointObjectFactory(false);

        _channelTabImporter ??= new TeamChannelTabImporter(_configuration, statistics, User, _groupId.ToString(), apiFactory.CreateGraphService(), apiFactory.CreateOneDriveCsom());
        _channelTabImporter.ImportTeamChannelTabs(exportedIds);
        exportedIds.Clear();
    }

    /// <summary>
    /// Sends the buffered message ids for one Teams channel to the group importer. It returns true
    /// when the channel is skipped, leaving the buffer to the caller, and false once the messages
    /// are handed over. A missing ChannelId or IsPrivateChannel entry skips the channel; a null
    /// channel id or a non-boolean IsPrivateChannel value throws ExchangeWSImporterException.
    /// </summary>
    private bool ProcessTask(Dictionary<string, object> keyValues, IUserStatistics statistics)
    {
        ThrowIf.Argument.IsNull(statistics, StringResolver.GetString(1588465725));
        ThrowIf.Argument.IsNull(keyValues, StringResolver.GetString(1588465708));
        var exportedIds = GetExportedIds(MessageType.Task);
        Log.Debug("Process TASK messages {0}", exportedIds);
        // Shared with ProcessGroup: whichever method runs first creates the importer and chooses
        // its factory.
        _o365GroupImporter ??= GetOneDriveSharePointObjectFactory(false).CreateO365GroupImporter(User, statistics, this);

        if (!keyValues.TryGetValue(ToolResources.ChannelId, out object id))
        {
            Log.Warn(ToolResources.MessageType_channel_S_does_not_contain_an_id_of_the_object_it_belongs_to_, ToolResources.Exchange_Task);
            return true;
        }

        if (id == null)
        {
            throw new ExchangeWSImporterException(ToolResources.ExchangeWSImporter_Exception_Export_channel_does_not_contain_an_id_for_its_parent_of_id_);
        }

        // The channel's site path comes from the importer's Channels map. A missing entry leaves
        // urlPath null.
        _ = _o365GroupImporter.Channels.TryGetValue(id.ToString(), out var urlPath);

        if (!keyValues.TryGetValue(ToolResources.IsPrivateChannel, out object existsData))
        {
            Log.Warn(ToolResources.MessageType0doesnotcontainan_S_value_Insteadskippingrelatedchannelsas_S, ToolResources.IsPrivateChannel, id);
            return true;
        }

        // Accepts any value whose string form parses as a boolean, such as "True" or a boxed bool.
        if (!bool.TryParse(existsData.ToString(), out var isPrivateChannel))
        {
            throw new ExchangeWSImporterException(ToolResources.ExchangeWSImporter_Exception_Export_channel_did_not_contain_an_existing_value);
        }

        // Outside direct Teams migration, the channel's own site becomes the document target.
        // Group users with no known site path are skipped. Otherwise the path is written into
        // GroupId, so IsGroupIdInUserTrace can switch to it and rebuild the document importer when
        // it differs.
        if (!_configuration.TeamsDirectMigration)
        {
            if (string.IsNullOrEmpty(urlPath) && User.ObjectType == UserType.Group)
            {
                Log.Debug("Skipping tasks in this chat channel url as no data is available url {0} id {1}", urlPath, id);
                return true;
            }

            keyValues[ToolResources.GroupId] = urlPath;

            if (IsGroupIdInUserTrace(keyValues) && (!_configuration.TeamsDirectMigration))
            {
                InitialiseDocumentImporter(statistics, _givenSharePointUrl, true);
            }
        }

        var haveData = false;
        if (keyValues.TryGetValue(ToolResources.HaveChannelSettingsInformation, out var haveChannelData))
        {
            // Direct unboxing: a value that is not a boxed bool throws InvalidCastException, and
            // null throws NullReferenceException.
            haveData = (bool)haveChannelData;
        }

        var channelExportIsComplete = false;
        if (keyValues.TryGetValue(ToolResources.IsChannelExportComplete, out var channelExportComplete))
        {
            channelExportIsComplete = (bool)channelExportComplete;
        }

        // The ids are copied into the arguments, and the document importer and SharePoint service
        // are read here, so they reflect any rebuild done above. HaveChannelSettingsInformation
        // supplies IsLastChannelToProcess.
        var argsTask = new MicrosoftTeamChannelMessageArgs
        {
            GroupId = _groupId,
            ChannelDetails = keyValues,
            ChatIds = new List<string>(exportedIds),
            IsPrivateChannel = isPrivateChannel,
            ChannelUrl = urlPath,
            OneDriveImporter = _oneDriveImporter,
            SharePointOnlineService = _sharePointOnlineService,
            IsLastChannelToProcess = haveData,
            IsChannelExportComplete = channelExportIsComplete,
        };
        _o365GroupImporter?.ProcessTeamChannelMessages(argsTask);
        return false;
    }

    /// <summary>
    /// Creates the group for Team and Group users the first time documents or group items arrive.
    /// The group is described from the user record: given name as name, family name as description,
    /// and no members. A successful group export result is saved under the derived group id, then
    /// ProcessGroup sets _groupId and the site URL. Once _groupId is non-empty the method returns
    /// at once; for other user types it does nothing.
    /// </summary>
    private void CheckUserCanMigrateSharePoint(IUserStatistics statistics)
    {
        if (_groupId != Guid.Empty)
        {
            return;
        }

        if (User.ObjectType == UserType.Team || User.ObjectType == UserType.Group)
        {
            string groupId = GroupHelper.GetGroupId(User.ImportName, _configuration.ImportDomain);
            var group = new InternalSystemGroup
            {
                Name = User.GivenName,
                Description = User.FamilyName,
                ImportId = User.ImportName,
                ExportUserType = User.ExportObjectType,
                ImportUserType = User.ObjectType,
                Members = new List<InternalSystemGroupMember>(),
                Id = groupId
            };
            ItemResult.SaveGroupExportResult(_configuration, statistics, groupId, User.ImportName, StringResolver.GetString(1588466239), null, ItemResult.RESULT_SUCCESS, null);
            ProcessGroup(group, statistics);
        }
    }

    /// <summary>
    /// Starts one background thread for a batch of mail or document ids. The previous import thread
    /// is joined and its error raised before a new thread is assigned to _importThread.
    /// </summary>
    private void ImportBatch(IUserStatistics statistics, List<string> ids, MessageType messageType, long batchSize)
    {
        // Group messages are treated as version messages by the document importers.
        var isVersionMessage = messageType == MessageType.Group;
        JoinImportThread(statistics);
        CheckException();
        ThreadStart importAction = null;

        if (messageType == MessageType.MailBox)
        {
            if (_mailMessageImporter != null)
            {
                Log.Debug(StringResolver.GetString(1588466219), ids.Count);
                // Mail batches run through SemaphoreLocker, with MAXLARGEIMPORTTHREADCOUNT as the
                // limit and a predicate that is true when the batch size exceeds
                // MAXSINGLEMAILSIZE. The batch size and ids are captured when the lambda is
                // created.
                importAction = () => SemaphoreLocker.LockAndExecute(StringResolver.GetString(1588472388), MAXLARGEIMPORTTHREADCOUNT,
                    () => _mailMessageImporter.ImportMessageIds(statistics, ids, SetThreadException),
                    () => batchSize > MAXSINGLEMAILSIZE, string.Empty, -1);
            }
            else
            {
                Log.Debug("Skipping email import");
            }
        }
        else if (messageType == MessageType.Document || messageType == MessageType.Group)
        {
            // Creates the document importer if it is missing. If it is still null afterwards, no
            // thread is started for these ids.
            if (_oneDriveImporter == null)
            {
                InitialiseDocumentImporter(statistics, _givenSharePointUrl, false);
            }

            if (_oneDriveImporter != null)
            {
                Log.Debug(StringResolver.GetString(1588466427), ids.Count);
                // PlatformHelper.ShouldMigrateVersionsBatch chooses between the batch and
                // per-document entry points. Both receive the stream getter and the file-hash
                // callback.
                if (PlatformHelper.ShouldMigrateVersionsBatch(_configuration, isVersionMessage))
                {
                    importAction = () => _oneDriveImporter.ProcessBatch(statistics, ids, SetThreadException, SourceStreamGetter, isVersionMessage, GetRefreshedFileHash);
                }
                else
                {
                    importAction = () => _oneDriveImporter.ProcessDocuments(statistics, ids, SetThreadException, SourceStreamGetter, isVersionMessage, GetRefreshedFileHash);
                }
            }
        }

        // Nothing is started when no importer applies, for example mail when no mail importer was
        // built.
        if (importAction != null)
        {
            _importThread = new Thread(importAction) { Name = StringResolver.GetString(1588466383) };
            _importThread.Start();
        }
    }

    /// <summary>
    /// The calendar, task, contact and note handlers share one pattern. They do nothing for
    /// _preileged users; otherwise they raise pending errors, make sure PreProcess has run, and
    /// delegate to the Exchange importer with the shared folder migrator.
    /// </summary>
    public void ProcessCalendar(IUserStatistics statistics)
    {
        if (!_preileged)
        {
            Log.Debug(StringResolver.GetString(1588489377));
            CheckException();
            PreProcess(statistics);
            _exchangeWsImporter.ExportCalendar(User, statistics, _folderMigrator, _categoryManager);
        }
    }

    /// <summary>
    /// Site processing only logs a warning.
    /// </summary>
    public void ProcessSites(IUserStatistics statistics)
    {
        Log.Warn(StringResolver.GetString(1588466351));
    }

    public void ProcessTasks(IUserStatistics statistics)
    {
        if (!_preileged)
        {
            Log.Debug(StringResolver.GetString(1588466548));
            CheckException();
            PreProcess(statistics);
            _exchangeWsImporter.ExportTasks(User, statistics, _folderMigrator, _categoryManager);
        }
    }

    public void ProcessContacts(IUserStatistics statistics, bool systemAddressBook)
    {
        if (!_preileged)
        {
            Log.Debug(StringResolver.GetString(1588475130));
            CheckException();
            PreProcess(statistics);
            _exchangeWsImporter.ExportContacts(User, statistics, _folderMigrator);
        }
    }

    /// <summary>
    /// Sets the out-of-office messages, once plain and once with a subject using the user's
    /// address, but only when PreProcess built the configuration importer.
    /// </summary>
    public void ProcessUserItems(IUserStatistics statistics)
    {
        Log.Debug(StringResolver.GetString(1588466525));
        if (_userConfigurationImporter != null)
        {
            _userConfigurationImporter.SetOofMessage(statistics, User.ImportName);
            _userConfigurationImporter.SetOofMessageWithSubject(statistics, User.ImportName, AsUserEmailHelper.ImportExportAsEmailAddress(User.ImportName, _configuration.ExchangeWsDomainName, false));
        }
    }

    /// <summary>
    /// Creates or finds the target group for Team and Group users and records its id and SharePoint
    /// URL, which later document, task, planner and channel-tab work uses. Only OAuth
    /// authentication is accepted; any other method throws ExchangeWSImporterException naming that
    /// method.
    /// </summary>
    public void ProcessGroup(InternalSystemGroup group, IUserStatistics statistics)
    {
        if (User.ObjectType == UserType.Team || User.ObjectType == UserType.Group)
        {
            ExchangeWSAuthenticationMethod authenticationMethod = _configuration.ExchangeWsAuthenticationMethod;
            if (authenticationMethod != ExchangeWSAuthenticationMethod.OAuth)
            {
                throw new ExchangeWSImporterException($"{StringResolver.GetString(1588466489)}{authenticationMethod}{StringResolver.GetString(1588466440)}");
            }

            Log.Debug(StringResolver.GetString(1588466621));
            CheckException();
            // The factory flag follows whether the user can migrate documents. Because the
            // importer is created only once, the first caller's factory stays in use.
            _o365GroupImporter ??= GetOneDriveSharePointObjectFactory(User?.CanMigrateDocuments() ?? false).CreateO365GroupImporter(User, statistics, this);

            if (_o365GroupImporter != null)
            {
                InternalO365Group o365Group = _o365GroupImporter.ProcessGroup(group);
                _groupId = o365Group.GroupId;
                _givenSharePointUrl = o365Group.SharePointUrl;
            }
        }
    }

    public void ProcessNotes(IUserStatistics statistics)
    {
        if (!_preileged)
        {
            Log.Debug(StringResolver.GetString(1588466598));
            CheckException();
            PreProcess(statistics);
            _exchangeWsImporter.ExportNotes(User, statistics, _folderMigrator, _categoryManager);
        }
    }

    /// <summary>
    /// Imports one document synchronously through the same path as buffered documents, with
    /// isFolder passed as the group/version flag.
    /// </summary>
    public void ProcessDocument(string id, IUserStatistics statistics, bool isFolder)
    {
        ProcessDocumentMigration(new List<string> { id }, statistics, null, isFolder);
    }

    /// <summary>
    /// Imports documents on the calling thread, after making sure the group exists and the importer
    /// targets the current site.
    /// </summary>
    private void ProcessDocumentMigration(List<string> exportedIds, IUserStatistics statistics,
        Dictionary<string, object> keyValues, bool hadGroupidInTrace)
    {
        CheckUserCanMigrateSharePoint(statistics);
        if (IsGroupIdInUserTrace(keyValues) && User.ObjectType == UserType.Group)
        {
            InitialiseDocumentImporter(statistics, _givenSharePointUrl, true);
        }
        else if (_sharePointOnlineService == null || _oneDriveImporter == null)
        {
            InitialiseDocumentImporter(statistics, _givenSharePointUrl, false);
        }

        Log.Debug("Process FILE messages {0}", exportedIds.Count);

        // Partial migration ignores the given ids. It saves the folder structure built from the
        // document store, then calls ProcessDocuments twice with null ids, first with the flag
        // true and then with false, matching the folder-structure and chunk status messages.
        if (_configuration.IsPartialMigration)
        {
            Log.Trace("After Inits, Configuration.IsPartialMigration={0}", _configuration.IsPartialMigration);
            IDbAccess filesDb = DbAccessFactory.Create(_configuration, typeof(InternalDocument), User.ImportName);

            OneDrivePartialMigrationUtil.BuildAndSaveFolderStructure(_configuration, User.ImportName, filesDb);

            statistics.UpdateStatus(ToolResources.ExchangeWSImporter_Starting_batch_partial_processing_of_folder_structure, MigrationState.Information);
            _oneDriveImporter?.ProcessDocuments(statistics, null, SetThreadException, SourceStreamGetter, true, GetRefreshedFileHash);

            statistics.UpdateStatus(ToolResources.ExchangeWSImporter_Starting_batch_partial_processing_of_chunks, MigrationState.Information);
            _oneDriveImporter?.ProcessDocuments(statistics, null, SetThreadException, SourceStreamGetter, false, GetRefreshedFileHash);
        }
        else if (PlatformHelper.ShouldMigrateVersionsBatch(_configuration, hadGroupidInTrace))
        {
            _oneDriveImporter?.ProcessBatch(statistics, exportedIds, SetThreadException, SourceStreamGetter, hadGroupidInTrace, GetRefreshedFileHash);
        }
        else
        {
            _oneDriveImporter?.ProcessDocuments(statistics, exportedIds, SetThreadException, SourceStreamGetter, hadGroupidInTrace, GetRefreshedFileHash);
        }
        // If CheckException throws, the ids are not cleared.
        CheckException();
        exportedIds.Clear();
    }


    /// <summary>
    /// Post process the selected mailbox.
    /// </summary>
    /// <param name="statistics">the user statistics.</param>
    public void PostProcess(IUserStatistics statistics)
    {
        Log.Debug("Post process");

        // Each step has its own try, so a failure to remove the admin from the group does not stop
        // CompleteUserImport, and neither failure propagates.
        try
        {
            GetOneDriveSharePointObjectFactory(false).CreateGraphGroupService()?.CheckRemoveAdminO365Group(User);
        }
        catch (Exception ex)
        {
            Log.Error(ex, ToolResources.ExchangeWSImporter_Exception_CheckAdmin, ex.Message);
        }

        try
        {
            _oneDriveImporter?.CompleteUserImport();
        }
        catch (Exception ex)
        {
            Log.Error(ex, ToolResources.ExchangeWSImporter_Exception_Complete, ex.Message);
        }
    }

    public void PostExportComplete(IUserStatistics statistics)
    {
        // Runs the document importer's PostImport, if an importer exists.
        _oneDriveImporter?.PostImport();
    }

    /// <summary>
    /// Looks for the id among the folder migrator's known mail items, by tag or MD5 of the raw id
    /// and of the metadata id built from the import name. Only mail and task types can match, and
    /// without a folder migrator the answer is false.
    /// </summary>
    public bool HadDestinationItem(MessageType type, string id, DateTime? date, string sourceId = null)
    {
        if (_folderMigrator == null)
        {
            return false;
        }

        return (type == MessageType.MailBox || type == MessageType.Task)
               && (_folderMigrator.GetMailItems().Contains(StringUtil.GetTagOrMd5(id))
                   || _folderMigrator.GetMailItems().Contains(StringUtil.GetTagOrMd5(InternalBase.GetMetadataId(User.ImportName, id))));
    }

    public IDictionary<string, long> GetApiStats()
    {
        // ExchangeService.ApiStats is static, so these counters are shared across instances rather
        // than kept per monitor.
        return ExchangeService.ApiStats;
    }

    /// <summary>
    /// Looks up where a source document landed. If needed, the document importer is initialised
    /// first, using statistics from the registered IStatisticsManager; an unregistered manager
    /// throws InvalidOperationException. Returns an empty list when no imported item matches,
    /// otherwise a single entry with flags saying whether its parent is the destination root or the
    /// Orphans folder.
    /// </summary>
    public List<DestinationDocumentBySourceId> TryGetDestinationDocumentBySourceId(string sourceId)
    {
        if (_sharePointOnlineService == null)
        {
            var manager = DIProvider.Resolve<IStatisticsManager>()
                ?? throw new InvalidOperationException("IStatisticsManager not registered and Configuration not available for statistics lookup.");
            IUserStatistics userStatistics = manager.GetUserStatistics(_configuration, User.ImportName);
            InitialiseDocumentImporter(userStatistics, _givenSharePointUrl, false);
        }

        if (!InternalSharePointItemImportHelper
                .TryGetExistingItemByOriginalLocationOrDocumentId(_configuration, User.ImportName, sourceId, out var file))
        {
            return [];
        }

        InternalSharePointItemImport folder = InternalSharePointItemImportHelper
            .GetBySharePointUniqueId(_configuration, User.ImportName, file.ParentId);

        var result = new DestinationDocumentBySourceId
        {
            SourceId = sourceId,
            DestinationId = file.Id,
            DestinationParentId = file.ParentId,
            IsUnderDestinationRoot = IsUnderDestinationRoot(file, folder),
            IsUnderOrphanedDocumentsRoot = folder != null
                                         && folder.DocumentOriginalLocation == ToolResources.Orphans
        };

        return [result];
    }

    /// <summary>
    /// Decides whether the file sits at the destination root, in priority order. A per-user
    /// documents destination path is checked first, then the configured top-level folder; both are
    /// compared with the parent folder's original location. Otherwise the file's parent must be the
    /// root folder of its SharePoint list.
    /// </summary>
    private bool IsUnderDestinationRoot(InternalSharePointItemImport file,
        InternalSharePointItemImport folder)
    {
        if (!string.IsNullOrEmpty(User.DocumentsDestinationPath))
        {
            var destinationPath = FolderUtils.GenerateDestinationFolderPathId(User.DocumentsDestinationPath);
            return folder?.DocumentOriginalLocation == destinationPath;
        }

        if (!string.IsNullOrEmpty(_configuration.SharePointTopLevelFolder))
        {
            return folder?.DocumentOriginalLocation == FolderUtils.GenerateTopLevelFolderId(_configuration, User);
        }

        // A list missing from SiteLists gives false.
        _sharePointOnlineService.SiteLists.TryGetValue(file.ListUniqueId, out InternalSharePointList list);

        return list != null
            && !string.IsNullOrEmpty(list.RootFolderUniqueId)
            && list.RootFolderUniqueId == file.ParentId;
    }

    /// <summary>
    /// Returns the cached factory for the flag, or creates one with an import-direction
    /// ConfigurationResolver and caches it.
    /// </summary>
    public IOneDriveSharePointObjectFactory GetOneDriveSharePointObjectFactory(bool checkIsSharePointTestShouldRun)
    {
        if (_oneDriveSharePointObjectFactories.TryGetValue(checkIsSharePointTestShouldRun, out var factory))
        {
            return factory;
        }

        factory = new OneDriveSharePointObjectFactory(new ConfigurationResolver(_configuration, Direction.Import, checkIsSharePointTestShouldRun));
        _oneDriveSharePointObjectFactories.Add(checkIsSharePointTestShouldRun, factory);

        return factory;
    }

    /// <summary>
    /// These explicit interface members forward straight to the base class properties. Values set
    /// through IImportMonitor, such as SourceStreamGetter and GetRefreshedFileHash, are therefore
    /// the same ones this class passes to the document importers.
    /// </summary>
    UserConfiguration IImportMonitor.User { get => base.User; set => base.User = value; }

    DisposableStreamGetter IImportMonitor.SourceStreamGetter { get => base.SourceStreamGetter; set => base.SourceStreamGetter = value; }

    Func<InternalSpaceMessageAttachment, string, Stream> IImportMonitor.MessageAttachmentSourceStreamGetter { get => base.MessageAttachmentSourceStreamGetter; set => base.MessageAttachmentSourceStreamGetter = value; }

    Func<InternalCustomEmoji, string, Stream> IImportMonitor.CustomEmojiSourceStreamGetter { get => base.CustomEmojiSourceStreamGetter; set => base.CustomEmojiSourceStreamGetter = value; }

    GetRefreshedSourceFileHash IImportMonitor.GetRefreshedFileHash { get => base.GetRefreshedFileHash; set => base.GetRefreshedFileHash = value; }

    ISharingLinkResolver IImportMonitor.SharingLinkResolver { get => base.SharingLinkResolver; set => base.SharingLinkResolver = value; }
}
