using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using Independentsoft.Pst;
using NLog;
using System;
using Task = Independentsoft.Pst.Task;

internal sealed partial class TaskExporter : ItemExporter<Task>
{
    public TaskExporter(Configuration configuration, UserConfiguration user, IUserStatistics userStatistics) : base(configuration, userStatistics)
    {
        _user = user;
        _userId = user.ImportName;
        _addressBooks = new HybridSet<string>(false);
    }

    private static readonly NLog.Logger Logger = LogManager.GetLogger(StringTable.GetString(2053065751));
    private readonly HybridSet<string> _addressBooks;

    public static string BuildEntryKey(string taskIdentifier, string userId)
    {
        return string.Format(StringTable.GetString(2053065789), taskIdentifier, userId);
    }

    public override void ExportFolder(Folder folder, string pstFile)
    {
    }

    /// <summary>
    /// Exports tasks, skipping ones already migrated, duplicates within this run, and ones outside
    /// the configured date range.
    /// </summary>
    public override void ExportItem(Task task, IUserStatistics userStatistics, Folder folder, string folderName)
    {
        var sourceIdentifier = BuildEntryKey(Convert.ToBase64String(task.EntryId), _userId);
        Logger.Debug(StringTable.GetString(2053065774), sourceIdentifier);

        if (MelveVia.Migrate.Common.DI.DIProvider.Resolve<IMigrationHistoryWorkerManager>().HadHistoryResult(_configuration, _userId, sourceIdentifier))
        {
            Logger.Debug(StringTable.GetString(2053071483), sourceIdentifier);
            ItemResult.SaveAlreadyMigratedResult(_configuration, userStatistics, sourceIdentifier, _userId, MessageType.ToDoItem,
                recordDocumentExport: true, success: true, message: StringTable.GetString(2053071545));
            return;
        }

        var itemResult = new ItemResultExport(_configuration, _userId)
        {
            Id = sourceIdentifier,
            UserId = _userId,
            DetailedType = MessageType.ToDoItem.ToString()
        };

        // A key already seen in this run is skipped without a result record.
        if (!_addressBooks.Add(sourceIdentifier))
        {
            return;
        }

        var saveResult = true;

        try
        {
            if (TasksAlreadyExists(sourceIdentifier, _userId) == false)
            {
                // A missing due date (DateTime.MinValue) is checked as the epoch, so the
                // configured range decides whether undated tasks are exported.
                var dateTime = task.DueDate.Equals(DateTime.MinValue) ? DateTimeUtility.EpochTime : task.DueDate;
                if (!TaskFilter.CheckTaskDateIsInRange(_configuration, dateTime, sourceIdentifier))
                {
                    // Out-of-range tasks return with no result record and no count.
                    return;
                }

                Logger.Debug(StringTable.GetString(2053065802), sourceIdentifier);

                var buildTask = BuildTask(task, folderName);

                Logger.Debug(StringTable.GetString(2053065844), sourceIdentifier);

                itemResult.Details = string.Format(StringTable.GetString(2053071534), buildTask.Title);
                // A false return from Save skips the result record and the success count, but
                // SavedCount is still incremented.
                saveResult = buildTask.Save();
                SavedCount++;
            }
            else
            {
                itemResult.Code = ItemResult.RESULT_SUCCESS_EXISTS;
                itemResult.Reason = StringTable.GetString(2053065886);
            }

            if (saveResult)
            {
                itemResult.Save(true);
                userStatistics.TaskExportSuccess++;
            }
        } catch (Exception message) {
            userStatistics.TaskExportFailure++;
            itemResult.Code = ItemResult.RESULT_FAILURE;
            itemResult.Reason = message.Message;
            itemResult.Save(true);
            Logger.Warn(message, StringTable.GetString(2053065912), sourceIdentifier);
        }            
    }

    private bool TasksAlreadyExists(string taskId, string userId)
	{
		var internalTask = new InternalTask(_configuration, userId) { Id = taskId };
		return internalTask.Exists();
	}
}
