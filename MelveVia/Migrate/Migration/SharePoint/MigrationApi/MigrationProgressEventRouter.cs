/*
 * Turns raw JSON log lines from the migration service into MigrationApiMessage objects and
 * dispatches each one by its Event value to a job manager and a results processor. ParseLogs
 * deserializes each line, drops nulls and malformed JSON, and sorts the messages by Time.
 * RouteEvents walks the list it is given in order, so passing it the output of ParseLogs makes
 * log-file, end and error events reach their handlers in time order. The class is static and keeps
 * no state apart from its logger.
 */
using System.Collections.Generic;
using System.Linq;
using MelveVia.Migrate.Common;
using MelveVia.Grpc.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.SharePoint.MigrationApi.Interfaces;
using MelveVia.Migrate.Migration.SharePoint.MigrationApi.Models;
using NLog;
using Newtonsoft.Json;

namespace MelveVia.Migrate.Migration.SharePoint.MigrationApi
{
    public static class MigrationProgressEventRouter
    {
        private static readonly Logger Logger = LogManager.GetLogger("MigrationProgressEventRouter");

        public static List<MigrationApiMessage> ParseLogs(List<string> logs)
        {
            var messages = new List<MigrationApiMessage>();
            // A null logs list is treated as empty, so the method then returns an empty list
            // instead of throwing.
            foreach (var line in logs ?? Enumerable.Empty<string>())
            {
                try
                {
                    var message = JsonConvert.DeserializeObject<MigrationApiMessage>(line);
                    // A line that deserializes to null is dropped rather than added as an empty
                    // message.
                    if (message != null)
                        messages.Add(message);
                }
                catch (JsonException ex)
                {
                    // Only JsonException is caught, so any other exception stops the whole parse.
                    // The warning records the parser's error text, not the line itself.
                    Logger.Warn("Skipping malformed log line: {0}", ex.Message);
                    // Skip malformed lines
                }
            }

            // OrderBy is stable and puts a null Time before every set value. Messages with equal
            // times keep their input order, and messages with no time come first.
            return messages.OrderBy(x => x.Time).ToList();
        }

        public static void RouteEvents(List<MigrationApiMessage> messages,
            IMigrationApiJobManager jobManager,
            IMigrationApiResultsProcessor resultsProcessor)
        {
            foreach (var message in messages)
            {
                if (Logger.IsTraceEnabled)
                {
                    Logger.Trace("{0}:{1}", nameof(RouteEvents), message);
                }

                switch (message.Event)
                {
                    case MigrationStatus.JobLogFileCreate:
                        // The job's log file is only recorded when the message names one. An empty
                        // name produces a warning and nothing more.
                        if (string.IsNullOrEmpty(message.FileName))
                        {
                            Logger.Warn("{0}: {1} job id is: {2} has not log file name",
                                nameof(RouteEvents), message.Event, message.JobId);
                        }
                        else
                        {
                            jobManager.AddOrUpdateJobLogFile(message.JobId, message.FileName);
                        }
                        break;

                    case MigrationStatus.JobError:
                        Logger.Error("JobStatus {0}:{1}", message.Event, message);
                        // A job error becomes a batch result keyed by the message Id, with code
                        // 500, the service's text as the reason and the import-error flag set. The
                        // service ErrorCode is copied onto the result.
                        resultsProcessor.Add(new ResultsJob
                        {
                            JobId = message.JobId,
                            MigrationStatus = message.Event,
                            Result = new MigrationApiBatchResult(message.Id, 500, message.Message, true)
                            {
                                ErrorCode = message.ErrorCode
                            }
                        });
                        break;

                    // Fatal and deleted jobs share one handler. It creates no batch result and
                    // forwards only the service message as FatalErrorMessage.
                    case MigrationStatus.JobFatalError:
                    case MigrationStatus.JobDeleted:
                        Logger.Error("JobStatus {0}:{1}", message.Event, message);
                        resultsProcessor.Add(new ResultsJob
                        {
                            JobId = message.JobId,
                            MigrationStatus = message.Event,
                            FatalErrorMessage = message.Message,
                        });
                        break;


                    case  MigrationStatus.JobEnd:
                        // The saved job is removed, using the string form of JobId, before the end
                        // status is queued for the results processor.
                        jobManager.DeleteSavedJob(message.JobId.ToString());
                        resultsProcessor.Add(new ResultsJob
                        {
                            JobId = message.JobId,
                            MigrationStatus = message.Event,
                        });
                        break;


                    // These statuses are only logged and are never passed to the job manager or
                    // the results processor.
                    case MigrationStatus.JobImportant:
                    case MigrationStatus.JobPostponed:
                    case MigrationStatus.JobWarning:
                    case MigrationStatus.JobRestart:
                    case MigrationStatus.JobCancelled:
                        Logger.Warn("JobStatus {0}:{1}", message.Event, message);
                        break;

                    // Any other Event value lands here and is logged with its job id only,
                    // including the enum default that results when a line has no event.
                    default:
                        Logger.Warn("Unknown event {0} in message {1}",
                            message.Event, message.JobId);
                        break;
                }
            }
        }
    }
}
