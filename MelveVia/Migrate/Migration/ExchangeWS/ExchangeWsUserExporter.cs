/*
 * Exports one source account from Exchange Web Services and the Microsoft 365 services linked to
 * it, and lists the mailboxes, rooms and public folders that can become source configurations.
 * Each export path first calls Init, which authenticates through the service resolver and stores
 * the resulting ExchangeService; every later step reads that service through GetExchangeService.
 * ProcessAccount builds a folder migrator over the mailbox, then ProcessExportItems runs the
 * enabled stages in a fixed order: user settings, mail, contacts, calendar, tasks, notes,
 * documents, sharing links, channel messages, plans, private chats, tabs, mailbox rules and space
 * finalisation. The category manager, Graph service, factories and team exporters are created on
 * first use and cached in fields, so later stages for the same instance reuse them.
 * ProcessAccountFailedItems authenticates again and repeats only the mail and document stages in
 * failed-items mode.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Chilkat;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using MelveVia.Migrate.Migration.Core.OAuth.Microsoft;
using MelveVia.Migrate.Migration.ExchangeWS.Export;
using MelveVia.Migrate.Migration.ExchangeWS.MailRules;
using MelveVia.Migrate.Migration.ExchangeWS.ServiceResolver;
using MelveVia.Migrate.Migration.Google;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using MelveVia.Migrate.Migration.Microsoft.Office365LinkParser;
using MelveVia.Migrate.Migration.SharePoint;
using MelveVia.Migrate.Migration.SharePoint.Common;
using MelveVia.Migrate.Migration.SharePoint.O365Group;
using MelveVia.Migrate.Migration.SharePoint.O365Group.Interfaces;
using MelveVia.Migrate.Migration.SharePoint.OneDriveOnline;
using NLog;
using Independentsoft.Exchange;
using Folder = Independentsoft.Exchange.Folder;
using Drive = Microsoft.Graph.Models.Drive;
using Site = Microsoft.Graph.Models.Site;
using User = Microsoft.Graph.Models.User;
using UserConfiguration = MelveVia.Migrate.Migration.Core.UserConfiguration;
using IOneDriveServiceReader = MelveVia.Migrate.Migration.Microsoft.Interfaces.IOneDriveServiceReader;

namespace MelveVia.Migrate.Migration.ExchangeWS
{
    public partial class ExchangeWsUserExporter : UserExporterBase
    {
        /// <summary>
        /// Indicates if the user is a member of teams/private chats
        /// </summary>
        private bool _isChatOrTeamUser = true;

        /// <summary>
        /// Service Resolver Factory
        /// </summary>
        private readonly ExchangeServiceResolver _serviceResolver;

        /// <summary>
        /// Exchange category manager
        /// </summary>
        private ExchangeCategoryManager _categoryManager;

        /// <summary>
        /// Group/Channel Email Exporter
        /// </summary>
        private IO365GroupsExporterHelper _groupsExporter;

        /// <summary>
        /// One Drive Exporter Service Reader
        /// </summary>
        private IOneDriveServiceReader _oneDriveExporter;

        /// <summary>
        /// ITeamPlannerExporter
        /// </summary>
        private ITeamPlannerExporter _plannerExporter;

        /// <summary>
        /// Exchange mailbox rules exporter
        /// </summary>
        private IExchangeMailboxRulesExporter _managedFoldersExporter;

        /// <summary>
        /// ExchangeService
        /// </summary>
        private ExchangeService _exchangeService;

        /// <summary>
        /// ITeamMessageExporter
        /// </summary>
        private ITeamMessageExporter _teamMessageExporter;

        /// <summary>
        /// ITeamChannelTabExporter
        /// </summary>
        private ITeamChannelTabExporter _teamChannelTabExporter;

        /// <summary>
        /// GraphService
        /// </summary>
        private IGraphService _graphService;

        /// <summary>
        /// OneDriveSharePointFactory dictionary sharepoint admin service check.
        /// </summary>
        private readonly Dictionary<bool, IOneDriveSharePointObjectFactory> _oneDriveSharePointObjectFactories = 
            new Dictionary<bool, IOneDriveSharePointObjectFactory>();

        /// <summary>
        /// Integrated SharePoint libraries already exported
        /// </summary>
        private readonly HashSet<string> _integratedSitesAlreadyExported = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The logger is assigned once for the type, before any instance is built, so every
        /// instance writes its log entries under the name of this class.
        /// </summary>
        static ExchangeWsUserExporter()
        {
            _logger = LogManager.GetLogger(nameof(ExchangeWsUserExporter));
        }

        /// <summary>
        /// ExchangeWsUserExporter
        /// </summary>
        /// <param name="configuration">configuration<see cref="Configuration"/></param>
        public ExchangeWsUserExporter(Configuration configuration)
            : base(configuration)
        {
            // The resolver pairs an endpoint resolver and an endpoint tester built from the same
            // configuration, and Init obtains every ExchangeService from it, so each export and
            // listing path here depends on this one resolver.
            _serviceResolver = new ExchangeServiceResolver(configuration, new ExchangeEndpointResolver(configuration),
                new ExchangeEndpointTester());
        }

        /// <summary>
        /// Gets the Exchange Service
        /// </summary>
        internal ExchangeService GetExchangeService()
        {
            // Returns null until Init or SetExchangeService has run, and every exporter below
            // reads the service through this getter, so a call such as FindFolder or GetFolder
            // made before authentication dereferences null.
            return _exchangeService;
        }

        /// <summary>
        /// Sets the Exchange Service
        /// </summary>
        internal void SetExchangeService(ExchangeService exchangeService)
        {
            // The stored service is replaced outright, so whichever Init ran last decides which
            // account and credentials every later mailbox call uses.
            _exchangeService = exchangeService;
        }

        /// <summary>
        /// Checks that the platform migration may proceed for the user
        /// </summary>
        /// <param name="user">user<see cref="UserConfiguration"/></param>
        protected override void CheckProceedPlatformMigration(UserConfiguration user, IUserStatistics statistics)
        {
            // The flag is kept for the rest of the export. When it is false, ProcessExportItems
            // skips user settings, mail, contacts, calendar, tasks and notes, and
            // ProcessAccountFailedItems skips the failed mail items.
            _isChatOrTeamUser = user.IsExchangeItemChecked(_configuration, false);
            // The team test reads the _user field, not the user parameter, so _user must already
            // hold the account being checked when this method runs.
            if (_configuration.IsMultipleSourceAllowed &&
                _configuration.TeamsDirectMigration &&
                _user.ExportObjectType == UserType.Team)
            {
                throw new ConfigurationException(
                    "Only one ExchangeWS->Teams Migration is possible when choosing the option: ExchangeWs -> Teams");
            }

            // When ShouldMigrateTeamToSpace returns false for the current import and export
            // platforms, the account is rejected with a configuration error and no export work for
            // it starts in this method.
            if (!user.ShouldMigrateTeamToSpace(
                    _configuration.MigrationPlatformImport,
                    this._configuration.MigrationPlatform))
            {
                throw new ConfigurationException(
                    "The Migration Target Platform must be set to either Office 365 or Google Drive to export a Microsoft Team");
            }
        }

        /// <summary>
        /// Initialises an instance of the Exchange Service with the given credentials
        /// </summary>
        /// <param name="resolverArgs">resolverArgs<see cref="ExchangeServiceResolverArgs"/></param>
        /// <param name="processSites">processSites<see cref="bool"/></param>
        public void Init(ExchangeServiceResolverArgs resolverArgs, bool processSites = false)
        {
            // Authenticates with the given resolver arguments and stores the returned service,
            // replacing any service from an earlier call.
            SetExchangeService(_serviceResolver.AuthenticateUser(resolverArgs));
        }

        /// <summary>
        /// Loads Public Folders as Source Configuration
        /// </summary>
        /// <returns></returns>
        public List<UserConfiguration> ListPublicFolders(CancellationToken? cancellationToken = null)
        {
            // Public folder listing authenticates with arguments built only from the
            // configuration, so it does not depend on any selected user.
            ExchangeServiceResolverArgs resolverArgs = ExchangeServiceResolverArgs.FromConfigurationForPublicFolderExport(_configuration);
            Init(resolverArgs);
            // Cancellation is only checked between the blocking calls, so a cancel requested
            // during authentication or the root lookup takes effect once that call returns.
            cancellationToken?.ThrowIfCancellationRequested();
            Folder publicFolders = GetExchangeService().GetPublicFolderRoot();
            cancellationToken?.ThrowIfCancellationRequested();
            // A null parent makes the top-level folders use their bare display names; only deeper
            // folders get names prefixed with their parent path.
            return CollectFolderConfigurations(publicFolders.FolderId, null);
        }

        /// <summary>
        /// Collects every folder beneath folderId into one flat list, depth first, by reading pages
        /// of up to 1000 direct children and recursing into each child from LoadUserConfigurations.
        /// </summary>
        internal List<UserConfiguration> CollectFolderConfigurations(FolderId folderId, UserConfiguration parent)
        {
            List<UserConfiguration> users = new List<UserConfiguration>();
            IndexedPageView pageView = new IndexedPageView()
            {
                MaxEntriesReturned = 1000
            };

            FolderShape folderShape = new FolderShape(ShapeType.AllProperties);
            FindFolderResponse response = LoadUserConfigurations(
                folderId,
                parent,
                ref users,
                pageView,
                folderShape);

            // Paging continues from the offset the server returned until a response includes the
            // last item. For 2500 child folders this makes three requests, at offsets 0, 1000 and
            // 2000, and only the third reports IncludesLastItemInRange.
            while (!response.IncludesLastItemInRange)
            {
                // A new page view is built for each request so it starts at the server-reported
                // offset while keeping the same 1000-entry page size.
                pageView = new IndexedPageView(response.IndexedPagingOffset) { MaxEntriesReturned = 1000 };
                response = LoadUserConfigurations(
                    folderId,
                    parent,
                    ref users,
                    pageView,
                    folderShape);
            }

            return users;
        }

        /// <summary>
        /// Handles one page of direct children: each folder gets a configuration, is added when it
        /// is a public folder type, and is then recursed into. The list is only appended to, never
        /// replaced.
        /// </summary>
        private FindFolderResponse LoadUserConfigurations(
            FolderId folderId,
            UserConfiguration parent,
            ref List<UserConfiguration> users,
            PageView pageView,
            FolderShape folderShape)
        {
            // Shallow traversal returns only direct children; the depth of the result comes from
            // the recursion at the end of the loop body.
            FindFolderResponse response = GetExchangeService().FindFolder(
                folderId,
                folderShape,
                pageView,
                FolderQueryTraversal.Shallow);
            // Get folders
            for (int i = 0; i < response.Folders.Count; i++)
            {
                Folder folder = response.Folders[i];
                // The import platform sets the default type for every folder: a Google import
                // yields GooglePublicFolder, any other import yields ExchangeWSPublicFolder.
                UserType type = PlatformHelper.IsGoogleImport(_configuration.MigrationPlatformImport) ? UserType.GooglePublicFolder : UserType.ExchangeWSPublicFolder;
                // The folder class is compared against "ipf.appointment" ignoring case; a
                // calendar folder becomes a calendar type and is not added to the list itself.
                if (!string.IsNullOrEmpty(folder.FolderClass) && folder.FolderClass.Equals("ipf.appointment", StringComparison.OrdinalIgnoreCase))
                {
                    type = UserType.ExchangeWSCalendar;
                }

                // ExportObjectType is ExchangeWSPublicFolder for every folder whatever ObjectType
                // became, so only ObjectType tells calendar folders and Google public folders
                // apart.
                UserConfiguration configuration = new UserConfiguration(_configuration)
                {
                    ObjectType = type,
                    ExportObjectType = UserType.ExchangeWSPublicFolder
                };
                // Names are built as paths using the platform directory separator. A child
                // "Archive" under a parent "Sales" becomes "Sales\Archive" on Windows and
                // "Sales/Archive" where the separator is a slash.
                if (parent != null)
                {
                    configuration.ExportName = parent.ExportName + Path.DirectorySeparatorChar + folder.DisplayName;
                    configuration.ImportName = parent.ImportName + Path.DirectorySeparatorChar + folder.DisplayName;
                }
                else
                {
                    configuration.ExportName = folder.DisplayName;
                    configuration.ImportName = folder.DisplayName;
                }

                // Calendar folders are left out of the result but are still recursed into below,
                // so their subfolders appear with the calendar folder's name as a path segment.
                if (type.Equals(UserType.ExchangeWSPublicFolder) ||
                    type.Equals(UserType.GooglePublicFolder))
                {
                    users.Add(configuration);
                }

                // The subtree of each folder is appended right after it, giving depth-first order;
                // every level makes its own paged FindFolder requests, so a deep tree costs one or
                // more requests per folder.
                users.AddRange(
                    CollectFolderConfigurations(folder.FolderId, configuration));
            }

            // The response goes back to the caller so it can read IncludesLastItemInRange and
            // IndexedPagingOffset for the next page.
            return response;
        }

        /// <summary>
        /// Test ExchangeOnline connection
        /// </summary>
        public void TestConnection()
        {
            // Fetching the Inbox is the connection probe; the returned folder is discarded and
            // success simply means no exception.
            try
            {
                GetExchangeService().GetFolder(StandardFolder.Inbox);
            }
            catch (WebException e)
            {
                // Only a WebException is rewritten into an exporter exception with redirect
                // details; any other exception leaves this method unchanged.
                StringBuilder sb = new StringBuilder();
                if (e.Response != null)
                {
                    if (e.Response.Headers != null)
                    {
                        // Every X-RedirectLocation header value is joined with " and ", so values
                        // A and B produce "A and B"; a missing header leaves the builder empty.
                        string[] exception = e.Response.Headers.GetValues("X-RedirectLocation");
                        // The separator starts empty so that the first value has no leading " and
                        // ", and it switches after the first append.
                        string separator = string.Empty;
                        if (exception != null)
                        {
                            foreach (string value in exception)
                            {
                                sb.Append(separator);
                                sb.Append(value);
                                separator = " and ";
                            }
                        }
                    }

                    // The error body is read to the end; when it contains the redirect marker, a
                    // line break and a short note are appended after any header values already
                    // collected.
                    using (StreamReader reader = new StreamReader(e.Response.GetResponseStream()))
                    {
                        string response = reader.ReadToEnd();
                        if (!string.IsNullOrEmpty(response) && response.Contains("Action=redirecttoSlab"))
                        {
                            sb.AppendLine();
                            sb.Append("incorrect Redirect Location Header");
                        }
                    }
                }

                // The message combines the original WebException text with the collected redirect
                // details, which are empty when the server sent no response.
                throw new ExchangeWSExporterException(
                    $"{e.Message}. Redirect info: {sb}");
            }
        }

        /// <summary>
        /// Check Chat Connection
        /// </summary>
        /// <param name="defaultError"><see cref="string"/></param>
        public void TestPrivateChatsApiConnection(string defaultError)
        {
            // The test builds its own General user named after the configured test user, plus a
            // new exporter with a fresh monitor and statistics, so the cached _teamMessageExporter
            // is not touched.
            try
            {
                // A null or empty default message is replaced first, so the thrown message always
                // ends with some text.
                if (string.IsNullOrEmpty(defaultError))
                {
                    defaultError = "Chat connection failed";
                }
                UserConfiguration user = new UserConfiguration()
                {
                    ObjectType = UserType.General,
                    ExportName = _configuration.ExchangeWsTestUserNameExport
                };

                // GetGraphService caches its result, so this test also creates the Graph service
                // that later export stages of this instance reuse.
                TeamMessageExporter exporter = new TeamMessageExporter(
                    _configuration,
                    new TeamMessageBuilder(),
                    new ExchangeImportMonitor(_configuration),
                    new UserStatistics(),
                    user,
                    GetGraphService(),
                    true,
                    true);

                // Test Chat API
                exporter.TestPrivateChatsApiConnection();
            }
            catch (Exception ex)
            {
                // Any failure, including building the exporter or the Graph service, is logged and
                // rethrown; the message is ex.Message followed by defaultError, or defaultError
                // alone when ex.Message is empty.
                _logger.Error(ex, "Chat connection failed");
                throw new ExchangeWSExporterException(
                    string.IsNullOrEmpty(ex.Message) ? defaultError : $"{ex.Message}. {defaultError}");
            }
        }


        /// <summary>
        /// Obtains Source User Configuration
        /// </summary>
        public List<UserConfiguration> GetUserConfigurationsExchange2013Plus()
        {
            // Listing authenticates as the configured admin, with the test user's address, built
            // from the test user name and the export domain, as the mailbox user.
            ExchangeServiceResolverArgs resolverArgs = new ExchangeServiceResolverArgs()
            {
                UserId = "adminusers",
                AdminEmail = _configuration.ExchangeWsAdminNameExport,
                AdminPassword = _configuration.ExchangeWsAdminPasswordExport,
                UserEmail = AsUserEmailHelper.ImportExportAsEmailAddress(
                    _configuration.ExchangeWsTestUserNameExport,
                    _configuration.ExchangeWsDomainNameExport,
                    false),
                UserPassword = _configuration.ExchangeWsAdminPasswordExport,
                AuthenticationConfiguration =
                    new AuthenticatedServiceConfiguration(_configuration, true)
            };

            Init(resolverArgs);
            // People and rooms are fetched separately so that each address can be checked against
            // the room list and typed as a calendar when it is a room.
            var objects = GetExchangeService().GetAllPeople();
            // The room addresses are a deferred projection over the list GetRooms returned; each
            // Any call below scans it again, so the work grows with people times rooms.
            IEnumerable<string> rooms = GetExchangeService().GetRooms().Select(s => s.EmailAddress);
            // The null-conditional makes a null people result return null rather than an empty
            // list; entries without an address become null items in the returned list rather than
            // being dropped.
            return objects?.Select(o =>
            {
                string export = o.EmailAddress?.EmailAddress;
                if (string.IsNullOrEmpty(export))
                {
                    return null;
                }

                string import = export.Substring(0, export.IndexOf("@", StringComparison.Ordinal));
                // The room match ignores case, so an address listed as a room in any casing
                // becomes an ExchangeWSCalendar entry rather than a General user.
                bool isUser = !rooms.Any(ex => ex.Equals(export, StringComparison.OrdinalIgnoreCase));
                // Missing given or family names fall back to the import name, every process flag
                // is switched on, a 10-character password is generated per entry, and ObjectRef
                // keeps the full address.
                return new UserConfiguration
                {
                    ExportName = export,
                    ImportName = import,
                    GivenName = string.IsNullOrEmpty(o.GivenName) ? import : o.GivenName,
                    FamilyName = string.IsNullOrEmpty(o.Surname) ? import : o.Surname,
                    ObjectType = isUser ? UserType.General : UserType.ExchangeWSCalendar,
                    ExportObjectType = isUser ? UserType.General : UserType.ExchangeWSCalendar,
                    ProcessMail = true,
                    ProcessCalendar = true,
                    ProcessContacts = true,
                    ProcessDocuments = true,
                    ProcessUser = true,
                    Password = PasswordGenerator.Generate(10),
                    ObjectRef = export
                };
            })?.ToList();
        }

        /// <summary>
        /// Builds the same entries as the people-based listing but from mailbox resolutions. There
        /// is no empty-address check here, so an entry without a mailbox address throws while its
        /// import name is derived.
        /// </summary>
        public List<UserConfiguration> GetUserConfigurationsExchange2007Plus()
        {
            ExchangeServiceResolverArgs resolverArgs = new ExchangeServiceResolverArgs()
            {
                UserId = "adminusers",
                AdminEmail = _configuration.ExchangeWsAdminNameExport,
                AdminPassword = _configuration.ExchangeWsAdminPasswordExport,
                UserEmail = AsUserEmailHelper.ImportExportAsEmailAddress(
                    _configuration.ExchangeWsTestUserNameExport,
                    _configuration.ExchangeWsDomainNameExport,
                    false),
                UserPassword = _configuration.ExchangeWsAdminPasswordExport,
                AuthenticationConfiguration =
                    new AuthenticatedServiceConfiguration(_configuration, true)
            };
            Init(resolverArgs);
            var objects = GetExchangeService().GetMailboxeResolutions();
            IEnumerable<string> rooms = GetExchangeService().GetRooms().Select(v=> v.EmailAddress);
            return objects?.Select(o =>
            {
                string export = o.Mailbox.EmailAddress;
                string import = export.Substring(0, export.IndexOf("@", StringComparison.Ordinal));

                bool isUser = !rooms.Any(ex => ex.Equals(export, StringComparison.OrdinalIgnoreCase));
                return new UserConfiguration
                {
                    ExportName = export,
                    ImportName = import,
                    GivenName = string.IsNullOrEmpty(o.Contact?.GivenName) ? import : o.Contact.GivenName,
                    FamilyName = string.IsNullOrEmpty(o.Contact?.Surname) ? import : o.Contact.Surname,
                    ObjectType = isUser ? UserType.General : UserType.ExchangeWSCalendar,
                    ExportObjectType = isUser ? UserType.General : UserType.ExchangeWSCalendar,
                    ProcessMail = true,
                    ProcessCalendar = true,
                    ProcessContacts = true,
                    ProcessDocuments = true,
                    ProcessUser = true,
                    Password = PasswordGenerator.Generate(10),
                    ObjectRef = export
                };
            })?.ToList();
        }

        /// <summary>
        /// Authenticates with the same admin arguments as the listing methods; because Init
        /// replaces the stored service, later calls on this instance also run under these admin
        /// credentials.
        /// </summary>
        public List<Mailbox> GetRooms()
        {
            ExchangeServiceResolverArgs resolverArgs = new ExchangeServiceResolverArgs()
            {
                UserId = "adminusers",
                AdminEmail = _configuration.ExchangeWsAdminNameExport,
                AdminPassword = _configuration.ExchangeWsAdminPasswordExport,
                UserEmail = AsUserEmailHelper.ImportExportAsEmailAddress(
                    _configuration.ExchangeWsTestUserNameExport,
                    _configuration.ExchangeWsDomainNameExport,
                    false),
                UserPassword = _configuration.ExchangeWsAdminPasswordExport,
                AuthenticationConfiguration =
                    new AuthenticatedServiceConfiguration(_configuration, true)
            };
            Init(resolverArgs);
            return GetExchangeService().GetRooms();
        }

        /// <summary>
        /// Builds a case-insensitive set of a Graph user's addresses from the user principal name,
        /// the primary mail and every proxy address whose prefix is "smtp:" in any case.
        /// </summary>
        private static HashSet<string> BuildUserEmailAddresses(User graphUser)
        {
            var addresses = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            if (!string.IsNullOrEmpty(graphUser.UserPrincipalName))
            {
                addresses.Add(graphUser.UserPrincipalName);
            }

            if (!string.IsNullOrEmpty(graphUser.Mail))
            {
                addresses.Add(graphUser.Mail);
            }

            if (graphUser.ProxyAddresses != null)
            {
                foreach (string proxyAddress in graphUser.ProxyAddresses)
                {
                    if (!string.IsNullOrEmpty(proxyAddress) &&
                        proxyAddress.StartsWith("smtp:", StringComparison.OrdinalIgnoreCase))
                    {
                        addresses.Add(proxyAddress.Substring(5));
                    }
                }
            }

            return addresses;
        }

        /// <summary>
        /// True when a SharePoint site is exported for its documents only
        /// </summary>
        private bool IsSiteDocumentsExport(UserConfiguration v)
        {
            // A site is exported for documents only when the import is Office 365, cloud storage
            // or a Google platform, the export type is SharePoint and ProcessDocuments is set.
            return (_configuration.MigrationPlatformImport == MigrationPlatformImport.Office365 ||
                    _configuration.IsCloudStorageImport() ||
                    PlatformHelper.IsGoogleImport(_configuration.MigrationPlatformImport)) &&
                   v.ExportObjectType == UserType.SharePoint &&
                   v.ProcessDocuments;
        }

        /// <summary>
        /// True when the documents of a team or group are exported
        /// </summary>
        private bool IsGroupDocumentsExport(UserConfiguration v)
        {
            // Unlike the site check, Google is matched only by the exact Google value rather than
            // through PlatformHelper.IsGoogleImport, and the export type must be Team or Group.
            return (_configuration.MigrationPlatformImport == MigrationPlatformImport.Office365 ||
                    _configuration.IsCloudStorageImport() ||
                    _configuration.MigrationPlatformImport == MigrationPlatformImport.Google) &&
                   (v.ExportObjectType == UserType.Team || v.ExportObjectType == UserType.Group) &&
                   v.ProcessDocuments;
        }

        /// <summary>
        /// Determines if it is a SharePoint site, a Microsoft Teams or a group scoped item
        /// </summary>
        public static bool IsSharePointSiteScopedItem(UserConfiguration user)
        {
            // A null user throws an argument exception before any type is inspected.
            ThrowIf.Argument.IsNull(user, nameof(user));
            return IsSiteOrGroupType(user);
        }

        private static bool IsSiteOrGroupType(UserConfiguration v)
        {
            // True for SharePoint, Team or Group export types, whatever the import platform or
            // process flags are.
            return v.ExportObjectType == UserType.SharePoint ||
                   v.ExportObjectType == UserType.Team ||
                   v.ExportObjectType == UserType.Group;
        }

        /// <summary>
        /// Picks the identity used for link parsing and document admin work: a non-empty team URL
        /// wins, and a null or empty one falls back to the user's ExportName.
        /// </summary>
        public static string ResolveLinkParserUserIdExport(UserConfiguration user, string unifiedGroupMicrosoftTeamUrl)
        {
            ThrowIf.Argument.IsNull(user, nameof(user));

            if (!string.IsNullOrEmpty(unifiedGroupMicrosoftTeamUrl))
            {
                return unifiedGroupMicrosoftTeamUrl;
            }

            return user.ExportName;
        }

        protected override void ProcessAccount(IUserStatistics statistics)
        {
            // The per-user resolver arguments authenticate as the account being exported; the
            // site-documents flag is passed to Init as well.
            ExchangeServiceResolverArgs resolverArgs =
                ExchangeServiceResolverArgs.FromConfigurationForUserExport(
                    _configuration,
                    _user);
            Init(resolverArgs, IsSiteDocumentsExport(_user));

            // The mailbox is walked from the root the failed-items source starts at; a site has no
            // mailbox folders to walk.
            ExchangeFolderMigrator folderMigrator = null;
            // Site document exports leave folderMigrator null; the mail, contact, calendar, task
            // and note stages check IsSiteDocumentsExport before they use it.
            if (!IsSiteDocumentsExport(_user))
            {
                folderMigrator = new ExchangeFolderMigrator(_configuration, GetExchangeService(), _user);
                // Archive mailboxes start at ArchiveInbox; otherwise the DemoToOffice365 export
                // platform starts at RecoverableItemsDeletions and every other case at
                // MailboxRoot. The archive test comes first, so an archive mailbox on
                // DemoToOffice365 still starts at ArchiveInbox.
                folderMigrator.StartExport(_user.ExportObjectType.Equals(UserType.ArchiveMailbox) ? StandardFolder.ArchiveInbox
                    : _configuration.MigrationPlatform == MigrationPlatformExport.DemoToOffice365 ? StandardFolder.RecoverableItemsDeletions : StandardFolder.MailboxRoot);
            }

            ProcessExportItems(statistics, folderMigrator);
        }

        /// <summary>
        /// Determines if the documents of the user should be exported
        /// </summary>
        private bool ShouldExportDocuments()
        {
            // True for SharePoint, Group, Team and General export types when the account is a site
            // documents export or has ProcessDocuments set.
            return (_user.ExportObjectType == UserType.SharePoint ||
                    _user.ExportObjectType == UserType.Group ||
                    _user.ExportObjectType == UserType.Team ||
                    _user.ExportObjectType == UserType.General) &&
                   (IsSiteDocumentsExport(_user) || _user.ProcessDocuments);
        }

        /// <summary>
        /// Obtains the email address of the user, appending the export domain when needed
        /// </summary>
        private string ResolveArchiveMailboxPrimaryMailExport(UserConfiguration v)
        {
            if (!StringUtil.IsValidEmail(v.ExportName))
            {
                return v.ExportName + "@" + _configuration.ExchangeWsDomainNameExport;
            }

            return v.ExportName;
        }

        /// <summary>
        /// Initialises the document exporter.
        /// </summary>
        /// <param name="user"><see cref="UserConfiguration"/></param>
        /// <param name="userIdExport">
        /// Username/email used for OneDrive / SharePoint admin work (ExchangeServiceResolverArgs.UserEmail).
        /// Callers should resolve <see cref="ResolveLinkParserUserIdExport(UserConfiguration, string)"/> before invoking.
        /// </param>
        public void InitDocumentExporter(
            UserConfiguration user,
            string userIdExport,
            bool initialise = true)
        {
            // Authenticates with archive-admin arguments built from the user and the given
            // identity, replacing the stored service, so later mailbox calls on this instance run
            // under these credentials.
            ExchangeServiceResolverArgs resolverArgsArchive = 
                ExchangeServiceResolverArgs.FromConfigurationForArchiveAdmin(_configuration, user, userIdExport);
           
            Init(resolverArgsArchive, IsSharePointSiteScopedItem(user));
        }

        /// <summary>
        /// Instance the OneDrive Service Reader class
        /// </summary>
        private IOneDriveServiceReader InvokeInitDocumentExporter(UserConfiguration v, string shareNotificationUserEmail, bool useDeferredInit)
        {
            // Builds a new reader on every call; only the factory behind it is cached.
            _logger.Debug("DeferredInit: {0}", useDeferredInit);

            // The factory for the true flag is created once and reused, while a new admin service
            // is created from it on every call.
            ISharePointAdminService adminService = GetOneDriveSharePointObjectFactory(true)
                .CreateOneDriveAdminService(false);

            // The reader gets the admin name and domain, the admin URL chosen from the export
            // domain, hybrid setting and configured admin URL, the user's import name and the
            // sharing notification address.
            var oneDriveExporter = new OneDriveServiceReader(
            _configuration,
            adminService,
            _configuration.ExchangeWsAdminNameExport,
            _configuration.ExchangeWsDomainNameExport,
            OneDriveHelper.GetCheckSharePointAdminUrl(
                _configuration.ExchangeWsDomainNameExport,
                _configuration.SharePointHybridExport,
                _configuration.SharePointAdminUrlExport),
            false,
            v.ImportName,
            shareNotificationUserEmail);

           // The configuration comes from the same cached factory and carries the export domain,
           // the notification address and the deferred-init flag.
           IOneDriveConfig config =
                GetOneDriveSharePointObjectFactory(true).CreateOneDriveConfig(
                    _configuration.ExchangeWsDomainNameExport,
                    shareNotificationUserEmail,
                    useDeferredInit);

            // SetUp runs before the reader is returned, so every caller receives a reader already
            // set up with this configuration and flag.
            oneDriveExporter.SetUp(useDeferredInit, config, false);
            return oneDriveExporter;
        }

        /// <summary>
        /// Processes the inbox and sent items of the user
        /// </summary>
        /// <param name="statistics">statistics<see cref="IUserStatistics"/></param>
        /// <param name="folderMigrator"><see cref="ExchangeFolderMigrator"/></param>
        private void ProcessMail(IUserStatistics statistics, ExchangeFolderMigrator folderMigrator)
        {
            // Limits mail export to the Inbox and Sent Items folders found under the account's
            // configured public folder paths, for the same object types the full mail stage
            // accepts; folderMigrator must not be null.
            if (_user.ProcessMail)
            {
                if (_user.ObjectType == UserType.General
                    || _user.ObjectType == UserType.GooglePublicFolder
                    || _user.ObjectType == UserType.Group
                    || _user.ObjectType == UserType.Team)
                {
                    _logger.Info("Processing Mail...");
                    this.ExportMailFolders(_user, statistics, folderMigrator, folderMigrator.SelectFoldersByNameAndType(
                        _user.PublicFolderPaths,
                        new List<BasicFolderType>
                        {
                            BasicFolderType.Inbox, BasicFolderType.SentItems
                        }));
                }
            }
        }

        /// <summary>
        /// Processes all items of the user
        /// </summary>
        /// <param name="statistics"><see cref="IUserStatistics"/></param>
        /// <param name="folderMigrator"><see cref="ExchangeFolderMigrator"/></param>
        private void ProcessExportItems(IUserStatistics statistics, ExchangeFolderMigrator folderMigrator)
        {
            // User settings are exported only for General accounts that are not site document
            // exports, when the import is neither cloud storage nor PST and the chat or team flag
            // is set.
            if (!IsSiteDocumentsExport(_user) &&
                _user.ExportObjectType == UserType.General &&
                !_configuration.IsCloudStorageImport() &&
                _configuration.MigrationPlatformImport != MigrationPlatformImport.Pst &&
                _isChatOrTeamUser)
            {
                this.ExportUserItems(_user, statistics);
            }

            // Full mail export takes every mail folder from the migrator and runs for General,
            // GooglePublicFolder, Group and Team object types when ProcessMail is set.
            if (_user.ProcessMail && _isChatOrTeamUser)
            {
                if (_user.ObjectType == UserType.General ||
                    _user.ObjectType == UserType.GooglePublicFolder ||
                    _user.ObjectType == UserType.Group ||
                    _user.ObjectType == UserType.Team)
                {
                    if (!IsSiteDocumentsExport(_user))
                    {
                        _logger.Info("Processing Mail...");
                        this.ExportMailFolders(_user, statistics, folderMigrator, folderMigrator.GetMailFolders());
                    }
                }
            }

            // For a Google import of a group or public folder only a log entry is written at this
            // point.
            if (_configuration.MigrationPlatformImport == MigrationPlatformImport.Google &&
                _user.IsGroupOrPublicFolder())
            {
                _logger.Info("Processing Groups and Team Sites...");
            }

            // A PST import with recoverable items set to None returns here, after user settings
            // and mail, so contacts, calendar, tasks, notes, documents and every later stage are
            // skipped.
            if (_configuration.MigrationPlatformImport == MigrationPlatformImport.Pst &&
                _configuration.ExchangeWsIncludeRecoverableMailItems == RecoverableItemsMigration.None)
            {
                _logger.Info("RecoverableMailItems Migration Skipped");
                return;
            }

            // Contacts run only for General object types; ExportContacts also checks
            // ProcessContacts.
            if (_user.ObjectType == UserType.General && !IsSiteDocumentsExport(_user) && _isChatOrTeamUser)
            {
                this.ExportContacts(_user, statistics, folderMigrator);
            }

            if (!IsSiteDocumentsExport(_user) && _isChatOrTeamUser)
            {
                // Calendar runs for every object type except public folders and spaces, so Group
                // and Team accounts get their calendar here too.
                if (_user.ObjectType != UserType.GooglePublicFolder &&
                    _user.ObjectType != UserType.ExchangeWSPublicFolder &&
                    _user.ObjectType != UserType.GoogleSpace)
                {
                    this.ExportCalendar(_user, statistics, folderMigrator);
                }

                // Tasks and notes run only for General object types, and each exporter checks its
                // own process flag as well.
                if (_user.ObjectType == UserType.General)
                {
                    this.ExportTasks(_user, statistics, folderMigrator);
                    this.ExportNotes(_user, statistics, folderMigrator);
                }
            }

            // Documents run here in normal mode; the failed-items path calls the same method with
            // failedItemsOnly set.
            if (ShouldExportOneDriveFiles())
            {
                this.ExportOneDriveFiles(statistics, false);
            }

            if (ShouldResolveSharingLinks())
            {
                this.ResolveSharingLinks(_user, statistics);
            }

            // Channel messages also need a monitor and a groups exporter inside
            // ExportChannelMessages; without them only the status is updated.
            if (ShouldExportChannelMessages())
            {
                this.ExportChannelMessages(statistics, _user);
            }

            // Plans are gated only by the configuration flag here; ExportTeamsPlanner still needs
            // a monitor and a groups exporter before it exports anything.
            if (_configuration.ExportTeamsPlanner)
            {
                this.ExportTeamsPlanner(_user, statistics);
            }

            if (ShouldExportPrivateChats())
            {
                this.ExportPrivateChats(statistics, _user);
            }

            if (_configuration.ExportTeamChannelTabs)
            {
                this.ExportTeamChannelTabs2(_user, statistics);
            }

            // Mailbox rules run only for an EWS export into Office 365 with the rules option on;
            // ProcessMailboxRules also returns early when ProcessMail is off.
            if (_configuration.ExportMailboxRules && _configuration.MigrationPlatform == MigrationPlatformExport.Ews &&
                _configuration.MigrationPlatformImport == MigrationPlatformImport.Office365)
            {
                // Mailbox Rules
                this.ProcessMailboxRules(_user, statistics, folderMigrator);
            }

            // Finalisation is the last stage, so it runs after every other stage for the space has
            // finished.
            if (_configuration.GoogleSpacesFinalizeImportModeMigration &&
                _user.ObjectType == UserType.GoogleSpace)
            {
                this.FinalizeChatImportMode(statistics);
            }
        }

        private ITeamMessageExporter CreateTeamMessageExporter(IUserStatistics statistics, UserConfiguration v, IGraphService graphService)
        {
            // The exporter is built once and cached, so later calls return the first instance
            // whatever statistics, user or Graph service they pass; CanCreateDrive is null when no
            // groups exporter exists yet.
            return _teamMessageExporter ?? (_teamMessageExporter = new TeamMessageExporter(
                _configuration,
                new TeamMessageBuilder(),
                _monitor,
                statistics,
                v,
                graphService,
                _groupsExporter?.CanCreateDrive,
                true));
        }

        private IExchangeMailboxRulesExporter CreateMailboxRulesExporter(UserConfiguration v, ExchangeFolderMigrator folderMigrator)
        {
            // The exporter is built once. When building fails the error is logged and the field
            // stays null, so the caller receives null and the next call tries again.
            if (_managedFoldersExporter == null)
            {
                try
                {
                    IGraphService graphService = GetGraphService();
                    // The users cache is filled for the import name before the rules builder reads
                    // AllUsers from it.
                    graphService.Users.InitialiseUsersCache(_user.ImportName, null);
                    // The folder dictionary built from the migrator's mail folders is handed to
                    // the rules builder with the import name and the cached user list.
                    Dictionary<string, string> folders = MailRulesBuilder.FoldersToDictionary(folderMigrator.GetMailFolders());
                    MailRulesBuilder rulesBuilder = new MailRulesBuilder(_configuration, v.ImportName, folders, graphService.Users.AllUsers);
                    _managedFoldersExporter = new ExchangeMailboxRulesExporter(v.ImportName, _configuration, GetExchangeService(), rulesBuilder, _monitor);
                }
                catch (Exception e)
                {
                    _logger.Error(e, "Creating Mailbox Rules Exporter");
                }
            }

            return _managedFoldersExporter;
        }

        private bool ShouldExportPrivateChats()
        {
            // Private chats run only when both export and object types are General,
            // ProcessChannels is set and a channel message type other than None is configured.
            return _user.ExportObjectType == UserType.General &&
                   _user.ObjectType == UserType.General &&
                   _user.ProcessChannels &&
                   _configuration.ExportChannelMessageType != ExportChatMessage.None;
        }

        private void ProcessMailboxRules(UserConfiguration v, IUserStatistics statistics, ExchangeFolderMigrator folderMigrator)
        {
            // Rules need ProcessMail; when the exporter could not be created, the null-conditional
            // call skips the export after the status was set.
            if (!v.ProcessMail)
            {
                return;
            }

            _logger.Trace("Processing Mailbox Rules...");
            statistics.UpdateStatus("Processing Mailbox Rules...", MigrationState.InProgress);
            IExchangeMailboxRulesExporter exporter = CreateMailboxRulesExporter(_user, folderMigrator);
            exporter?.ProcessMailboxRules(statistics);
        }

        private void ExportPrivateChats(IUserStatistics statistics, UserConfiguration v)
        {
            // Regular private chat messages are exported before rehydration messages, and both
            // calls go through the same cached exporter instance.
            if (v.ProcessChannels)
            {
                statistics.UpdateStatus("Processing Private Chats...", MigrationState.InProgress);
                this.CreateTeamMessageExporter(statistics, v, this.GetGraphService()).ExportPrivateChatMessages();
                this.CreateTeamMessageExporter(statistics, v, this.GetGraphService()).ExportPrivateChatRehydrationMessages();
            }
        }

        private bool ShouldExportChannelMessages()
        {
            // Channel messages run for Team export types unless the object type is a shared
            // mailbox, distribution list, public folder or calendar.
            return _user.ExportObjectType == UserType.Team &&
                   _user.ObjectType != UserType.SharedMailbox &&
                   _user.ObjectType != UserType.Distribution &&
                   _user.ObjectType != UserType.ExchangeWSPublicFolder &&
                   _user.ObjectType != UserType.ExchangeWSCalendar;
        }

        private bool ShouldExportOneDriveFiles()
        {
            // Documents are only exported when the export platform is EWS.
            if (_configuration.MigrationPlatform != MigrationPlatformExport.Ews)
            {
                return false;
            }

            // A team exported as a Google space has no documents exported here.
            if (_user.ExportObjectType == UserType.Team && _user.ObjectType == UserType.GoogleSpace)
            {
                return false;
            }

            // Otherwise the account qualifies when CanMigrateDocuments allows it or it is a site
            // documents export.
            return _user.CanMigrateDocuments() || IsSiteDocumentsExport(_user);
        }

        private bool ShouldResolveSharingLinks()
        {
            // Sharing links are resolved only for Google imports with ProcessLinksParser set.
            return PlatformHelper.IsGoogleImport(_configuration.MigrationPlatformImport) && _user.ProcessLinksParser;
        }

        /// <summary>
        /// Resolves the OneDrive / SharePoint sharing links of the user
        /// </summary>
        internal void ResolveSharingLinks(UserConfiguration v, IUserStatistics statistics)
        {
            // The link identity is the team URL when the groups exporter has one, else the export
            // name; a new reader is built for it on every call.
            statistics.UpdateStatus("Processing Sharing Links...", MigrationState.InProgress);
            string userIdExport = ResolveLinkParserUserIdExport(v, _groupsExporter?.UnifiedGroupMicrosoftTeamUrl);
            IOneDriveServiceReader serviceReader = InvokeInitDocumentExporter(v, userIdExport, IsSharePointSiteScopedItem(v));
            IGraphService graphService = GetGraphService();
            // The Graph link resolver is assigned on the monitor before the parser, which receives
            // the same monitor, is created.
            if (_monitor != null)
            {
                _monitor.SharingLinkResolver = new GraphSharingLinkResolver(graphService);
            }

            // Drive IDs are passed as a delegate over an iterator, so the site and drive lookups
            // run only when the parser enumerates them; the using block disposes the parser even
            // when ExportDocuments throws.
            using (Office365LinksParser linksParser = new Office365LinksParser(
                       _configuration,
                       v,
                       statistics,
                       _monitor,
                       graphService,
                       () => GetSharingLinkDriveIds(serviceReader, graphService)))
            {
                linksParser.ExportDocuments();
            }
        }

        /// <summary>
        /// Each guard that fails logs a warning and ends the sequence with no IDs: missing
        /// authenticate URL, missing Graph service, unparsable host or path, no libraries, then
        /// site not found.
        /// </summary>
        private IEnumerable<string> GetSharingLinkDriveIds(IOneDriveServiceReader serviceReader, IGraphService graphService)
        {
            if (serviceReader?.Config?.AuthenticateUrl == null)
            {
                _logger.Warn("Sharing links skipped: no authenticate url");
                yield break;
            }

            if (graphService == null)
            {
                _logger.Warn("Sharing links skipped: no graph service");
                yield break;
            }

            // The authenticate URL is split into a host name and site path, which the Graph site
            // lookup below needs.
            O365GroupHelper.GetHostAndPath(serviceReader.Config.AuthenticateUrl, out string hostName, out string sitePath, false, false, true);
            if (string.IsNullOrEmpty(hostName) || string.IsNullOrEmpty(sitePath))
            {
                _logger.Warn("Sharing links skipped: could not parse {0}", serviceReader.Config.AuthenticateUrl);
                yield break;
            }

            // A library that could not be found is only logged; the scan continues with whatever
            // libraries were selected.
            IReadOnlyList<InternalSharePointList> libraries = SelectLibrariesToScan(serviceReader, _user.DocumentsPath, out string libraryNotFound);
            if (!string.IsNullOrEmpty(libraryNotFound))
            {
                _logger.Warn("Library not found: {0}", libraryNotFound);
            }

            if (libraries.Count == 0)
            {
                _logger.Warn("Sharing links skipped: no libraries to scan for {0}", serviceReader.Config.AuthenticateUrl);
                yield break;
            }

            Site site = graphService.Sites.GetSharePointSite(sitePath, hostName);
            if (string.IsNullOrEmpty(site?.Id))
            {
                _logger.Warn("Sharing links skipped: site not found for {0} {1}", hostName, sitePath);
                yield break;
            }

            // Only the id and sharePointIds fields are requested, which is all that matching
            // libraries to drives reads.
            List<Drive> drives = graphService.Sites.GetSiteSharePointDrives(site.Id, "id,sharePointIds");
            foreach (string driveId in MatchLibrariesToDriveIds(libraries, drives))
            {
                yield return driveId;
            }
        }

        /// <summary>
        /// Null-checks the reader at the call, then selects the libraries to scan for the given
        /// documents path.
        /// </summary>
        public static IReadOnlyList<InternalSharePointList> SelectLibrariesToScan(IOneDriveServiceReader serviceReader, string documentsPath, out string libraryNotFound)
        {
            ThrowIf.Argument.IsNull(serviceReader, nameof(serviceReader));
            return SelectLibraries(serviceReader, documentsPath, out libraryNotFound);
        }

        private static IReadOnlyList<InternalSharePointList> SelectLibraries(IOneDriveServiceReader serviceReader, string documentsPath, out string libraryNotFound)
        {
            // The out value stays empty unless the helper sets it, and a reader without libraries
            // returns an empty list without calling the helper.
            libraryNotFound = string.Empty;
            if (serviceReader.LibraryLists == null || serviceReader.LibraryLists.Count == 0)
            {
                return new List<InternalSharePointList>();
            }

            // A null result from the helper becomes an empty list, so callers can read Count
            // without a null check.
            return OneDriveHelper.LibrariesToProcess(documentsPath, serviceReader.LibraryLists, out libraryNotFound) ??
                   new List<InternalSharePointList>();
        }

        /// <summary>
        /// The argument checks run here, at the call, because the yielding code lives in a separate
        /// method; inside an iterator they would only run on the first MoveNext.
        /// </summary>
        public static IEnumerable<string> MatchLibrariesToDriveIds(IReadOnlyList<InternalSharePointList> librariesToProcess, IReadOnlyList<Drive> drives)
        {
            ThrowIf.Argument.IsNull(librariesToProcess, nameof(librariesToProcess));
            ThrowIf.Argument.IsNull(drives, nameof(drives));
            return EnumerateMatchingDriveIds(librariesToProcess, drives);
        }

        private static IEnumerable<string> EnumerateMatchingDriveIds(IReadOnlyList<InternalSharePointList> librariesToProcess, IReadOnlyList<Drive> drives)
        {
            // Yields drive IDs in library order, taking for each library the first drive whose
            // list ID matches. With libraries A and B and a drive only for B, only B's drive ID is
            // returned; null libraries are skipped.
            foreach (InternalSharePointList library in librariesToProcess)
            {
                if (library == null)
                {
                    continue;
                }

                // The comparison is an exact string match, so ListId must equal
                // library.Id.ToString() character for character, case included.
                string listId = library.Id.ToString();
                string driveId = drives.FirstOrDefault(d => d?.SharePointIds?.ListId == listId)?.Id;
                if (string.IsNullOrEmpty(driveId))
                {
                    _logger.Debug("No drive found for library {0} ({1})", library.Title, listId);
                    continue;
                }

                _logger.Debug("Library {0} ({1}) matched drive {2}", library.Title, listId, driveId);
                yield return driveId;
            }
        }

        private void ExportNotes(UserConfiguration v, IUserStatistics statistics, ExchangeFolderMigrator folderMigrator)
        {
            // Notes are exported only with ProcessNotes set and an Exchange WS or cloud storage
            // import.
            if (v.ProcessNotes)
            {
                if (_configuration.IsExchangeWsImport() || _configuration.IsCloudStorageImport())
                {
                    statistics.UpdateStatus("Processing Notes...", MigrationState.InProgress);
                    // The category manager is created and initialised on first need by notes,
                    // mail, calendar or tasks, and the user passed at that first creation is the
                    // one it keeps.
                    if (_categoryManager == null)
                    {
                        _categoryManager = new ExchangeCategoryManager(GetExchangeService(), v);
                        _categoryManager.Initialize();
                    }

                    _logger.Info("Exporting Notes...");
                    NotesExporter notesExporter = new NotesExporter(_configuration, GetExchangeService(), v, folderMigrator, _categoryManager);
                    notesExporter.ExportFolderNotes(statistics);
                    _monitor?.ProcessNotes(statistics);
                }
            }
        }

        /// <summary>
        /// A new mail exporter is built per call with the failed-item manager, and the monitor
        /// processes stored mail IDs once every listed folder has been exported.
        /// </summary>
        internal void ExportMailFolders(UserConfiguration v, IUserStatistics statistics, ExchangeFolderMigrator folderMigrator, List<ExchangeFolder> folders)
        {
            if (v.ProcessMail)
            {
                statistics.UpdateStatus("Processing Mail...", MigrationState.InProgress);
                if (_categoryManager == null)
                {
                    _categoryManager = new ExchangeCategoryManager(GetExchangeService(), v);
                    _categoryManager.Initialize();
                }

                _logger.Info("Exporting Mail Folders...");
                ExchangeMailExporter mailExporter = new ExchangeMailExporter(_configuration, GetExchangeService(), folderMigrator, v, _categoryManager, _monitor, GetFailedItemManager());
                mailExporter.ExportFolders(statistics, folders);
                _monitor?.ProcessStoredIds(statistics, MessageType.MailItem);
            }
        }

        internal void ExportUserItems(UserConfiguration v, IUserStatistics statistics)
        {
            // Out-of-office settings are applied with the primary address, with the export domain
            // appended when the name is not a valid address, then the signature, then the monitor
            // step.
            statistics.UpdateStatus("Processing User Settings...", MigrationState.InProgress);
            _logger.Info("Exporting User Settings...");
            UserSettingsImporter settingsImporter = new UserSettingsImporter(_configuration, GetExchangeService(), v);
            settingsImporter.ApplyOutOfOfficeSettings(statistics, ResolveArchiveMailboxPrimaryMailExport(v));
            settingsImporter.ApplySignatureSettings(statistics);
            _monitor?.ProcessUserItems(statistics);
        }

        internal void ExportCalendar(UserConfiguration v, IUserStatistics statistics, ExchangeFolderMigrator folderMigrator)
        {
            // Calendar export needs ProcessCalendar and shares the lazily created category manager
            // with the other item stages.
            if (v.ProcessCalendar)
            {
                statistics.UpdateStatus("Processing Calendar...", MigrationState.InProgress);
                if (_categoryManager == null)
                {
                    _categoryManager = new ExchangeCategoryManager(GetExchangeService(), v);
                    _categoryManager.Initialize();
                }

                _logger.Info("Exporting Calendar...");
                CalendarExporter calendarExporter = new CalendarExporter(_configuration, GetExchangeService(), v, folderMigrator, _categoryManager);
                calendarExporter.ExportCalendar(statistics);
                _monitor?.ProcessCalendar(statistics);
            }
        }

        internal void ExportContacts(UserConfiguration v, IUserStatistics statistics, ExchangeFolderMigrator folderMigrator)
        {
            // Contacts need ProcessContacts and, unlike the other item stages, do not use the
            // category manager.
            if (v.ProcessContacts)
            {
                statistics.UpdateStatus("Processing Contacts...", MigrationState.InProgress);
                _logger.Info("Exporting Contacts...");
                AddressBookExporter addressBookExporter = new AddressBookExporter(_configuration, GetExchangeService(), v, folderMigrator);
                addressBookExporter.ExportAddressBooks(statistics);
                _monitor?.ProcessContacts(statistics, false);
            }
        }

        internal void ExportTasks(UserConfiguration v, IUserStatistics statistics, ExchangeFolderMigrator folderMigrator)
        {
            // Task export needs ProcessTasks; ImportTasks on the exporter is the call that
            // performs the export.
            if (v.ProcessTasks)
            {
                statistics.UpdateStatus("Processing Tasks...", MigrationState.InProgress);
                if (_categoryManager == null)
                {
                    _categoryManager = new ExchangeCategoryManager(GetExchangeService(), v);
                    _categoryManager.Initialize();
                }

                _logger.Info("Exporting Tasks...");
                TasksExporter tasksExporter = new TasksExporter(_configuration, GetExchangeService(), v, folderMigrator, _categoryManager);
                tasksExporter.ImportTasks(statistics);
                _monitor?.ProcessTasks(statistics);
            }
        }

        /// <summary>
        /// Exports the OneDrive / SharePoint documents and the team channel shared files
        /// </summary>
        /// <param name="statistics">statistics<see cref="IUserStatistics"/></param>
        /// <param name="failedItemsOnly">indicates only the failed items are exported</param>
        internal void ExportOneDriveFiles(IUserStatistics statistics, bool failedItemsOnly)
        {
            // Exports the account's main library first, then for teams every channel's shared
            // files; the finally block runs its clean-up whichever way the method ends.
            statistics.UpdateStatus("Processing Documents...", MigrationState.InProgress);
            _logger.Info("Processing Documents...");
            // The same rule as ResolveLinkParserUserIdExport: the team URL when present, otherwise
            // the export name.
            string export =
                string.IsNullOrEmpty(_groupsExporter?.UnifiedGroupMicrosoftTeamUrl) ?
                    _user.ExportName :
                    _groupsExporter?.UnifiedGroupMicrosoftTeamUrl;

            try
            {
                if (_user.ExportObjectType == UserType.General ||
                    _user.ExportObjectType == UserType.Group ||
                    _user.ExportObjectType == UserType.Team ||
                    IsSiteDocumentsExport(_user))
                {
                    // The reader is reused across calls unless none exists or the migration has
                    // multiple sources, in which case it is rebuilt on each call.
                    if (_oneDriveExporter == null ||
                        PlatformHelper.IsMultipleSourceMigration(_configuration, _user))
                    {
                        _oneDriveExporter = InvokeInitDocumentExporter(_user, export, IsSiteDocumentsExport(_user) || IsGroupDocumentsExport(_user));
                    }

                    // Export goes ahead when the URL was not exported yet, where an empty URL
                    // never counts as exported, or when the URL is non-empty and multiple sources
                    // are allowed. A second call with the same URL and single source is skipped
                    // with a debug entry.
                    if (!IntegratedAlreadyExported(_oneDriveExporter.ServiceTargetUrl) ||
                        !string.IsNullOrEmpty(_oneDriveExporter.ServiceTargetUrl) && _configuration.IsMultipleSourceAllowed)
                    {
                        if (_monitor == null)
                        {
                            throw new SharePointExporterException("Monitor is required");
                        }

                        // The batch manager comes from the factory for the false flag and the
                        // exporter from the factory for the true flag; both factories are cached.
                        IExportBatchManager batchManager =
                            GetOneDriveSharePointObjectFactory(false)
                                .CreateExportBatchManager(_user, maxPackageSize: 262144000L, maxPackageItems: 250);
                        IOneDriveExporter oneDriveExporter =
                            GetOneDriveSharePointObjectFactory(true)
                                .CreateOneDriveExporter(
                                    _user,
                                    statistics,
                                    _oneDriveExporter,
                                    _monitor,
                                    batchManager,
                                    GetFailedItemManager(),
                                    null,
                                    false);

                        if (oneDriveExporter == null)
                        {
                            throw new SharePointExporterException("OneDrive Exporter is required");
                        }

                        InvokeDocumentExporter(oneDriveExporter, failedItemsOnly);
                        _monitor?.ProcessStoredIds(statistics, MessageType.SitesList);

                        if (PlatformHelper.IsGoogleImport(_configuration.MigrationPlatformImport) &&
                            _configuration.NotifySharingLinkMembers)
                        {
                            this.NotifyUserSharedLinkMembers();
                        }

                        // The URL is recorded only after the export and any notifications
                        // complete, so an exception leaves it unrecorded and a later call exports
                        // it again; the set ignores case.
                        _integratedSitesAlreadyExported.Add(_oneDriveExporter.ServiceTargetUrl);
                    }
                    else
                    {
                        _logger.Debug("Skipped because integrated library already exported: {0}",
                            _oneDriveExporter.ServiceTargetUrl);
                    }
                }
                
                // Accounts other than teams return here after the main library, and the finally
                // block still runs.
                if (_user.ExportObjectType != UserType.Team)
                {
                    _logger.Debug(
                        "Team Shared Files skipped, export object type: {0} has no team file data; skipped for source {1}",
                        _user.ExportObjectType,
                        "N/A");
                    return;
                }

                // Each channel's file location is read for the team's import name.
                foreach (InternalChannelFileSystemInfo channelFileSystemInfo in ChannelFileSystemInfoHelper.GetChannelsFileSystemInfo(_configuration, _user.ImportName))
                {
                    if (channelFileSystemInfo == null)
                    {
                        _logger.Debug("Team Shared Files. {msg}", "Nothing to migrate");
                        continue;
                    }

                    // A shared or private channel without a destination URL is skipped; channels
                    // with a destination are exported even when shared or private.
                    if (string.IsNullOrEmpty(channelFileSystemInfo.DestinationWebUrl) &&
                        channelFileSystemInfo.IsSharedOrPrivate)
                    {
                        _logger.Debug("Team Shared Files. {msg} {id}", "Skipping shared or private channel", channelFileSystemInfo.Id);
                        continue;
                    }

                    // An invalid source URL throws and abandons the remaining channels; the
                    // finally block still runs.
                    if (!StringUtil.IsValidUrl(channelFileSystemInfo.SourceWebUrl))
                    {
                        throw new SharePointExporterException($"Invalid URL, for {channelFileSystemInfo.SourceWebUrl} not migrated. Please " +
                                                              "make sure you have configured this Channel with a " +
                                                              "valid Site reference in your export (e.g. https://tenant.sharepoint.com/sites/teamsite)");
                    }

                    if (!IntegratedAlreadyExported(channelFileSystemInfo.SourceWebUrl))
                    {
                        // Each channel gets its own reader, built with the channel's source URL as
                        // the identity.
                        IOneDriveServiceReader channelFileReader = InvokeInitDocumentExporter(_user, channelFileSystemInfo.SourceWebUrl, IsSiteDocumentsExport(_user) || IsGroupDocumentsExport(_user));

                        if (channelFileReader == null)
                        {
                            _logger.Debug("Team Shared Files. {msg}", "Skipped because reader is null");
                            continue;
                        }

                        statistics.UpdateStatus("Processing Documents...", MigrationState.InProgress);
                        IExportBatchManager batchManager =
                            GetOneDriveSharePointObjectFactory(true)
                            .CreateExportBatchManager(_user, maxPackageSize: 262144000L, maxPackageItems: 250);

                        if (batchManager == null)
                        {
                            _logger.Debug("Team Shared Files. {msg}", "Skipped because batch manager is null");
                            continue;
                        }

                        // The destination URL and the shared or private flag are passed so the
                        // exporter targets the channel's own location.
                        IOneDriveExporter shareChannelFileExporter =
                            GetOneDriveSharePointObjectFactory(true)
                            .CreateOneDriveExporter(
                                _user,
                                statistics,
                                channelFileReader,
                                _monitor,
                                batchManager,
                                GetFailedItemManager(), 
                                channelFileSystemInfo.DestinationWebUrl,
                                channelFileSystemInfo.IsSharedOrPrivate);

                        if (shareChannelFileExporter == null)
                        {
                            throw new SharePointExporterException("OneDrive Exporter is required for Team After Migration");
                        }

                        InvokeDocumentExporter(shareChannelFileExporter, failedItemsOnly);
                        // The destination URL is handed to the monitor as the hostname parameter
                        // when it processes the stored IDs for this channel.
                        Dictionary<string, object> parameters = new Dictionary<string, object>() { { "hostname", channelFileSystemInfo.DestinationWebUrl } };
                        _monitor?.ProcessStoredIds(statistics, MessageType.SitesList, parameters);
                        _integratedSitesAlreadyExported.Add(channelFileSystemInfo.DestinationWebUrl);

                        if (PlatformHelper.IsGoogleImport(_configuration.MigrationPlatformImport) &&
                            _configuration.NotifySharingLinkMembers)
                        {
                            this.NotifyUserSharedLinkMembers();
                        }
                    }
                }
            }
            finally
            {
                // With the migration API export on, the export container for the user's node is
                // deleted whether the export succeeded, threw or returned early.
                if (_configuration.SharePointOnlineMigrationApiExport)
                {
                    GetOneDriveSharePointObjectFactory(true).DeleteMigrationApiExportContainer(_user.NodeId);
                }
            }
        }

        private void InvokeDocumentExporter(IOneDriveExporter shareChannelFileExporter, bool failedItemsOnly)
        {
            // Runs the exporter with a null first argument, so only the failed-items flag changes
            // what is processed.
            shareChannelFileExporter.Process(null, failedItemsOnly);
        }

        /// <summary>
        /// Exports the team's plans
        /// </summary>
        /// <param name="v">v<see cref="UserConfiguration"/></param>
        /// <param name="statistics">statistics<see cref="IUserStatistics"/></param>
        internal void ExportTeamsPlanner(UserConfiguration v, IUserStatistics statistics)
        {
            // The flag is checked again because this internal method can be called directly;
            // without a monitor or groups exporter the status is updated but no plans are
            // exported.
            if (_configuration.ExportTeamsPlanner)
            {
                statistics.UpdateStatus("Processing Team Plans...", MigrationState.InProgress);

                if (_monitor != null && this._groupsExporter != null)
                {
                    // The planner exporter is built once and cached, and plans are read for the
                    // groups exporter's group ID.
                    this.CreatePlannerExporter(statistics, v)
                        .ExportTeamPlans(
                            this._groupsExporter.GroupId);
                }
            }
        }

        /// <summary>
        /// Obtains a user's channel tabs
        /// </summary>
        /// <param name="v">v<see cref="UserConfiguration"/></param>
        /// <param name="statistics">statistics<see cref="IUserStatistics"/></param>
        internal void ExportTeamChannelTabs2(UserConfiguration v, IUserStatistics statistics)
        {
            // Mirrors the planner stage: the flag is checked, the status is updated, and tabs are
            // exported only when a monitor and groups exporter exist.
            if (_configuration.ExportTeamChannelTabs)
            {
                statistics.UpdateStatus("Processing Team Tabs...", MigrationState.InProgress);

                if (_monitor != null && this._groupsExporter != null)
                {
                    this.CreateChannelTabExporter(statistics, v)
                        .ExportTeamChannelTabs(
                            this._groupsExporter.GroupId);
                }
            }
        }

        /// <summary>
        /// Integrated Migrated Already
        /// </summary>
        /// <param name="v"><see cref="string"/></param>
        /// <returns><see cref="bool"/></returns>
        private bool IntegratedAlreadyExported(string v)
        {
            // A null or empty URL never counts as exported; otherwise the lookup ignores case.
            return !string.IsNullOrEmpty(v) &&
                   this._integratedSitesAlreadyExported.Contains(v);
        }

        private void FinalizeChatImportMode(IUserStatistics statistics)
        {
            // Finalisation requires Graph authentication for the export and throws with the
            // current method in the message otherwise.
            if (this._configuration.ExchangeWsAuthenticationMethodExport !=
                ExchangeWSAuthenticationMethod.Office365GraphAuthentication)
            {
                throw new ExchangeWSExporterException(
                    $"ExchangeWsAuthenticationMethodExport must be Office365GraphAuthentication, is currently {this._configuration.ExchangeWsAuthenticationMethodExport}");
            }

            // The groups exporter is created on first need from the factory chosen by
            // ProcessDocuments, with a null user treated as false.
            if (this._groupsExporter == null)
            {
                this._groupsExporter =
                    this.GetOneDriveSharePointObjectFactory(_user?.ProcessDocuments ?? false)
                        .CreateO365GroupExporterHelper();
            }

            // The group is processed for the current user with the shared monitor.
            this._groupsExporter.ProcessGroup(statistics, this._user, this._monitor);
        }

        /// <summary>
        /// Processes groups an get their teams urls
        /// </summary>
        private void ExportGroupTeamUrls()
        {
            // Needs the same Graph authentication and the same lazily created groups exporter as
            // finalisation before asking for the group's URL.
            if (this._configuration.ExchangeWsAuthenticationMethodExport !=
                ExchangeWSAuthenticationMethod.Office365GraphAuthentication)
            {

                throw new ExchangeWSExporterException(
                    $"ExchangeWsAuthenticationMethodExport must be Office365GraphAuthentication, is currently {this._configuration.ExchangeWsAuthenticationMethodExport}");
            }

            if (this._groupsExporter == null)
            {
                this._groupsExporter =
                    this.GetOneDriveSharePointObjectFactory(_user?.ProcessDocuments ?? false)
                        .CreateO365GroupExporterHelper();
            }

            this._groupsExporter.ExportGroupUrl(this._user);
        }

        /// <summary>
        /// Process Exchange Group and Team Site Emails
        /// </summary>
        /// <param name="v"><see cref="UserConfiguration"/></param>
        /// <param name="statistics"><see cref="IUserStatistics"/></param>
        private void ExportChannelMessages(IUserStatistics statistics, UserConfiguration v)
        {
            // The status is updated even when the conditions below stop the export.
            statistics.UpdateStatus("Processing Conversation...", MigrationState.InProgress);

            if (this._monitor != null && this._groupsExporter != null && this.CanExportChatMessages())
            {
                // Missing document processing or document ID recording only causes a warning; the
                // messages are still exported.
                if (!this._configuration.RecordDocumentIds || !v.ProcessDocuments)
                {
                    const string msg = "Processing Teams Without Document Processing : {0}. Link parser's document ids will not be resolved";
                    _logger.Warn(msg, this._user.ExportName);
                }

                // Channel messages are read for the groups exporter's group ID through the cached
                // team message exporter.
                this.CreateTeamMessageExporter(statistics, v, this.GetGraphService())
                    .ExportChannelMessages(this._groupsExporter.GroupId);
            }
        }

        /// <summary>
        /// Determines whether chat messages may be exported
        /// </summary>
        private bool CanExportChatMessages()
        {
            // The && binds tighter than ||, so this is true when a message type other than None is
            // set, when direct Teams migration is on, or when a Team is exported as a Google
            // space.
            return _configuration.ExportChannelMessageType != ExportChatMessage.None ||
                   _configuration.TeamsDirectMigration ||
                   _user.ExportObjectType == UserType.Team && _user.ObjectType == UserType.GoogleSpace;
        }

        /// <summary>
        /// Notifies members that have been shared a OneDrive document or document link
        /// </summary>
        private void NotifyUserSharedLinkMembers()
        {
            // Every failure in the notification step is logged here and never reaches the caller,
            // so documents export carries on.
            try
            {
                if (!this._configuration.NotifySharingLinkMembers)
                {
                    return;
                }

                // Notification records are read from storage kept per import name.
                IDbAccess userUploadAccess = DbAccessFactory.Create(
                    this._configuration, typeof(InternalSharingLinkNotification), this._user.ImportName);

                List<InternalSharingLinkNotification> sharedLinkMembers =
                    userUploadAccess.GetObjects<InternalSharingLinkNotification>();

                // With no stored records the method returns before any email service is created.
                if (sharedLinkMembers == null || !sharedLinkMembers.Any())
                {
                    _logger.Trace("No users to be notified for -ve 'ignore_or_exclude_processed_legacy_links'");
                    return;
                }

                GoogleEmailSendService emailSendService = new GoogleEmailSendService();

                string emailSubject = "You Have Been Asked to Collaborate on an Item";
                // The {0} placeholder is filled with each recipient's list of shared files by
                // string.Format.
                string messageBody =
                    "Hey there! I thought you'd like to know that documents have been shared following a migration. The next time you sync your Google account these documents will be available to you in your Drive account." +
                    Environment.NewLine + Environment.NewLine + "Following is a list of shared documents by user:" +
                    Environment.NewLine + Environment.NewLine +
                    "{0}";

                // Records are grouped by SharingUserEmail, and each group's key is the address
                // that receives the email.
                foreach (IGrouping<string, InternalSharingLinkNotification> sharingLinkGroup in sharedLinkMembers.GroupBy(v => v.SharingUserEmail))
                {
                    try
                    {
                        // Distinct removes only records equal under the record type's own
                        // equality; two files give "<p>A: urlA</p>&nbsp;<p>B: urlB</p>".
                        string sharedLinks =
                            string.Join("&nbsp;", sharingLinkGroup.Distinct().Select(v =>
                                $"<p>{v.FileTitle}: {v.FileUrl}</p>"));
                        string body = string.Format(messageBody, sharedLinks);

                        Email email = new Email
                        {
                            Subject = emailSubject,
                        };

                        // The plain text part removes the paragraph tags and the HTML part wraps
                        // the whole body in one more paragraph.
                        email.SetTextBody(body.Replace("<p>", string.Empty).Replace("</p>", string.Empty),
                            "text/plain");
                        email.SetHtmlBody(
                            "<p>" + body + "</p>");
                        string destinationUserEmail = sharingLinkGroup.Key;
                        email.AddTo(string.Empty, destinationUserEmail);
                        emailSendService.SendEmail(this._configuration, email);
                    }
                    catch (Exception e)
                    {
                        // A failure for one recipient is logged and the loop moves on to the next
                        // group.
                        _logger.Error(e, "Notifying User {0}", sharingLinkGroup.Key);
                    }
                }

                // The stored records are cleared once every group has been attempted, whether or
                // not its email was sent.
                userUploadAccess.Clear();
            }
            catch (Exception e)
            {
                _logger.Error(e, "Notifying Users");
            }
        }

        /// <summary>
        /// Determines if the user is a team or a group
        /// </summary>
        private bool IsTeamOrGroup()
        {
            // Returns false when no user is set, otherwise whether the export type is Team or
            // Group.
            if (_user == null)
            {
                return false;
            }

            return _user.ExportObjectType == UserType.Team || _user.ExportObjectType == UserType.Group;
        }

        /// <summary>
        /// Exports the failed mail items and documents of the user
        /// </summary>
        protected override void ProcessAccountFailedItems(IUserStatistics statistics)
        {
            // The failed-items pass authenticates with the same per-user arguments as
            // ProcessAccount, since it runs against the same mailbox.
            ExchangeServiceResolverArgs archiveAdminResolverArgs =
                ExchangeServiceResolverArgs.FromConfigurationForUserExport(_configuration, _user);

            Init(archiveAdminResolverArgs, IsSiteDocumentsExport(_user));

            // Failed mail items use the same conditions as the main mail stage, but no folder
            // migrator is built.
            if (_user.ProcessMail && this._isChatOrTeamUser && !IsSiteDocumentsExport(_user))
            {
                if (_user.ObjectType == UserType.General ||
                    _user.ObjectType == UserType.GooglePublicFolder ||
                    _user.ObjectType == UserType.Group ||
                    _user.ObjectType == UserType.Team)
                {
                    this.ProcessCompletedMailFolderItems(statistics);
                }
            }

            // Failed documents use the same gate as the main documents stage.
            if (ShouldExportOneDriveFiles())
            {
                this.ProcessDocumentItems(statistics);
            }
        }

        private void ProcessDocumentItems(IUserStatistics statistics)
        {
            // Calls the main document export with failedItemsOnly set, so the same library,
            // channel and clean-up steps apply.
            ExportOneDriveFiles(statistics, true);
        }

        private void ProcessCompletedMailFolderItems(IUserStatistics statistics)
        {
            // The mail exporter gets no folder migrator, and the category manager is null unless
            // an earlier stage on this instance created it.
            ExchangeMailExporter mailExporter = new ExchangeMailExporter(
                this._configuration,
                this.GetExchangeService(),
                null,
                this._user,
                this._categoryManager,
                this._monitor,
                this.GetFailedItemManager());

            mailExporter.ExportFailedEmails(statistics);
            _monitor?.ProcessStoredIds(statistics, MessageType.MailItem);
        }

        private ITeamPlannerExporter CreatePlannerExporter(IUserStatistics statistics, UserConfiguration v)
        {
            // The planner exporter is built once; later calls return it whatever statistics or
            // user they pass.
            return _plannerExporter ?? (_plannerExporter =
                new TeamPlannerExporter(_configuration, _monitor, statistics, v, _user.ImportName, GetGraphService()));
        }

        private ITeamChannelTabExporter CreateChannelTabExporter(IUserStatistics statistics, UserConfiguration v)
        {
            // The tab exporter is cached the same way and is built with the current user's import
            // name.
            return _teamChannelTabExporter ?? (_teamChannelTabExporter =
                new TeamChannelTabExporter(_configuration, _monitor, statistics, v, _user.ImportName, GetGraphService()));
        }

        /// <summary>
        /// Creates a OneDriveSharePointObjectFactory that is initialised with a Export Configuration
        /// </summary>
        /// <returns>OneDriveSharePointObjectFactory</returns>
        public IOneDriveSharePointObjectFactory GetOneDriveSharePointObjectFactory(bool checkIsSharePointTestShouldRun = false)
        {
            // One factory is kept per flag value, so at most two exist, each created on first
            // request.
            if (_oneDriveSharePointObjectFactories.TryGetValue(checkIsSharePointTestShouldRun, out var factory))
            {
                return factory;
            }

            factory = new OneDriveSharePointObjectFactory(
                new ConfigurationResolver(
                    this._configuration,
                    Direction.Export,
                    checkIsSharePointTestShouldRun));
            _oneDriveSharePointObjectFactories.Add(checkIsSharePointTestShouldRun, factory);
            return factory;
        }

        /// <summary>
        /// Graph Service
        /// </summary>
        /// <param name="checkIsSharePointTestShouldRun">Http call test prior to connection</param>
        /// <returns>see <see cref="IGraphService"/></returns>
        public IGraphService GetGraphService(bool checkIsSharePointTestShouldRun = false)
        {
            // The Graph service is cached after the first call, so the flag only matters on that
            // first call and later calls get the same instance.
            return this._graphService ?? (this._graphService =
                this.GetOneDriveSharePointObjectFactory(checkIsSharePointTestShouldRun).CreateGraphService());
        }
    }
}
