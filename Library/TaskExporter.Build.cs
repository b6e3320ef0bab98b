using System;
using System.Linq;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using Task = Independentsoft.Pst.Task;

internal sealed partial class TaskExporter
{
    /// <summary>
    /// Builds the stored task from a PST task. Its id is the entry key that TasksAlreadyExists
    /// looks for, so a task exported once is found again; a task without a due date gets none
    /// (the epoch, as the date filter sees it). Null texts become empty strings.
    /// </summary>
    private InternalTask BuildTask(Task task, string folderName)
    {
        var dueDate = task.DueDate.Equals(DateTime.MinValue) ? DateTimeUtility.EpochTime : task.DueDate;
        var internalTask = new InternalTask(_configuration, _userId)
        {
            Id = BuildEntryKey(Convert.ToBase64String(task.EntryId), _userId),
            Title = task.Subject ?? string.Empty,
            TextContent = task.Body ?? string.Empty,
            HtmlContent = task.BodyHtmlText ?? string.Empty,
            StartDate = dueDate,
            EndDate = dueDate,
            CalendarName = folderName
        };

        if (task.Categories != null)
        {
            // Each category name becomes a ColoredCategory with no colour set.
            internalTask.Categories = task.Categories.Select(category => new ColoredCategory { Name = category }).ToList();
        }

        return internalTask;
    }
}
