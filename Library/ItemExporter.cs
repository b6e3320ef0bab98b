/*
 * Turns the follow-up flag on a Microsoft Graph mail message into flag fields on the email being
 * exported. When task processing is on and the import platform is GroupWise, it also creates a
 * separate task from that flag. The constructor keeps the message id, user, folder, start time and
 * category helper in fields that are used along with the base exporter's state. SetCalendarTask
 * may first call CreateExchangeTaskFromMessage, which checks migration history, then checks
 * whether the task exists, then builds and saves the task and records a result.
 */
using System;
using System.Net;
using Microsoft.Graph.Models;
using MelveVia.Migrate.Common.DI;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Microsoft.Helpers;
using MelveVia.Migrate.Migration.Microsoft.Models.Email;
using MessageIdHelper = MelveVia.Migrate.Migration.Microsoft.Helpers.MessageIdHelper;
using NLog;

// ReSharper disable LocalizableElement
internal sealed partial class ItemExporter : ItemExporterBase, IDisposable
{
    private static readonly NLog.Logger logger = LogManager.GetLogger("melvevia.migrate.migration.microsoft.impexp.itemexporter");

    private readonly MsGraphCategoryHelper _categoryHelper;

    private readonly MsGraphMailFolder _folder;

    /// <summary>
    /// The user's ImportName serves as both the base exporter's user and _userId, so history
    /// lookups, task ids and results all key on it.
    /// </summary>
    internal ItemExporter(Configuration configuration,
        UserConfiguration user,
        string messageId,
        MsGraphMailFolder folder,
        DateTime startTime,
        MsGraphCategoryHelper categoryHelper):
        base(configuration, user.ImportName)
    {
        _messageId = messageId;
        _messageType = MessageType.eMail;
        _user = user;
        _userId = _user.ImportName;
        _folder = folder;
        _startTime = startTime;
        _categoryHelper = categoryHelper;
    }

    public void Dispose()
    {
        base.Dispose();
    }

    /// <summary>
    /// Expects message.Flag to be non-null. The flag fields on _emailMessage are set whether or not
    /// a task is created. Task creation runs first, so a failure there is recorded before the email
    /// fields change.
    /// </summary>
    private void SetCalendarTask(MsGraphMessage message, IUserStatistics statistics)
    {
        if (_user.ProcessTasks)
        {
            if (_configuration.MigrationPlatformImport.Equals(MigrationPlatformImport.eGroupWise))
            {
                CreateExchangeTaskFromMessage(message, statistics);
            }
        }

        _emailMessage.IsTask = true;
        _emailMessage.MailFlagStatus = GetMailFlagStatusFromFollowupFlagStatus(message.Flag.FlagStatus);
        // The "is var" pattern always matches, so HasValue does the real test. For a Complete flag
        // only FlagCompleteTime is copied and the early return skips the due and start times.
        if (message.Flag.FlagStatus is var t&&t.HasValue&& t.Equals(FollowupFlagStatus.Complete))
        {
            if (message.Flag.CompletedDateTime != null)
            {
                _emailMessage.FlagCompleteTime = message.Flag.CompletedDateTime.ToDateTime();
            }
            return;
        }

        if (message.Flag.DueDateTime != null)
        {
            _emailMessage.FlagDueTime = message.Flag.DueDateTime.ToDateTime();
        }
        if (message.Flag.StartDateTime != null)
        {
            _emailMessage.FlagStartTime = message.Flag.StartDateTime.ToDateTime();
        }
    }


    /// <summary>
    /// A null status maps to NoFlag like NotFlagged, while any value outside the three known
    /// members throws.
    /// </summary>
    private MailFlagStatus GetMailFlagStatusFromFollowupFlagStatus(FollowupFlagStatus? status)
    {
        if (status is null)
        {
            return MailFlagStatus.NoFlag;
        }
        return(status) switch
        {
            FollowupFlagStatus.NotFlagged => MailFlagStatus.NoFlag,
            FollowupFlagStatus.Complete => MailFlagStatus.Complete,
            FollowupFlagStatus.Flagged => MailFlagStatus.Flag,
            _ => throw new ArgumentOutOfRangeException(nameof(status), status, null)
        };
    }

    private void CreateExchangeTaskFromMessage(MsGraphMessage message, IUserStatistics statistics)
    {
        var taskId = MessageIdHelper.GetTaskId(message.Id, _userId);
        logger.Debug("TaskId={0}", taskId);
        // Without a derived task id the message is skipped with only a warning, so no result or
        // statistic is recorded.
        if (taskId == null)
        {
            logger.Warn("Cannot continue, messageId for Ms365 not found");
            return;
        }

        var hds = DIProvider.Resolve<IMigrationHistoryWorkerManager>();
        // A history hit stops duplicate tasks on reruns and records an already-migrated result
        // instead of a new export.
        if (hds.HadHistoryResult(_configuration, _userId, taskId))
        {
            logger.Debug("cal item already processed {0}", taskId);
            // Cal item already processed
            ItemResult.SaveAlreadyMigratedResult(_configuration, statistics, taskId, _userId,
                MessageType.Task, true, true, "items");
            return;
        }

        var res = new ItemResultExport(_configuration, _userId)
        {
            Id = taskId,
            UserId = _userId,
            DetailedType = "Task"
        };

        // Starts true so the already-exists branch still saves res with code Created and counts a
        // success.
        var saveResult = true;
        try
        {
            if (!DoesTaskExist(taskId, _userId))
            {
                var task = new InternalTask(_configuration, _userId)
                {
                    Id = taskId, Title = message.Subject ?? "Untitled"
                };
                if (!string.IsNullOrEmpty(message.BodyPreview))
                {
                    task.TextContent = message.BodyPreview;
                }

                if (message.Flag.FlagStatus is var status &&status.HasValue&& status.Equals(FollowupFlagStatus.Complete))
                {
                    // DateTime.MinValue counts as unset. A Complete flag without a usable
                    // completion date leaves the task's status, Completed and CompletedDate unset.
                    if (message.Flag.CompletedDateTime != null 
                        && !message.Flag.CompletedDateTime.ToDateTime().Equals(DateTime.MinValue))
                    {
                        task.CompletedDate = message.Flag.CompletedDateTime.ToDateTime();
                        task.Completed = true;
                        task.Status = MelveVia.Migrate.Migration.Core.TaskStatus.Completed;
                    }
                }
                else
                {
                    task.Status = MelveVia.Migrate.Migration.Core.TaskStatus.NotStarted;
                    if (message.Flag.DueDateTime != null 
                        && !message.Flag.DueDateTime.ToDateTime().Equals(DateTime.MinValue))
                    {
                        task.EndDate = message.Flag.DueDateTime.ToDateTime();
                    }

                    if (message.Flag.StartDateTime != null 
                        && !message.Flag.StartDateTime.ToDateTime().Equals(DateTime.MinValue))
                    {
                        task.StartDate = message.Flag.StartDateTime.ToDateTime();
                    }
                }

                // filter out
                if (!TaskFilter.CheckTaskDateIsInRange(_configuration, task.EndDate, taskId))
                {
                    // A task whose EndDate falls out of range leaves here without saving a result
                    // or touching statistics.
                    return;
                }



                res.Details = "Subject=" + task.Title;

                // If Save returns false, the result is not saved and neither the success nor the
                // failure counter changes.
                saveResult = task.Save();
            }
            else
            {
                res.Code = (int)HttpStatusCode.Created;
                res.Reason = "Already exist";
            }

            if (saveResult)
            {
                res.Save(true);
                statistics.TaskExportSuccess++;
            }
        }

        catch (Exception ex)
        {
            // Any exception while checking, building or saving the task is recorded as a 500
            // result with the exception message.
            statistics.TaskExportFailure++;
            res.Code = (int)HttpStatusCode.InternalServerError;
            res.Reason = ex.Message;
            res.Save(true);
            logger.Warn(ex, "cannot export MS365 task={0}", taskId);
        }
    }

    /// <summary>
    /// A task holding only the id is enough to ask whether it already exists for this user.
    /// </summary>
    private bool DoesTaskExist(string taskId, string userId)
    {
        var task = new InternalTask(_configuration, userId)
        {
            Id = taskId
        };
        return task.Exists();
    }
}
