/*
 * Migrates notes stored in the internal database into Exchange note folders for one user.
 * ImportNotes reads every note entry for the user, loads each one, resolves its target folder from
 * the note's parent folder, and hands it to ImportNote. ImportNote reports already-present notes
 * as existing, and otherwise converts, creates and records the new item. A failure in one note is
 * recorded as that note's result and does not stop the loop.
 */
using System;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.ExchangeWS;
using Independentsoft.Exchange;
using NLog;
using ExchangeService = MelveVia.Migrate.Migration.ExchangeWS.ExchangeService;

#region class

internal sealed class NoteExporter : ImportJobBase
{
    #region members

    /// <summary>
    /// Folder migrator shared with other exporters: it resolves target note folders and holds the
    /// map from note id to created Exchange item id.
    /// </summary>
    protected ExchangeService Service;
    protected ExchangeFolderMigrator Folders;
    private readonly string _userId;

    #endregion

    #region constructors

    public NoteExporter(Configuration configuration, ExchangeService exchangeService, string userId, ExchangeFolderMigrator folders, ExchangeCategoryManager categoryManager)
        : base(configuration)
    {
        Service = exchangeService;
        _userId = userId;
        Folders = folders;
        ExportSink = categoryManager;
    }

    #endregion

    #region logging

    private static Logger _logger = LogManager.GetLogger(StringResolver.GetString(1588501711));

    #endregion

    #region public methods

    public void ImportNotes(IUserStatistics userStatistics)
    {
        _logger.Debug(StringResolver.GetString(1588522763));
        IDbAccess dbAccessNote = DbAccessFactory.Create(Configuration, typeof(InternalNote), _userId, true, false, false);
        TableEntry[] entries = dbAccessNote.GetEntries(StringResolver.GetString(1588489358), _userId);
        userStatistics.UpdateStatus(StringResolver.GetString(1588501685), MigrationState.Initializing);
        // Errors from Load or GetNotesFolder are not caught here, so they end the whole loop; only
        // errors inside ImportNote are turned into per-note failure results.
        foreach (TableEntry entry in entries)
        {
            InternalNote importedNote = new InternalNote(Configuration, _userId);
            importedNote.Load(entry.Id);
            Independentsoft.Exchange.FolderId folderId = Folders.GetNotesFolder(importedNote.ParentFolder);
            this.ImportNote(importedNote, userStatistics, dbAccessNote, folderId);
        }
    }

    #endregion

    #region private methods

    private void ImportNote(InternalNote note, IUserStatistics userStatistics, IDbAccess dbAccess, Independentsoft.Exchange.FolderId folderId)
    {
        try
        {
            // A note is treated as present if either its own id or its metadata id is known to the
            // folder migrator.
            if (Folders.ContainsNoteItem(note.Id) || Folders.ContainsNoteItem(note.GetMetadataId()))
            {
                ItemResultsHelper.ProcessResults(Configuration, dbAccess, userStatistics,
                    new BatchResult[] { new BatchResult(note.Id, ItemResult.RESULT_SUCCESS_EXISTS, StringResolver.GetString(1588483657), string.Format(StringResolver.GetString(1588501567), note.Subject), null, null) },
                    MessageType.Note,
                    new IImportMessage[] { new ImportMessageBase(note.Id, 0L) },
                    _userId, false, false, true);
            }
            else
            {
                _logger.Debug(StringResolver.GetString(1588501663), note.Id);
                NoteConverter converter = NoteConverter.ConvertInternalNoteToNote(note);
                // Categories are only registered on Exchange versions newer than 2007.
                if (PlatformVersionHelper.IsExchangeWSImportVersionNewerThan2007(Configuration.MigrationPlatformImport))
                {
                    AddCategories(note.Categories, null);
                }
                ItemId itemId = Service.CreateItem(converter.GetNote(), folderId, 0);
                // The new Exchange id is stored under the note id in the migrator's map.
                Folders.GetNoteItems()[note.Id] = itemId;
                ItemResultsHelper.ProcessResults(Configuration, dbAccess, userStatistics,
                    new BatchResult[] { new BatchResult(note.Id, ItemResult.RESULT_SUCCESS, StringResolver.GetString(1588483593), string.Format(StringResolver.GetString(1588489281), note.Subject), null, null) },
                    MessageType.Note,
                    new IImportMessage[] { converter },
                    _userId, false, false, true);
            }
        }
        catch (Exception ex)
        {
            ItemResultsHelper.ProcessResults(Configuration, dbAccess, userStatistics,
                new BatchResult[] { new BatchResult(note.Id, ItemResult.RESULT_FAILURE, ex.Message, string.Format(StringResolver.GetString(1588489281), note.Subject), null, null) },
                MessageType.Note,
                _userId);
        }
    }

    #endregion
}

#endregion
