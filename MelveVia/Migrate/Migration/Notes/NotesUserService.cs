/*
 * Reads people and room resources from a Domino directory through the Notes COM API, turns each
 * matching document into a UserConfiguration, and caches the results. GetAllUsers opens a session,
 * collects Person documents through GetUserList, then appends room documents through
 * GetResourceList. GetAllUsersCached runs under MutexLocker and returns the JSON rows stored under
 * UsersCacheKey, or loads through GetAllUsers and bulk-inserts the rows when none exist. A
 * separate path builds a case-insensitive map from server name to domain out of the local Names
 * database and keeps it in an InternalDictionaryCache. Each document walk fetches the next
 * document before it releases the current COM object.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using MelveVia.Grpc.Common.Models;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using Domino;
using Newtonsoft.Json;
using NLog;

namespace MelveVia.Migrate.Migration.Notes
{
    public partial class NotesUserService
    {
        private readonly Configuration _configuration;
        /// <summary>
        /// Object-cache store opened once per service instance for InternalObjectCache rows under
        /// UsersCacheKey; GetAllUsersCached reads and writes user JSON through it.
        /// </summary>
        private readonly IDbAccess _cache;
        public const int NotesMutexWaitTime = 60 * 1000; // 60 seconds
        public const int NotesMutexMaxWaitTime = 5 * 60 * 1000; // 5 minutes

        public NotesUserService(Configuration configuration)
        {
            _configuration = configuration;
            _cache = DbAccessFactory.Create(_configuration, typeof(InternalObjectCache), ConfigKeys.UsersCacheKey, true);
        }

        private static readonly Logger Logger = LogManager.GetLogger("MelveVia.Migrate.Migration.Notes.NotesUserService");

        /// <summary>
        /// Builds the full list in two stages: users first, then rooms appended after them. The
        /// session is created before the first cancellation check, and this method never releases
        /// it.
        /// </summary>
        public List<UserConfiguration> GetAllUsers(bool throwException = true, CancellationToken? cancellationToken = null)
        {
            var users = new List<UserConfiguration>();
            var session = CreateSession(_configuration);

            cancellationToken?.ThrowIfCancellationRequested();

            // This call sits outside the try, so a failure while reading users always propagates,
            // whatever throwException says.
            users = GetUserList(session);
            Logger.Debug("Number of users: {Number}", users.Count);
            try
            {
                cancellationToken?.ThrowIfCancellationRequested();
                var resources = GetResourceList(session);
                Logger.Debug("Number of resources: {Number}", resources.Count);
                cancellationToken?.ThrowIfCancellationRequested();
                users.AddRange(resources);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Exception while getting resource list:{Message}", ex.Message);
                // With throwException false, a resource failure is only logged and the caller gets
                // just the users read so far.
                if (throwException) throw;
            }
            return users;
        }

        /// <summary>
        /// Read-through cache: inside a mutex named after this method, returns deserialized rows
        /// when the cache has any, otherwise loads from Domino and stores one JSON row per user. An
        /// empty load stores no rows, so the next call loads again.
        /// </summary>
        public List<UserConfiguration> GetAllUsersCached()
        {
            return MutexLocker.LockAndExecute(() =>
            {
                Logger.Debug("Getting all users from the cache.");
                var json = _cache.GetObjects<InternalObjectCache>(new Dictionary<string, object>
                {
                    { ObjectCacheKeys.KeyKey, ConfigKeys.UsersCacheKey },
                }, null, false, -1);

                if (json.Count > 0)
                {
                    Logger.Debug("Got {Count} users from the cache.", json.Count);
                    // Each row's Value holds one serialized UserConfiguration written by
                    // ConvertUserToCache.
                    return json.Select(e => JsonConvert.DeserializeObject<UserConfiguration>(e.Value))
                        .ToList();
                }

                Logger.Debug("No users in cache - loading...");
                // Passing false means a failing resource database still lets the users be cached
                // and returned, without the rooms.
                var users = GetAllUsers(false);
                json = users.Select(ConvertUserToCache).ToList();
                // BulkInsert takes dictionaries, so each cache object is turned into its
                // dictionary form first.
                var users2 = json.Select((x) => { return x.AsDictionary(); }).ToList();
                _cache.BulkInsert(users2);
                Logger.Debug("Loaded and stored {Count} users in the object cache.", json.Count);

                // Returns the in-memory list rather than rereading the rows just inserted.
                return users;
            }, nameof(GetAllUsersCached));
        }

        /// <summary>
        /// Opens a Notes session with the admin password; ConvertMime is switched off on it. The
        /// caller owns the session.
        /// </summary>
        private static Domino.NotesSession CreateSession(Configuration configuration)
        {
            var session = new NotesSessionClass();
            session.Initialize(configuration.NotesAdminPassword);
            session.ConvertMime = false;
            return session;
        }

        /// <summary>
        /// Returns null when the local Names database or the NotesPersonBySiteServer view is
        /// missing, but a map (possibly partial) when an exception occurs mid-walk. Keys ignore
        /// case, and the first document seen for a server wins: with "Mail1/Org" already mapped, a
        /// later "MAIL1/ORG" is skipped.
        /// </summary>
        internal static Dictionary<string, string> BuildServerConnectionMap(Domino.NotesSession session, Configuration configuration)
        {
            Domino.NotesDatabase db = null;
            Domino.NotesView view = null;
            var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            try
            {
                if (session == null)
                {
                    // A session built here is not released at the end of this method.
                    session = CreateSession(configuration);
                }
                // An empty server name opens the database locally rather than on a server.
                db = session.GetDatabase(string.Empty, ServerConnectionForm, false);
                if (db == null)
                {
                    Logger.Warn("The Local Names database is null");
                    return null;
                }

                Logger.Warn("Getting server connections from the local Names database...");

                if (!db.IsOpen)
                {
                    Logger.Debug("Opening connection map database...");
                    db.Open();
                }

                view = db.GetView("NotesPersonBySiteServer");
                if (view == null)
                {
                    Logger.Warn("The folder 'NotesPersonBySiteServer' is null.");
                    return null;
                }

                Logger.Debug("Getting folder for Connection docs.");

                var doc = view.GetFirstDocument();
                while (doc != null)
                {
                    var serverName = NotesItemReader.GetFirstItemText(doc, ServerFormMailServer);
                    var domain = NotesItemReader.GetFirstItemText(doc, ServerFormDomain);
                    // Falls back to the second domain field when the first is empty.
                    if (string.IsNullOrEmpty(domain))
                    {
                        domain = NotesItemReader.GetFirstItemText(doc, ServerFormDomain2);
                    }
                    Logger.Debug("Connection map {Key}={Value}", serverName, domain);
                    // Documents with an empty server or domain are logged above but left out of
                    // the map.
                    if (!string.IsNullOrEmpty(serverName) && !string.IsNullOrEmpty(domain)
                        && !result.ContainsKey(serverName))
                    {
                        result.Add(serverName, domain);
                    }
                    // The next document must be fetched while the current one is still live,
                    // because GetNextDocument uses it as the position; only then is it released.
                    var next = view.GetNextDocument(doc);
                    Marshal.ReleaseComObject(doc);
                    doc = next;
                }
            }
            catch (Exception ex)
            {
                Logger.Warn("Exception while getting connections:{Message}", ex.Message);
            }
            finally
            {
                if (view != null)
                {
                    Marshal.ReleaseComObject(view);
                }
                if (db != null)
                {
                    Marshal.ReleaseComObject(db);
                }
            }
            return result;
        }

        /// <summary>
        /// Under a mutex, returns the stored map when it has entries, otherwise builds it and
        /// saves. When the build returns null, Items is left as loaded and saved empty, this call
        /// returns null, and the next call tries to build again.
        /// </summary>
        public static Dictionary<string, string> GetCachedServerConnectionMap(Domino.NotesSession session, Configuration configuration)
        {
            Logger.Debug("GetCachedServerConnectionMap");
            return MutexLocker.LockAndExecute(() =>
            {
                var cache = new InternalDictionaryCache(configuration, ConfigKeys.ServerConnectionKey);
                cache.Load();
                if (cache.Items.Count > 0)
                {
                    Logger.Debug("Using cached server connection map.");
                    return cache.Items;
                }

                Logger.Debug("Cache not found: Creating server connection map.");
                var map = BuildServerConnectionMap(session, configuration);
                if (map != null)
                {
                    cache.Items = map;
                }
                cache.Save();
                return map;
            }, nameof(GetCachedServerConnectionMap));
        }

        /// <summary>
        /// Walks the configured user view and keeps only documents that GetUserConfiguration
        /// accepts. No connection map is passed, so archive paths use the raw mail server name. An
        /// unset user view gives an empty list.
        /// </summary>
        public List<UserConfiguration> GetUserList(Domino.NotesSession session)
        {
            var list = new List<UserConfiguration>();
            if (session == null)
            {
                session = CreateSession(_configuration);
            }

            var view = GetUserView(_configuration, session);
            if (view != null)
            {
                var doc = view.GetFirstDocument();
                while (doc != null)
                {
                    var user = GetUserConfiguration(_configuration, session, doc);
                    if (user != null)
                    {
                        list.Add(user);
                    }
                    var next = view.GetNextDocument(doc);
                    Marshal.ReleaseComObject(doc);
                    doc = next;
                }
                Marshal.ReleaseComObject(view);
            }
            return list;
        }

        /// <summary>
        /// Runs only when a resource database is configured and walks each configured view in
        /// order; a view that is not found is skipped. Rooms in several views appear once per view.
        /// </summary>
        public List<UserConfiguration> GetResourceList(Domino.NotesSession session)
        {
            var list = new List<UserConfiguration>();
            if (session == null)
            {
                session = CreateSession(_configuration);
            }
            if (!string.IsNullOrEmpty(_configuration.NotesResourceDatabase))
            {
                foreach (var viewName in _configuration.NotesResourceViews)
                {
                    var view = GetResourceView(_configuration, session, viewName);
                    if (view != null)
                    {
                        var doc = view.GetFirstDocument();
                        while (doc != null)
                        {
                            var user = GetResourceConfiguration(_configuration, session, doc);
                            if (user != null)
                            {
                                list.Add(user);
                            }
                            var next = view.GetNextDocument(doc);
                            Marshal.ReleaseComObject(doc);
                            doc = next;
                        }
                        Marshal.ReleaseComObject(view);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Returns null when no user view is configured, which GetUserList treats as no users. A
        /// missing database throws. A missing view comes back as null from GetView.
        /// </summary>
        public static Domino.NotesView GetUserView(Configuration configuration, Domino.NotesSession session)
        {
            if (string.IsNullOrEmpty(configuration.NotesUserView))
            {
                return null;
            }
            Logger.Debug(string.Format("GetUserView: '{0}' - '{1}'", configuration.NotesServerAddress, configuration.NotesUserDatabase));
            var db = session.GetDatabase(configuration.NotesServerAddress, configuration.NotesUserDatabase, false);
            if (db == null)
            {
                throw new NotesExporterException("Cannot find Names.nsf");
            }
            return db.GetView(configuration.NotesUserView);
        }

        /// <summary>
        /// Returns null for an empty view name or an unset resource database; throws when the
        /// database cannot be opened.
        /// </summary>
        public static Domino.NotesView GetResourceView(Configuration configuration, Domino.NotesSession session, string viewName)
        {
            if (string.IsNullOrEmpty(viewName) || string.IsNullOrEmpty(configuration.NotesResourceDatabase))
            {
                return null;
            }
            var db = session.GetDatabase(configuration.NotesServerAddress, configuration.NotesResourceDatabase, false);
            if (db == null)
            {
                throw new NotesExporterException("Cannot find resource database");
            }
            return db.GetView(viewName);
        }

        /// <summary>
        /// Accepts only documents whose form equals ResourceTypeRoom (ordinal, case-sensitive). It
        /// returns null when the full path is empty or cannot be parsed as a Notes name.
        /// </summary>
        public static UserConfiguration GetResourceConfiguration(Configuration configuration, Domino.NotesSession session, Domino.NotesDocument doc)
        {
            var type = NotesItemReader.GetFirstItemText(doc, NotesDefs.FieldForm);
            if (string.IsNullOrEmpty(type) || !type.Equals(NotesDefs.ResourceTypeRoom))
                return null;

            if (Logger.IsTraceEnabled)
                NotesItemReader.ReadDocumentItems(configuration, doc, LoggingConstants.Doc);

            var firstName = NotesItemReader.GetFirstItemText(doc, NotesDefs.RoomFieldFirstName);
            var firstName2 = NotesItemReader.GetFirstItemText(doc, NotesDefs.RoomFieldFirstName2);
            var lastName = NotesItemReader.GetFirstItemText(doc, NotesDefs.RoomFieldLastName);
            var userName = NotesItemReader.GetFirstItemText(doc, NotesDefs.RoomFieldFullPath);

            Logger.Debug(string.Format("Room FirstName: {0}", firstName));
            Logger.Debug(string.Format("Room FirstName2: {0}", firstName2));
            Logger.Debug(string.Format("Room LastName: {0}", lastName));
            Logger.Debug(string.Format("Room UserName: {0}", userName));

            if (string.IsNullOrEmpty(userName))
            {
                Logger.Warn(string.Format("Resource skipped: No full name."));
                return null;
            }

            var result = new UserConfiguration(configuration)
            {
                GivenName = firstName,
                FamilyName = firstName2 + ' ' + lastName,
                ObjectType = UserType.UserAndRoom,
                ExportObjectType = UserType.UserAndRoom,
                ProcessUser = true,
                ProcessMail = false,
                ProcessCalendar = true,
                ProcessContacts = false,
                Password = PasswordGenerator.Generate(10)
            };

            var name = session.CreateName(userName, string.Empty);

            if (name == null)
            {
                Logger.Warn(string.Format("Resource skipped: Bad full name."));
                return null;
            }

            result.ExportName = name.Abbreviated;
            // The common name is lowercased before "cn=" is removed, so "CN=Room A" becomes
            // "cn=room a" and then "room a".
            result.ImportName = name.Common.ToLowerInvariant().Replace("cn=", string.Empty);

            if (!string.IsNullOrEmpty(userName))
            {
                // Only the first ';'-separated entry is kept. For "CN=Room A/O=Org;x" ObjectRef
                // becomes "CN=Room A/O=Org", then the separator and the abbreviated form "Room
                // A/Org" are appended.
                var userTokens = userName.Split(';');
                result.ObjectRef = userTokens[0];

                string assignedEmail = null;
                name = session.CreateName(result.ObjectRef, string.Empty);
                if (name != null)
                {
                    assignedEmail = name.Abbreviated;
                }

                if (assignedEmail != null)
                {
                    result.ObjectRef = result.ObjectRef + MultiValueSeperator + assignedEmail;
                }
            }

            Logger.Debug(string.Format("ObjectRef for the resource is: {0}", result.ObjectRef));
            return result;
        }

        /// <summary>
        /// Accepts only Person documents. ImportName comes from the configured import field, or
        /// from MailAddress when that field is empty. The optional connection map only affects
        /// BaseArchivePath.
        /// </summary>
        public static UserConfiguration GetUserConfiguration(Configuration configuration, Domino.NotesSession session, Domino.NotesDocument doc,
            Dictionary<string, string> connectionMap = null)
        {
            var type = NotesItemReader.GetFirstItemText(doc, NotesDefs.FieldForm);
            if (string.IsNullOrEmpty(type) || !type.Equals(NotesDefs.FormPerson))
                return null;

            if (Logger.IsTraceEnabled)
                NotesItemReader.ReadDocumentItems(configuration, doc, LoggingConstants.Doc);
            var userMailServer = NotesItemReader.GetFirstItemText(doc, NotesDefs.PersonFieldMailServer);
            var firstName = NotesItemReader.GetFirstItemText(doc, NotesDefs.PersonFieldFirstName);
            var lastName = NotesItemReader.GetFirstItemText(doc, NotesDefs.PersonFieldLastName);
            var allMailFiles = NotesItemReader.GetItemText(doc, NotesDefs.PersonFieldMailFile);
            var path = NotesItemReader.GetFirstItemText(doc, "MailAddress");
            var mailAddress = NotesItemReader.GetFirstItemText(doc, configuration.NotesImportNameField);
            var fullName = NotesItemReader.GetFirstItemText(doc, NotesDefs.PersonFieldFullName);
            var email = NotesItemReader.GetFirstItemText(doc, NotesDefs.PersonFieldEmail);
            var archiveServer = NotesItemReader.GetFirstItemText(doc, NotesDefs.PersonFieldArchiveServer);
            var archiveFile = NotesItemReader.GetFirstItemText(doc, NotesDefs.PersonFieldArchiveFile);

            var result = new UserConfiguration(configuration)
            {
                GivenName = firstName,
                FamilyName = lastName,
                ObjectType = UserType.User,
                ExportObjectType = UserType.User,
                ProcessUser = true,
                ProcessMail = true,
                ProcessCalendar = true,
                ProcessContacts = true,
                Password = PasswordGenerator.Generate(10),
                OriginalEmail = email.ToLowerInvariant()
            };

            var realName = session.CreateName(fullName, string.Empty);
            result.ExportName = realName.Abbreviated;

            if (!string.IsNullOrEmpty(mailAddress))
            {
                result.ImportName = StringUtil.GetEmailNamePart(mailAddress.ToLowerInvariant());
            }
            else
            {
                result.ImportName = StringUtil.GetEmailNamePart(path.ToLowerInvariant());
            }

            // Set only when an archive file exists. The mail server is swapped for its map value
            // when the map has it, and the configured server address is used when no mail server
            // is known. Example: mail server "Mail1/Org" mapped to "Org" with archive "a.nsf"
            // gives "Org:a.nsf".
            if (!string.IsNullOrEmpty(archiveFile))
            {
                if (connectionMap != null && !string.IsNullOrEmpty(userMailServer))
                {
                    if (connectionMap.ContainsKey(userMailServer))
                    {
                        userMailServer = connectionMap[userMailServer];
                    }
                }
                result.BaseArchivePath = (string.IsNullOrEmpty(userMailServer) ?
                    configuration.NotesServerAddress : userMailServer) + ':' + archiveFile;
            }

            // Builds a multi-value reference per ';'-separated mail file. With archive server
            // "Arc1" and abbreviated name A, file "f.nsf" yields "f.nsf", S "f.nsf:Arc1", S A, S
            // "A:Arc1", where S is MultiValueSeperator.
            if (!string.IsNullOrEmpty(allMailFiles))
            {
                var mailFiles = allMailFiles.Split(';');
                var sep = string.Empty;
                var objRef = new StringBuilder();
                foreach (var mailFile in mailFiles)
                {
                    objRef.Append(sep);
                    objRef.Append(mailFile);
                    if (!string.IsNullOrEmpty(archiveServer))
                    {
                        objRef.Append(MultiValueSeperator + mailFile + ':' + archiveServer);
                    }

                    string assignedMail = null;
                    var name = session.CreateName(mailFile, string.Empty);
                    if (name != null)
                    {
                        assignedMail = name.Abbreviated;
                    }
                    if (assignedMail != null)
                    {
                        objRef.Append(MultiValueSeperator + assignedMail);
                        objRef.Append(MultiValueSeperator + assignedMail + ':' + archiveServer);
                    }
                    // The separator starts empty, so the first file's entries get no leading
                    // separator and later ones are separated from it.
                    sep = MultiValueSeperator;
                }
                result.ObjectRef = objRef.ToString();
            }
            return result;
        }

        /// <summary>
        /// Serializes the whole UserConfiguration, including the generated password, into a row
        /// keyed by UsersCacheKey. GetAllUsersCached filters on that key to read the rows back.
        /// </summary>
        private InternalObjectCache ConvertUserToCache(UserConfiguration user)
        {
            var json = JsonConvert.SerializeObject(user);
            return new InternalObjectCache(_configuration, ConfigKeys.UsersCacheKey)
            {
                Value = json
            };
        }
    }
}
