/*
 * Exports one Domino user's mail, contacts, calendar and tasks through the Domino COM API.
 * ProcessAccount is the entry point. It opens a session under a named mutex and, for standard
 * accounts, builds the list of archive database paths, checks each one and rewrites server names
 * through the configured IP mapping. It then hands the same session and paths to one exporter per
 * enabled category, in the order mail, contacts, calendar, tasks, and releases the session in its
 * finally block. Session creation retries with a pause before each attempt and can run under an
 * impersonated Windows user.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using Domino;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Runtime.InteropServices;
using NLog;
using MelveVia.Grpc.Common;

namespace MelveVia.Migrate.Migration.Notes
{
    public class NotesUserExporter : UserExporterBase
    {

        static NotesUserExporter()
        {
            // The logger is fetched under the name "UserExporterBase", not this class's name, so
            // its messages are grouped under that logger.
            _logger = LogManager.GetLogger("UserExporterBase");
        }

        public NotesUserExporter(Configuration configuration)
            : base(configuration)
        {
        }

        private string GetUserName()
        {
            // Falls back to "unknown" when either _user or its ImportName is null.
            return _user?.ImportName ?? "unknown";
        }

        private NotesSession CreateSession()
        {
            // Starting at retry count 0 allows attempts at counts 0 through 11, so a failing
            // server gets twelve tries, each preceded by a 2 second pause.
            return this.CreateSession(0);
        }
        private NotesSession CreateSession(int retryCount)
        {
            if (_configuration.MultiServerMigration)
            {
                _logger.Info("Starting Impersonator with the Windows user {0}.", _configuration.NotesWindowsUserName);
                // The lambda captures retryCount, so the whole recursive retry chain runs inside
                // the impersonated Windows user's context.
                Func<NotesSession> worker = () => this.CreateSession1(retryCount);
                return Impersonator.RunAsUser<NotesSession>(_configuration.NotesWindowsUserName, _configuration.NotesWindowsPassword, _configuration.NotesLogonType, worker);
            }
            return CreateSession1(retryCount);
        }

        private NotesSession CreateSession1(int retryCount)
        {
            Domino.NotesSession session = null;
            try
            {
                // The pause comes before every attempt, including the first, so each session costs
                // at least 2 seconds.
                Thread.Sleep(2000); // do not start sessions to quickly!
                session = new NotesSession();
                session.Initialize(_configuration.NotesAdminPassword);
                return session;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "NotesSession could not be created, trying again with count {0}!");
                // A session object that was created but failed to initialize is released before
                // the next attempt, so failed tries do not keep COM references alive.
                if (session != null)
                {
                    Marshal.FinalReleaseComObject(session);
                }
                // The original exception is rethrown once the count passes 10. A call starting at
                // 9 gets three attempts (9, 10, 11); a call starting at 0 gets twelve.
                if (retryCount > 10) 
                    throw;
                return CreateSession1(retryCount + 1);
            }
        }

        public void TestConnection()
        {
            // Starting at 9 limits the connection test to three attempts instead of twelve.
            NotesSession session = CreateSession(9);
            if (session == null)
            {
                throw new NotesExporterException("Creating session object is not possible due to security issues");
            }
            // ConvertMime off keeps MIME content as stored instead of having Domino convert it to
            // rich text on read.
            session.ConvertMime = false;
            _logger.Debug("Open database {0} {1}", _configuration.NotesServerAddress, _configuration.NotesUserDatabase);
            // The false argument opens the existing user directory database without creating it,
            // so a wrong name or server yields null.
            NotesDatabase dbUser = session.GetDatabase(_configuration.NotesServerAddress, _configuration.NotesUserDatabase, false);
            if (dbUser == null)
            {
                // The session is released before throwing, because the cleanup below would be
                // skipped.
                if (session != null)
                {
                    Marshal.FinalReleaseComObject(session);
                }
                throw new DatabaseException("User database could not be oppened!");
            }
            if (dbUser != null)
            {
                Marshal.FinalReleaseComObject(dbUser);
            }
            if (session != null)
            {
                Marshal.FinalReleaseComObject(session);
            }
        }

        protected override void ProcessAccountFailedItems(IUserStatistics statistics)
        {
            // Reprocessing failed items is not available for this platform and goes to the base
            // class's not-supported handler.
            ProcessFailedItemsNotSupported();
        }

        protected override void CheckProceedPlatformMigration(UserConfiguration user, IUserStatistics statistics)
        {
            // nothing to check...
        }

        protected override void ProcessAccount(IUserStatistics statistics)
        {
            _logger.Info("Start migrating Notes user");
            _logger.Info("Start user: " + $" Mail={_user.ProcessMail}" + $" Calendar={_user.ProcessCalendar}" + $" Contacts={_user.ProcessContacts}");
            statistics.UpdateStatus("Open Domino Session", MigrationState.Running);
            _logger.Info("Open Domino Session");
            _logger.Debug("Attemt to lock for session.");
            // Only session creation is serialized across exporters, through the "exporter_session"
            // mutex with a 60000 timeout; the session is used outside the lock.
            NotesSession session = MutexLocker.LockAndExecute<NotesSession>(() => CreateSession(), "exporter_session", 60000);
            _logger.Debug("Session Lock succeeded.");
            _logger.Info("Domino-Version: " + session.NotesVersion.Trim() + " on " + session.Platform.Trim());
            // Set once here, it applies to every exporter below, since they all share this
            // session.
            session.ConvertMime = false;
            try
            {
                string[] archivePaths = null;
                List<string> archiveNames = new List<string>();

                // Archive paths are resolved only when ExportObjectType is StandardAccount. For
                // every other type archivePaths stays null, which later skips mail.
                if (_user.ExportObjectType.Equals(UserType.StandardAccount)) // only for real users - groups, folders and mailin db have no archive...
                {
                    if (_configuration.NotesArchiveMigration == ArchiveMigration.BaseArchive
                        || _configuration.NotesArchiveMigration == ArchiveMigration.TemplateAndBase)
                    {
                        // Reads the directory entry under its own mutex with a -1 timeout and
                        // copies the base archive path and ObjectRef onto _user before they are
                        // used.
                        UserConfiguration userConfigRef = MutexLocker.LockAndExecute<UserConfiguration>(() => this.GetUserConfiguration(session), "get_ref_configuration", -1);
                        _user.BaseArchivePath = userConfigRef.BaseArchivePath;
                        _user.ObjectRef = userConfigRef.ObjectRef;
                        if (_configuration.NotesArchiveMigration == ArchiveMigration.BaseArchive
                            || _configuration.NotesArchiveMigration == ArchiveMigration.TemplateAndBase)
                        {
                            // Paths are split on ';' with empty entries dropped, so
                            // "srv1!!a.nsf;;b.nsf" becomes two entries.
                            archiveNames.AddRange(_user.BaseArchivePath.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
                        }
                        // Inside this branch the spool archive paths are added only for
                        // TemplateAndBase, which yields both lists in that mode.
                        if (_configuration.NotesArchiveMigration == ArchiveMigration.SpoolArchive
                            || _configuration.NotesArchiveMigration == ArchiveMigration.TemplateAndBase)
                        {
                            archiveNames.AddRange(_user.ArchivePath.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
                        }
                    }
                    else
                    {
                        // Every other archive mode uses only the user's own ArchivePath list.
                        archiveNames.AddRange(_user.ArchivePath.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
                    }
                    // Checking runs before the server mapping, so the original server!!path
                    // entries are the ones checked.
                    VerifyArchivePathesExist(archiveNames);

                    ApplyServerConnectionCache(archiveNames);

                    archivePaths = archiveNames.ToArray();
                    // A standard account whose lists give no paths stops here, before any category
                    // is exported.
                    if (archivePaths.Length == 0)
                    {
                        throw new NotesExporterException("User has no archived database");
                    }
                }
                //  We always want a monitor for accounts
                if (_configuration.MigrationPlatformImport != MigrationPlatformImport.MailOnlyOldFormat
                    && _user.ObjectType == UserType.StandardAccount && _monitor != null)
                {
                    // The monitor goes through the user's items before any category export begins.
                    _monitor.ProcessUserItems(statistics);
                }

                _logger.Info("Configuration loaded.");
                statistics.UpdateStatus("Configuration loaded.", MigrationState.Running);

                try // get all user homeservers
                {
                    // A failure to cache all users only logs a warning; the migration goes on
                    // without UserCache.AllUsers being refreshed.
                    NotesUserService userService = new NotesUserService(_configuration);
                    UserCache.AllUsers = userService.GetAllUsersCached();
                    _logger.Info("Cached Users from Notes User Database: {0}", UserCache.AllUsers.Count);
                }
                catch (Exception ex)
                {
                    _logger.Warn(ex, "Caching of all users could not be processed! {0}", ex.Message);
                }
                if (_user.ProcessMail)
                {
                    if (_user.ObjectType == UserType.StandardAccount || _user.ObjectType == UserType.GroupMailin)
                    {
                        // archivePaths is non-null only for standard accounts as set above, so a
                        // mail-in object skips mail here unless its ExportObjectType was
                        // StandardAccount.
                        if (archivePaths != null)    // only users and mailin databases were imported!
                        {
                            _logger.Info("Mail");
                            ProcessMailItems(session, statistics, archivePaths);
                        }
                    }
                }

                // In MailItems mode, groups and public folders stop after mail. The finally block
                // still releases the session.
                if (_configuration.MigrationPlatformImport == MigrationPlatformImport.MailItems && _user.IsGroupOrPublicFolder())
                {
                    _logger.Info("Mails are imported only, Groups and Folders are ignored!");
                    return; // Ready here
                }
                // old format does not support Calendar and Contcats, so we ignore them
                if (_configuration.MigrationPlatformImport == MigrationPlatformImport.MailOnlyOldFormat)
                {
                    _logger.Info("Format does not support Calendar and Contacts.");
                    return;
                }

                // Each category's monitor step runs only after its export returns without
                // throwing.
                if (_user.ProcessContacts && _user.ObjectType == UserType.StandardAccount)
                {
                    _logger.Info("Contacts");
                    ProcessContacts(session, statistics, archivePaths);
                    if (_monitor != null)
                    {
                        _monitor.ProcessContacts(statistics, false);
                    }
                }

                if (_user.ProcessCalendar)
                {
                    _logger.Info("Calendar");
                    // Calendar runs for every object type; ProcessCalendar decides which databases
                    // apply.
                    ProcessCalendar(session, statistics, archivePaths);
                    if (_monitor != null)
                    {
                        _monitor.ProcessCalendar(statistics);
                    }
                }

                if (_user.ProcessTasks && _user.ObjectType == UserType.StandardAccount)
                {
                    _logger.Info("Tasks");
                    ProcessTasks(session, statistics, archivePaths);
                    if (_monitor != null)
                    {
                        _monitor.ProcessTasks(statistics);
                    }
                }
            }
            finally
            {
                // The finally block releases the session on normal completion, early return or
                // exception.
                Marshal.ReleaseComObject(session);
            }
        }

        private void VerifyArchivePathesExist(List<string> archiveNames)
        {
            foreach (string archiveString in archiveNames)
            {
                if (_logger.IsDebugEnabled)
                {
                    _logger.Debug("Check archive: {0}", archiveString);
                }

                // An entry is rejected only when all three tests fail. "C:\x.nsf" passes as rooted
                // even if missing; "srv1!!mail\a.nsf" splits into ["srv1", "mail\a.nsf"] and
                // passes; a missing relative "a.nsf" throws.
                if (!Path.IsPathRooted(archiveString)
                    && !File.Exists(archiveString)
                    && archiveString.Split(new char[] { '!' }, StringSplitOptions.RemoveEmptyEntries).Length != 2)
                {
                    string msg = "Archived database for user does not exist! " + archiveString;
                    _logger.Error(msg);
                    throw new NotesExporterException(msg);
                }
            }
        }

        private void ApplyServerConnectionCache(List<string> archiveNames)
        {
            // process mapping cache, which could be created by impersonating the windows user runing the server
            if (_configuration.NotesServerToIPMapping.Count > 0)
            {
                // The list is rewritten in place, so the caller's list carries the mapped paths
                // onward.
                for (int index = 0; index < archiveNames.Count; index++)
                {
                    string[] parts = archiveNames[index].Split(new char[] { '!' }, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length > 1)
                    {
                        // Only entries with a server part before '!' are mapped; a plain file path
                        // splits into a single part and is left unchanged.
                        string serverName = GetNormalizedServerName(parts[0]);
                        _logger.Debug("Normalized Servername {0}", serverName);
                        foreach (NameValueStringPair server in _configuration.NotesServerToIPMapping)
                        {
                            // Normalize mapping name and lookup name
                            // Could have forms like CN=server1/O=organisation
                            // Or just server1
                            if (GetNormalizedServerName(server.Name).Equals(serverName, StringComparison.InvariantCultureIgnoreCase))
                            {
                                string newPath = server.Value + "!!" + parts[1];
                                _logger.Debug("Replacing archive path {0} with {1}", archiveNames[index], newPath);
                                archiveNames[index] = newPath;
                                break;
                            }
                        }
                    }
                }
            }
        }

        private string GetNormalizedServerName(String serverName)
        {
            // Uppercasing plus removing "CN=", "OU=" and "O=" anywhere turns
            // "CN=Mail1/OU=Sales/O=Org" into "MAIL1/SALES/ORG"; the slashes remain, so both sides
            // of a comparison must use this method.
            string serverCopy = serverName.ToUpper();
            List<String> search = new List<string>();
            search.Add("CN=");
            search.Add("OU=");
            search.Add("O=");

            foreach (String replace in search)
            {
                if (serverCopy.Contains(replace))
                {
                    serverCopy = serverCopy.Replace(replace, String.Empty);
                }
            }

            _logger.Debug("Original server name {0} normalized {1}", serverName, serverCopy);
            return serverCopy;
        }

        private UserConfiguration GetUserConfiguration(NotesSession session)
        {
            _logger.Debug("Getting user configuration for {0}", _user.ExportName);
            
            // Counts failed attempts. The fourth failure (count 3) rethrows, so the lookup gets
            // four tries at most.
            int intBusyCount = 0;
            
            while (true)
            {
                NotesView view = null;
                NotesDocument doc = null;

                // This is extremely dirty, but can stay, because sleeping threads are not running while waiting...
                // Build in to  be sure we are dealing with a stupid Domino COM Object
                try
                {
                    view = NotesUserService.GetUserView(_configuration, session);
                    if (view == null)
                    {
                        throw new NotesExporterException("The user view can not be opened!");
                    }
                    // The true argument asks for an exact key match on the export name.
                    doc = view.GetDocumentByKey(_user.ExportName, true);
                    if (doc == null)
                    {
                        throw new NotesExporterException("The user document for user is missing, maybe config mistake.");
                    }

                    //Need to pre-fetch so we don't have to re-impersonate user
                    NotesItemReader.ReadDocumentItems(_configuration, doc, "MailServer");

                    // The server connection map is passed into the configuration builder along
                    // with the user's document.
                    Dictionary<string, string> connectionmap = NotesUserService.GetCachedServerConnectionMap(session, _configuration);
                    UserConfiguration userConfig = NotesUserService.GetUserConfiguration(_configuration, session, doc, connectionmap);
                    if (userConfig == null)
                    {
                        throw new NotesExporterException("Collecting User Configuration for user failed.");
                    }
                    return userConfig;
                }
                catch (Exception ex)
                {
                    _logger.Warn("Collecting User Configuration for user {0} failed: {1} [{2}]", _user.ExportName, ex.Message, intBusyCount);
                    if (intBusyCount > 2)
                    {
                        throw;
                    }
                    // Joining the current thread with a timeout works as a sleep of 500 ms plus a
                    // random multiple of 100 ms, which spreads retries from concurrent exporters
                    // apart.
                    Thread.CurrentThread.Join(500 + SafeRandom.Next(1, 20) * 100);
                    intBusyCount++;
                }
                finally
                {
                    // The document and view are released after every attempt, successful or not,
                    // so a retry opens fresh COM objects.
                    if (doc != null)
                    {
                        Marshal.ReleaseComObject(doc);
                    }
                    if (view != null)
                    {
                        Marshal.ReleaseComObject(view);
                    }
                }
            }
        }

        private void ProcessMailItems(NotesSession session, IUserStatistics statistics, string[] databases)
        {
            statistics.UpdateStatus("Mail", MigrationState.Running);
            try
            {
                _logger.Debug("Load Mail");

                MailExporter mailImporter = new MailExporter(_configuration, session, _user, statistics, _monitor);
                mailImporter.ExportMailFolders(databases);
            }
            catch (Exception ex)
            {
                // When Controller.Stop is set the error log is suppressed, but the exception is
                // still rethrown so ProcessAccount stops and releases the session.
                if (!Controller.Stop)
                {
                    _logger.Error(ex, "Mail could not be exported!");
                }
                throw;
            }
        }

        private void ProcessContacts(NotesSession session, IUserStatistics statistics, string[] databases)
        {
            statistics.UpdateStatus("Contacts", MigrationState.Running);
            try
            {
                _logger.Debug("Load Contacts");

                NotesDirectoryExporter importer = new NotesDirectoryExporter(_configuration, session, _user, statistics, _monitor);
                // All archive databases are passed to the address book export together.
                importer.ExportAddressBooks(databases);
            }
            catch (Exception ex)
            {
                if (!Controller.Stop)
                {
                    _logger.Error(ex, "Contacts could not be exported!");
                }
                throw;
            }
        }

        private void ProcessCalendar(NotesSession session, IUserStatistics statistics, string[] databases)
        {
            statistics.UpdateStatus("Calendar", MigrationState.Running);
            try
            {
                _logger.Debug("Load Calendar");
                CalendarExporter calendarExport = new CalendarExporter(_configuration, session, _user, statistics, _monitor);

                // export calendar
                if (_user.ObjectType == UserType.StandardAccount)
                {
                    calendarExport.ExportCalendars(databases);
                }
                else if (_user.ExportObjectType == UserType.ProductResourceDb)
                {
                    calendarExport.ExportCalendarsForUser(_configuration.NotesServerAddress + "!!" + _configuration.NotesResourceDatabase);
                }
            }
            catch (Exception ex)
            {
                if (!Controller.Stop)
                {
                    _logger.Error(ex, "Calendar could not be exported!");
                }
                throw;
            }
        }

        private void ProcessTasks(NotesSession session, IUserStatistics statistics, string[] databases)
        {
            statistics.UpdateStatus("Tasks", MigrationState.Running);
            try
            {
                _logger.Debug("Load Tasks");
                // Tasks are exported with NotesMailExporter over the same archive databases.
                NotesMailExporter taskImporter = new NotesMailExporter(_configuration, session, _user, statistics, _monitor);
                taskImporter.Export(databases);
            }
            catch (Exception ex)
            {
                if (!Controller.Stop)
                {
                    _logger.Error(ex, "Tasks could not be exported!");
                }
                throw;
            }
        }
    }
}
