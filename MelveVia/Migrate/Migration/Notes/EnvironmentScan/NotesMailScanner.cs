/*
 * Opens each archive path through one Notes session, walks the views that are folders or mapped
 * special folders and that the settings allow, and lists one entry for each in-range document of
 * each such folder. The entries go into a per-user store under a running number. Each document,
 * view and database COM object is released after use, and the session after the last path.
 * Cancellation is checked between databases and between documents, and it is rethrown rather than
 * tracked.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using MelveVia.Grpc.Common.Models;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.EnvironmentScan;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Email;
using Domino;
using NLog;

namespace MelveVia.Migrate.Migration.Notes.EnvironmentScan
{
    /// <summary>
    /// Lists the mail of one user's Notes databases (the user's ';'-separated archive paths) for
    /// an environment scan, over the folders the mail export walks. A database or folder that
    /// fails is tracked against the user and the scan moves on.
    /// </summary>
    public class NotesMailScanner : IEmailDiscoveryService
    {
        private static readonly Logger Logger = LogManager.GetLogger("MelveVia.Migrate.Migration.Notes.EnvironmentScan.NotesMailScanner");

        private readonly ItemToScan _user;
        private readonly string _archivePath;
        private readonly Configuration _configuration;
        private readonly IUserErrorTracker _errorTracker;

        /// <summary>
        /// Every argument is required; a null one throws ArgumentNullException before any Notes
        /// call.
        /// </summary>
        public NotesMailScanner(ItemToScan user, string archivePath, Configuration configuration, IUserErrorTracker errorTracker)
        {
            _user = user ?? throw new ArgumentNullException(nameof(user));
            _archivePath = archivePath ?? throw new ArgumentNullException(nameof(archivePath));
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            _errorTracker = errorTracker ?? throw new ArgumentNullException(nameof(errorTracker));
        }

        /// <summary>
        /// Runs the scan with no way to cancel it.
        /// </summary>
        public IGenericSqliteBackedDictionary<EmailScanItem> Find()
        {
            return Find(CancellationToken.None);
        }

        public IGenericSqliteBackedDictionary<EmailScanItem> Find(CancellationToken cancellationToken)
        {
            // The store is built for this user's key and is returned even when every path fails,
            // then holding no entries.
            var results = EnvironmentScanUtils.BuildBackedDictionary<EmailScanItem>(_configuration, _user.ItemKey.ToString());
            var service = new NotesMigrationService(_configuration);
            // One session serves every path and is released only in the outer finally, after the
            // last database.
            NotesSession session = service.CreateSession();
            try
            {
                // The running index carries on across databases and folders, so keys stay
                // distinct: two folders with 3 and 2 hits give keys 0 to 4.
                int index = 0;
                // Empty segments are dropped, so "a.nsf;;b.nsf;" opens only a.nsf and b.nsf, and
                // an empty path opens nothing.
                foreach (string path in _archivePath.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    NotesDatabase database;
                    try
                    {
                        var settings = new ExportSettings();
                        settings.SetLabel(path);
                        // Opened as for contacts: the scan doesn't read the unread marks.
                        database = service.OpenDatabase(session, settings, ExportMode.Contact, null);
                    }
                    catch (Exception ex)
                    {
                        TrackError(ex, "Error opening Notes database: " + path);
                        continue;
                    }

                    // OpenDatabase can return null as well as throw; both are tracked with the
                    // same message and the path is skipped.
                    if (database == null)
                    {
                        TrackError(null, "Error opening Notes database: " + path);
                        continue;
                    }

                    try
                    {
                        foreach (NotesView view in (object[])database.Views)
                        {
                            string name = view.Name;
                            // Same folder test as the mail export: a real folder or a view named
                            // in FolderLocations.Map, and then only if the configuration allows
                            // that folder name.
                            if ((view.IsFolder || FolderLocations.Map.ContainsKey(name)) && NotesItemReader.IsFolderMigrationAllowed(_configuration, name))
                            {
                                foreach (EmailScanItem item in Find(view, name, cancellationToken))
                                {
                                    results.Add(index.ToString(), item);
                                    index++;
                                }
                            }
                            Marshal.ReleaseComObject(view);
                        }
                    }
                    finally
                    {
                        // The database is released even when reading its views throws, before the
                        // next path.
                        Marshal.ReleaseComObject(database);
                    }
                }
            }
            finally
            {
                Marshal.ReleaseComObject(session);
            }

            return results;
        }

        private IEnumerable<EmailScanItem> Find(NotesView view, string folderName, CancellationToken cancellationToken)
        {
            var items = new List<EmailScanItem>();
            // One folder object is shared by every entry of this view; IsReserved marks the
            // special folders named in FolderLocations.Map.
            var folder = new EmailScanFolder
            {
                Key = folderName,
                Name = folderName,
                IsReserved = FolderLocations.Map.ContainsKey(folderName)
            };
            try
            {
                NotesDocument doc = view.GetFirstDocument();
                while (doc != null)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    DateTime date = NotesItemReader.ResolveDocumentDate(doc);
                    // Only documents whose date falls in the configured range are listed, checked
                    // with the same date and subject the mail export uses.
                    if (MailFilter.CheckMailDateIsInRange(_configuration, doc.UniversalID, NotesItemReader.GetFirstItemText(doc, "Subject"), date))
                    {
                        // An entry counts as deleted only when it lies in the trash folder; its
                        // one folder is this view's.
                        items.Add(new EmailScanItem
                        {
                            Date = date,
                            HasAttachments = doc.HasEmbedded,
                            IsDeleted = folderName == NotesMailExporter2.FOLDER_TRASH,
                            Size = doc.Size,
                            ItemID = doc.UniversalID,
                            FoldersOrLabels = new HashSet<EmailScanFolder>(new[] { folder })
                        });
                    }
                    // GetNextDocument needs the current document alive, so the next one is fetched
                    // first and the current one released after.
                    NotesDocument next = view.GetNextDocument(doc);
                    Marshal.ReleaseComObject(doc);
                    doc = next;
                }
            }
            catch (OperationCanceledException)
            {
                // Rethrown so cancellation ends the whole scan instead of being tracked as a
                // folder error.
                throw;
            }
            catch (Exception ex)
            {
                // Any other error ends this folder, keeping the entries gathered before it.
                TrackError(ex, "Error reading Notes folder: " + folderName);
            }
            return items;
        }

        /// <summary>
        /// Each error goes both to the log and to the user's error tracker.
        /// </summary>
        private void TrackError(Exception ex, string message)
        {
            Logger.Error(ex, message);
            _errorTracker.TrackError(_user, message, true);
        }

        /// <summary>
        /// Notes has no mailbox types or archive mailboxes apart from the databases scanned, and
        /// no per-item attachment lookup here.
        /// </summary>
        public string GetMailboxType()
        {
            return string.Empty;
        }

        public bool HasArchiveMailbox()
        {
            return false;
        }

        public long GetAttachmentSize(string itemId)
        {
            return 0L;
        }
    }
}
