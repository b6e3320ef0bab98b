using MelveVia.Migrate.Common;
using NLog;

namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// Filter for determining whether task may be processed or not
    /// </summary>
    public static partial class TaskFilter
    {
        /// <summary>
        /// Lookups go through the overload taking an end date and task id, which is defined in
        /// another part of this partial class.
        /// </summary>
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Returns true if given task end date is in the date range of the migration
        /// </summary>
        public static bool CheckTaskDateIsInRange(Configuration configuration, InternalRepeatingItem task)
        {
            // Only the task's end date counts toward range membership; the id is passed along with
            // it. A null task throws here.
            return CheckTaskDateIsInRange(configuration, task.EndDate, task.Id);
        }
    }
}
