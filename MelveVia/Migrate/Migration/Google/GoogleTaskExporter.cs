/*
 * Reads every task list of one Google account through the Tasks API and turns each task into an
 * InternalTask saved under the importing user. ExportTasks fetches the organisation timezone once,
 * walks the lists, pages through each list's tasks with GetTasksInList, and hands each task to
 * ExportGoogleTask. That method checks, in order, whether migration should continue, whether the
 * task was already stored, whether it is titled and not deleted, and whether its due date passes
 * TaskFilter, before saving the task and its result record. The exported-id set is shared by all
 * lists handled by one exporter instance.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;

using Google.Apis.Tasks.v1;
using Google.Apis.Tasks.v1.Data;

using NLog;

using Task = Google.Apis.Tasks.v1.Data.Task;
using TaskStatus = MelveVia.Migrate.Migration.Core.TaskStatus;

namespace MelveVia.Migrate.Migration.Google;

/// <summary>
/// Task Export functionality see https://developers.google.com/google-apps/tasks/
/// </summary>
internal sealed class GoogleTaskExporter : GoogleTaskListExporter
{
    private static Logger logger = LogManager.GetLogger("GoogleTaskExporter");

    /// <summary>
    /// Holds task ids already passed to ContinueMigration, so it spans all lists processed by this
    /// instance.
    /// </summary>
    private readonly HybridSet<string> _exportedIds;
    /// <summary>
    /// Supplies the main calendar timezone, read once per ExportTasks run and used to shift
    /// completion dates.
    /// </summary>
    private readonly IGoogleCalendarExporter _googleCalendarExporter;

    /// <summary>
    /// Sets up the Task items for export
    /// </summary>
    /// <param name="configuration">configuration for export job</param>
    /// <param name="user">logged in user and associated usernames</param>
    /// <param name="googleCalendarExporter">for getting the org default timezone</param>
    /// <param name="allowAppNotAuthorised"> true if this is a source tenant, false if destination</param>
    public GoogleTaskExporter(Configuration configuration, UserConfiguration user,
        IGoogleCalendarExporter googleCalendarExporter, bool allowAppNotAuthorised)
        : base(configuration, user.ImportName)
    {
        this._user = user;
        this._userId = user.ImportName;
        _googleCalendarExporter = googleCalendarExporter;
        var serviceFactory = new GoogleServiceFactory(this._configuration);
        // The Tasks service is bound to the user's export-direction address, so every request acts
        // on that mailbox.
        this.tasksService = serviceFactory.Tasks(GoogleAddressUtil.GetEmail(user, configuration, Direction.Export),
            allowAppNotAuthorised);
        _exportedIds = new HybridSet<string>(true);
    }

    /// <summary>
    /// test connection
    /// </summary>
    internal void TestConnection()
    {
        // The returned list is discarded; only whether the request completes matters.
        var defaultList = this.tasksService.Tasklists.Get("@default");
        defaultList.ExecuteWithRetry(this._configuration);
    }

    /// <summary>
    /// export Google Apps Task 
    /// </summary>
    /// <param name="statistics">userStatistic</param>
    public void ExportTasks(IUserStatistics statistics)
    {
        try
        {
            logger.Debug("Getting calendar timezone");
            // Read before any list is processed so every task in the run uses the same timezone.
            var olsen = this._googleCalendarExporter.GetMainCalendarTimezone();
            logger.Debug($"Getting Task lists");
            var taskLists = this.GetTaskListsByTitle();
            logger.Debug("Obtained {TaskListsCount} task lists", taskLists.Count);
            foreach (var taskList in taskLists.Values)
            {
                int taskAddedCount = 0;
                logger.Debug("Requesting tasks from: {ListTitle}, {ListId}", taskList.Title, taskList.Id);
                // A list with no id is read as the account's default list, and its tasks are then
                // given an empty calendar name instead of the list title.
                var tasks = this.GetTasksInList(string.IsNullOrEmpty(taskList.Id) ? "@default" : taskList.Id);
                logger.Debug("Found {TasksCount} tasks from {ListTitle}, processing", tasks.Count, taskList.Title);
                foreach (var taskItem in tasks)
                {
                    var newTask = this.ExportGoogleTask(taskItem,
                        string.IsNullOrEmpty(taskList.Id) ? string.Empty : taskList.Title, statistics, olsen);
                    if (newTask)
                        taskAddedCount++;
                }
            }
        }
        catch (Exception exception)
        {
            logger.Error(exception, "Unexpected exception processing task export. Message is: {ExMessage}",
                exception.Message);
            // Rethrown after logging, so a failure in one list stops the remaining lists as well.
            throw;
        }
    }


    /// <summary>
    /// Get tasks from the given list
    /// https://developers.google.com/google-apps/tasks/v1/reference/tasks/list/
    /// https://developers.google.com/google-apps/tasks/v1/reference/tasks_resource.html#list
    /// </summary>
    /// <param name="taskList">Task list id</param>
    /// <returns></returns>
    public List<Task> GetTasksInList(string taskList)
    {
        var list = new List<Task>();
        var request = this.tasksService.Tasks.List(taskList);
        // Asks the API to include hidden tasks, which it otherwise leaves out.
        request.ShowHidden = true;
        var tasks = request.ExecuteWithRetry(this._configuration);
        if (tasks != null && tasks.Items != null)
            foreach (var task in tasks.Items)
            {
                list.Add(task);
            }

        // The same request object is reused with each next-page token. The loop ends when a page
        // has no items, an empty item list or no token; a page whose items are null reaches
        // continue and then fails this check.
        while (tasks is { Items: not null } && tasks.Items.Count > 0 &&
               !string.IsNullOrEmpty(tasks.NextPageToken))
        {
            request.PageToken = tasks.NextPageToken;
            tasks = request.ExecuteWithRetry(this._configuration);
            if (tasks?.Items == null) continue;
            {
                foreach (var task in tasks.Items)
                {
                    list.Add(task);
                }
            }
        }

        return list;
    }

    /// <summary>
    /// Export Google Task on to our cloud based service
    /// </summary>
    /// <param name="googleTask">Google Task</param>
    /// <param name="taskListTitle">task list</param>
    /// <param name="statistics">user statistics for export</param>
    /// <param name="olsen"></param>
    private bool ExportGoogleTask(Task googleTask, string taskListTitle, IUserStatistics statistics, string olsen)
    {
        // Builds a per-user id, e.g. Google id "abc" for user "u" gives "abc_Task_u"; ParentId
        // below uses the same pattern so child tasks point at their exported parent.
        string taskId = $"{googleTask.Id}_Task_{this._userId}";
        logger.Debug("Processing Task: {Id}", taskId);
        bool process = ContinueMigration(this._configuration, taskId, this._exportedIds,
            MessageType.Task,
            statistics, this._userId);
        // When ContinueMigration declines, nothing is recorded or counted here.
        if (!process)
            return false;
        ItemResultExport itemResult =
            GetItemResultExport(this._configuration, taskId, this._userId, MessageType.Task);

        bool success = false;
        try
        {
            // Already-saved tasks only get their result marked as existing; success stays false,
            // so that result is not saved here, the success count is unchanged and false is
            // returned.
            if (!this.DidTaskExist(taskId, this._userId))
            {
                // Untitled tasks fall through with success false, so they are neither saved nor
                // counted.
                if (!string.IsNullOrEmpty(googleTask.Title))
                {
                    if (googleTask.Deleted != null && googleTask.Deleted.HasValue && googleTask.Deleted.Value)
                    {
                        return false;
                    }
                    else
                    {
                        // Due dates are taken as parsed, while completion dates are shifted into
                        // the organisation timezone. A missing date becomes
                        // DateTimeUtility.EpochTime, and that value is what the range filter sees
                        // for tasks with no due date.
                        var dueDate = ConvertGoogleDate(googleTask.Due, olsen, false);
                        var completeDate = ConvertGoogleDate(googleTask.Completed, olsen, true);
                        if (!TaskFilter.CheckTaskDateIsInRange(this._configuration, dueDate, this._messageId))
                        {
                            return false;
                        }

                        // Any status other than "completed" maps to NotStarted, and every exported
                        // task is marked all-day with the due date as its end.
                        InternalTask task = new(this._configuration, this._userId)
                        {
                            Id = taskId,
                            TextContent = string.IsNullOrEmpty(googleTask.Notes) ? string.Empty : googleTask.Notes,
                            ParentId = string.IsNullOrEmpty(googleTask.Parent)
                                ? string.Empty
                                : $"{googleTask.Parent}_Task_{this._userId}",
                            Position = string.IsNullOrEmpty(googleTask.Position) ? string.Empty : googleTask.Position,
                            Status = googleTask.Status.Equals("completed")
                                ? TaskStatus.Completed
                                : TaskStatus.NotStarted,
                            Title = string.IsNullOrEmpty(googleTask.Title) ? string.Empty : googleTask.Title,
                            CalendarName = taskListTitle,
                            EndDate = dueDate,
                            AllDay = true,
                            CompletedDate = completeDate
                        };
                        itemResult.Details = $"Title: {task.Title}";
                        task.Save();
                        success = true;
                    }
                }
            }
            else
            {
                itemResult.Code = ItemResult.RESULT_SUCCESS_EXISTS;
                itemResult.Reason = "Task already exists";
            }

            if (success)
            {
                // Only reached for newly saved tasks, so the result record and success counter
                // move together.
                itemResult.Save(true);
                statistics.TaskExportSuccess++;
            }

            return success;
        }
        catch (ImportThreadException)
        {
            // Passed up untouched, without counting a failure or writing an item error.
            throw;
        }
        catch (Exception ex)
        {
            // Any other failure counts against the task, records the error on its result and lets
            // the export move on to the next task.
            statistics.TaskExportFailure++;
            ItemExporterBase.SaveItemError(itemResult, taskId, MessageType.Task, ex);
            return false;
        }
    }

    /// <summary>
    /// convert Google date/time string to Epoch and adjust for timezone
    /// </summary>
    /// <param name="date"></param>
    /// <param name="olsen">timezone</param>
    /// <param name="adjustTime"></param>
    private static DateTime ConvertGoogleDate(string date, string olsen, bool adjustTime = false)
    {
        // Returned unchanged when the string is null or empty.
        var epochTime = DateTimeUtility.EpochTime;
        if (!string.IsNullOrEmpty(date))
        {
            // Unspecified mode gives a DateTime without a time zone kind, so the offset step below
            // works on the raw clock value.
            DateTime serverTime =
                XmlConvert.ToDateTime(date, XmlDateTimeSerializationMode.Unspecified);
            // The shift happens only when adjustTime is set and the Olson name is a key in
            // OlsonMap; otherwise the parsed value is returned as is.
            if (TimeZoneUtil.OlsonMap.ContainsKey(olsen) && adjustTime)
            {
                TimeZoneDetail zoneDetail = TimeZoneUtil.OlsonMap[olsen];
                epochTime = TimeZoneUtil.OffsetDateTime(serverTime, zoneDetail.WindowsName);
            }
            else
            {
                epochTime = serverTime;
            }
        }

        return epochTime;
    }

    /// <summary>
    /// convert Google date/time string to Epoch and adjust for timezone
    /// </summary>
    /// <param name="date"></param>
    /// <param name="olsen">timezone</param>
    private static DateTime ConvertGoogleDate(DateTime? date, string olsen)
    {
        var epochTime = DateTimeUtility.EpochTime;
        // A null date yields DateTimeUtility.EpochTime; unlike the string overload, there is no
        // flag here, so a known timezone always shifts the value.
        if (date != null)
        {
            if (TimeZoneUtil.OlsonMap.ContainsKey(olsen))
            {
                TimeZoneDetail zoneDetail = TimeZoneUtil.OlsonMap[olsen];
                epochTime = TimeZoneUtil.OffsetDateTime(date.Value, zoneDetail.WindowsName);
            }
            else
            {
                epochTime = date.Value;
            }
        }

        return epochTime;
    }

    /// <summary>
    /// Test if the task has previously been exported
    /// </summary>
    /// <param name="taskId">Task Id</param>
    /// <param name="userId">user email address</param>
    /// <returns></returns>
    private bool DidTaskExist(string taskId, string userId)
    {
        // A task carrying only the composite id is enough for Exists to look up a previously saved
        // copy.
        var task = new InternalTask(this._configuration, userId) { Id = taskId };
        return task.Exists();
    }
}
