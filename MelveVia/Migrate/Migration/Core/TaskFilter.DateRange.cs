using System;

namespace MelveVia.Migrate.Migration.Core
{
    public static partial class TaskFilter
    {
        /// <summary>
        /// True when the task's end date lies within the configured appointment and task date range
        /// (unset bounds do not limit, both are inclusive).
        /// </summary>
        public static bool CheckTaskDateIsInRange(Configuration configuration, DateTime endDate, string taskId)
        {
            if (MailFilter.IsInRange(configuration.AppointmentsFromDate, configuration.AppointmentsToDate, endDate))
            {
                return true;
            }

            log.Debug("Skipping task outside the date range => id: {0} end: {1}", taskId, endDate);
            return false;
        }
    }
}
