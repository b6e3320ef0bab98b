using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using MelveVia.Migrate.Migration.Core.Groups;
using Interop.GroupwareTypeLibrary;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace MelveVia.Migrate.Migration.GroupWise
{
    /// <summary>
    /// User export using GroupWise
    /// </summary>
    [Obfuscation(Feature = "virtualization", Exclude = false)]
    public class GroupWiseUserExporter : UserExporterBase
    {
        private readonly GroupWiseTrustedConnection _trustedConnection;
        private bool _systemAddressBook;

        static GroupWiseUserExporter()
        {
            // The logger is static and shared by all exporter instances, including the static
            // GetGroupWiseUsers.
            _logger = LogManager.GetLogger("GroupWiseUserExporter");
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="configuration">configuration for export</param>
        public GroupWiseUserExporter(Configuration configuration)
            : base(configuration)
        {
            // A single trusted connection is created per exporter and reused for every login and
            // for reading the last login error.
            _trustedConnection = new GroupWiseTrustedConnection(_configuration.GroupWiseTrustedAppName, _configuration.GroupWiseTrustedAppKey);
        }

        #region UserExporterBase implementation

        /// <summary>
        /// Process a users account. Exports signature and mail, calendar, checklist and contact items according to configuration settings.
        /// </summary>
        /// <param name="statistics">statistics class to update for the user</param>
        /// <exception cref="System.Exception"/>
        protected override void ProcessAccount(IUserStatistics statistics)
        {
            Account8 account = null;

            try
            {
                //stores ids of all exported messages for use by other account types
                HybridSet<string> exportedIds = new HybridSet<string>(true);

                // Resources end with a warning before any login, so no connection is opened for
                // them.
                if (_user.ObjectType == UserType.Resource)
                {
                    statistics.UpdateStatus("Warning: External entities cannot be migrated", MigrationState.Warning);
                    return;
                }

                if (((_user.ExportObjectType == UserType.Group) ||
                    (_user.ExportObjectType == UserType.ExternalGroup)))
                {
                    // External groups go to the group helper and return early. There is no trusted
                    // login and no mailbox export for them.
                    if (_user.ObjectType == UserType.ExternalGroup)
                    {
                        ProcessGroup(statistics);
                        return;
                    }
                }

                try
                {
                    // In system address book mode, the login uses the configured GroupwiseUserName
                    // instead of the user being migrated, because there is no user mailbox to
                    // open.
                    account = LoginTrusted(_configuration.GroupWiseServerAddress, _configuration.GroupWiseServerPort, 
                        _systemAddressBook ? _configuration.GroupwiseUserName : _user.ExportName);
                }
                catch (Exception ex)
                {
                    // For GroupWise2012 and later platforms, the login error code from the trusted
                    // connection is added to the message in hex (e.g. 255 becomes "FF"). Earlier
                    // platforms rethrow the original exception unchanged.
                    if (_configuration.MigrationPlatform >= MigrationPlatformExport.GroupWise2012)
                    {
                        int error = _trustedConnection.GetLoginError();
                        throw new GroupWiseExporterException($"{ex.Message} Code: {error.ToString("X")}");
                    }
                    else
                        throw;
                }

                if (!_systemAddressBook)
                {
                    _logger.Info("Getting all GroupWise users for name resolution");
                    statistics.UpdateStatus("Preparing Migration Data", MigrationState.Processing);
                    GetGroupWiseUsers(_configuration, account, _user.ImportName);
                }

                //In the case of system address book there is no user
                if (_systemAddressBook)
                {
                    ExportContacts(account, statistics, true);
                    if (_monitor != null)
                        _monitor.ProcessContacts(statistics, true);
                }
                else
                {
                    if ((_configuration.ArchiveMigration == ArchiveMigration.Primary) ||
                        (_configuration.ArchiveMigration == ArchiveMigration.Both))
                    {
                        // The same exportedIds set is passed to the primary and the archive pass,
                        // so with ArchiveMigration.Both the archive pass sees every id the primary
                        // pass recorded.
                        ProcessAccount(account, statistics, false, ref exportedIds);
                    }

                    //only attempt archive export if option is set. Default archive in Groupwise will fail
                    if ((_configuration.ArchiveMigration == ArchiveMigration.Archive) ||
                        (_configuration.ArchiveMigration == ArchiveMigration.Both))
                    {
                        //export archive
                        ProcessArchive(account, statistics, ref exportedIds);
                    }
                }
            }
            finally
            {
                //GIAT-7466 release the COM object to fix .dll lock
                ComObjectReleaseUtil.Release(ref account);
            }
        }

        /// <summary>
        /// Process items that failed to export on first pass.
        /// </summary>
        /// <param name="statistics">user statistics to update</param>
        /// <exception cref="System.Exception"/>
        protected override void ProcessAccountFailedItems(IUserStatistics statistics)
        {
            // Retrying failed items is not supported for this source.
            ProcessFailedItemsNotSupported();
        }

        #endregion
        /// <summary>
        /// Checks proceed platform migration
        /// </summary>
        /// <param name="user"></param>
        /// <param name="statistics"></param>
        /// <exception cref="Exception"></exception>
        protected override void CheckProceedPlatformMigration(UserConfiguration user, IUserStatistics statistics)
        { 
        }

        /// <summary>
        /// Process a user
        /// </summary>
        /// <param name="user">user</param>
        /// <returns>export result</returns>
        [Obfuscation(Feature = "virtualization", Exclude = false)]
        public override ResultStatus Process(UserConfiguration user)
        {
            // The flag is set on every call, before base.Process, so each user's run uses the
            // current MigrationPlatform and not a value left over from an earlier user on this
            // exporter.
            _systemAddressBook = (_configuration.MigrationPlatform == MigrationPlatformExport.GroupWiseSystemAddressBook);

            return base.Process(user);
        }

        #region Private helpers

        /// <summary>
        /// Trusted login
        /// </summary>
        /// <param name="serverAddress">server address</param>
        /// <param name="serverPort">server port</param>
        /// <param name="userName">user name</param>
        /// <returns>a logged in account object</returns>
        /// <exception cref="GroupWiseExporterException"/>
        /// <exception cref="Exception"/>
        private Account8 LoginTrusted(string serverAddress, int serverPort, string userName)
        {
            // Checked before the command line is built, because serverAddress is concatenated into
            // it.
            if ((_user == null) || (serverAddress == null))
                throw new GroupWiseExporterException("user and serverAddress must both be provided");

            // For example, address "gw1" and port 1677 give "/ipa-gw1 /ipp-1677".
            string commandLine = "/ipa-" + serverAddress + " " + "/ipp-" + serverPort.ToString();

            _logger.Debug("Logging in user {UserImportName} with username {UserName} command line {CommandLine}", _user.ImportName, userName, commandLine);

            Account8 account = _trustedConnection.LoginTrusted(userName, commandLine);

            _logger.Debug("User {UserImportName} logged in", _user.ImportName);

            return account;
        }

        /// <summary>
        /// Gets GroupWise user information available within the Gateway domain.
        /// </summary>
        /// <param name="configuration">configuration settings to use</param>
        /// <param name="account">groupwise account instance</param>
        /// <param name="userId">User id to get user list for</param>
        /// <returns></returns>
        public static List<GroupWiseUser> GetGroupWiseUsers(Configuration configuration, Account8 account, string userId)
        {
            List<GroupWiseUser> groupWiseUserList = null;

            GroupWiseService groupWiseService = new GroupWiseService();

            bool bIsResourceMigrationAllowed = PlatformHelper.IsResourceMigrationAllowed(configuration.MigrationPlatformImport);

            // On GroupWise2014 only the REST user list is tried. If it fails, the list stays null
            // and there is no address book fallback in this branch.
            if (configuration.MigrationPlatform == MigrationPlatformExport.GroupWise2014)
            {
                try
                {
                    groupWiseUserList = groupWiseService.GetGroupWise2014UserList(configuration, bIsResourceMigrationAllowed);
                }
                catch (Exception ex)
                {
                    _logger.Warn("Unable to get GroupWise user list via Admin REST API. Message was: {ExMessage}", ex.Message);
                    groupWiseUserList = null;
                }
            }
            //If configuration specifies to get users from the system address book then use the address book account, otherwise
            //use the GW Admin API. We must just default back to the address book so that migrations will never fail if we 
            //can't get a user list!
            else
            {
                if (!configuration.GroupWiseUsersFromSystemAddressBook)
                {
                    //GIAT-6272 this should avoid the issue with the connection password when getting users
                    try
                    {
                        if (!string.IsNullOrEmpty(configuration.GroupwiseAdminDomainPath))
                            groupWiseService.Connect(configuration.GroupwiseAdminDomainPath);
                        else
                            groupWiseService.ConnectByDN(configuration.GroupWiseDomain, configuration.GroupWiseTreeName);
                        groupWiseUserList = groupWiseService.GetGroupWiseUserList(bIsResourceMigrationAllowed);
                    }
                    catch (Exception ex)
                    {
                        _logger.Warn("Unable to get GroupWise user list via Admin API, retrying with Address Book. Message was: {ExMessage}", ex.Message);
                        groupWiseUserList = null;
                    }
                }
                // Reached when the Admin API failed or was skipped because
                // GroupWiseUsersFromSystemAddressBook is set. It needs a logged-in account; with a
                // null account the list stays null.
                if (groupWiseUserList == null)
                {
                    if (account != null)
                    {
                        try
                        {
                            groupWiseUserList = groupWiseService.GetGroupWiseUserListAddressBook(configuration, account);
                        }
                        catch (Exception ex)
                        {
                            _logger.Warn("Unable to get GroupWise user list via Address Book, Configuration settings will be used. Message was: {ExMessage}", ex.Message);
                            groupWiseUserList = null;
                        }
                    }
                }
            }

            // Every user in the list is appended to the shared UserCache. When all sources failed,
            // nothing is added and null is returned.
            if (groupWiseUserList != null)
            {
                foreach (GroupWiseUser gwUser in groupWiseUserList)
                {
                    UserCache.AllUsers.Add(GroupWiseUser.ToUserConfiguration(configuration, gwUser));
                }
            }

            // May be null. Callers must handle a missing list. ProcessAccount ignores the result
            // and relies on UserCache.
            return groupWiseUserList;
        }

        /// <summary>
        /// Process archive account
        /// </summary>
        /// <param name="account">account</param>
        /// <param name="statistics">statistics</param>
        /// <param name="exportedIds">exported message ids (for display list)</param>
        /// <exception cref="GroupWiseExporterException"/>
        /// <exception cref="Exception"/>
        private void ProcessArchive(Account8 account, IUserStatistics statistics, ref HybridSet<string> exportedIds)
        {
            string archivePath = _user.ArchivePath;
            if (!string.IsNullOrEmpty(archivePath))
            {
                _logger.Debug("Account has archive path, attempting to process archive");

                _logger.Debug("Checking archive path: {ArchivePath}", archivePath);

                //GIAT-6272 check archive path
                if (!Directory.Exists(archivePath))
                {
                    _logger.Error("Unable to access archive path, please ensure that the path is available.");

                    throw new GroupWiseExporterException(string.Format("Unable to access archive path: {0}", archivePath));
                }
            }
            else
                _logger.Debug("Account has no archive path, attempting default.");

            Account8 archiveAccount = null;
            try
            {
                // An empty or null archive path asks GroupWise for the default archive by passing
                // string.Empty. Otherwise the checked path is used.
                archiveAccount = (string.IsNullOrEmpty(archivePath)) ? (Account8)((DIGWAccount8)account).GetArchiveAccount(string.Empty) : (Account8)((DIGWAccount8)account).GetArchiveAccount(archivePath);

                ProcessAccount(archiveAccount, statistics, true, ref exportedIds);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Unable to process archive for path: {ArchivePath}", archivePath);

                // Any failure while opening or exporting the archive is rethrown as
                // GroupWiseExporterException with the inner message. The archive account is still
                // released in finally.
                throw new GroupWiseExporterException("Unable to export archive. " + ex.Message);
            }
            finally
            {
                ComObjectReleaseUtil.Release(ref archiveAccount);
            }
        }

        /// <summary>
        /// Process account account
        /// </summary>
        /// <param name="account">account</param>
        /// <param name="statistics">statistics</param>
        /// <param name="archive">true if processing archive, otherwise false</param>
        /// <param name="exportedMessageIds">exported message ids (for display list)</param>
        /// <exception cref="System.Exception"/>
        private void ProcessAccount(Account8 account, IUserStatistics statistics, bool archive, ref HybridSet<string> exportedMessageIds)
        {
            if (archive)
                _logger.Info("Processing archive account");
            else
                _logger.Info("Processing account");

            _logger.Info("Items to process, mail: {0}, calendar: {1}, contacts: {2}",
                _user.ProcessMail.ToString(), _user.ProcessCalendar.ToString(), _user.ProcessContacts.ToString());

            statistics.UpdateStatus("Starting Export", MigrationState.Processing);

            // Signature, delegates and rules are exported only for primary users, and they run
            // again in the archive pass when both passes run.
            if (_user.ObjectType == UserType.Primary)
            {
                // Settings are exported before mail, so a settings failure ends the pass before
                // any mail is exported.
                ExportUserSettings(account, statistics);
                if (_monitor != null)
                    _monitor.ProcessUserItems(statistics);
            }

            if (_user.ProcessMail)
            {
                // Mail is exported only for primary users and external groups, even when
                // ProcessMail is set.
                if ((_user.ObjectType == UserType.Primary) || (_user.ObjectType == UserType.ExternalGroup))
                {
                    _logger.Info("Processing mail");
                    ExportMessages(account, statistics, ref exportedMessageIds, archive);
                }
            }

            // GIAT-7254 We forked & switch to Google Groups if admin setting says so, we should skip processing Calendar, Contacts etc.
            if (_configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleGroup && _user.IsGroupOrPublicFolder())
            {
                _logger.Info("Migrating to Google Group, processing mail only");
                return; // GIAT-7254 Early exit
            }

            // GIAT-7810 We migrate to Google Vault, should skip processing Calendar, Contacts etc.
            if (_configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleVault)
            {
                _logger.Info("Migrating to Google Vault, processing mail only");
                return;
            }

            //No contacts and calendar for archive
            if (!archive)
            {
                if ((_user.ObjectType == UserType.Primary) && ((_user.ProcessContacts)))
                {
                    _logger.Info("Processing contacts");
                    ExportContacts(account, statistics, false);
                    if (_monitor != null)
                        _monitor.ProcessContacts(statistics, false);
                }
            }

            //stores ids of all exported events and meetings
            HybridSet<string> exportedIds = new HybridSet<string>(true);
            if (_user.ProcessCalendar)
            {
                _logger.Info("Processing calendar");
                ExportCalendars(account, statistics, archive, ref exportedIds);
                if (_monitor != null)
                    _monitor.ProcessCalendar(statistics);
            }

            if (_user.ProcessTasks)
            {
                // Tasks are exported only for primary users.
                if (_user.ObjectType == UserType.Primary)
                {
                    _logger.Info("Processing tasks");
                    ExportTasks(account, statistics, archive, ref exportedIds);
                    if (_monitor != null)
                        _monitor.ProcessTasks(statistics);
                }
            }
        }

        private void ProcessGroup(IUserStatistics statistics)
        {
            IGroupsExporterHelper groupsHelper = new GroupWiseGroupsExporterHelper(_configuration);
            groupsHelper.ProcessGroup(statistics, _user, _monitor);
        }

        /// <summary>
        /// Export user settings
        /// </summary>
        /// <param name="account">account</param>
        /// <param name="statistics">statistics</param>
        /// <exception cref="System.Exception"/>
        private void ExportUserSettings(Account8 account, IUserStatistics statistics)
        {
            try
            {
                statistics.UpdateStatus("Processing User Account Settings", MigrationState.Processing);

                GroupWiseUserItemExporter groupWiseUserItemExporter = new GroupWiseUserItemExporter(_configuration, account, _user.ImportName);
                groupWiseUserItemExporter.ExportUserSignature(statistics);
                groupWiseUserItemExporter.ExportAccountDelegates(statistics);
                groupWiseUserItemExporter.ExportAccountRules(statistics);
            }
            catch (Exception)
            {
                // The exception is rethrown unchanged, so a failure in signature, delegates or
                // rules stops the account pass, and the later exports in that call do not run.
                throw;
            }
        }

        /// <summary>
        /// Export calendars
        /// </summary>
        /// <param name="account">account</param>
        /// <param name="statistics">statistics</param>
        /// <param name="archive">true if processing archive, otherwise false</param>
        /// <param name="exportedIds">exported event and appointment ids (for display list)</param>
        /// <exception cref="System.Exception"/>
        private void ExportCalendars(Account8 account, IUserStatistics statistics, bool archive, ref HybridSet<string> exportedIds)
        {
            statistics.UpdateStatus("Processing calendar", MigrationState.Processing);

            try
            {
                GroupWiseCalendarExporter calExporter = new GroupWiseCalendarExporter(_configuration, (Folder6)((DIGWAccount8)account).Calendar, _user.ImportName, CalendarType.MainCalendar);
                // The flag passed here is true only when all calendars are being migrated for a
                // primary user, which is the same condition as the subcalendar loop below.
                calExporter.Export(_configuration.MigrateAllCalendars && _user.ObjectType == UserType.Primary, account);

                //stop here if the option is set do not migrate all calendars
                if (_configuration.MigrateAllCalendars && (_user.ObjectType == UserType.Primary))
                {
                    Folders folders = ((DIGWFolder)((DIGWAccount8)account).Calendar).AllFolders;

                    if (folders != null)
                    {
                        foreach (Folder6 folder in folders)
                        {
                            // Incoming shared calendars are skipped unless MigrateSharedCalendars
                            // is set. The same rule applies to the main calendar below.
                            if (GroupWiseFolder.IsSharedIncomingFolder(folder) && (!_configuration.MigrateSharedCalendars))
                            {
                                _logger.Debug("Calendar {CalendarName} is incoming shared folder and appointments will not be migrated", folder.Name);
                            }
                            else
                            {
                                statistics.UpdateStatus(string.Format("Processing calendar (processing '{0}')", folder.Name), MigrationState.Processing);
                                GroupWiseFolder gwf = new GroupWiseFolder(_configuration, account, folder, _user, false, true, false, archive, false, false, false, null, null);
                                gwf.ProcessCalendar(statistics, CalendarType.SubCalendar, ref exportedIds);
                            }
                        }
                    }
                }

                // The main calendar is processed after the subcalendars and writes into the same
                // exportedIds set.
                if (GroupWiseFolder.IsSharedIncomingFolder((Folder6)((DIGWAccount8)account).Calendar) && (!_configuration.MigrateSharedCalendars))
                {
                    _logger.Debug("Main calendar is incoming shared folder (!) and will not be migrated");
                }
                else
                {
                    statistics.UpdateStatus(string.Format("Processing calendar (processing '{0}')", ((DIGWFolder6)((DIGWAccount8)account).Calendar).Name), MigrationState.Processing);
                    GroupWiseFolder mainfolder = new GroupWiseFolder(_configuration, account, (Folder6)((DIGWAccount8)account).Calendar, _user, false, true, false, archive, false, false, false, null, null);
                    mainfolder.ProcessCalendar(statistics, CalendarType.MainCalendar, ref exportedIds);
                }
            }
            catch (Exception ex)
            {
                // While a stop is requested, the error is not logged but is still rethrown so the
                // stop propagates.
                if (!Controller.Stop)
                    _logger.Error(ex, "Unexpected exception when exporting calendars.");
                throw;
            }
        }

        /// <summary>
        /// Export tasks
        /// </summary>
        /// <param name="account">account</param>
        /// <param name="statistics">statistics</param>
        /// <param name="archive">true if processing archive, otherwise false</param>
        /// <param name="exportedIds">exported task ids (for display list)</param>
        /// <exception cref="System.Exception"/>
        private void ExportTasks(Account8 account, IUserStatistics statistics, bool archive, ref HybridSet<string> exportedIds)
        {
            statistics.UpdateStatus("Processing tasks", MigrationState.Processing);

            Folder6 folder = null;

            try
            {
                folder = (Folder6)((DIGWAccount8)account).Checklist;
                // The checklist folder is read once and released in finally, even when processing
                // throws.
                statistics.UpdateStatus(string.Format("Processing tasks (processing '{0}')", folder.Name), MigrationState.Processing);
                GroupWiseFolder mainfolder = new GroupWiseFolder(_configuration, account, folder, _user, false, true, true, archive, false, false, false, null, null);
                mainfolder.ProcessChecklist(statistics, ref exportedIds);
            }
            catch (Exception ex)
            {
                // As with calendars, logging is suppressed during a stop, but the exception still
                // propagates.
                if (!Controller.Stop)
                    _logger.Error(ex, "Unexpected exception when exporting tasks.");
                throw;
            }
            finally
            {
                //GIAT-7466 release the COM object, seems it could help to fix .dll lock
                ComObjectReleaseUtil.Release(ref folder);
            }
        }

        /// <summary>
        /// Export contacts
        /// </summary>
        /// <param name="account">account</param>
        /// <param name="statistics">statistics</param>
        /// <param name="systemAddressBook">export system address book</param>
        /// <exception cref="System.Exception"/>
        private void ExportContacts(Account8 account, IUserStatistics statistics, bool systemAddressBook)
        {
            //contact id doesn't change across all address books, GIAT-3302 need to have some context to have a decent
            //chance of knowing if we are exporting a private (unknown) contact to replace with a central contact later
            HybridSet<string> exportedContactIds = new HybridSet<string>(true);

            //keep track of the exported (private) group ids in case we need to export them (contacts to these groups will not have a unique id)
            HybridSet<string> exportedGroupIds = new HybridSet<string>(true);

            statistics.UpdateStatus("Processing contacts", MigrationState.Processing);

            try
            {
                // System address book mode exports only the system book. For users with a null
                // AddressBooks collection, nothing is exported and no error is raised.
                if (systemAddressBook)
                    ProcessSystemAddressBook(account, statistics, exportedContactIds, exportedGroupIds);
                //Migration will fail if there are no address books for the user!
                else if (((DIGWAccount8)account).AddressBooks != null)
                {
                    //Windows GW Client seems to export / import private ones first by default.
                    //If mode = Mode528 (NoRemapShareUsers) then we also 'Contacts in shared books combined with matching contacts in central address books'.
                    //In this mode we must deal with sharing after migrating central books otherwise we end up with duplicates.

                    //Private
                    ProcessAddressBooks(account, statistics, exportedContactIds, exportedGroupIds, false, true);

                    //Shared
                    ProcessAddressBooks(account, statistics, exportedContactIds, exportedGroupIds, true, true);

                    //Local
                    ProcessAddressBooks(account, statistics, exportedContactIds, exportedGroupIds, false, false);

                    //Shared
                    ProcessAddressBooks(account, statistics, exportedContactIds, exportedGroupIds, true, false);
                }
            }
            catch (Exception ex)
            {
                if (!Controller.Stop)
                    _logger.Error(ex, "Unexpected exception when exporting contacts.");
                throw;
            }
        }

        /// <summary>
        /// Process system address book
        /// </summary>
        /// <param name="account">account</param>
        /// <param name="statistics">statistics</param>
        /// <param name="exportedContactIds">exported contact ids</param>
        /// <param name="exportedGroupIds">exported group ids</param>
        /// <exception cref="System.Exception"/>
        private void ProcessSystemAddressBook(Account8 account, IUserStatistics statistics, HybridSet<string> exportedContactIds, HybridSet<string> exportedGroupIds)
        {
            AddressBook se_addressbook = null;

            try
            {
                statistics.UpdateStatus("Processing System Address Book", MigrationState.Processing);
                _logger.Info("Processing System Address Book");

                se_addressbook = ((DIGWAccount8)account).SystemAddressBook;

                GroupWiseAddressBookExporter gwabe = new GroupWiseAddressBookExporter(_configuration, account, se_addressbook, _user, exportedContactIds, exportedGroupIds);
                gwabe.ProcessSystemAddressBook = true;
                // Both the users pass and the non-users pass run on the same exporter, so they
                // share its id sets.
                gwabe.ProcessAddressBook(statistics, true); // For system address book, there is only user folders so it does not matter if shared folder stuff is false. 
                gwabe.ProcessAddressBook(statistics, false); // Could process external contacts at some stage here.

                // Called only after both passes, so the marking covers everything exported from
                // the system book.
                gwabe.MarkSystemAddressBookOperations();
            }
            finally
            {
                //GIAT-7466 release the COM object
                ComObjectReleaseUtil.Release(ref se_addressbook);
            }
        }

        /// <summary>
        /// Process address books from GroupWise
        /// </summary>
        /// <param name="account">GroupWise account</param>
        /// <param name="statistics">statistics</param>
        /// <param name="exportedContactIds">exported contact ids</param>
        /// <param name="exportedGroupIds">exported group ids</param>
        /// <param name="systemAddressBooks">process system address books</param>
        /// <param name="processUsers">process users from address book</param>
        /// <exception cref="System.Exception"/>
        private void ProcessAddressBooks(Account8 account, IUserStatistics statistics, HybridSet<string> exportedContactIds, HybridSet<string> exportedGroupIds, bool systemAddressBooks, bool processUsers)
        {
            //Indexes are 1 based
            for (int i = 1; i < ((DIGWAddressBooks)((DIGWAccount8)account).AddressBooks).Count + 1; i++)
            {
                AddressBook addressbook = null;
                try
                {
                    // Each book is fetched and then released in finally, including books that the
                    // type filter or the settings skip.
                    addressbook = ((DIGWAddressBooks)((DIGWAccount8)account).AddressBooks).Item(i);
                    _logger.Debug("Address book: {AddressBookName}, Type: {AddressBookObjType}, SubType: {AddressBookSubtype} ",
                        ((DIGWCAddressBook)addressbook).Name, ((DIGWCAddressBook)addressbook).ObjType, ((DIGWCAddressBook)addressbook).Subtype);

                    // Only process the addressbook if it's a system / personal addressbook and if that matches the one that we are processing
                    if(((systemAddressBooks && ((DIGWCAddressBook)addressbook).ObjType == AddressBookTypeConstants.abSystem) ||
                        (!systemAddressBooks && ((DIGWCAddressBook)addressbook).ObjType == AddressBookTypeConstants.abUser)))
                    {
                        //Only process system books that are not the system address book i.e. non-default ones such as remote address books
                        //User maybe could go through the country address books, but the only known way of finding out is by looking at users' contacts.

                        //Process user address books
                        if (AllowAddressBookMigration(addressbook)) // Decides to export according to address book settings
                        {
                            GroupWiseAddressBookExporter abExp = new GroupWiseAddressBookExporter(_configuration, account, addressbook, _user, exportedContactIds, exportedGroupIds);
                            abExp.ProcessAddressBook(statistics, processUsers); // Shared address books are set to be set up like user address books i.e. process the users in the address books but doesn't export users to archive.
                        }
                    }  
                }
                finally
                {
                    //GIAT-7466 release the COM object
                    ComObjectReleaseUtil.Release(ref addressbook);
                }
            }
        }

        /// <summary>
        /// Decides whether or not to migrate shared address book
        /// </summary>
        /// <param name="addressBook">address book</param>
        /// <returns>true if the address book should be migrated</returns>
        private bool AllowSharedAddressBookMigration(AddressBook addressBook)
        {
            if (_configuration.MigrationPlatform >= MigrationPlatformExport.GroupWise2012)
            {
                if (_configuration.MigrateSharedContacts)
                    return true;
                else
                {
                    AddressBook3 se_addressBook = (AddressBook3)addressBook;

                    //not logging folder sharing structure thank you very much
                    _logger.Debug("Address book folder: {0}, sharing: {1}.",
                    string.IsNullOrEmpty(addressBook.Name) ? "Unknown" : addressBook.Name,
                    se_addressBook.Shared);

                    // With MigrateSharedContacts off on GroupWise2012 and later, only books whose
                    // sharing state is sfPrimaryUnknown are refused. Older platforms always pass.
                    return (se_addressBook.Shared != SharedFolderConstants.sfPrimaryUnknown);
                }
            }

            return true;
        }

        /// <summary>
        /// Decides whether or not to migrate address book and any shared data
        /// </summary>
        /// <param name="addressBook">address book</param>
        /// <returns>true if the address book should be migrated</returns>
        private bool AllowAddressBookMigration(AddressBook addressBook)
        {
            //GIAT-7580 Address book migration settings
            if (_configuration.AddressBookMigration == AddressBookMigration.AllAddressBooks)
                return AllowSharedAddressBookMigration(addressBook);

            // Decision table for user books: SystemAddressBooks allows all of them; the two
            // Private/ContactSets modes allow only central ones; PrivateAddressBooks and Sharing2
            // allow only non-central ones. System books are allowed for ContactSetsOnly,
            // PrivateAndContactSets and Sharing2. Every allowed case still goes through the
            // sharing check.
            if (((DIGWCAddressBook)addressBook).ObjType == AddressBookTypeConstants.abUser)
            {
                //System
                if (_configuration.AddressBookMigration == AddressBookMigration.SystemAddressBooks)
                    return AllowSharedAddressBookMigration(addressBook);
                else if ((_configuration.AddressBookMigration == AddressBookMigration.PrivateAndContactSets_Sharing1) ||
                    (_configuration.AddressBookMigration == AddressBookMigration.PrivateAndContactSets))
                {
                    if (((DIGWCAddressBook)addressBook).Subtype == AddressBookSubtypeConstants.abCentral)
                        return AllowSharedAddressBookMigration(addressBook);
                }
                else if ((_configuration.AddressBookMigration == AddressBookMigration.PrivateAddressBooks) ||
                    (_configuration.AddressBookMigration == AddressBookMigration.PrivateAndContactSets_Sharing2))
                {
                    if (((DIGWCAddressBook)addressBook).Subtype != AddressBookSubtypeConstants.abCentral)
                        return AllowSharedAddressBookMigration(addressBook);
                }
            }
            else if (((DIGWCAddressBook)addressBook).ObjType == AddressBookTypeConstants.abSystem)
            {
                if ((_configuration.AddressBookMigration == AddressBookMigration.ContactSetsOnly) ||
                    (_configuration.AddressBookMigration == AddressBookMigration.PrivateAndContactSets) ||
                    (_configuration.AddressBookMigration == AddressBookMigration.PrivateAndContactSets_Sharing2))
                    return AllowSharedAddressBookMigration(addressBook);
            }

            // Any combination not matched above ends here and the book is skipped.
            _logger.Debug("Skipping address book folder: {0}, folder not migrated due to user settings.",
                    string.IsNullOrEmpty(addressBook.Name) ? "Unknown" : addressBook.Name);
            return false;
        }

        /// <summary>
        /// Export messages
        /// </summary>
        /// <param name="account">account</param>
        /// <param name="statistics">statistics</param>
        /// <param name="exportedMessageIds">exported message ids (for display list)</param>
        /// <param name="archive">true if processing archive, otherwise false</param>
        /// <exception cref="System.Exception"/>
        private void ExportMessages(
            Account8 account,
            IUserStatistics statistics,
            ref HybridSet<string> exportedMessageIds,
            bool archive)
        {
            statistics.UpdateStatus("Processing mail", MigrationState.Processing);

            Folders folders = null;

            try
            {
                folders = ((DIGWAccount8)account).AllFolders;

                _logger.Debug("Number of folders is {FoldersCount}", folders.Count);

                _logger.Debug("Account is archive: {AccountArchived}", ((DIGWAccount8)account).Archived);

                string mailBoxFolderName = ((DIGWFolder)((DIGWAccount8)account).MailBox).Name;
                string folderPath = string.Empty;


                //indexing on GroupWise object is 1 based
                for (int i = 1; i < folders.Count + 1; i++)
                {
                    Folder6 folder = null;
                    bool bInsideMailbox = false;
                    bool bInsideTrash = false;
                    bool bInsideSentItems = false;
                    try
                    {
                        // A folder that cannot be read is recorded as a folder error by its index,
                        // and the loop goes on to the next folder instead of failing the whole
                        // mail export.
                        folder = (Folder6)folders.Item(i);
                        folderPath = GroupWiseFolder.GetFullName(_configuration, folder, mailBoxFolderName, ref bInsideMailbox, ref bInsideSentItems, ref bInsideTrash);
                    }
                    catch (Exception ex)
                    {
                        _logger.Warn("Unable to get folder number: {I}, message is: {ExMessage}", i, ex.Message);
                        ItemResult.SaveFolderError(_configuration, statistics, _user.ImportName, "Mail Folder: Number " + i.ToString(), ex, null, null);
                        folder = null;
                    }

                    if (folder != null)
                    {
                        try
                        {
                            // Trash-typed folders are skipped in this loop because trash is
                            // handled separately below. continue still runs the finally release.
                            if (folder.ObjType == FolderTypeConstants.olDefaultFolderTrash)
                                continue;

                            _logger.Debug("Processing folder name: {FolderName}", folderPath);

                            if (AllowFolderMigration(folderPath, bInsideMailbox, false))
                            {
                                statistics.UpdateStatus(string.Format("Processing mail ('{0}')", string.IsNullOrEmpty(folderPath) ? "Mailbox" : folderPath), MigrationState.Processing);
                                GroupWiseFolder gwf = new GroupWiseFolder(_configuration, account, folder, _user, false, false, false, archive, bInsideMailbox, bInsideTrash, bInsideSentItems, folderPath, _monitor);
                                gwf.ProcessMail(statistics, ref exportedMessageIds);
                            }
                        }
                        finally
                        {
                            //GIAT-7466 release the COM object, seems it could help to fix .dll lock
                            ComObjectReleaseUtil.Release(ref folder);
                        }
                    }
                    else
                    {
                        _logger.Warn("Unable to process folder number: {I}, folder is null", i);
                    }

                    // Memory is flushed after every folder, whether it was processed or failed, to
                    // keep long mailbox exports bounded.
                    MemoryUtils.FlushMemory(true);
                }

                //Sent Items
                Folder6 sentItemsFolder = null;
                bool bSentInsideMailbox = false;
                bool bSentInsideTrash = false;
                bool bSentInsideSentItems = false;
                try
                {
                    // Sent items are handled outside the folder loop with the sent-items flag set
                    // to true, which makes AllowFolderMigration treat them as
                    // FolderLocation.SentItems.
                    sentItemsFolder = (Folder6)((DIGWAccount8)account).SentItems;
                    folderPath = GroupWiseFolder.GetFullName(_configuration, sentItemsFolder, mailBoxFolderName, ref bSentInsideMailbox, ref bSentInsideSentItems, ref bSentInsideTrash);
                }
                catch (Exception ex)
                {
                    _logger.Warn("Unable to get sent items folder, message is: {ExMessage}", ex.Message);
                    ItemResult.SaveFolderError(_configuration, statistics, _user.ImportName, "Mail Folder: Sent Items", ex, null, null);
                    sentItemsFolder = null;
                }
                if (sentItemsFolder != null)
                {
                    try
                    {
                        if ((sentItemsFolder.ObjType != FolderTypeConstants.olDefaultFolderTrash) && AllowFolderMigration(folderPath, bSentInsideMailbox,true))
                        {
                            _logger.Debug("Processing folder name: {FolderName}", folderPath);
                            statistics.UpdateStatus(string.Format("Processing mail ('{0}')", folderPath), MigrationState.Processing);
                            GroupWiseFolder gwf = new GroupWiseFolder(_configuration, account, sentItemsFolder, _user, true, false, false, archive, bSentInsideMailbox, bSentInsideTrash, bSentInsideSentItems, folderPath, _monitor);
                            gwf.ProcessMail(statistics, ref exportedMessageIds);
                        }
                    }
                    finally
                    {
                        ComObjectReleaseUtil.Release(ref sentItemsFolder);
                    }
                }
                else
                {
                    _logger.Warn("Unable to process sent items, folder is null");
                }

                //Trash
                try
                {
                    // Trash is exported only when MigrationFolders is All. Errors here are logged
                    // and swallowed, so the mail export still finishes.
                    if (_configuration.MigrationFolders == MigrationFolders.All)
                    {
                        GroupWiseTrash trash = new GroupWiseTrash(_configuration, account, _user, ((DIGWAccount8)account).Trash, _monitor);
                        trash.ProcessTrash(statistics, ref exportedMessageIds);
                    }
                    else
                    {
                        _logger.Debug("Skipping processing trash folder");
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Error processing trash");
                    //ignore tidy up shouldn't stop export
                }

                //Process remaining entries - billing, reminders, etc...Record even if count is 0
                if (_monitor != null)
                    _monitor.ProcessStoredIds(statistics, MessageType.Mail);
            }
            catch (Exception ex)
            {
                // Failures in the folder enumeration itself, unlike per-folder read errors, end
                // the mail export. The folders collection is released in finally either way.
                if (!Controller.Stop)
                    _logger.Error(ex, "Unexpected exception when processing folders for mail account.");
                throw;
            }
            finally
            {
                //GIAT-7466 release the COM object, seems it could help to fix .dll lock
                ComObjectReleaseUtil.Release(ref folders);
            }
        }

        /// <summary>
        /// Decides whether or not to migrate folder
        /// </summary>
        /// <param name="folderName">folder name</param>        
        /// <param name="insideMailbox">is folder inside mailbox root</param>
        /// <param name="insideSentItems">is folder inside sent items</param>
        /// <returns>true if the folder exists, otherwise false</returns>
        bool AllowFolderMigration(string folderName, bool insideMailbox, bool insideSentItems)
        {
            return AllowFolderMigration(_configuration, folderName, insideMailbox, insideSentItems);
        }
        internal static bool AllowFolderMigration(Configuration configuration, string folderName, bool insideMailbox, bool insideSentItems)
        {
            // Sent items take precedence over mailbox, and mailbox over top level. A folder
            // flagged as both inside the mailbox and in sent items is classed as SentItems.
            return FolderNameUtils.AllowFolderMigration(configuration, folderName, (insideSentItems) ? FolderLocation.SentItems : (insideMailbox) ? FolderLocation.Mailbox : FolderLocation.TopLevelFolder);
        }

        #endregion
    }
}
