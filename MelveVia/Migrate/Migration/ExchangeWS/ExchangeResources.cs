/*
 * String constants for the Exchange connector, grouped into static classes by use: debug and error
 * texts, item and folder class values, importer and monitor log texts, status texts, system group
 * names, column names and error texts. Most values come from nameof, so each is the member's own
 * identifier, while the class values are literals or RestConstants fields. Every member is a
 * const, so the compiler copies the value into each place that reads it; changing one means
 * rebuilding that code. Languages is a separate piece: a single shared instance whose indexer
 * turns a number into a text.
 */
using MelveVia.Migrate.Migration.Pst;

namespace MelveVia.Migrate.Migration.ExchangeWS
{
    // Stand-ins for the resource classes of the Exchange connector, whose resources the repository
    // does not hold. They decode nothing: each text is its member's name, and
    // Languages.Instance[id] gives the letter s followed by the id's digits. The
    // folder and message classes and the folder path delimiter are no texts: they hold the values
    // the code beside them uses (RestConstants' classes, the crawl's IPF. classes, slash-separated
    // folder paths; "IPM.Note" is the class the importer gives mail).

    internal static class Core_Resources
    {
        /// <summary>
        /// Debug texts for caching items of each kind and for finding the well-known folders; since
        /// nameof is used, renaming a member also changes the text it logs, so a log search for the
        /// old name stops matching.
        /// </summary>
        public const string constDbgWsCacheAllMsg = nameof(constDbgWsCacheAllMsg);
        public const string constDbgWsCacheCalendar = nameof(constDbgWsCacheCalendar);
        public const string constDbgWsCacheContacts = nameof(constDbgWsCacheContacts);
        public const string constDbgWsCacheNotes = nameof(constDbgWsCacheNotes);
        public const string constDbgWsCacheTasks = nameof(constDbgWsCacheTasks);
        public const string constDbgWsDetermineCalendarFolder = nameof(constDbgWsDetermineCalendarFolder);
        public const string constDbgWsDetermineContactFolder = nameof(constDbgWsDetermineContactFolder);
        public const string constDbgWsDetermineDeletedItemsFolder = nameof(constDbgWsDetermineDeletedItemsFolder);
        public const string constDbgWsDetermineInboxFolder = nameof(constDbgWsDetermineInboxFolder);
        public const string constDbgWsDetermineRecoverableItemsRootFolder = nameof(constDbgWsDetermineRecoverableItemsRootFolder);
        public const string constDbgWsDetermineSentFolder = nameof(constDbgWsDetermineSentFolder);
        public const string constDbgWsDetermineStickyNotesFolder = nameof(constDbgWsDetermineStickyNotesFolder);
        public const string constDbgWsDetermineTasksFolder = nameof(constDbgWsDetermineTasksFolder);
        public const string constDbgWsforeignFolder = nameof(constDbgWsforeignFolder);
        /// <summary>
        /// Error texts; none contains a {0} placeholder, so string.Format with one of them returns
        /// it unchanged and ignores any arguments.
        /// </summary>
        public const string constErrWsCorrectProblematicFolderUris = nameof(constErrWsCorrectProblematicFolderUris);
        public const string constErrWsExceptionOnlyPublic = nameof(constErrWsExceptionOnlyPublic);
        public const string constErrWsGetCustomFolderId = nameof(constErrWsGetCustomFolderId);
        public const string constErrWsIgnoreException = nameof(constErrWsIgnoreException);
        public const string constErrWsNestExNotSupplied = nameof(constErrWsNestExNotSupplied);
        public const string constErrWsRemainingNames = nameof(constErrWsRemainingNames);
        /// <summary>
        /// Four message class values follow RestConstants and change with it, for example
        /// constExchangePropValueAppointmentMessage equals RestConstants.Event, while the calendar
        /// and distribution-list values are literals written here.
        /// </summary>
        public const string constExchangePropValueAppointmentMessage = RestConstants.Event;
        /// <summary>
        /// A class test against this value also matches mail items, because both carry the same
        /// text.
        /// </summary>
        public const string constExchangePropValueCalendarMessage = "IPM.Note";
        public const string constExchangePropValueContactMessage = RestConstants.Contact;
        public const string constExchangePropValueDistListMessage = "IPM.DistList";
        public const string constExchangePropValueNoteMessage = RestConstants.Note;
        public const string constExchangePropValueTaskMessage = RestConstants.Task;
        /// <summary>
        /// Appointment, contacts and tasks share their values with the constWsFolderType members
        /// below, so a check against either name matches the same folders; the forms, GAL, normal
        /// and storage texts start with "const" and so can never equal an IPF. class.
        /// </summary>
        public const string constPublicFolderClassAppointment = RestConstants.IpmAppointment;
        public const string constPublicFolderClassContacts = RestConstants.IpmContact;
        public const string constPublicFolderClassForms = nameof(constPublicFolderClassForms);
        public const string constPublicFolderClassGAL = nameof(constPublicFolderClassGAL);
        public const string constPublicFolderClassNormal = nameof(constPublicFolderClassNormal);
        public const string constPublicFolderClassStorage = nameof(constPublicFolderClassStorage);
        public const string constPublicFolderClassTasks = RestConstants.IpmTask;
        /// <summary>
        /// Folder names to compare against; each text is the member name, so a check matches only a
        /// folder that has exactly that name.
        /// </summary>
        public const string constPublicFolderNameNonIpmSubtree = nameof(constPublicFolderNameNonIpmSubtree);
        public const string constPublicFolderNameSearchFolders = nameof(constPublicFolderNameSearchFolders);
        /// <summary>
        /// Separates the levels of a folder path, so "Inbox/Projects" names Projects under Inbox.
        /// </summary>
        public const string constWsFolderDelim = "/";
        /// <summary>
        /// Names of the main calendar, contact, sticky note and task folders; a folder is matched
        /// only when its name is exactly one of these texts.
        /// </summary>
        public const string constWsFolderNameCalendarMain = nameof(constWsFolderNameCalendarMain);
        public const string constWsFolderNameContactMain = nameof(constWsFolderNameContactMain);
        public const string constWsFolderNameStickNotesMain = nameof(constWsFolderNameStickNotesMain);
        public const string constWsFolderNameTaskMain = nameof(constWsFolderNameTaskMain);
        /// <summary>
        /// Folder types: mail is the literal "IPF.Note", while appointments, contacts, notes and
        /// tasks follow RestConstants, the last three sharing values with the public folder classes
        /// above.
        /// </summary>
        public const string constWsFolderTypeAppointments = RestConstants.IpmAppointment;
        public const string constWsFolderTypeContacts = RestConstants.IpmContact;
        public const string constWsFolderTypeMail = "IPF.Note";
        public const string constWsFolderTypeNotes = RestConstants.IpmNote;
        public const string constWsFolderTypeTasks = RestConstants.IpmTask;
        public const string constWsOnlyPublic = nameof(constWsOnlyPublic);
    }

    /// <summary>
    /// Texts for importer errors, exceptions and batch progress, monitor start-up steps, and the
    /// names ChannelId, GroupId, IsPrivateChannel and similar, each equal to its member name.
    /// </summary>
    internal static class ToolResources
    {
        public const string ChannelId = nameof(ChannelId);
        public const string ExchangeWSImporter_Error_Closing = nameof(ExchangeWSImporter_Error_Closing);
        public const string ExchangeWSImporter_Error_Connecting = nameof(ExchangeWSImporter_Error_Connecting);
        public const string ExchangeWSImporter_Error_Mailbox_Rules_ = nameof(ExchangeWSImporter_Error_Mailbox_Rules_);
        public const string ExchangeWSImporter_Exception_CheckAdmin = nameof(ExchangeWSImporter_Exception_CheckAdmin);
        public const string ExchangeWSImporter_Exception_Complete = nameof(ExchangeWSImporter_Exception_Complete);
        public const string ExchangeWSImporter_Exception_Export_channel_did_not_contain_an_existing_value = nameof(ExchangeWSImporter_Exception_Export_channel_did_not_contain_an_existing_value);
        public const string ExchangeWSImporter_Exception_Export_channel_does_not_contain_an_id_for_its_parent_of_id_ = nameof(ExchangeWSImporter_Exception_Export_channel_does_not_contain_an_id_for_its_parent_of_id_);
        public const string ExchangeWSImporter_Log_CreateOneDriveObject = nameof(ExchangeWSImporter_Log_CreateOneDriveObject);
        public const string ExchangeWSImporter_Starting_batch_partial_processing_of_chunks = nameof(ExchangeWSImporter_Starting_batch_partial_processing_of_chunks);
        public const string ExchangeWSImporter_Starting_batch_partial_processing_of_folder_structure = nameof(ExchangeWSImporter_Starting_batch_partial_processing_of_folder_structure);
        public const string Exchange_Task = nameof(Exchange_Task);
        public const string GroupId = nameof(GroupId);
        public const string HaveChannelSettingsInformation = nameof(HaveChannelSettingsInformation);
        public const string IsChannelExportComplete = nameof(IsChannelExportComplete);
        public const string IsPrivateChannel = nameof(IsPrivateChannel);
        public const string LogMessages_ExchangeDestination = nameof(LogMessages_ExchangeDestination);
        /// <summary>
        /// Although the name reads like a template with slots, its text has no braces, so
        /// string.Format(text, x) returns the text unchanged and x is dropped.
        /// </summary>
        public const string MessageType0doesnotcontainan_S_value_Insteadskippingrelatedchannelsas_S = nameof(MessageType0doesnotcontainan_S_value_Insteadskippingrelatedchannelsas_S);
        public const string MessageType_channel_S_does_not_contain_an_id_of_the_object_it_belongs_to_ = nameof(MessageType_channel_S_does_not_contain_an_id_of_the_object_it_belongs_to_);
        /// <summary>
        /// Log texts for the monitor's setup steps, one per importer or service it starts.
        /// </summary>
        public const string Monitor_CompletePreProcessing = nameof(Monitor_CompletePreProcessing);
        public const string Monitor_EarlyExit_2 = nameof(Monitor_EarlyExit_2);
        public const string Monitor_InitDefaultContactFolders = nameof(Monitor_InitDefaultContactFolders);
        public const string Monitor_InitEXOImporter = nameof(Monitor_InitEXOImporter);
        public const string Monitor_InitExchangeImporter = nameof(Monitor_InitExchangeImporter);
        public const string Monitor_InitExchangeImporterDone = nameof(Monitor_InitExchangeImporterDone);
        public const string Monitor_InitOneDrive = nameof(Monitor_InitOneDrive);
        public const string Monitor_InitSp = nameof(Monitor_InitSp);
        public const string Monitor_InitializeTasksWs = nameof(Monitor_InitializeTasksWs);
        public const string Monitor_InitializeXchangeContactImporterWebService = nameof(Monitor_InitializeXchangeContactImporterWebService);
        public const string Orphans = nameof(Orphans);
    }

    /// <summary>
    /// Log texts for each result of exporting mailbox rules, and for the start of calendar,
    /// contact, note, task and rule processing.
    /// </summary>
    internal static class LoggerMessages
    {
        public const string ExchangeWSExporter_ProcessMailboxRules_AlreadyMigrated = nameof(ExchangeWSExporter_ProcessMailboxRules_AlreadyMigrated);
        public const string ExchangeWSExporter_ProcessMailboxRules_Disabled = nameof(ExchangeWSExporter_ProcessMailboxRules_Disabled);
        public const string ExchangeWSExporter_ProcessMailboxRules_Error = nameof(ExchangeWSExporter_ProcessMailboxRules_Error);
        public const string ExchangeWSExporter_ProcessMailboxRules_NotSupportedType = nameof(ExchangeWSExporter_ProcessMailboxRules_NotSupportedType);
        public const string ExchangeWSExporter_ProcessMailboxRules_NullInternalMailbox = nameof(ExchangeWSExporter_ProcessMailboxRules_NullInternalMailbox);
        public const string ExchangeWSExporter_ProcessMailboxRules_RuleInError = nameof(ExchangeWSExporter_ProcessMailboxRules_RuleInError);
        public const string NullMailboxRuleId = nameof(NullMailboxRuleId);
        public const string ProcessCalendar_Warning = nameof(ProcessCalendar_Warning);
        public const string ProcessingCalendar = nameof(ProcessingCalendar);
        public const string ProcessingContacts = nameof(ProcessingContacts);
        public const string ProcessingMailboxRules = nameof(ProcessingMailboxRules);
        public const string ProcessingNotes = nameof(ProcessingNotes);
        public const string ProcessingTasks = nameof(ProcessingTasks);
    }

    /// <summary>
    /// Inside this namespace the bare name Resources means this class; the nested class of the same
    /// name has to be written as ImportResources.Resources.
    /// </summary>
    internal static class Resources
    {
        public const string ErrorExchangeWSImporterCalendarImport = nameof(ErrorExchangeWSImporterCalendarImport);
        public const string ErrorImportLoadAppointment = nameof(ErrorImportLoadAppointment);
        public const string MAPI_MESSAGE_SKIPPED = nameof(MAPI_MESSAGE_SKIPPED);
        public const string MAPI_MESSAGE_SUBJECT = nameof(MAPI_MESSAGE_SUBJECT);
        public const string MessageTeamSiteCalendarSharingDefaultPermissionsCalendarNotExist = nameof(MessageTeamSiteCalendarSharingDefaultPermissionsCalendarNotExist);
        public const string MessageTeamSiteCalendarSharingPermissionFailure = nameof(MessageTeamSiteCalendarSharingPermissionFailure);
    }

    /// <summary>
    /// Status texts for pre-processing, group migration, group contacts and finishing an item.
    /// </summary>
    internal static class StatusMessages
    {
        public const string ItemCompletePost = nameof(ItemCompletePost);
        public const string MigrateUserGroups = nameof(MigrateUserGroups);
        public const string PreProcess = nameof(PreProcess);
        public const string ProcessGroupContacts = nameof(ProcessGroupContacts);
    }

    /// <summary>
    /// Names in pairs, each plain name next to an Email member; since every text is a member name,
    /// the Email ones contain no @.
    /// </summary>
    internal static class SystemGroups
    {
        public const string EveryoneMailUser = nameof(EveryoneMailUser);
        public const string EveryoneMailUserEmail = nameof(EveryoneMailUserEmail);
        public const string ExchangeAdministrative = nameof(ExchangeAdministrative);
        public const string ExchangeAdministrativeGroup = nameof(ExchangeAdministrativeGroup);
        public const string ExchangeAdministrator = nameof(ExchangeAdministrator);
        public const string ExchangeAdministratorEmail = nameof(ExchangeAdministratorEmail);
        public const string TenantAdmins = nameof(TenantAdmins);
        public const string TenantAdminsEmail = nameof(TenantAdminsEmail);
    }

    /// <summary>
    /// Column names; a lookup by them uses exactly the texts "FolderName" and "UserMapping".
    /// </summary>
    internal static class ColumnNames
    {
        public const string FolderName = nameof(FolderName);
        public const string UserMapping = nameof(UserMapping);
    }

    /// <summary>
    /// Texts for failures while creating a message, loading one in a batch, and marking one as
    /// migrated.
    /// </summary>
    internal static class Error
    {
        public const string ErrorCreatedMessage = nameof(ErrorCreatedMessage);
        public const string ErrorCreatingMessage = nameof(ErrorCreatingMessage);
        public const string ErrorMessageLoadForBatchMessage = nameof(ErrorMessageLoadForBatchMessage);
        public const string ErrorMessageMigratedForMessage = nameof(ErrorMessageMigratedForMessage);
    }

    /// <summary>
    /// Texts for an item skipped because it is already at the destination or already in the
    /// history.
    /// </summary>
    internal static class Strings
    {
        public const string ItemAlreadyMigratedDestination = nameof(ItemAlreadyMigratedDestination);
        public const string ItemAlreadyMigratedHistory = nameof(ItemAlreadyMigratedHistory);
    }

    internal static class ImportResources
    {
        /// <summary>
        /// Reached as ImportResources.Resources.FrmImportTask, which keeps it apart from the
        /// top-level Resources class.
        /// </summary>
        internal static class Resources
        {
            public const string FrmImportTask = nameof(FrmImportTask);
        }
    }

    /// <summary>
    /// Declares no constructor, so the compiler adds a public one; any other instance gives the
    /// same texts, because the indexer reads no state.
    /// </summary>
    internal sealed class Languages
    {
        /// <summary>
        /// Created once when the type is first used and shared by every caller.
        /// </summary>
        public static readonly Languages Instance = new Languages();

        /// <summary>
        /// Uses the invariant culture so the text does not depend on the thread's culture: id 7
        /// gives "s7" and id -3 gives "s-3", even where the local minus sign would be different.
        /// </summary>
        public string this[int id] => "s" + id.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }
}
