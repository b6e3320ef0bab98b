/*
 * Runs the coop export of one user's mailbox from Microsoft Graph: mail first, then calendar, each
 * only when the user's flags allow it. Both export paths start by resolving the user's Graph id
 * and storing it in an internal object cache. They then load per-mailbox helpers: categories for
 * both paths, plus calendars for the calendar path. These helpers are kept on the instance and
 * reused while the user name matches. Each path then builds a sync-state publisher and an
 * InitialMigrationOrchestrator from DI-resolved metadata services, hands both to a mail or
 * calendar exporter, and lets the monitor process the results. One GraphService, created on first
 * use with export settings, is shared by all of these steps.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.DI;
using MelveVia.Migrate.Common.Exceptions;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Coop;
using MelveVia.Migrate.Migration.Core.Coop.Interfaces;
using MelveVia.Migrate.Migration.Core.Enums;
using MelveVia.Migrate.Migration.Core.MaaS.Interfaces;
using MelveVia.Migrate.Migration.Core.MaaS.Models;
using MelveVia.Migrate.Migration.Microsoft.Helpers;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using MelveVia.Migrate.Migration.Microsoft.Service;
using JetBrains.Annotations;
using NLog;

namespace MelveVia.Migrate.Migration.Microsoft;

/// <summary>
///     Coop Microsoft User Exporter.
///     Exports data from Microsoft Graph.
/// </summary>
[PublicAPI]
public class CoopMicrosoftUserExporter : UserExporterBase
{
    /// <summary>
    /// Category helper from the last load, paired with the user name it was built for on the next
    /// line. GetCategoriesForMailbox compares against this pair to decide whether it can skip
    /// loading.
    /// </summary>
    private MsGraphCategoryHelper _msGraphCategoryHelper;
    private string _msGraphCategoryHelperUserName;
    /// <summary>
    /// Same pairing as the category fields, used by GetCalendarsForMailbox.
    /// </summary>
    private MsGraphCalendarHelper _msGraphCalendarHelper;
    private string _msGraphCalendarHelperUserName;
    /// <summary>
    /// Backing field for GraphService; it stays null until the property is first read.
    /// </summary>
    private IGraphService _msGraphService;
    /// <summary>
    /// Filled by SetOMigrateUserId; it is null until one of the export paths has run that lookup.
    /// </summary>
    private string _msGraphUserId;

    static CoopMicrosoftUserExporter()
    {
        _logger = LogManager.GetLogger(nameof(CoopMicrosoftUserExporter));
    }

    /// <summary>
    ///     Initializes a new instance of the <see cref="CoopMicrosoftUserExporter" /> class.
    /// </summary>
    /// <param name="configuration">The configuration.</param>
    /// <exception cref="NotSupportedException">The configuration is not a coop configuration.</exception>
    public CoopMicrosoftUserExporter(Configuration configuration) : base(configuration)
    {
        // This check runs first, so a non-coop configuration is rejected before ForceBusyStatus is
        // changed on it.
        if (!configuration.IsCoop)
        {
            throw new NotSupportedException($"{nameof(CoopMicrosoftUserExporter)} requires a coop configuration.");
        }

        // This sets the value on the passed configuration object itself, so every other holder of
        // that object sees the forced value.
        configuration.ForceBusyStatus = true;
    }

    /// <summary>
    /// The service is built on the first read and then reused, always with the export-direction
    /// settings.
    /// </summary>
    public IGraphService GraphService => _msGraphService ??= new GraphService(new GraphConfigurationResolver(_configuration, Direction.Export));

    public string MsGraphUserId
    {
        get => _msGraphUserId;
        set => _msGraphUserId = value;
    }

    /// <summary>
    /// Returns nothing; only an exception thrown by the user lookup signals a failed connection.
    /// </summary>
    public void TestConnection(string userEmail)
    {
        GraphService.Users.GetUser(userEmail);
    }

    /// <summary>
    /// Mail runs before calendar. Each Export method checks its flag again, so calling those
    /// methods directly is also guarded.
    /// </summary>
    protected override void ProcessAccount(IUserStatistics statistics)
    {
        if (_user.ProcessMail)
        {
            ExportMail(_user, statistics);
        }

        if (_user.ProcessCalendar)
        {
            ExportCalendar(_user, statistics);
        }
    }


    /// <summary>
    /// Only logs; this exporter retries no failed items.
    /// </summary>
    protected override void ProcessAccountFailedItems(IUserStatistics statistics)
    {
        _logger.Info("ProcessAccountFailedItems: Account has no failed items to process.");
    }

    /// <summary>
    /// Only logs; no platform check runs for this exporter.
    /// </summary>
    protected override void CheckProceedPlatformMigration(UserConfiguration user, IUserStatistics statistics)
    {
        _logger.Info("CheckProceedPlatformMigration - MS version doesn't check for CheckProceedPlatformMigration for {0}", user.ImportName);
    }

    /// <summary>
    /// Set or Ensure that the MsGraph user Id is stored in ImportNameAlias#2
    /// </summary>
    /// <param name="email"></param>
    private void SetOMigrateUserId(string email)
    {
        // A name that is not a valid email is turned into an address on the configured export
        // domain before the Graph lookup.
        if (!StringUtil.IsValidEmail(email))
        {
            email = AsUserEmailHelper.ImportExportAsEmailAddress(email, importExportDomain: _configuration.ExportDomain);
        }

        MsGraphUserId = GraphService.Users.GetUser(email)?.Id;

        // If the lookup finds no user, or a user without an id, the export stops here and nothing
        // is saved to the cache.
        if (string.IsNullOrEmpty(MsGraphUserId))
        {
            throw new InvalidOperationException($"{nameof(SetOMigrateUserId)} is the user with '{email}'?");
        }

        // we need this id for later delta syncs
        new InternalObjectCache(configuration: _configuration, name: null) { Value = MsGraphUserId, UserId = _user.ImportName, Id = Constants.MelveVia.UserObjectId }.Save();
        _logger.Debug("SetOMigrateUserId: {0} saved for {1}", MsGraphUserId, email);
    }

    /// <summary>
    /// Reads all categories in the users mailbox. And saves it into a master object list
    /// </summary>
    private void GetCategoriesForMailbox(string username)
    {
        if (_msGraphCategoryHelper != null && string.Equals(_msGraphCategoryHelperUserName, username, StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        var categoryHelper = new MsGraphCategoryHelper(graphService: GraphService, _configuration);
        categoryHelper.Init(username);
        // These fields are set only after Init returns. If Init throws, the previous helper and
        // its name stay in place.
        _msGraphCategoryHelper = categoryHelper;
        _msGraphCategoryHelperUserName = username;
    }

    /// <summary>
    /// Reads all calendars of the user from the source, and travels down the
    /// 'child'-tree. Skipped if already initialized for the same username, which avoids
    /// creating a second MsGraphCalendarHelper tree each time ExportCalendar runs.
    /// </summary>
    /// <param name="username"></param>
    private void GetCalendarsForMailbox(string username)
    {
        if (_msGraphCalendarHelper != null && string.Equals(_msGraphCalendarHelperUserName, username, StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        var calendarHelper = new MsGraphCalendarHelper(graphService: GraphService, _configuration);
        calendarHelper.Init(username);
        _msGraphCalendarHelper = calendarHelper;
        _msGraphCalendarHelperUserName = username;
    }

    internal void ExportMail(UserConfiguration user, IUserStatistics statistics)
    {
        if (!user.ProcessMail)
        {
            _logger.Info("ProcessMail: Skipping mail processing for user {0}, ProcessMail flag is false", user.ImportName);
            return;
        }

        // A missing SyncId only produces a warning; the export still goes on.
        if (string.IsNullOrEmpty(_configuration.MaasSettings?.SyncId))
        {
            _logger.Warn("ProcessMail: 'SyncId' is not configured. Delta Sync will not work");
        }


        _logger.Info("ProcessMail: Starting mail processing with new MaaS v2");

        // read mailbox data from MSGraph, in order to have real ids instead of 'import_export_name'
        SetOMigrateUserId(user.ExportName);
        // This must run before categoryCount is read below; without a loaded helper the count
        // falls back to 0.
        GetCategoriesForMailbox(_user.ExportName);

        statistics.UpdateStatus("Starting mail migration with Delta Sync Support", MigrationState.Processing);

        // Create metadata publisher
        IMetadataPublisher metadataPublisher = DIProvider.Resolve<IMetadataPublisher>();
        IMetadataHelper metadataHelper = DIProvider.Resolve<IMetadataHelper>();

        // Configure metadata and label settings
        CommonAttributesMetadata commonMetadata = metadataHelper.GetMetadataAttributes();


        ISyncStatePublisher syncStateManager = DeltaSyncFactory.CreateSyncStatePublisher(metadataPublisher, commonMetadata);
        // Mail uses the Production quota settings, while the calendar path uses Test.
        LabelQuotaSettings labelQuotaSettings = LabelQuotaSettings.Production;
        int categoryCount = _msGraphCategoryHelper?.Categories?.Count ?? 0;

        _logger.Info("ProcessMail: Using metadata configuration: TypeId={0}, Categories={1}", labelQuotaSettings.ToString(), categoryCount);


        // The cast to the concrete GraphService holds because the GraphService property only ever
        // creates that type.
        InitialMigrationOrchestrator orchestrator = new InitialMigrationOrchestrator(configurationResolver: new GraphConfigurationResolver(_configuration, Direction.Export), graphService: (GraphService)GraphService, publisher: syncStateManager, importMonitor: _monitor,
            quotaSettings:                                                                                             labelQuotaSettings, categoryCount: categoryCount);

        _logger.Info("ProcessMail: Executing initial orchestrated migration for domain {0}", commonMetadata.Domain);


        // The exporter receives the category helper loaded above together with the orchestrator.
        MailMessageExporter mailExporter = new MailMessageExporter(_configuration, GraphService, user, _monitor, GetFailedItemManager(), _msGraphCategoryHelper, orchestrator);

        mailExporter.InitializeForUser(_user.ExportName);
        mailExporter.ExportUser(statistics);

        // This runs after the export, so the monitor processes the ids stored during it. It is
        // skipped when no monitor is set.
        _monitor?.ProcessStoredIds(statistics: statistics, messageType: MessageType.Item);
    }

    /// <summary>
    ///     Handles and starts the calendar export.
    /// </summary>
    /// <param name="user">The user configuration.</param>
    /// <param name="statistics">Statistics.</param>
    internal void ExportCalendar(UserConfiguration user, IUserStatistics statistics)
    {
        if (!user.ProcessCalendar)
        {
            _logger.Info("ProcessCalendar: Skipping user '{0}'. 'ProcessCalendar' is 'false'...", user.ImportName);
            return;
        }

        _logger.Info("ProcessCalendar: Starting Delta-Sync calendar processing with INITIAL MIGRATION...");

        // read mailbox data from MSGraph, in order to have real ids instead of 'import_export_name'
        SetOMigrateUserId(user.ExportName);
        // Both calendars and categories are loaded here because the calendar exporter receives
        // both helpers.
        GetCalendarsForMailbox(user.ExportName);
        GetCategoriesForMailbox(user.ExportName);

        statistics.UpdateStatus("Starting calendar migration with Delta Sync Support", MigrationState.Processing);

        // Create metadata publisher
        IMetadataPublisher metadataPublisher = DIProvider.Resolve<IMetadataPublisher>();
        IMetadataHelper metadataHelper = DIProvider.Resolve<IMetadataHelper>();

        // Configure metadata and label settings
        CommonAttributesMetadata commonMetadata = metadataHelper.GetMetadataAttributes();


        ISyncStatePublisher syncStateManager = DeltaSyncFactory.CreateSyncStatePublisher(metadataPublisher, commonMetadata);
        LabelQuotaSettings labelQuotaSettings = LabelQuotaSettings.Test;
        // The calendar count, not the category count, is passed as the orchestrator's
        // categoryCount.
        int calendarCount = _msGraphCalendarHelper?.Calendars?.Count ?? 0;

        InitialMigrationOrchestrator orchestrator = new InitialMigrationOrchestrator(configurationResolver: new GraphConfigurationResolver(_configuration, Direction.Export), graphService: (GraphService)GraphService, publisher: syncStateManager, importMonitor: _monitor,
            quotaSettings: labelQuotaSettings, categoryCount: calendarCount);

        _logger.Info("ProcessCalendar: V2 metadata calendar sync completed");

        CalendarExporter calendarExporter = new CalendarExporter(_configuration, GraphService, user, _monitor, GetFailedItemManager(), _msGraphCalendarHelper, orchestrator, _msGraphCategoryHelper);


        calendarExporter.SetUser(_user.ExportName);
        calendarExporter.Export(statistics);
        // After the export, the monitor processes the calendar results, if a monitor is set.
        _monitor?.ProcessCalendar(statistics: statistics);
    }
}
