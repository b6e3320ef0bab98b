/*
 * Converts tasks between Independentsoft.Exchange Task objects and the migration's InternalTask
 * model, in both directions. ConvertTaskToInternalTask copies fields one by one and skips empty
 * strings and DateTime.MinValue dates, so InternalTask keeps its own defaults for those. It
 * decodes a stored binary recurrence pattern into an iCal rule and attaches files last.
 * ConvertInternalTaskToTask builds a new Task inside a TaskConverter through SetTask and treats
 * DateTimeUtility.EpochTime as "no date". It trims dates with getDateForConfig, rebuilds
 * recurrence from the iCal rule as either a regenerating or a regular pattern, and tags the result
 * with Binary_ExportTag.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.ExchangeWS;
using Independentsoft.Exchange;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RecurrenceType = Independentsoft.Exchange.RecurrenceType;

internal sealed class TaskConverter : AttachmentCollector
{
    public TaskConverter(string id, int percentExport) : base (id, percentExport)
    {
    }

    private static Logger logger = LogManager.GetLogger("MelveVia.Migration.Migration.ExchangeWS.TaskWrapper");

    private Independentsoft.Exchange.Task _task;

    public Independentsoft.Exchange.Task GetTask()
    {
        return _task;
    }

    public void SetTask(Independentsoft.Exchange.Task value)
    {
        _task = value;
    }

    /// <summary>
    /// Same "id||folder" format as the note converter, so "AB12" in folder "Tasks" becomes
    /// "AB12||Tasks".
    /// </summary>
    public static string FormatItemId(ItemId v, string name)
    {
        return string.Format("{0}||{1}", v.Id, name);
    }

    /// <summary>
    /// parentFolder serves both as the InternalTask's folder and as the suffix of its composite Id,
    /// and calendarName is copied as is.
    /// </summary>
    public static InternalTask ConvertTaskToInternalTask(Configuration config, Independentsoft.Exchange.Task v, ExchangeService exService, ExchangeCategoryManager migUsers, string parentFolder, string calendarName)
    {
        InternalTask internalTask = new InternalTask(config, parentFolder);
        // Without an ItemId, Id keeps whatever value the InternalTask constructor gave it.
        if (v.ItemId != null)
        {
            internalTask.Id = FormatItemId(v.ItemId, parentFolder);
        }

        internalTask.Title = v.Subject;
        internalTask.CalendarName = calendarName;
        internalTask.ActualWork = v.ActualWork;
        // Empty or null strings are skipped so that the InternalTask's own values for these fields
        // stay in place.
        if (!string.IsNullOrEmpty(v.BillingInformation))
        {
            internalTask.BillingInformation = v.BillingInformation;
        }
        if (!string.IsNullOrEmpty(v.Comment))
        {
            internalTask.Comment = v.Comment;
        }
        // The List constructor copies the entries into new lists, and it needs Companies and
        // Contacts to be non-null.
        internalTask.Companies = new List<string>(v.Companies);
        internalTask.Contacts = new List<string>(v.Contacts);
        internalTask.Importance = v.Importance.ConvertEnum<global::MelveVia.Migrate.Migration.Core.Importance>();
        internalTask.IsTeamTask = v.IsTeamTask;
        if (!string.IsNullOrEmpty(v.Mileage))
        {
            internalTask.Mileage = v.Mileage;
        }
        internalTask.Priority = v.Priority.ConvertEnum<global::MelveVia.Migrate.Migration.Core.Priority>();
        internalTask.Reminder = v.ReminderIsSet;
        internalTask.Sensitivity = v.Sensitivity.ConvertEnum<global::MelveVia.Migrate.Migration.Core.Sensitivity>();
        internalTask.Status = v.Status.ConvertEnum<global::MelveVia.Migrate.Migration.Core.TaskStatus>();
        internalTask.TotalWork = v.TotalWork;
        // Category colors are resolved as for notes: names unknown to the manager get ColorIndex
        // -1.
        if (migUsers != null && v.Categories != null)
        {
            internalTask.Categories =
                v.Categories.Select(
                    x =>
                        !migUsers
                            .GetCategories().ContainsKey(x)
                            ? new ColoredCategory { Name = x, ColorIndex = -1 }
                            : new ColoredCategory
                            {
                                Name = x,
                                ColorIndex = migUsers.GetCategories()[x].Color
                            }).ToList();
        }
        internalTask.Completed = v.IsComplete;
        internalTask.Private = v.IsPrivate;
        internalTask.PercentageComplete = v.PercentComplete;
        internalTask.Priority = v.Priority.ConvertEnum<global::MelveVia.Migrate.Migration.Core.Priority>();
        // DateTime.MinValue means the Exchange date is unset, and such a date is not copied.
        if (!v.ReminderTime.Equals(DateTime.MinValue))
        {
            internalTask.ReminderDate = v.ReminderTime;
        }
        if (!v.StartDate.Equals(DateTime.MinValue))
        {
            internalTask.StartDate = v.StartDate;
        }
        if (!v.CompleteDate.Equals(DateTime.MinValue))
        {
            internalTask.CompletedDate = v.CompleteDate;
        }
        if (!v.DueDate.Equals(DateTime.MinValue))
        {
            internalTask.EndDate = v.DueDate;
        }

        // HtmlContent comes from BodyHtmlText first, then from Body only if that body is HTML;
        // TextContent follows the same rule for text bodies, so a task with only an HTML Body gets
        // no TextContent.
        if (!string.IsNullOrEmpty(v.BodyHtmlText))
        {
            internalTask.HtmlContent = v.BodyHtmlText;
        }
        else if (v.Body != null && v.Body.Text != null &&
                 v.Body.Type == BodyType.HTML)
        {
            internalTask.HtmlContent = v.Body.Text;
        }
        if (!string.IsNullOrEmpty(v.BodyPlainText))
        {
            internalTask.TextContent = v.BodyPlainText;
        }
        else if (v.Body != null && v.Body.Text != null &&
                 v.Body.Type == BodyType.Text)
        {
            internalTask.TextContent = v.Body.Text;
        }

        // Recurrence
        Property prop = v.ExtendedProperties[ExchangeFolderMigrator.ImportTagPropertyId];
        // The extended property at ImportTagPropertyId holds Base64 data; its decoded bytes are
        // parsed into a recurrence pattern, which the helper turns into an iCal rule string, using
        // the internalTask filled in so far.
        if (prop != null && !string.IsNullOrEmpty(prop.Value))
        {
            ExchangeWebDavICalHelper helper = new ExchangeWebDavICalHelper();
            RecurrencePatternStruct recurrence = new RecurrenceParser().ParseRecurrence(Convert.FromBase64String(prop.Value));
            internalTask.RecurranceRule = helper.BuildICalRecurrence(internalTask,
                                                                recurrence, true, true);
            // A non-zero SlidingFlag marks a regenerating task; on export this flag selects
            // BuildRegenrationFromICal.
            internalTask.SlidingRecurrence = recurrence.SlidingFlag != 0;
        }

        // Attachments of v are added to internalTask through exService after all other fields are
        // set.
        AppendAttachments(config, v, exService, migUsers, parentFolder, internalTask);

        return internalTask;
    }

    /// <summary>
    /// Builds the Exchange task for writing; the returned wrapper keeps the InternalTask's Id with
    /// percentExport 0.
    /// </summary>
    public static TaskConverter ConvertInternalTaskToTask(Configuration config, InternalTask v)
    {
        TaskConverter t = new TaskConverter(v.Id, 0);
        t.SetTask(new Independentsoft.Exchange.Task());
        t.GetTask().Subject = v.Title;
        if (!string.IsNullOrEmpty(v.HtmlContent))
        {
            t.GetTask().Body = new Independentsoft.Exchange.Body(v.HtmlContent, BodyType.HTML);
        }
        else if (!string.IsNullOrEmpty(v.TextContent))
        {
            t.GetTask().Body = new Independentsoft.Exchange.Body(v.TextContent, BodyType.Text);
        }
        t.GetTask().ActualWork = v.ActualWork;
        t.GetTask().BillingInformation = v.BillingInformation;
        t.GetTask().Comment = v.Comment;
        t.GetTask().Companies.AddAll(v.Companies);
        t.GetTask().Categories.AddAll(v.Categories.Select(x => x.Name));
        t.GetTask().Contacts.AddAll(v.Contacts);
        t.GetTask().Importance = v.Importance.ConvertEnum<global::Independentsoft.Exchange.Importance>();
        t.GetTask().IsTeamTask = v.IsTeamTask;
        t.GetTask().Mileage = v.Mileage;
        t.GetTask().Priority = v.Priority.ConvertEnum<global::Independentsoft.Exchange.Priority>();
        t.GetTask().ReminderIsSet = v.Reminder;
        t.GetTask().Sensitivity = v.Sensitivity.ConvertEnum<global::Independentsoft.Exchange.Sensitivity>();
        t.GetTask().DisplayName = v.Title;
        t.GetTask().Priority = v.Priority.ConvertEnum<global::Independentsoft.Exchange.Priority>();
        // The owner is set only from a non-empty FromAddress, after DomainReplacer rewrites its
        // domain in place through the ref argument.
        if (!string.IsNullOrEmpty(v.FromAddress))
        {
            string owner = v.FromAddress;
            DomainReplacer.ReplaceDomainAddreses(ref owner, DomainReplacementType.Body, config);
            t.GetTask().Owner = owner;
        }
        t.GetTask().Status = v.Status.ConvertEnum<global::Independentsoft.Exchange.TaskStatus>();
        t.GetTask().TotalWork = v.TotalWork;

        // Each of the four dates below is skipped when it equals DateTimeUtility.EpochTime, so the
        // Task property stays unset.
        DateTime thestartdate1;
        thestartdate1 = v.EndDate;
        if (!thestartdate1.Equals(DateTimeUtility.EpochTime))
        {
            // EndDate fills both DueDate and CommonEndDate, and getDateForConfig may cut it to
            // midnight.
            t.GetTask().DueDate = getDateForConfig(v.EndDate, config);
            t.GetTask().CommonEndDate = getDateForConfig(v.EndDate, config);
        }

        thestartdate1 = v.StartDate;
        if (!thestartdate1.Equals(DateTimeUtility.EpochTime))
        {
            t.GetTask().CommonStartDate = getDateForConfig(v.StartDate, config);
            t.GetTask().StartDate = getDateForConfig(v.StartDate, config);
        }

        thestartdate1 = v.CompletedDate;
        if (!thestartdate1.Equals(DateTimeUtility.EpochTime))
        {
            thestartdate1 = v.CompletedDate;
            // Completion is written only when the completed date lies before the current UTC time;
            // a future date leaves IsComplete and CompleteDate unset even if Completed is true.
            if (thestartdate1.ToUniversalTime() < DateTime.UtcNow)
            {
                t.GetTask().IsComplete = v.Completed;
                t.GetTask().CompleteDate = getDateForConfig(v.CompletedDate, config);
            }
        }
        thestartdate1 = v.ReminderDate;
        if (!thestartdate1.Equals(DateTimeUtility.EpochTime))
        {
            // The reminder dates are copied without going through getDateForConfig, so they keep
            // their time of day.
            t.GetTask().ReminderDueBy = v.ReminderDate;
            t.GetTask().ReminderTime = v.ReminderDate;
        }

        if (!string.IsNullOrEmpty(v.RecurranceRule))
        {
            logger.Debug("Train Recurrance Rule: {0}", v.RecurranceRule);
            // The recurrence is anchored on StartDate and falls back to EndDate when StartDate is
            // the epoch marker.
            thestartdate1 = v.StartDate;
            if (thestartdate1.Equals(DateTimeUtility.EpochTime))
            {
                thestartdate1 = v.EndDate;
            }
            // A sliding task gets a regeneration pattern, and any other task gets a regular
            // pattern cast to TaskRecurrencePattern. Only the first list entry is used, and a null
            // or empty list leaves the task non-recurring.
            if (v.SlidingRecurrence)
            {
                List<Independentsoft.Exchange.TaskRecurrence> recurrenceList = ExchangeICalHelper.BuildRegenrationFromICal(
                    thestartdate1, v.RecurranceRule);
                if (recurrenceList != null && recurrenceList.Count > 0)
                {
                    t.GetTask().IsRecurring = true;
                    t.GetTask().Recurrence = new Independentsoft.Exchange.TaskRecurrence()
                                             {
                                                 Pattern = recurrenceList[0].Pattern,
                                                 Range = recurrenceList[0].Range
                                             };
                }
            }
            else
            {
                List<Independentsoft.Exchange.Recurrence> recurrenceList = ExchangeICalHelper.BuildRecurranceFromICal(thestartdate1,
                    v.RecurranceRule);
                if (recurrenceList != null && recurrenceList.Count > 0)
                {
                    t.GetTask().IsRecurring = true;
                    t.GetTask().Recurrence = new Independentsoft.Exchange.TaskRecurrence()
                                             {
                                                 Pattern = (TaskRecurrencePattern)recurrenceList[0].Pattern,
                                                 Range = recurrenceList[0].Range
                                             };
                }

            }
        }


        t.GetTask().IsPrivate = v.Private;
        t.GetTask().PercentComplete = v.PercentageComplete;
        // The export tag marks the written task with the hash or tag of its metadata id, the same
        // way as for notes.
        t.GetTask().ExtendedProperties.Add(
               new ExtendedProperty(

                   new PropertyName("Binary_ExportTag"),
                   StringUtil.GetTagOrMd5(v.GetMetadataId()))); 

        return t;
    }


    /// <summary>
    /// For Exchange WS or Office 365 group imports the full date and time is kept; for any other
    /// target the time is dropped, so a value at 14:30 becomes 00:00 of the same day.
    /// </summary>
    private static DateTime getDateForConfig(DateTime s, Configuration config)
    {
        if (config.IsExchangeWsImport() || config.IsOffice365GroupImport())
        {
            return s;
        }
        else
        {
            return s.Date;
        }
    }
}
