/*
 * Reads the user's Google Tasks lists into a dictionary keyed by title, with the default list
 * stored under the empty key.
 */
using System.Collections.Generic;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Google;
using Google.Apis.Tasks.v1;
using Google.Apis.Tasks.v1.Data;

internal class GoogleTaskListExporter : ItemExporterBase
{
    protected TasksService tasksService;
    public GoogleTaskListExporter(Configuration configuration, string userId)
        : base(configuration, userId)
    {
    } // GoogleTaskListExporter.GoogleTaskListExporter

    public Dictionary<string, TaskList> GetTaskListsByTitle()
    {
        Dictionary<string, TaskList> retVal = new Dictionary<string, TaskList>();
        // "@default" is the Tasks API alias for the user's default list. Its real Id is remembered
        // so the list is not added a second time from the full listing. The Id is then blanked on
        // the object stored under "".
        var taskLists = tasksService.Tasklists.Get("@default").ExecuteWithRetry(_configuration, callerMemberName: "GetLists");
        string taskListsLocked = null;
        if (taskLists != null)
        {
            taskListsLocked = taskLists.Id;
            taskLists.Id = string.Empty;
            retVal.Add("", taskLists);
        }
        
        var getLists = tasksService.Tasklists.List();
        TaskLists taskList = getLists.ExecuteWithRetry(_configuration, callerMemberName: "GetLists");
        if (taskList != null && taskList.Items != null)
        {
            foreach (var taskListItem in taskList.Items)
            {
                // If the default list could not be read, taskListsLocked is null and Equals(null)
                // is false, so every listed item is kept.
                if (!taskListItem.Id.Equals(taskListsLocked))
                {
                    // Keyed by title with the indexer, so when two lists share a title the one
                    // returned later replaces the earlier entry.
                    retVal[taskListItem.Title] = taskListItem;
                }
            }
        }
        
        // Follows NextPageToken until a page comes back null, empty or without a token. The same
        // request object is reused with its PageToken updated.
        while (taskList != null && taskList.Items != null && taskList.Items.Count > 0 && !string.IsNullOrEmpty(taskList.NextPageToken))
        {
            getLists.PageToken = taskList.NextPageToken;
            taskList = getLists.ExecuteWithRetry(_configuration, callerMemberName: "GetLists");
            if (taskList != null && taskList.Items != null)
            {
                foreach (var taskListItem in taskList.Items)
                {
                    if (!taskListItem.Id.Equals(taskListsLocked))
                    {
                        retVal[taskListItem.Title] = taskListItem;
                    }
                }
            }
        }

        return retVal;
    } // GoogleTaskListExporter.GetTaskListsByTitle
} // class GoogleTaskListExporter
