/*
 * Exports PST sticky notes into the migration store for one user and records an item result and
 * statistics for each note. ExportItem skips notes found in migration history or already seen in
 * this run. It then checks the store and, if the note is absent, builds it with BuildInternalNote
 * and saves it. The history lookup and in-run check use a key built from the EntryId, while the
 * stored note's Id and the existence check use a key built from note.Id.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using Independentsoft.Pst;
using NLog;
using System;
using System.Linq;
using InternalNote = MelveVia.Migrate.Migration.Core.InternalNote;

namespace MelveVia.Migrate.Migration.Pst;

internal sealed class NoteExporter : ItemExporter<Note>
{
    /// <summary>
    /// Holds the entry key of each note this instance has already handled. A repeat key returns
    /// without writing a result.
    /// </summary>
    private readonly HybridSet<string> _addressBooks;

    public NoteExporter(Configuration configuration, UserConfiguration user, IUserStatistics userStatistics) : base(configuration, userStatistics)
    {
        _user = user;
        _userId = user.ImportName;
        _addressBooks = new HybridSet<string>(false);
    }

    private static readonly NLog.Logger Logger = LogManager.GetLogger(StringTable.GetString(2053075708));

    public string BuildEntryKey(string entryId, string userId)
    {
        return string.Format(StringTable.GetString(2053075682), entryId, userId);
    }

    /// <summary>
    /// Notes need no per-folder setup, so this method does nothing.
    /// </summary>
    public override void ExportFolder(Folder folder, string pstFile)
    {
    }

    public override void ExportItem(Note note, IUserStatistics userStatistics, Folder folder, string folderName)
    {
        // The binary EntryId is Base64-encoded so it can sit inside the text key used for history
        // and dedupe.
        var sourceIdentifier = BuildEntryKey(Convert.ToBase64String(note.EntryId), _userId);
        Logger.Debug(StringTable.GetString(2053066007), sourceIdentifier);
        if (sourceIdentifier == null)
        {
            Logger.Warn(StringTable.GetString(2053066035));
            return;
        }

        // A history hit is recorded as already migrated and returns before any item result below
        // is built.
        if (MelveVia.Migrate.Common.DI.DIProvider.Resolve<IMigrationHistoryWorkerManager>().HadHistoryResult(_configuration, _userId, sourceIdentifier))
        {
            Logger.Debug(StringTable.GetString(2053071483), sourceIdentifier);
            ItemResult.SaveAlreadyMigratedResult(_configuration, userStatistics, sourceIdentifier, _userId, MessageType.StickyNote,
                recordDocumentExport: true, success: true, message: StringTable.GetString(2053071545));
            return;
        }

        var itemResult = new ItemResultExport(_configuration, _userId)
        {
            Id = sourceIdentifier,
            UserId = _userId,
            DetailedType = MessageType.StickyNote.ToString()
        };

        if (!_addressBooks.Add(sourceIdentifier))
        {
            return;
        }

        InternalNote internalNote;
        var saveResult = true;

        try
        {
            // The existence check uses the note.Id-based key, the same one BuildInternalNote
            // assigns as the stored Id. That lets a note saved on an earlier run be reported as
            // existing.
            if (NoteAlreadyExists(BuildEntryKey(note.Id.ToString(), _userId), _userId) == false)
            {
                Logger.Debug(StringTable.GetString(2053066099), sourceIdentifier);

                internalNote = BuildInternalNote(note, folderName);

                Logger.Debug(StringTable.GetString(2053066141), sourceIdentifier);

                // ParentFolder is set from folderName after the note is built.
                internalNote.ParentFolder = folderName;
                itemResult.Details = string.Format(StringTable.GetString(2053066119), internalNote.Subject);
                saveResult = internalNote.Save();
                SavedCount++;
            }
            else
            {
                itemResult.Code = ItemResult.RESULT_SUCCESS_EXISTS;
                itemResult.Reason = StringTable.GetString(2053066152);
            }

            // When Save returns false, no item result is written and neither counter changes.
            if (saveResult)
            {
                itemResult.Save(true);
                userStatistics.NoteExportSuccess++;
            }
        } catch (Exception message) {
            // Any exception still produces a persisted failure result carrying the exception
            // message.
            userStatistics.NoteExportFailure++;
            itemResult.Code = ItemResult.RESULT_FAILURE;
            itemResult.Reason = message.Message;
            itemResult.Save(true);
            Logger.Warn(message, StringTable.GetString(2053066194), sourceIdentifier);
        }
    }

    private bool NoteAlreadyExists(string noteId, string userId)
	{
		var inactiveNote = new InternalNote(_configuration, userId) { Id = noteId };
		return inactiveNote.Exists();
	}

    /// <summary>
    /// Position and size are cast to int for the store's fields. The colour is converted by its
    /// numeric value, so the two colour enums must keep matching underlying values. A null body
    /// becomes an empty string.
    /// </summary>
    protected InternalNote BuildInternalNote(Note note, string mailboxPrefix)
    {
        var internalNote = new InternalNote(_configuration, _userId)
        {
            Id = BuildEntryKey(note.Id.ToString(), _userId),
            Subject = note.Subject,
            TopPos = (int)note.Top,
            WidthPos = (int)note.Width,
            Height = (int)note.Height,
            LeftPos = (int)note.Left,
            Color = (InternalNote.NoteColor)note.Color,
            LastModifiedTime = note.LastModificationTime,
            BodyHtmlText = note.BodyHtmlText ?? string.Empty,
            BodyPlainText = note.Body ?? string.Empty,
        };
        // Null categories leave the note's Categories as they are. Otherwise each name is wrapped
        // in a ColoredCategory with only its Name set.
        if (note.Categories != null)
        {
            internalNote.Categories = note.Categories.Select(delegate(string cat)
            {
                return new ColoredCategory {
                    Name = cat
                };
            }).ToList();
        }
        
        return internalNote;
    }
}
