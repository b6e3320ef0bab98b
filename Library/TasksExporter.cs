/*
 * Exports a user's Exchange tasks into internal task records. ImportTasks lists the task folders,
 * filters items by message class, and routes each item through ImportSingleTask to ImportTaskItem.
 * Before fetching anything, ImportTaskItem checks four things in order: a null id, a
 * migration-history entry, a repeat of the same id in this run, and whether the task already
 * exists. A new task is fetched in full, filtered by due date, converted and saved. Each outcome
 * updates a saved ItemResultExport and the user statistics.
 */
using System;
using System.Collections.Generic;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Extensions;
using MelveVia.Migrate.Common.DI;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.ExchangeWS;
using NLog;
using Independentsoft.Exchange;
using ExchangeService = MelveVia.Migrate.Migration.ExchangeWS.ExchangeService;
using UserConfiguration = MelveVia.Migrate.Migration.Core.UserConfiguration;

#region class

internal sealed class TasksExporter : ExchangeItemExporter
{
    #region fields

    private readonly ExchangeCategoryManager _categoryManager;
    /// <summary>
    /// Ids already handled in this exporter's lifetime; a task id seen a second time is silently
    /// skipped.
    /// </summary>
    private readonly HybridSet<string> _orgTaskIds = new HybridSet<string>(false);
    #endregion

    #region constructors

    public TasksExporter(Configuration configuration, ExchangeService exchangeService, UserConfiguration user, ExchangeFolderMigrator folderMigrator, ExchangeCategoryManager categoryManager)
        : base(configuration, user.ImportName)
    {
        this.exchangeService = exchangeService;
        _user = user;
        _userId = user.ImportName;
        ItemFolder = folderMigrator;
        _categoryManager = categoryManager;
    }

    #endregion

    #region logging

    private static readonly Logger _logger = LogManager.GetLogger(StringResolver.GetString(1588501879));

    #endregion

    #region public methods

    public void ImportTasks(IUserStatistics userStatistics)
    {
        try
        {
            _logger.Debug(StringResolver.GetString(1588501851));
            List<ExchangeFolder> sourceTaskFolders  = ItemFolder.GetTaskFolders();
            _logger.Debug(StringResolver.GetString(1588486244), sourceTaskFolders.Count);
            this.ProcessFolderItems(userStatistics, sourceTaskFolders, ItemPropertyPathCatalog.GetItemBasicPaths(), new IsEqualTo(MapiPropertyTag.PR_MESSAGE_CLASS, StringResolver.GetString(1588507314)), this.ImportSingleTask);
        }
        catch (Exception ex)
        {
            // The error is logged and then rethrown, so the caller still sees the failure.
            _logger.Warn(ex, StringResolver.GetString(1588479336), ex.Message);
            throw;
        }
    }

    private void ImportSingleTask(Item ewsItem, IUserStatistics userStatistics, ExchangeFolder ewsFolder)
    {
        string value = TaskConverter.FormatItemId(ewsItem.ItemId, _userId);
        ImportTaskItem(ewsItem, userStatistics, ewsFolder, value);
    }

    private void ImportTaskItem(Item ewsItem, IUserStatistics userStatistics, ExchangeFolder ewsFolder, string taskItemId)
    {
        _logger.Debug(StringResolver.GetString(1588509448), taskItemId);
        if (taskItemId == null)
        {
            _logger.Warn(StringResolver.GetString(1588509684));
            return;
        }
        // The history check comes before the duplicate set, so tasks that were already migrated
        // are reported again on each repeat and never enter the set.
        if (DIProvider.Resolve<IMigrationHistoryWorkerManager>().HadHistoryResult(_configuration, _userId, taskItemId))
        {
            _logger.Debug(StringResolver.GetString(1588486553), taskItemId);
            ItemResult.SaveAlreadyMigratedResult(_configuration, userStatistics, taskItemId, _userId, MessageType.Task, true, true,
                StringResolver.GetString(1588486747));
            return;
        }
        ItemResultExport taskItemResult = new ItemResultExport(_configuration, _userId)
        {
            Id = taskItemId,
            UserId = _userId,
            DetailedType = MessageType.Task.ToString(),
        };
        // A duplicate returns without saving any result or changing the statistics.
        if (_orgTaskIds.Add(taskItemId) == false) return;
        bool saveResult = true;
        try
        {
            if (!ImportGetTaskItem(taskItemId, _userId))
            {
                _logger.Debug(StringResolver.GetString(1588501800), taskItemId);
                Independentsoft.Exchange.Task ewsTask = exchangeService.GetTask(ewsItem.ItemId, 0);
                _logger.Debug(StringResolver.GetString(1588501782), taskItemId);
                // A missing due date (DateTime.MinValue) is treated as the epoch time for the
                // range check.
                System.DateTime date = ewsTask.DueDate.Equals(DateTime.MinValue) ? DateTimeUtility.EpochTime : ewsTask.DueDate;
                // A task whose date is out of range returns with no result saved and no counter
                // changed.
                if (!TaskFilter.CheckTaskDateIsInRange(_configuration, date, taskItemId)) return;
                // Tasks in the default Tasks folder get an empty folder path, and those in any
                // other folder use that folder's name.
                string taskFolderPath     = ewsFolder.FolderType.Equals(BasicFolderType.Tasks) ? string.Empty : ewsFolder.Name;
                InternalTask importedTaskItem    = TaskConverter.ConvertTaskToInternalTask(_configuration, ewsTask, exchangeService, _categoryManager, _userId, taskFolderPath);
                taskItemResult.Details = string.Format(StringResolver.GetString(1588489281), importedTaskItem.Title);
                // If Save returns false, the block below is skipped and no result or counter is
                // recorded for this task.
                saveResult     = importedTaskItem.Save();
                BatchSize++;
            }
            else
            {
                // Existing tasks skip fetching and conversion, but they still count as a success
                // below, because saveResult stays true.
                taskItemResult.Code = ItemResult.RESULT_SUCCESS_EXISTS;
                taskItemResult.Reason = StringResolver.GetString(1588509620);
            }
            if (saveResult)
            {
                taskItemResult.Save(true);
                userStatistics.TaskExportSuccess++;
            }
        }
        catch (Exception ex)
        {
            // Failures are both counted and saved, with the exception message as the reason.
            userStatistics.TaskExportFailure++;
            taskItemResult.Code = ItemResult.RESULT_FAILURE;
            taskItemResult.Reason = ex.Message;
            taskItemResult.Save(true);
            _logger.Warn(ex, StringResolver.GetString(1588509586), taskItemId);
        }
    }

    /// <summary>
    /// Builds a task with only the id and user set, then asks it whether it is already stored.
    /// </summary>
    private bool ImportGetTaskItem(string taskId, string userId)
    {
        InternalTask taskItem = new InternalTask(_configuration, userId) { Id = taskId };
        return taskItem.Exists();
    }

    #endregion
}

#endregion
