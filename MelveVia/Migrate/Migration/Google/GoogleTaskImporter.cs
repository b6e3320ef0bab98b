/*
 * Recreates a user's stored tasks in Google Tasks, keeping their task lists and parent-child
 * nesting. ImportTasks reads the existing lists by title, loads every stored task for the user,
 * arranges them into a tree by ParentId and walks it with ImportTaskLevel. Each task is inserted
 * into its list, which is created first if missing, and then moved under its already created
 * parent. CreateTaskList adds to the taskListsByTitle map that ImportTasks fills, and CreateTask
 * and MoveTask read it, so ImportTasks must run before the others.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using Google.Apis.Tasks.v1;
using Google.Apis.Tasks.v1.Data;
using Newtonsoft.Json;
using NLog;
using Task = Google.Apis.Tasks.v1.Data.Task;

namespace MelveVia.Migrate.Migration.Google;

internal sealed class GoogleTaskImporter : GoogleTaskListExporter
{
	private static readonly Logger logger = LogManager.GetLogger("GoogleTaskImporter");

	private Dictionary<string, TaskList> taskListsByTitle;

	public GoogleTaskImporter(Configuration configuration, UserConfiguration user)
		: base(configuration, user.ImportName)
	{
		_user = user;
		_userId = user.ImportName;
		// The Tasks service is built for the import-side address, with export set to false.
		tasksService = new GoogleServiceFactory(_configuration).Tasks(GoogleAddressUtil.GetEmail(_user, _configuration, Direction.Import), export: false);
	}

	private void CreateTaskList(string title)
	{
		TasklistsResource.InsertRequest request = tasksService.Tasklists.Insert(new TaskList
		{
			Title = title
		});
		TaskList taskList = GoogleExtensions.ExecuteWithRetry<TaskList>(request, _configuration, null, ReturnBehaviour.Default, null, -1, null, ScopeMessageType.Unknown, null, "CreateList");
		taskListsByTitle.Add(taskList.Title, taskList);
	}

	private Task CreateTask(InternalTask task)
	{
		// Tasks without a CalendarName go to the default list; a named list must already be in
		// taskListsByTitle, or the indexer throws KeyNotFoundException.
		string taskListId = ((!string.IsNullOrEmpty(task.CalendarName)) ? taskListsByTitle[task.CalendarName].Id : "@default");
		string notes = task.TextContent;
		// Plain text is preferred; the HTML is stripped to text only when TextContent is empty.
		if (string.IsNullOrEmpty(notes) && !string.IsNullOrEmpty(task.HtmlContent))
		{
			notes = StringUtil.StripHtmlAgility(task.HtmlContent, false);
		}
		string due = null;
		DateTime endDate = task.EndDate;
		// EpochTime marks an unset date, so Due and Completed stay null unless a real date was
		// stored.
		if (!endDate.Equals(DateTimeUtility.EpochTime))
		{
			due = DateTimeUtility.GetRFC3339StringForGoogleTasks(task.EndDate);
		}
		string completed = null;
		DateTime completedDate = task.CompletedDate;
		if (!completedDate.Equals(DateTimeUtility.EpochTime))
		{
			completed = DateTimeUtility.GetRFC3339StringForGoogleTasks(task.CompletedDate);
		}
		Task newTask = new Task
		{
			Title = task.Title,
			Notes = (string.IsNullOrEmpty(notes) ? null : notes),
			Due = due,
			Completed = completed
		};
		completedDate = task.CompletedDate;
		// The status is completed when either a completion date exists or the Completed flag is
		// set; otherwise it is needsAction.
		newTask.Status = ((!completedDate.Equals(DateTimeUtility.EpochTime) || task.Completed) ? "completed" : "needsAction");
		return GoogleExtensions.ExecuteWithRetry<Task>(tasksService.Tasks.Insert(newTask, taskListId), _configuration, null, ReturnBehaviour.Default, null, -1, null, ScopeMessageType.Unknown, null, "CreateTask");
	}

	private Task MoveTask(InternalTask task, string taskId, string parentId)
	{
		string taskListId = (string.IsNullOrEmpty(task.CalendarName) ? "@default" : taskListsByTitle[task.CalendarName].Id);
		TasksResource.MoveRequest request = tasksService.Tasks.Move(taskListId, taskId);
		// parentId is the Google id of the parent task already created, not the source ParentId.
		request.Parent = parentId;
		return GoogleExtensions.ExecuteWithRetry<Task>(request, _configuration, null, ReturnBehaviour.Default, null, -1, null, ScopeMessageType.Unknown, null, "MoveTask");
	}

	public void ImportTasks(IUserStatistics userStatistics)
	{
		try
		{
			// Read from the server at the start of each import, so existing lists with a matching
			// title are reused instead of created again.
			taskListsByTitle = GetTaskListsByTitle();
			IDbAccess dbAccess = DbAccessFactory.Create(_configuration, typeof(InternalTask), _userId, true, false, false);
			// Only ids are read here; each task is then loaded in full by its own Load call.
			List<string> taskIds = new List<string>(from entry in dbAccess.GetEntries("UserId", _userId)
				select entry.Id);
			List<InternalTask> tasks = new List<InternalTask>();
			foreach (string taskId in taskIds)
			{
				InternalTask internalTask = new InternalTask(_configuration, _userId);
				internalTask.Load(taskId);
				tasks.Add(internalTask);
			}
			logger.Debug("Building task tree");
			// Roots are tasks whose ParentId is exactly the empty string, and a task is placed
			// only if its chain of parents reaches such a root.
			tasks = BuildTaskTree(tasks, string.Empty);
			logger.Debug("Processing {IdsCount} items by ID", taskIds.Count);
			// Stop is checked once, after loading and before any insert; this method does not
			// check it again once ImportTaskLevel begins.
			if (Controller.Stop)
			{
				throw new GoogleImporterException("Import stopped");
			}
			ImportTaskLevel(dbAccess, userStatistics, taskListsByTitle, tasks, null);
		}
		catch (Exception ex)
		{
			logger.Error(ex, "Unexpected exception processing task import. Message is: {ExMessage}", ex.Message);
			throw;
		}
	}

	private void ImportTaskLevel(IDbAccess dbAccess, IUserStatistics userStatistics, Dictionary<string, TaskList> taskLists, List<InternalTask> tasks, Task parentTask)
	{
		string extraDetail = string.Empty;
		foreach (InternalTask item in tasks)
		{
			Task createdTask = null;
			try
			{
				logger.Debug("Processing Task: {TaskId}", item.Id);
				extraDetail = $"Title: {item.Title}";
				// taskLists is the same dictionary CreateTaskList adds to, so a list is created
				// once and reused by later tasks with that name.
				if (!string.IsNullOrEmpty(item.CalendarName) && !taskLists.ContainsKey(item.CalendarName))
				{
					logger.Debug("Creating new task list with name: {TaskCalendarName}", item.CalendarName);
					CreateTaskList(item.CalendarName);
				}
				createdTask = CreateTask(item);
				logger.Debug("Created task: {Task}", JsonConvert.SerializeObject(createdTask));
				// Top-level tasks, and children whose parent failed, stay where the insert placed
				// them.
				if (!string.IsNullOrEmpty(item.ParentId) && parentTask != null)
				{
					createdTask = MoveTask(item, createdTask.Id, parentTask.Id);
				}
				// Each task is recorded on its own as a success or a failure, and a failure does
				// not stop its siblings.
				ItemResultsHelper.ProcessResults(_configuration, dbAccess, userStatistics, new BatchResult[1]
				{
					new BatchResult(item.Id, ItemResult.RESULT_SUCCESS, "Created", extraDetail, null, null)
				}, MessageType.Tasks, new IImportMessage[1]
				{
					new ImportMessageBase(item.Id, 0L)
				}, _userId, false, false, true);
			}
			catch (Exception ex)
			{
				logger.Warn(ex, "Unable to migrate task. The message was: {ExMessage}", ex.Message);
				ItemResultsHelper.ProcessResults(_configuration, dbAccess, userStatistics, new BatchResult[1]
				{
					new BatchResult(item.Id, ItemResult.RESULT_FAILURE, ex.Message, extraDetail, null, null)
				}, MessageType.Tasks, _userId);
			}
			// Children are still processed after their parent fails, with createdTask null, so they land
			// at top level.
			if (item.Children != null && item.Children.Count > 0)
			{
				ImportTaskLevel(dbAccess, userStatistics, taskLists, item.Children, createdTask);
			}
		}
	}

	private List<InternalTask> BuildTaskTree(List<InternalTask> tasks, string parentId)
	{
		// Each level is sorted by Position descending, and the recursion fills Children, so the
		// import visits each parent before its children.
		List<InternalTask> list = (from item in tasks.Where((InternalTask task) => parentId.Equals(task.ParentId))
			orderby item.Position descending
			select item).ToList();
		foreach (InternalTask item in list)
		{
			item.Children = BuildTaskTree(tasks, item.Id);
		}
		return list;
	}
}
