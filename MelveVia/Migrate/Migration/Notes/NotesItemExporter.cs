using System;
using System.Runtime.InteropServices;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Interfaces;
using Domino;
using NLog;

namespace MelveVia.Migrate.Migration.Notes
{
    /// <summary>
    /// Base of the Notes exporters: opens the user's databases and walks a view's documents,
    /// handing each to the exporter's item export.
    /// </summary>
    internal abstract class NotesItemExporter
    {
        private static readonly Logger Log = LogManager.GetLogger("MelveVia.Migrate.Migration.Notes.NotesItemExporter");

        protected readonly Configuration _configuration;
        protected UserConfiguration _user;
        protected string _userId;
        protected IUserStatistics _userStatistics;

        protected NotesItemExporter(Configuration configuration, string userId)
        {
            _configuration = configuration;
            _userId = userId;
        }

        protected NotesItemExporter(Configuration configuration, NotesSession session, UserConfiguration user,
            IUserStatistics userStatistics, IImportMonitor monitor) : this(configuration, user.ImportName)
        {
            Session = session;
            _user = user;
            _userStatistics = userStatistics;
            ImportMonitor = monitor;
        }

        protected NotesSession Session { get; set; }

        protected IImportMonitor ImportMonitor { get; set; }

        /// <summary>
        /// Items saved so far.
        /// </summary>
        protected int ItemCount { get; set; }

        /// <summary>
        /// Opens each database ("server!!file" or a file path) and hands it, with its path, to the
        /// export; a database that doesn't open stops the export.
        /// </summary>
        protected void ExportDatabases(string[] paths, ExportMode mode, Action<NotesDatabase, string> exportDatabase)
        {
            foreach (string path in paths)
            {
                NotesDatabase database = OpenDatabase(path, mode);
                if (database == null)
                {
                    throw new NotesExporterException(string.Format("Notes database {0} could not be opened.", path));
                }

                try
                {
                    Log.Debug("Export {0} from database {1}", mode, path);
                    exportDatabase(database, path);
                }
                finally
                {
                    Marshal.ReleaseComObject(database);
                }
            }
        }

        /// <summary>
        /// Opens a database for the user; for mail, its unread marks are read for the user too.
        /// </summary>
        protected NotesDatabase OpenDatabase(string path, ExportMode mode)
        {
            ExportSettings settings = new ExportSettings();
            settings.SetLabel(path);
            settings.SetIsMailDatabase(true);
            return new NotesMigrationService(_configuration).OpenDatabase(Session, settings, mode, _user.ExportName);
        }

        /// <summary>
        /// Hands every document of the view to the item export, with the view's name and the
        /// reader. With a key, only the documents the view lists under that key.
        /// </summary>
        protected void ExportView(NotesDatabase database, string viewName, Func<NotesDatabase, NotesDocument, string, ItemReader, bool> exportItem,
            ExportMode mode, ItemReader itemReader, string key)
        {
            NotesView view = database.GetView(viewName);
            if (view == null)
            {
                Log.Warn("View {0} not found in {1}, no {2} exported from it", viewName, database.Title, mode);
                return;
            }

            NotesDocumentCollection documents = null;
            try
            {
                if (key != null)
                {
                    documents = view.GetAllDocumentsByKey(key, true);
                }

                NotesDocument doc = documents == null ? view.GetFirstDocument() : documents.GetFirstDocument();
                while (doc != null)
                {
                    exportItem(database, doc, viewName, itemReader);
                    // The next document is read from the current one before it is released.
                    NotesDocument next = documents == null ? view.GetNextDocument(doc) : documents.GetNextDocument(doc);
                    Marshal.ReleaseComObject(doc);
                    doc = next;
                }
            }
            finally
            {
                if (documents != null)
                {
                    Marshal.ReleaseComObject(documents);
                }
                Marshal.ReleaseComObject(view);
            }
        }
    }
}
