/*
 * Opens Notes sessions and databases for a migration run and works out which database paths to
 * export for a user. CreateSession goes through a named lock to CreateSessionAsUser, which
 * impersonates a Windows user when MultiServerMigration is set, and on to GetNotesSessionInner,
 * which retries initialisation. GetMigrationItems reads the user's document through
 * GetUserConfiguration when archives are wanted and builds one ExportSettings per ';'-separated
 * path. It then validates server paths and rewrites server names to configured addresses.
 * OpenDatabase later takes one of those ExportSettings, initialises the unread table for the
 * default mode, and opens it either as a file or as a server!!path pair.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Notes;
using Domino;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

using Logger = NLog.Logger;
using LogManager = NLog.LogManager;
using MelveVia.Migrate.Migration.Core.Windows;

/// <summary>
/// Holds only the configuration. Sessions and databases are passed in or returned, so their COM
/// references stay with the caller.
/// </summary>
internal sealed class NotesMigrationService
{
    /// <summary>
    /// Migration Configuration
    /// </summary>
    private readonly Configuration configuration;


    /// <summary>
    /// Ctor
    /// </summary>
    /// <param name="configuration">Configuration object</param>
    public NotesMigrationService(Configuration configuration)
    {
        // A null configuration fails at construction, since every method reads settings from it.
        this.configuration = configuration ?? throw new ArgumentNullException("configuration");
    }


    /// <summary>
    /// Static NLog logger shared by all instances.
    /// </summary>
    private static readonly Logger logger = LogManager.GetLogger("CMA-Log-NotesSessionUtils");


    /// <summary>
    /// Returns a notes session.
    /// </summary>
    /// <returns>Notes Session</returns>
    public NotesSession CreateSession()
    {
        logger.Debug("getNotesSession BEGIN");
        logger.Debug("*** Getting notes session...");

        // Creation runs through MutexLocker under a fixed name with 60000 as its wait argument,
        // starting the retry counter at zero.
        var notesSession = MutexLocker.LockAndExecute(() => this.CreateSessionAsUser(0), "NotesSessionUtils.GetNotesSession", 60000);

        logger.Debug("Notes session OK.");
        logger.Debug("Notes domino version is: {0} {1}!", notesSession.NotesVersion.Trim(), notesSession.Platform.Trim());

        notesSession.ConvertMime = false;    // false to keep binary data untouched (like in rich text).

        return notesSession;
    }


    /// <summary>
    /// Get NotesSession for individual notes server
    /// </summary>
    /// <param name="count"></param>
    /// <returns></returns>
    public NotesSession CreateSessionAsUser(Int32 count)
    {
        //we need to impersonate users. Each time different user
        if (this.configuration.MultiServerMigration)
        {
            logger.Debug($"Getting Impersonator for {this.configuration.NotesWindowsUserName}");

            NotesSession impersonatedSession = null;

            // With MultiServerMigration set, the session is created inside RunAsUser with the
            // configured Windows credentials and logon type. The lambda stores it in a captured
            // local, and that local is what gets returned.
            Impersonator.RunAsUser(this.configuration.NotesWindowsUserName, this.configuration.NotesWindowsPassword, this.configuration.NotesLogonType, () => impersonatedSession = this.GetNotesSessionInner(count));

            return impersonatedSession;
        }

        return this.GetNotesSessionInner(count);
    }

    /// <summary>
    /// Returns a notes session.
    /// </summary>
    /// <returns>Notes Session</returns>
    private NotesSession GetNotesSessionInner(Int32 count)
    {
        NotesSession notesSession = null;

        try
        {
            // Every attempt, including the first, waits two seconds before creating the session.
            Thread.Sleep(2000);

            notesSession = new NotesSession();

            notesSession.Initialize(this.configuration.NotesAdminPassword);

            return notesSession;
        }
        catch (Exception ex)
        {
            logger.Error(ex, "NotesSessionUtils.getNotesSession.Not able to init");

            // A session whose Initialize failed is fully released before the retry so its COM
            // reference is not kept.
            if (notesSession != null)
            {
                Marshal.FinalReleaseComObject(notesSession);
                notesSession = null;
            }

            // Retries by recursion. Starting from count 0, attempts run with counts 0 to 11 and
            // the failure at 11 is rethrown, so one CreateSession call makes at most 12 attempts,
            // each preceded by the two-second wait.
            if (count > 10) throw;

            return GetNotesSessionInner(++count);
        }
    }


    /// <summary>
    /// Returns a notes date range.
    /// </summary>
    /// <param name="notesSession"></param>
    /// <param name="dtini"></param>
    /// <param name="dtfin"></param>
    internal NotesDateRange CreateDateRange2(NotesSession notesSession, DateTime dtini, DateTime dtfin)
    {
        // Both ends are built from the date only, formatted with ToShortDateString in the current
        // culture and parsed by Notes, so the time of day is dropped: 5 March at 17:30 becomes
        // just the date text for 5 March.
        NotesDateRange notesDateRange = notesSession.CreateDateRange();
        notesDateRange.StartDateTime = notesSession.CreateDateTime(dtini.Date.ToShortDateString());
        notesDateRange.EndDateTime = notesSession.CreateDateTime(dtfin.Date.ToShortDateString());
        return notesDateRange;
    }

    /// <summary>
    /// Obtains all data file Paths
    /// </summary>
    /// <param name="UserDatabase"></param>
    /// <param name="Database"></param>
    /// <param name="ArchiveObjectRef"></param>
    /// <returns></returns>
    internal IList<ExportSettings> GetMigrationItems(NotesSession NotesSession, String UserDatabase, String Database, out String ArchiveObjectRef, UserConfiguration userConfiguration)
    {
        // Copied into locals so the lambda below captures these values.
        var localNotesSession = NotesSession;
        var localDatabase1 = UserDatabase;

        var paths = new List<ExportSettings>();
        // ArchiveObjectRef stays empty unless the archive branch runs.
        ArchiveObjectRef = string.Empty;

        if (this.configuration.NotesArchiveMigration == ArchiveMigration.Archive || this.configuration.NotesArchiveMigration == ArchiveMigration.Both )
        {
            // The user configuration is read under a named lock with -1 as the wait argument, and
            // without the cached connection map.
            var localUserConfiguration = MutexLocker.LockAndExecute(() => GetUserConfiguration(localNotesSession, localDatabase1, false), "NotesSessionUtils.user", -1);
            // When the caller passes a UserConfiguration, its archive path and ObjectRef are
            // overwritten with the values just read.
            if (userConfiguration != null)
            {
                userConfiguration.BaseArchivePath = localUserConfiguration.BaseArchivePath;
                userConfiguration.ObjectRef = localUserConfiguration.ObjectRef;
            }

            String baseArchivePath = localUserConfiguration.BaseArchivePath;

            ArchiveObjectRef = localUserConfiguration.ObjectRef;

            // Inside this branch the mode is Archive or Both, so archive paths are always added
            // here. Mail paths are added below only for Both.
            if (this.configuration.NotesArchiveMigration == ArchiveMigration.Archive || this.configuration.NotesArchiveMigration == ArchiveMigration.Both)
            {
                // Example: a base archive path "a.nsf;;b.nsf" gives two non-mail settings, because
                // the empty entry is dropped.
                String[] pathArray = baseArchivePath.Split(new Char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                paths.AddRange(pathArray.Select(x => CreateExportSettings(x, false)));
            }

            if (this.configuration.NotesArchiveMigration == ArchiveMigration.NoArchive || this.configuration.NotesArchiveMigration == ArchiveMigration.Both)
            {
                String[] pathArray = Database.Split(new Char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                paths.AddRange(pathArray.Select(x => CreateExportSettings(x, true)));
            }
        }
        else
        {
            // NoArchive mode adds only the mail database paths from Database, each marked as mail.
            String[] pathArray = Database.Split(new Char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            paths.AddRange(pathArray.Select(x => CreateExportSettings(x, true)));
        }


        //for cached connections, we need to modify the path
        this.TranslateCachedConnectDbPath(paths);

        //for TLS connection
        this.TranslateSSLConnection(paths);

        ExportSettings[] result = paths.ToArray();

        // An empty list throws instead of being returned, for example when the used paths are
        // empty or contain only ';'.
        if (result.Length == 0)
        {
            throw new NotesExporterException("No mail file found in this user.");
        }

        return result;
    }

    /// <summary>
    /// The path becomes the label that later steps read and rewrite.
    /// </summary>
    private static ExportSettings CreateExportSettings(string path, bool isMailDatabase)
    {
        var settings = new ExportSettings();
        settings.SetLabel(path);
        settings.SetIsMailDatabase(isMailDatabase);
        return settings;
    }


    /// <summary>
    /// Looks the user up by key in the user view, then builds the UserConfiguration from that
    /// document and a server connection map. The flag chooses between the cached map and a freshly
    /// built one.
    /// </summary>
    private UserConfiguration GetUserConfiguration(NotesSession notesSession, string userdbpath, bool useCachedConnectionMap)
    {
        logger.Debug("getUserConfiguration for {0}", userdbpath);

        int count = 0;

        while (true)
        {
            NotesView view = null;
            NotesDocument userDoc = null;

            try
            {
                view = NotesUserService.GetUserView(this.configuration, notesSession);

                if (view == null)
                {
                    throw new NotesExporterException("Cannot read user's file system view.");
                }

                // The key lookup asks for an exact match (second argument true).
                userDoc = view.GetDocumentByKey(userdbpath, true);

                if (userDoc == null)
                {
                    throw new NotesExporterException("Cannot open user's file.");
                }

                // Passes the user document through ReadDocumentItems, whose trace output lists
                // each item name and value.
                NotesItemReader.ReadDocumentItems(this.configuration, userDoc, ObfuscatedStrings.Lookup(522554697));

                Dictionary<String, String> connectionMap = useCachedConnectionMap
                    ? NotesUserService.GetCachedServerConnectionMap(notesSession, configuration)
                    : NotesUserService.BuildServerConnectionMap(notesSession, configuration);

                var result = NotesUserService.GetUserConfiguration(this.configuration, notesSession, userDoc, connectionMap);

                if (result == null)
                {
                    throw new NotesExporterException("Cannot open user's file.");
                }

                return result;
            }
            catch (Exception ex)
            {
                logger.Warn("NotesSessionUtils.userConfiguration failed to open userdb={0}, reason={1}, attempt {2}", userdbpath, ex.Message, count);

                // Makes up to four attempts: counts 0 to 3, with the failure at count 3 rethrown.
                // A missing view, document or configuration also counts as a failed attempt.
                if (count > 2) throw;

                // Join on the current thread blocks for 500 ms plus a random multiple of 100 ms,
                // which spreads out retries from parallel workers.
                Thread.CurrentThread.Join(500 + SafeRandom.Next(minValue: 1, maxValue: 20) * 100);

                count++;
            }
            finally
            {
                // Document and view are released on every pass, on success or failure, before the
                // next attempt or the return.
                if (userDoc != null) Marshal.ReleaseComObject(userDoc);
                if (view != null) Marshal.ReleaseComObject(view);
            }
        }
    }

    private void TranslateCachedConnectDbPath(IList<ExportSettings> pathList)
    {
        foreach (var path in pathList.Select(x => x.GetLabel()))
        {
            logger.Trace("TranslateCachedConnectDbPath - path={0}", path);

            if (!Path.IsPathRooted(path) && !File.Exists(path))
            {
                var fragments = path.Split(new[] { '!' }, StringSplitOptions.RemoveEmptyEntries);

                //connected in notes server
                if (fragments.Length != 2)
                {
                    var error = $"Invalid notes database path {path}";

                    logger.Error(error);

                    throw new NotesExporterException(error);
                }
            }
        }
    }

    /// <summary>
    /// Checks if user have a ssl connection to notes server, if so, we need to switch to the configured ip address
    /// </summary>
    /// <param name="pathList">Database path list</param>
    private void TranslateSSLConnection(IList<ExportSettings> pathList)
    {
        // With no mapping configured, labels are left as they are.
        if (this.configuration.NotesServerToIPMapping.Count <= 0) return;

        foreach (var path in pathList)
        {
            var fragments = path.GetLabel().Split(new[] { '!' }, StringSplitOptions.RemoveEmptyEntries);
            // Labels without '!' have one fragment and are skipped.
            if (fragments.Length <= 1) continue;

            // The server part is normalised by GetServerName and compared case-insensitively with
            // each mapping name. The first match wins.
            var srv = GetServerName(fragments[0]);

            logger.Debug($"Server Name:{srv}");

            foreach (var nvp in this.configuration.NotesServerToIPMapping)
            {
                if (!nvp.Name.Equals(srv, StringComparison.InvariantCultureIgnoreCase)) continue;

                var fileName = nvp.Value + @"\" + fragments[1];

                logger.Debug($"The server name:{path.GetLabel()} has been switched to:{fileName}");

                path.SetLabel(fileName);

                break;
            }
        }
    }

    private string GetServerName(string ozPath)
    {
        // Upper-cases the name, then removes every occurrence of SSL/, TCP/ and LTNA/ wherever
        // they appear, so "tcp/Mail01" becomes "MAIL01".
        var name = ozPath.ToUpper();

        var patternsToRemove = new List<string> { "SSL/", "TCP/", "LTNA/" };

        foreach (var pattern in patternsToRemove)
        {
            if (name.Contains(pattern))
            {
                name = name.Replace(pattern, string.Empty);
            }
        }

        logger.Debug($"Converting server name:{ozPath} to {name}");

        return name;
    }

    /// <summary>
    /// Returns a Notes database. Accepts network and local paths.
    /// </summary>
    /// <param name="notesSession"></param>
    /// <param name="notesDB"></param>
    /// <returns></returns>
    internal NotesDatabase OpenDatabase(NotesSession notesSession, ExportSettings notesDB, ExportMode status, string ownerEmailAddress)
    {
        logger.Debug("NotesHelper.GetNotesDatabase - Start {0}", notesDB.GetLabel());

        // The unread table is initialised first only for the default ExportMode. It is
        // impersonated under the same condition as session creation.
        if (status == default(ExportMode))
        {
            logger.Debug("NotesHelper.GetNotesDatabase - Initializing UNREAD_TABLE");

            if (this.configuration.MultiServerMigration)
            {
                Impersonator.RunAsUser(this.configuration.NotesWindowsUserName, this.configuration.NotesWindowsPassword, this.configuration.NotesLogonType, () => NotesNativeHelper.InitUnreadTable(this.configuration, this.configuration.NotesAdminUsername, this.configuration.NotesAdminPassword, notesDB.GetLabel(), ownerEmailAddress));
            }
            else
            {
                NotesNativeHelper.InitUnreadTable(this.configuration, this.configuration.NotesAdminUsername, this.configuration.NotesAdminPassword, notesDB.GetLabel(), ownerEmailAddress);
            }

            logger.Debug("NotesHelper.GetNotesDatabase - Initializing UNREAD_TABLE OK");
        }


        // Labels with "\\" get the availability check on their directory part.
        if (notesDB.GetLabel().Contains(@"\\"))
        {
            WindowsFileUtils.EnsureUncAvailability(Path.GetDirectoryName(notesDB.GetLabel()));
        }


        NotesDatabase database;

        // Rooted or existing paths open as local files with an empty server name. Otherwise the
        // label must have the server!!path form.
        if (Path.IsPathRooted(notesDB.GetLabel()) || File.Exists(notesDB.GetLabel()))
        {
            logger.Debug("Opening path {0}", notesDB.GetLabel());

            database = notesSession.GetDatabase(string.Empty, notesDB.GetLabel(), false);
        }
        else
        {
            String[] fragments = notesDB.GetLabel().Split(new[] { '!' }, StringSplitOptions.RemoveEmptyEntries);

            //connected in notes server
            if (fragments.Length != 2)
            {
                // Labels that do not split into exactly two parts are rejected, the same rule
                // TranslateCachedConnectDbPath applies.
                throw new NotesExporterException(string.Format("Wrong Notes database path: {0}", notesDB));
            }

            logger.Debug("Opening notes server {0}, path {1}", fragments[0], fragments[1]);

            // The third GetDatabase argument, false, tells Notes not to create the database when
            // it cannot be opened.
            database = notesSession.GetDatabase(fragments[0], fragments[1], false);
        }


        return database;
    }

    /// <summary>
    /// test if the folder contains entries
    /// </summary>
    /// <param name="view"></param>
    /// <returns>true or false</returns>
    internal bool IsViewAccessible(NotesView view)
    {
        try
        {
            // Reading IsFolder on a private view makes an unreadable view throw. Any exception
            // from these property reads maps to false, and otherwise the result is true.
            if (view.IsPrivate)
            {
                bool dummy = view.IsFolder;
            }

            return true;
        }
        catch (Exception ex)
        {
            logger.Warn("View can't be read: {0}", ex.Message);
            return false;
        }
    }
}
