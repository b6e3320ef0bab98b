using System.Linq;
using NLog.Config;

namespace MelveVia.Migrate.Migration.Core
{
    public static class LoggingRuleExtensions
    {
        /// <summary>
        /// A rule of the migration's own log: one that writes to the "migrateFile" target, whose
        /// file Configuration.InitializeLogger places in the application folder.
        /// </summary>
        public static bool IsMigrateLogger(this LoggingRule rule)
        {
            return rule.Targets.Any(t => t.Name == "migrateFile");
        }
    }
}
